namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the FamilyParameters aspect, kept in FamilyParamDelta. A Category is matched by its
    /// text, a Parameter by the CategoryParameter of its CategoryParameterRef.
    /// </summary>
    public class FamParametersDeltaGen : AspectDeltaGenerator
    {
        public FamParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyParameters", "FamilyParamDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("Category", new XMLNodeIdentifier());
            toGenerator.AddNodeIdentifier("Parameter", new XMLNodeIdentifier("CategoryParameterRef", "CategoryParameter"));
        }
    }
}
