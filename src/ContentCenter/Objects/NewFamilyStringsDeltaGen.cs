namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the FamilyStrings aspect (one packet per language), kept in FamilyStringsDelta. A
    /// ParamTemplateValue is matched by its CategoryParameter or TemplateParameterId, a Term by its
    /// TermTemplateId.
    /// </summary>
    public class NewFamilyStringsDeltaGen : AspectDeltaGenerator
    {
        public NewFamilyStringsDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed)
            : base("FamilyStrings", "FamilyStringsDelta", original, changed)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("ParamTemplateValue", new XMLNodeFamStringsIdentifier());
            toGenerator.AddNodeIdentifier("Term", new XMLNodeIdentifier("TermTemplateId"));
        }
    }
}
