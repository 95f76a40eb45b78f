/*
 * Holds a packet's payload as raw bytes, written as the element text, together with format,
 * schema, compression and uncompressed-size attributes. A payload can be set or read as bytes, a
 * file, an XmlDocument, an XmlReader or an XML string. The XML setters encode to UTF-8 and set
 * Format to XML, and GetDataXML reads the bytes back only when Format is XML. Every setter here
 * stores bytes uncompressed with Compression set to None, and every getter returns Value
 * unchanged.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using CCServerProxies.Content;

namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
    [System.Xml.Serialization.XmlType(Namespace = "urn:schemas-autodesk-com:library-package")]
    public class PackagePacketData : IPackagePacketData, ICloneable
    {
        private const string ATTRIBUTE_FORMAT =  "format";
        private const string ATTRIBUTE_COMPRESSION = "compression";
        private const string ATTRIBUTE_SIZE_UNCOMPRESSED = "size-uncompressed";
        private const string ATTRIBUTE_SCHEMA = "schema";

        private const string FMT_XML                = "XML";
        private const string FMT_STRING             = "STRING";

        private byte[]  m_value;
        private string m_format;
        private string m_schema;
        private DataCompressionMethods m_compression;
        private long m_uncompressedSize;

        public PackagePacketData()
        {
        }

        /// <summary>
        /// Copies the byte array when there is one, so the clone's payload is independent; a null
        /// payload stays null.
        /// </summary>
        public object Clone()
        {
            return new PackagePacketData() { m_value = m_value?.Clone() as byte[], m_compression = m_compression, m_format = m_format, m_schema = m_schema, m_uncompressedSize = m_uncompressedSize };
        }

        /// <summary>
        /// XmlSerializer writes a byte array text node as base64.
        /// </summary>
        [System.Xml.Serialization.XmlText()]
        public byte[] Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_FORMAT, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Format
        {
            get { return m_format; }
            set
            {
                m_format=value;
            }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_SCHEMA, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public string Schema
        {
            get { return m_schema; }
            set
            {
                m_schema = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_COMPRESSION, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public DataCompressionMethods Compression
        {
            get { return m_compression; }
            set
            {
                m_compression = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute(ATTRIBUTE_SIZE_UNCOMPRESSED, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public long UncompressedSize
        {
            get
            { return m_uncompressedSize; }
            set
            { m_uncompressedSize = value; }
        }

        /// <summary>
        /// Both the enum's zero value and None count as not compressed; every other value counts as
        /// compressed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool IsCompressed
        {
            get
            {
                return m_compression != 0 && m_compression != DataCompressionMethods.CompressionMethodNone;
            }
        }

        /// <summary>
        /// Returns a XmlDocument object representation of the XML data stored inside this PackagePacket.
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetDataXML()
        {
            // Returns null for any other format. The comparison ignores case, so "xml" also
            // passes.
            if (string.Compare(PackagePacketData.FMT_XML, Format, true) != 0)
                return null;

            XmlDocument doc = new XmlDocument();
            // Decodes the bytes as UTF-8. The resolver is cleared so that external references in
            // the document are not resolved.
            XmlTextReader reader = new XmlTextReader(new System.IO.StreamReader(new System.IO.MemoryStream(GetDataUncompressedBytes()), System.Text.Encoding.UTF8));
            reader.XmlResolver = null;
            try
            {
                doc.Load(reader);
            }
            finally
            {
                reader.Close();
            }

            // After loading, the declaration is made to name utf-16, the body name of
            // Encoding.Unicode. A document with no declaration gets one inserted.
            AdjustXmlDecl(doc, System.Text.Encoding.Unicode);

            return doc;
        }

        /// <summary>
        /// Writes the document as UTF-8 bytes, stores them uncompressed with the size set to their
        /// length, and marks the format as XML.
        /// </summary>
        public void SetDataXML(XmlDocument xmlDoc)
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
            try
            {
                // Rewrites the caller's document declaration to utf-8 before writing, so the
                // stored bytes and their declaration agree; this also changes the document that
                // was passed in.
                AdjustXmlDecl(xmlDoc, System.Text.Encoding.UTF8);
                xmlDoc.WriteTo(writer);
            }
            finally
            {
                // Closing the writer flushes it, and the bytes are taken only after that.
                // MemoryStream.ToArray still works once the stream is closed.
                writer.Close();
            }

            SetDataUncompressedBytes(stream.ToArray());

            this.Format = PackagePacketData.FMT_XML;
        }

        /// <summary>
        /// Adjust the encoding of the XmlDocument to be consistent with the packet.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="encoding"></param>
        private void AdjustXmlDecl (XmlDocument doc, System.Text.Encoding encoding)
        {
            // Adjust the encoding of the xmldoc to be consistent with the packet.
            XmlNode node = doc.FirstChild;
            // An empty document is left without a declaration.
            if (node != null)
            {
                if (node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    ((XmlDeclaration)node).Encoding = encoding.BodyName;
                }
                else
                {
                    // Inserted before the first node because XML requires the declaration to come
                    // first.
                    XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", encoding.BodyName, null);
                    doc.InsertBefore(xmldecl, doc.FirstChild);
                }
            }
        }


        /// <summary>
        /// The caller owns the returned reader and must close it. Unlike GetDataXML, this ignores
        /// Format and lets the reader detect the encoding from the bytes.
        /// </summary>
        public System.Xml.XmlReader GetDataXmlReader()
        {
            XmlTextReader reader = new XmlTextReader(new System.IO.MemoryStream(GetDataUncompressedBytes()));
            reader.XmlResolver = null;
            return reader;
        }

        public void SetDataCompressedBytes(byte[] lpBytes)
        {
            SetDataCompressedBytes(lpBytes, DataCompressionMethods.CompressionMethodNone);
        }

        public void SetDataCompressedBytes(byte[] lpBytes, DataCompressionMethods compressionMethod)
        {
            Value = lpBytes;
            Compression = DataCompressionMethods.CompressionMethodNone;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public byte[] GetDataUncompressedBytes()
        {
            return Value;
        }

        /// <summary>
        /// lpBytes must not be null, because its length is read first. For example, 512 bytes set
        /// UncompressedSize to 512.
        /// </summary>
        public void SetDataUncompressedBytes(byte[] lpBytes)
        {
            this.UncompressedSize = lpBytes.Length;
            Value = lpBytes;
            Compression = DataCompressionMethods.CompressionMethodNone;
        }

        /// <summary>
        /// Reads the whole file into one array sized to the file's length and stores it
        /// uncompressed. FileMode.Open throws if the file does not exist.
        /// </summary>
        public void SetDataFromFile(string sFilename)
        {
            System.IO.FileStream FS = new System.IO.FileStream(sFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            byte[] byData = new Byte[FS.Length];
            FS.Read(byData, 0, byData.Length);
            this.SetDataUncompressedBytes(byData);
            FS.Close();
        }

        /// <summary>
        /// Parses the string and stores it through SetDataXML. Every exception is caught and
        /// dropped, so a string that fails to parse leaves the existing data and Format unchanged.
        /// </summary>
        public void SetXMLString(string sValue)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sValue);

                this.SetDataXML(doc);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Format must be XML, because GetDataXML returns null otherwise. The returned text carries
        /// the utf-16 declaration that GetDataXML sets.
        /// </summary>
        public string GetXMLString()
        {
            return GetDataXML().OuterXml;
        }
    }
}
