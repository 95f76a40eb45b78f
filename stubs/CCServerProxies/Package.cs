// Replaces the content server's package proxy types (CCServerProxies.Content), the wire form of a
// content package that PackageMarshaler converts to and from.
using System;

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
        public PackageObject[] @object;
        public ObjectRelation[] relation;
    }

    public class PackageObject
    {
        public string objectid;
        public PackageObjectType[] type;
    }

    public class ObjectRelation
    {
        public string name;
        public string @namespace;
        public string objecta;
        public string objectb;
    }

    public class PackageObjectType
    {
        public string name;
        public string @namespace;
        public Guid revision;
        public PackagePacket[] packet;
    }

    public class PackagePacket
    {
        public string aspect;
        public string @namespace;
        public string index;
        public PackagePacketData data;
    }

    public class PackagePacketData
    {
        public string format;
        public string schema;
        public long sizeuncompressed;
        public byte[] Value;
        public DataCompressionMethods compression;
    }
}
