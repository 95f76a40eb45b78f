namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the TemplateResources aspect (one packet per template), kept in TemplateResDelta.
    /// Resources are matched by their resid.
    /// </summary>
    public class TemplateResourceDeltaGen : AspectDeltaGenerator
    {
        public TemplateResourceDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("TemplateResources", "TemplateResDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("Resource", new XMLNodeIdentifier("resid"));
        }
    }
}
