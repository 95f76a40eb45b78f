/*
 * Round-trips content packages through their XML form and exercises packet data, packet lookup by
 * aspect, namespace and index, and the name lookup in LibParameters. Each test builds objects in
 * memory, with no server or host involved, and asserts on what comes back.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Namespace shared by the packets and the relation below, so lookups after the round trip
        /// must match it exactly.
        /// </summary>
        const string NS = "http://www.autodesk.com/msd/plm/schema/library";

        [Fact]
        public void SaveToXmlThenLoadXmlGivesThePackageBack()
        {
            Guid rev = Guid.NewGuid();
            // The package comes from the helpers in DeltaPublisherTests; the later assertion
            // expects its object ID to be "fam-1".
            Package package = DeltaPublisherTests.FamilyPackage(rev);
            PackageObjectType type = DeltaPublisherTests.FamilyType(package);
            // The non-ASCII attribute value checks that text survives the save and load without
            // losing characters to the encoding.
            type.AddPacket("FamilyTable", NS).Data.SetXMLString("<T a=\"ä\"/>");
            PackagePacket template = type.AddPacket("Template", NS, "part.ipt");
            // Bytes 0 and 255 cover both ends of the byte range, so any text conversion of binary
            // data would show up here.
            template.Data.SetDataUncompressedBytes(new byte[] { 0, 1, 255 });
            template.Data.Format = "IPT";
            ObjectRelation relation = package.AddObjectRelation();
            relation.RelationName = "Derived";
            relation.RelationNamespace = NS;
            relation.Object_A = "fam-1";
            relation.Object_B = "fam-0";

            // SaveToXml produces the document that LoadXml parses back, so every field asserted
            // below must be written and read by both sides.
            Package back = Package.LoadXml(package.SaveToXml());
            PackageObjectType backType = back.Objects[0].GetObjectType("family", Package.LIBRARY_SCHEMA_URI);
            Assert.Equal("fam-1", back.Objects[0].ObjectID);
            Assert.Equal(rev, backType.TypeRevision);
            // GetXMLString re-serialises the stored XML, so it adds a utf-16 declaration and
            // writes the empty element as "<T a=\"ä\" />".
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><T a=\"ä\" />", backType.GetPacket("FamilyTable", NS).Data.GetXMLString());
            PackagePacket backTemplate = backType.GetPacket("Template", NS, "part.ipt");
            Assert.Equal(new byte[] { 0, 1, 255 }, backTemplate.Data.GetDataUncompressedBytes());
            Assert.Equal("IPT", backTemplate.Data.Format);
            // Set from three raw bytes, the packet keeps UncompressedSize 3 and no compression
            // through the round trip.
            Assert.Equal(3, backTemplate.Data.UncompressedSize);
            Assert.Equal(DataCompressionMethods.CompressionMethodNone, backTemplate.Data.Compression);
            ObjectRelation backRelation = Assert.Single(back.Relations);
            Assert.Equal(new[] { "Derived", NS, "fam-1", "fam-0" },
                new[] { backRelation.RelationName, backRelation.RelationNamespace, backRelation.Object_A, backRelation.Object_B });

            // A bare package element with no content loads as null rather than as an empty
            // package.
            Assert.Null(Package.LoadXml("<package/>"));
        }

        [Fact]
        public void PacketDataIsSetAndReadAsXmlStringBytesFileAndReader()
        {
            // PackagePacketData can be filled from an XmlDocument, an XML string, raw bytes or a
            // file, and read back in each of these forms.
            var data = new PackagePacketData();
            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><Root name=\"ö\"/>");
            data.SetDataXML(doc);
            byte[] stored = data.GetDataUncompressedBytes();
            // SetDataXML stores UTF-8 bytes and rewrites the utf-16 declaration to utf-8;
            // TrimStart drops a byte-order mark if the writer put one first.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><Root name=\"ö\" />", Encoding.UTF8.GetString(stored).TrimStart('\uFEFF'));
            Assert.Equal(stored.Length, data.UncompressedSize);
            Assert.Equal("XML", data.Format);
            Assert.Equal("ö", data.GetDataXML().DocumentElement.GetAttribute("name"));

            data.SetXMLString("<A b=\"1\"/>");
            // Malformed XML is rejected and leaves the previous content in place, as the next
            // assertion shows.
            data.SetXMLString("<broken");
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><A b=\"1\" />", data.GetXMLString());
            using (XmlReader reader = data.GetDataXmlReader())
            {
                reader.MoveToContent();
                Assert.Equal("1", reader.GetAttribute("b"));
            }

            var bytes = new PackagePacketData();
            bytes.SetDataUncompressedBytes(new byte[] { 7, 8 });
            Assert.Equal(new byte[] { 7, 8 }, bytes.GetDataUncompressedBytes());
            // Bytes that are not XML give null from GetDataXML instead of throwing.
            Assert.Null(bytes.GetDataXML());

            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, new byte[] { 1, 2, 3, 4 });
                using (File.OpenRead(file)) // another reader lets the file be read only
                    bytes.SetDataFromFile(file);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, bytes.GetDataUncompressedBytes());
                Assert.Equal(4, bytes.UncompressedSize);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ObjectTypeFindsCountsAndRemovesPacketsByAspectNamespaceAndIndex()
        {
            // The five packets differ in aspect, namespace or index, so each lookup below can miss
            // on exactly one of these.
            var type = new PackageObjectType();
            PackagePacket two = type.AddPacket("Res", NS, "2");
            PackagePacket one = type.AddPacket("Res", NS, "1");
            PackagePacket noIndex = type.AddPacket("RES", NS.ToUpper(), null);
            PackagePacket otherAspect = type.AddPacket("Other", NS, "1");
            PackagePacket otherNs = type.AddPacket("Res", "urn:other", "1");

            // Aspect and namespace match without regard to case, and with no index the first added
            // match, "2", is returned.
            Assert.Same(two, type.GetPacket("res", NS));
            Assert.Same(one, type.GetPacket("Res", NS, "1"));
            Assert.Null(type.GetPacket("Res", NS, "3"));
            // Three, because "RES" with the upper-cased namespace counts as the same aspect as
            // "Res".
            Assert.Equal(3, type.GetPacketCount("Res", NS));
            Assert.True(type.GetPackets("Res", NS, out Hashtable byIndex));
            // In the Hashtable, packets are keyed by index, and a null index is stored under the
            // empty string.
            Assert.Same(noIndex, byIndex[""]);
            Assert.Same(one, byIndex["1"]);
            type.GetObjectDataIndexes("Res", NS, out ArrayList indexes);
            // Indexes come back in insertion order, and the null index stays null in this list.
            Assert.Equal(new object[] { "2", "1", null }, indexes.ToArray());

            // With an index, only that one packet is removed.
            type.RemoveAspect("Res", NS, "1");
            Assert.Equal(new[] { two, noIndex, otherAspect, otherNs }, type.Packets);
            // A null index removes every remaining packet of the aspect, here both "2" and the one
            // without an index.
            type.RemoveAspect("res", NS, null);
            Assert.Equal(new[] { otherAspect, otherNs }, type.Packets);
            Assert.False(type.GetPackets("Res", NS, out ArrayList none));
            // When no packet matches, GetPackets returns false and sets its out list to null.
            Assert.Null(none);
        }

        [Fact]
        public void LibParametersByNameFollowTheIndexerRemoveAtAndClear()
        {
            // Name lookup must follow every change to the list, whether replacement through the
            // indexer, RemoveAt or Clear, so a stale name never resolves.
            var parameters = new ContentCenter.Objects.LibParameters();
            parameters.Add(new ContentCenter.Objects.LibParameter("Length", "10"));
            parameters.Add(new ContentCenter.Objects.LibParameter("Width", "5"));
            parameters[0] = new ContentCenter.Objects.LibParameter("Height", "3");
            Assert.Null(parameters["Length"]);
            Assert.Equal("3", parameters["Height"].ParamValue);
            parameters.RemoveAt(1);
            Assert.Null(parameters["Width"]);
            parameters.Clear();
            Assert.Null(parameters["Height"]);
        }
    }
}
