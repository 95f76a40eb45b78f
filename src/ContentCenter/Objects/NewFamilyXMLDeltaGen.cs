using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Deltas of one part of the NewFamilyXML document (the element named by the part name, or the whole
    /// document for none). The deltas are applied back into the document, which is stored in the packet.
    /// </summary>
    public abstract class NewFamilyXMLDeltaGen : AspectDeltaGenerator
    {
        protected NewFamilyXMLDeltaGen(string deltaAspectName, string partName, ContentPackage.PackageObjectType original, ContentPackage.PackageObjectType changed, XmlDocument originalDoc, XmlDocument changedDoc)
            : base("NewFamilyXML", deltaAspectName, original, changed)
        {
            m_PartName = partName;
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
            XmlNode changed = m_ChangedDoc.ImportNode(doc.DocumentElement, true);
            if (m_PartName == null)
            {
                m_ChangedDoc.ReplaceChild(changed, m_ChangedDoc.DocumentElement);
            }
            else
            {
                m_ChangedDoc.DocumentElement.ReplaceChild(changed, m_ChangedDoc.DocumentElement.SelectSingleNode(m_PartName));
            }
            packet.Data.SetDataXML(m_ChangedDoc);
        }

        private string PartXML(XmlDocument doc)
        {
            XmlNode part = (m_PartName == null) ? doc.DocumentElement : doc.DocumentElement.SelectSingleNode(m_PartName);
            return (part == null) ? string.Empty : part.OuterXml;
        }

        private string m_PartName;
        private XmlDocument m_OriginalDoc;
        private XmlDocument m_ChangedDoc;
    }
}
