namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the TemplateParameters aspect (one packet per template), kept in TemplateParamDelta.
    /// Parameters are matched by their TemplateParameterId.
    /// </summary>
    public class TemplateParametersDeltaGen : AspectDeltaGenerator
    {
        public TemplateParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("TemplateParameters", "TemplateParamDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("Parameter", new XMLNodeIdentifier("TemplateParameterId"));
        }
    }
}
