/*
 * Names the package compression methods for XML and declares a chain of COM-identified interfaces
 * for building a content package. A package adds objects, and an object returns object types by
 * aspect and namespace. A type adds or fetches packets by aspect, namespace and an optional index,
 * and each packet's data holder stores its content as an XML string.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Connectivity.Library.Common.ContentCenter.Objects.ContentPackage
{
    /// <summary>
    /// XmlSerializer writes these members as their XmlEnum strings in this namespace, never as
    /// numbers; for example, CompressionMethodDeflate is written as deflate. Changing one of these
    /// strings therefore changes the file format.
    /// </summary>
    [XmlType(Namespace = "urn:schemas-autodesk-com:library-package")]
    public enum DataCompressionMethods
    {
        [System.Xml.Serialization.XmlEnum("unknown")]
        CompressionMethodUnknown = 0,
        [System.Xml.Serialization.XmlEnum("implode")]
        CompressionMethodImplode = 1,
        [System.Xml.Serialization.XmlEnum("deflate")]
        CompressionMethodDeflate = 2,
        [System.Xml.Serialization.XmlEnum("none")]
        CompressionMethodNone = 3,
    }

    /// <summary>
    /// The Guid attributes fix each interface's COM identity; changing one means COM clients built
    /// against the old identity no longer find the interface.
    /// </summary>
    [Guid("BF102FEE-E588-4869-BD8A-1E0715CA457C")]
    public interface IPackage
    {
        // Methods:
        IPackageObject AddPackageObject();
    }

    [Guid("CBDEA359-B595-4da2-909B-B5F6B843EB94")]
    public interface IPackageObject
    {
        // Properties:
        string ObjectID { get; set; }

        // Methods:
        IPackageObjectType GetPackageObjectType(string strAspect, string strNamespace);
    }

    [Guid("A3E8EAAE-2AA1-4390-9F90-ED5623D1DF9B")]
    public interface IPackageObjectType
    {
        // Properties:
        string TypeName { get; set; }

        string TypeNamespace { get; set; }

        // Methods:
        IPackagePacket AddPackagePacket(string strAspect, string strNamespace);
        IPackagePacket AddPackagePacket(string strAspect, string strNamespace, string strIndex);
        IPackagePacket GetPackagePacket(string strAspect, string strNamespace);
        IPackagePacket GetPackagePacket(string strAspect, string strNamespace, string strIndex);
    }

    [Guid("EC791B16-28D8-4a91-A4D1-20B58D2E95D1")]
    public interface IPackagePacket
    {
        // Properties:
        string PacketAspect { get; set; }

        string PacketNamespace { get; set; }

        string PacketIndex { get; set; }

        /// <summary>
        /// This property has only a getter, so callers change a packet's data through the returned
        /// object rather than by replacing it.
        /// </summary>
        IPackagePacketData PacketData { get; }
    }

    [Guid("572EB519-A87F-4e2e-9BA8-099712EE1291")]
    public interface IPackagePacketData
    {
        // Properties:
        string Format { get; set; }

        string Schema { get; set; }

        // Methods:
        void SetXMLString(string sValue);

        string GetXMLString();
    }
}
