using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of the parameters in the NewFamilyXML document: the whole document less the family table
    /// and the column-to-template values, which NewFamilyTableDeltaGen and ColumnToTemplateDeltaGenerator
    /// handle. Kept in NewFamilyParametersDelta. A Parameter is matched by the CategoryParameter of its
    /// CategoryParameterRef.
    /// </summary>
    public class NewFamilyParametersDeltaGen : AspectDeltaGenerator
    {
        public NewFamilyParametersDeltaGen(ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", "NewFamilyParametersDelta", original, changed)
        {
            m_OriginalDoc = originalDoc;
            m_ChangedDoc = changedDoc;
        }

        public override string GetSrcDataXMLString(ContentPackage.PackagePacket packet)
        {
            return m_OriginalDoc.DocumentElement.OuterXml;
        }

        public override string GetDestDataXMLString(ContentPackage.PackagePacket packet)
        {
            return m_ChangedDoc.DocumentElement.OuterXml;
        }

        /// <summary>
        /// Puts the changed document element into the NewFamilyXML document and stores the document in the packet.
        /// </summary>
        public override void SetDestDataXML(ContentPackage.PackagePacket packet, XmlDocument doc)
        {
            m_ChangedDoc.ReplaceChild(m_ChangedDoc.ImportNode(doc.DocumentElement, true), m_ChangedDoc.DocumentElement);
            packet.Data.SetDataXML(m_ChangedDoc);
        }

        public override void ProvideAmbiguousNodeIDs(XMLDeltaGenerator toGenerator)
        {
            toGenerator.AddNodeIdentifier(NewFamilyTableDeltaGen.PartName, new XMLNodeSkipper());
            toGenerator.AddNodeIdentifier(ColumnToTemplateDeltaGenerator.PartName, new XMLNodeSkipper());
            toGenerator.AddNodeIdentifier("Parameter", new XMLNodeIdentifier("CategoryParameterRef", "CategoryParameter"));
        }

        private XmlDocument m_OriginalDoc;
        private XmlDocument m_ChangedDoc;
    }
}
