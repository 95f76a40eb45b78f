using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the column-to-template values in the NewFamilyXML document (its ColumnToTemplate
    /// element), kept in NewCol2TempDelta. Only the ParamTemplateValues of the family properties that
    /// XMLNodeParamTemplateValueIdentifier allows are compared; a Term is matched by its TermTemplateId.
    /// </summary>
    public class ColumnToTemplateDeltaGenerator : AspectDeltaGenerator
    {
        internal const string PartName = "ColumnToTemplate";

        public ColumnToTemplateDeltaGenerator(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewCol2TempDelta", original, changed)
        {
            m_OriginalDoc = originalDoc;
            m_ChangedDoc = changedDoc;
        }

        public override string GetSrcDataXMLString(ContentPackage.PackagePacket packet)
        {
            return PartXML(m_OriginalDoc);
        }

        public override string GetDestDataXMLString(ContentPackage.PackagePacket packet)
        {
            return PartXML(m_ChangedDoc);
        }

        /// <summary>
        /// Puts the changed part back into the NewFamilyXML document and stores the document in the packet.
        /// </summary>
        public override void SetDestDataXML(ContentPackage.PackagePacket packet, XmlDocument doc)
        {
            XmlElement root = m_ChangedDoc.DocumentElement;
            root.ReplaceChild(m_ChangedDoc.ImportNode(doc.DocumentElement, true), root.SelectSingleNode(PartName));
            packet.Data.SetDataXML(m_ChangedDoc);
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier("ParamTemplateValue", new XMLNodeParamTemplateValueIdentifier());
            toGenerator.AddNodeIdentifier("Term", new XMLNodeIdentifier("TermTemplateId"));
        }

        private static string PartXML(XmlDocument doc)
        {
            XmlNode part = doc.DocumentElement.SelectSingleNode(PartName);
            return (part == null) ? string.Empty : part.OuterXml;
        }

        private XmlDocument m_OriginalDoc;
        private XmlDocument m_ChangedDoc;
    }
}
