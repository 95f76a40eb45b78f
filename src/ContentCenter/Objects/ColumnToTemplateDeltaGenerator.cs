using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the column-to-template values in the NewFamilyXML document (its ColumnToTemplate
    /// element), kept in NewCol2TempDelta. Only the ParamTemplateValues of the family properties that
    /// XMLNodeParamTemplateValueIdentifier allows are compared; a Term is matched by its TermTemplateId.
    /// </summary>
    public class ColumnToTemplateDeltaGenerator : NewFamilyXMLDeltaGen
    {
        internal const string PartName = "ColumnToTemplate";

        public ColumnToTemplateDeltaGenerator(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewCol2TempDelta", PartName, original, changed, originalDoc, changedDoc)
        {
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("ParamTemplateValue", new XMLNodeParamTemplateValueIdentifier());
            toGenerator.AddNodeIdentifier("Term", new XMLNodeIdentifier("TermTemplateId"));
        }
    }
}
