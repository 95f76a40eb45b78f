namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the FamilyResources aspect (one packet per language), kept in FamilyResDelta with
    /// one CCDelta per language packet. Resources are matched by their resid.
    /// </summary>
    public class FamResourceDeltaGen : AspectDeltaGenerator
    {
        public FamResourceDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyResources", "FamilyResDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("Resource", new XMLNodeIdentifier("resid"));
        }
    }
}
