/*
 * Tests for PackageConversions, which moves a content-family package between an old layout
 * (parameters, per-language resources, a table and template packets) and a new one (family strings
 * per language plus a NewFamilyXML packet), and for SearchUtility.SetQuery. Packages are built in
 * memory through the ContentPackage object model, and every packet uses one schema namespace. The
 * checks cover a round trip from old to new and back, the single XML documents gathered from each
 * layout, and the native query produced for a material constraint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using Connectivity.Library.Conversions;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class ConversionsTests
    {
        /// <summary>
        /// Used for the type and for every packet, and passed again at each GetPacket lookup.
        /// </summary>
        private const string Ns = "http://www.autodesk.com/msd/plm/schema/library";

        // A family in the old format: parameters of one domain, resources in two languages, a table,
        // one template (its parameters and resources) with its part file, and a delta the new format drops.
        private static Package OldFamily()
        {
            Package package = new Package();
            PackageObject obj = package.AddObject();
            obj.Object_ID = "fam-1";
            PackageObjectType type = obj.AddObjectType();
            type.TypeName = "Family";
            type.TypeNamespace = Ns;
            // A fixed revision lets the round trip compare it with a freshly built family.
            type.TypeRevision = new Guid("11111111-2222-3333-4444-555555555555");
            Add(type, "FamilyParameters", "Metric", "<FamilyParameters DomainName='Metric'><Category>Bolts</Category><Parameter name='d'/></FamilyParameters>");
            Add(type, "FamilyResources", "en-US", "<FamilyResources xml:lang='en-US'><String id='d'>Diameter</String></FamilyResources>");
            Add(type, "FamilyResources", "de-DE", "<FamilyResources xml:lang='de-DE'><String id='d'>Durchmesser</String></FamilyResources>");
            Add(type, "FamilyTable", null, "<FamilyTable><Row d='5'/></FamilyTable>");
            Add(type, "TemplateParameters", "Part1.ipt", "<TemplateParameters><Parameter name='d'/></TemplateParameters>");
            Add(type, "TemplateResources", "Part1.ipt", "<TemplateResources><String id='d'>D</String></TemplateResources>");
            // This delta packet is absent from the converted list at 721 and is not compared at
            // 730.
            Add(type, "FamilyParamDelta", null, "<FamilyParamDelta/>");
            // The template packet holds raw part bytes, not XML; 733 checks that they survive the
            // round trip.
            type.AddPacket("Template", Ns, "Part1.ipt").Data.SetDataUncompressedBytes(new byte[] { 1, 2, 3 });
            return package;
        }

        private static void Add(PackageObjectType type, string aspect, string index, string xml)
        {
            type.AddPacket(aspect, Ns, index).Data.SetXMLString(xml);
        }

        private static string Xml(Package package, string aspect, string index)
        {
            // Reads the first type of the first object. A missing packet gives null through ?., so
            // two packages that both lack a packet compare equal.
            return package.Objects[0].ObjectTypes[0].GetPacket(aspect, Ns, index)?.Data.GetDataXML().DocumentElement.OuterXml;
        }

        [Fact]
        public void TranslateToNewThenToOldGivesTheFamilyBack()
        {
            Package package = OldFamily();
            // Conversion works on the passed package by ref, so the following lines read the
            // converted form from the same variable.
            PackageConversions.TranslateToNewPackage(ref package);

            string[] aspects = package.Objects[0].ObjectTypes[0].Packets.Select(p => p.PacketAspect + "/" + p.PacketIndex).ToArray();
            // Expected result: the resources become one FamilyStrings packet per language in their
            // original order, NewFamilyXML is added last with no index, and the table, the
            // template parameters and resources, and the delta packet are gone.
            Assert.Equal(new[] { "FamilyParameters/Metric", "Template/Part1.ipt", "FamilyStrings/en-US", "FamilyStrings/de-DE", "NewFamilyXML/" }, aspects);
            // The Parameter elements are removed from FamilyParameters; only the category stays.
            Assert.Equal("<FamilyParameters DomainName=\"Metric\"><Category>Bolts</Category></FamilyParameters>", Xml(package, "FamilyParameters", null));
            Assert.Null(package.Objects[0].ObjectTypes[0].GetPacket("NewFamilyXML", Ns).Data.GetDataXML().SelectSingleNode("//Categories"));

            // The way back returns a new package instead of working by ref.
            Package old = PackageConversions.TranslateToOldPackage(package);

            // A fresh family is built for comparison, because the first one was changed at 718.
            Package original = OldFamily();
            Assert.Equal("fam-1", old.Objects[0].ObjectID);
            Assert.Equal(original.Objects[0].ObjectTypes[0].TypeRevision, old.Objects[0].ObjectTypes[0].TypeRevision);
            foreach (var (aspect, index) in new[] { ("FamilyParameters", "Metric"), ("FamilyResources", "en-US"), ("FamilyResources", "de-DE"),
                ("FamilyTable", null), ("TemplateParameters", "Part1.ipt"), ("TemplateResources", "Part1.ipt") })
                Assert.Equal(Xml(original, aspect, index), Xml(old, aspect, index));
            Assert.Equal(new byte[] { 1, 2, 3 }, old.Objects[0].ObjectTypes[0].GetPacket("Template", Ns).Data.Value);
        }

        [Fact]
        public void GetOldFamilyXMLGathersTheXmlPacketsAndOneTemplatePerTemplatePacket()
        {
            XmlElement root = PackageConversions.GetOldFamilyXML(OldFamily()).DocumentElement;

            Assert.Equal("fam-1", root.GetAttribute("InternalName"));
            // Children appear in packet order, with two Template elements after the family
            // packets.
            Assert.Equal(new[] { "FamilyParameters", "FamilyResources", "FamilyResources", "FamilyTable", "Template", "Template" },
                root.ChildNodes.Cast<XmlNode>().Select(n => n.Name).ToArray());
            foreach (XmlElement template in root.SelectNodes("Template"))
            {
                Assert.Equal("Part1.ipt", template.GetAttribute("serverindex"));
                // Inside each template, resources come before parameters, the reverse of the order
                // the packets were added in.
                Assert.Equal(new[] { "TemplateResources", "TemplateParameters" }, template.ChildNodes.Cast<XmlNode>().Select(n => n.Name).ToArray());
            }
        }

        [Fact]
        public void GetNewFamilyXMLAppendsTheFamilyStringsAndNeedsTheNewFamilyXmlPacket()
        {
            Package package = new Package();
            PackageObjectType type = package.AddObject().AddObjectType();
            Add(type, "FamilyStrings", "en-US", "<FamilyStrings xml:lang='en-US'><String id='d'>Diameter</String></FamilyStrings>");
            // Assert.Throws needs exactly Exception, so this pins both the plain exception type
            // and its message.
            Assert.Equal("newFamilyPacket = null", Assert.Throws<Exception>(() => PackageConversions.GetNewFamilyXML(package)).Message);

            Add(type, "NewFamilyXML", null, "<FamilyData><FamilyTable/></FamilyData>");
            // The strings packet is appended after the existing children of the NewFamilyXML root,
            // with its xml:lang kept.
            Assert.Equal("<FamilyData><FamilyTable /><FamilyStrings xml:lang=\"en-US\"><String id=\"d\">Diameter</String></FamilyStrings></FamilyData>",
                PackageConversions.GetNewFamilyXML(package).DocumentElement.OuterXml);
        }

        /// <summary>
        /// The first case has a Material: prefix, which switches to a different alias and sends the
        /// rest of the key as Base64 of its UTF-16 bytes. The second case keeps the constraint's
        /// own InternalName as alias and sends the key unchanged.
        /// </summary>
        [Theory]
        [InlineData("Material:Steel, Mild", "5c9a8adb-dd2b-4535-b97f-0a94a95fe41f", "Steel, Mild")]
        [InlineData("Colour:Red", "818a152a-d3c3-49ca-80ee-df7d91421b8e", null)]
        public void SetQueryAsksForAMaterialByTheInternalNameItsReferenceKeyNames(string refKey, string alias, string intName)
        {
            string query = "<Query><Constraint Type='kCategoryParameterObject' InternalName='818a152a-d3c3-49ca-80ee-df7d91421b8e' ReferencedAs='m' Operator='='>"
                + "<Property Name='Value' Value='" + refKey + "'/></Constraint></Query>";
            SearchUtility search = new SearchUtility();
            // An empty dictionary is passed as the second argument, and the call must still report
            // success.
            Assert.True(search.SetQuery(query, new Dictionary<string, string>()));

            // The native query as the search will send it.
            object native = typeof(SearchUtility).GetField("mQuery", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(search);
            StringWriter text = new StringWriter();
            // The built query is serialized with the proxy's own XmlSerializer so that it can be
            // inspected as XML.
            new XmlSerializer(typeof(CCServerProxies.Content.ContentQuery)).Serialize(text, native);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            // In the serialized form the root is Query and the constraint element is lower case.
            XmlElement constraint = (XmlElement)doc.SelectSingleNode("/Query/constraint");
            Assert.Equal(alias, constraint.GetAttribute("propertyAlias"));
            Assert.Equal(intName == null ? refKey : Convert.ToBase64String(Encoding.Unicode.GetBytes(intName)), constraint.SelectSingleNode("value").InnerText);
        }
    }
}
