using System;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class FamResourceDeltaGen : AspectDeltaGenerator
    {
        public FamResourceDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyResources", "FamilyResDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
