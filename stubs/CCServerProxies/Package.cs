// Replaces the content server's package proxy types (CCServerProxies.Content), the wire form of a
// content package that PackageMarshaler converts to and from. The server data folder keeps each
// family's package in this form (XmlSerializer, root "Package"), e.g.
//   <Package><object objectid="..."><type name="Family" namespace="..." revision="...">
//     <packet aspect="FamilyTable" namespace="..." index="en-US">
//       <data format="xml" sizeuncompressed="9" compression="CompressionMethodNone">base64</data>
//   </packet></type></object><relation name="..." namespace="..." objecta="..." objectb="..."/></Package>
using System;
using System.Xml.Serialization;

namespace CCServerProxies.Content
{
    public enum DataCompressionMethods
    {
        CompressionMethodNone,
        CompressionMethodDeflate,
        CompressionMethodImplode,
        CompressionMethodUnknown
    }

    public class Package
    {
        [XmlElement] public PackageObject[] @object;
        [XmlElement] public ObjectRelation[] relation;
    }

    public class PackageObject
    {
        [XmlAttribute] public string objectid;
        [XmlElement] public PackageObjectType[] type;
    }

    public class ObjectRelation
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string @namespace;
        [XmlAttribute] public string objecta;
        [XmlAttribute] public string objectb;
    }

    public class PackageObjectType
    {
        [XmlAttribute] public string name;
        [XmlAttribute] public string @namespace;
        [XmlAttribute] public Guid revision;
        [XmlElement] public PackagePacket[] packet;
    }

    public class PackagePacket
    {
        [XmlAttribute] public string aspect;
        [XmlAttribute] public string @namespace;
        [XmlAttribute] public string index;
        public PackagePacketData data;
    }

    public class PackagePacketData
    {
        [XmlAttribute] public string format;
        [XmlAttribute] public string schema;
        [XmlAttribute] public long sizeuncompressed;
        [XmlText] public byte[] Value;
        [XmlAttribute] public DataCompressionMethods compression;
    }
}
