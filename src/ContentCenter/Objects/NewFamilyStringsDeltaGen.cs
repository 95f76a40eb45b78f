using System;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class NewFamilyStringsDeltaGen : AspectDeltaGenerator
    {
        public NewFamilyStringsDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyStrings", "FamilyStringsDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
