using System;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class FamParametersDeltaGen : AspectDeltaGenerator
    {
        public FamParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyParameters", "FamilyParamDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
        }
    }
}
