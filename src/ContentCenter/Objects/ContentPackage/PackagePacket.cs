/*
 * Represents one addressed payload inside an object type: an aspect, a namespace and an optional
 * index, written as qualified XML attributes, plus a data element that holds the payload.
 */
namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
    using System;
    
    [System.Xml.Serialization.XmlType(Namespace = "urn:schemas-autodesk-com:library-package")]
    public class PackagePacket : IPackagePacket, ICloneable
    {
        private const string ATTRIBUTE_ASPECT       = "aspect";
        private const string ATTRIBUTE_NAMESPACE    = "namespace";
        private const string ATTRIBUTE_INDEX = "index";
        private const string ELEMENT_DATA = "data";

        private PackagePacketData   m_data;
        private string              m_aspect;
        private string              m_namespace;
        private string              m_index;

        /// <summary>
        /// Starts with an empty data object, so Data and PacketData are not null on a new packet.
        /// </summary>
        public PackagePacket()
        {
            m_data = new PackagePacketData();
        }

        /// <summary>
        /// Keeps the given data object as is, without copying it; a null argument leaves Data null.
        /// </summary>
        public PackagePacket(PackagePacketData data)
        {
            m_data = data;
        }

        /// <summary>
        /// Copies the three address strings and a clone of the data. That clone copies the byte
        /// array, so changing the copy's payload leaves this packet unchanged.
        /// </summary>
        public object Clone()
        {
            return new PackagePacket(m_data?.Clone() as PackagePacketData) { m_aspect = m_aspect, m_index = m_index, m_namespace = m_namespace };
        }

        [System.Xml.Serialization.XmlElement(ELEMENT_DATA)]
        public PackagePacketData Data
        {
            get { return m_data; }
            set { m_data=value; }
        }

        /// <summary>
        /// Gives the interface view of Data and is left out of the XML, so the payload is written
        /// only once.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public IPackagePacketData PacketData
        {
            get
            {
                return this.Data;
            }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_ASPECT, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string PacketAspect
        {
            get { return m_aspect; }
            set { m_aspect=value; }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_NAMESPACE, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string PacketNamespace
        {
            get { return m_namespace; }
            set { m_namespace = value; }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_INDEX, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string PacketIndex
        {
            get
            { return m_index; }
            set
            { m_index = value; }
        }
    }
}
