using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the family table in the NewFamilyXML document (its FamilyTable element), kept in
    /// NewFamilyTableDelta. Columns and the cells of a row are matched by ColumnId, rows by RowId.
    /// </summary>
    public class NewFamilyTableDeltaGen : AspectDeltaGenerator
    {
        internal const string PartName = "FamilyTable";

        public NewFamilyTableDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewFamilyTableDelta", original, changed)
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
            toGenerator.AddNodeIdentifier("Column", new XMLNodeIdentifier("ColumnId"));
            toGenerator.AddNodeIdentifier("Row", new XMLNodeIdentifier("RowId"));
            toGenerator.AddNodeIdentifier("Cell", new XMLNodeIdentifier("ColumnId"));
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
