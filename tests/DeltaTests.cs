/*
 * Tests delta generation and application by round trips. A server and a user Package carry the
 * same aspects with different content; delta packets are generated into the user's family type,
 * copied to the server with PopulateWithOtherFamilyAspects, and applied there, after which the
 * server's XML must equal the user's. Lower-level tests drive XMLDeltaGenerator directly:
 * SavedDelta generates a delta and saves it under a fresh <Delta> element, and RoundTrip loads
 * that delta into an applier built over the original document. The DeltaTester tests call its
 * private comparison by reflection, or run the regression pass from a temp current directory that
 * is restored in finally. Helpers at the end build packets from aspect/index/XML triples and the
 * XML those packets hold.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class DeltaTests
    {
        /// <summary>
        /// Every packet in these tests is added and looked up under this namespace.
        /// </summary>
        private const string NS = "http://www.autodesk.com/msd/plm/schema/library";
        private const string DisplayName = "05415f3d-3907-474b-a020-eb9d644f4cf3";
        private const string Description = "13903e3d-64b1-4950-80da-f627842ea37f";
        /// <summary>
        /// Two ParamTemplateValue nodes; the tests derive a changed version by replacing 1.26 with
        /// 1.5.
        /// </summary>
        private const string Strings = "<FamilyStrings><ParamTemplateValue CategoryParameter=\"65546\"><DataType>text</DataType></ParamTemplateValue>"
            + "<ParamTemplateValue TemplateParameterId=\"7\"><Term TermTemplateId=\"10113\"><Value>1.26</Value></Term></ParamTemplateValue></FamilyStrings>";

        [Fact]
        public void GenerateDeltasThenApplyDeltasGiveTheUserDataBack()
        {
            // server and user differ in row 2's Size (M8 vs M10), resource 2 renamed plus resource
            // 3 added, p2's value, an extra Category, and template parameter and resource 2.
            Package server = NewPackage("FamilyTable", null, Table("M8"),
                "FamilyResources", "en-US", "<FamilyResources><Resource resid=\"1\">Bolt</Resource><Resource resid=\"2\">Nut</Resource></FamilyResources>",
                "FamilyParameters", "Fasteners", "<FamilyParameters><Category>Bolts</Category>" + Param("p1", "1") + Param("p2", "2") + "</FamilyParameters>",
                "TemplateParameters", "1.ipt", "<TemplateParameters><Parameter TemplateParameterId=\"1\">d0</Parameter><Parameter TemplateParameterId=\"2\">d1</Parameter></TemplateParameters>",
                "TemplateResources", "1.ipt", "<TemplateResources><Resource resid=\"1\">Length</Resource><Resource resid=\"2\">Width</Resource></TemplateResources>");
            Package user = NewPackage("FamilyTable", null, Table("M10"),
                "FamilyResources", "en-US", "<FamilyResources><Resource resid=\"1\">Bolt</Resource><Resource resid=\"2\">Washer</Resource><Resource resid=\"3\">Pin</Resource></FamilyResources>",
                "FamilyParameters", "Fasteners", "<FamilyParameters><Category>Bolts</Category>" + Param("p1", "1") + Param("p2", "5") + "<Category>Screws</Category></FamilyParameters>",
                "TemplateParameters", "1.ipt", "<TemplateParameters><Parameter TemplateParameterId=\"1\">d0</Parameter><Parameter TemplateParameterId=\"2\">d2</Parameter></TemplateParameters>",
                "TemplateResources", "1.ipt", "<TemplateResources><Resource resid=\"1\">Length</Resource><Resource resid=\"2\">Height</Resource></TemplateResources>");
            PackageObjectType s = server.Objects[0].ObjectTypes[0], u = user.Objects[0].ObjectTypes[0];

            // GenerateDeltas writes the delta packets, at index "1", into the user package's
            // family type.
            Assert.True(DeltaUtils.GenerateDeltas(server, user));
            // the library generates no template deltas itself; built as GenerateDeltas builds the others
            new TemplateParametersDeltaGen(s, u).GenerateDeltasAndUpdatePackage();
            new TemplateResourceDeltaGen(s, u).GenerateDeltasAndUpdatePackage();
            Assert.NotNull(u.GetPacket("FamilyDeltaTable", NS, "1"));
            // The CCDelta takes its Index from the FamilyResources packet index "en-US".
            Assert.Equal("en-US", ((XmlElement)u.GetPacket("FamilyResDelta", NS, "1").Data.GetDataXML().SelectSingleNode("/FamilyResDelta/CCDelta")).GetAttribute("Index"));
            foreach (string deltaAspect in DeltaUtils.m_OldDeltaAspects)
            {
                // The arguments run from source to target, so the user's delta packets are copied
                // onto the server before the deltas are applied there.
                DeltaUtils.PopulateWithOtherFamilyAspects(u, deltaAspect, s);
            }
            foreach (string[] aspect in new[] { new[] { "FamilyResources", "en-US" }, new[] { "FamilyParameters", "Fasteners" }, new[] { "TemplateParameters", "1.ipt" }, new[] { "TemplateResources", "1.ipt" } })
            {
                // Applying each aspect's deltas to the server must reproduce the user's XML for
                // that aspect and index.
                Assert.True(DeltaUtils.ApplyDeltas(server, aspect[0]));
                Assert.Equal(Xml(user, aspect[0], aspect[1]), Xml(server, aspect[0], aspect[1]));
            }
        }

        [Fact]
        public void GenerateNewDeltasThenApplyDeltasGiveTheUserDataBack()
        {
            // user differs in p2, row r2's size, an added row r3, the display name term, and 1.26
            // changed to 1.5 in the strings.
            Package server = NewPackage("NewFamilyXML", null, NewFamily("2", "M8", "", "Bolt"), "FamilyStrings", "en-US", Strings);
            Package user = NewPackage("NewFamilyXML", null, NewFamily("3", "M10", "<Row RowId=\"r3\"><Cell ColumnId=\"c1\">M12</Cell></Row>", "Screw"),
                "FamilyStrings", "en-US", Strings.Replace("1.26", "1.5"));
            PackageObjectType s = server.Objects[0].ObjectTypes[0], u = user.Objects[0].ObjectTypes[0];

            Assert.True(DeltaUtils.GenerateNewDeltas(server, user));
            foreach (string deltaAspect in DeltaUtils.m_NewDeltaAspects)
            {
                // Each new-style delta aspect is written at index "1".
                Assert.NotNull(u.GetPacket(deltaAspect, NS, "1"));
                DeltaUtils.PopulateWithOtherFamilyAspects(u, deltaAspect, s);
            }
            Assert.True(DeltaUtils.ApplyDeltas(server, "NewFamilyXML"));
            Assert.True(DeltaUtils.ApplyDeltas(server, "FamilyStrings"));
            Assert.Equal(Xml(user, "NewFamilyXML", null), Xml(server, "NewFamilyXML", null));
            Assert.Equal(Xml(user, "FamilyStrings", "en-US"), Xml(server, "FamilyStrings", "en-US"));
        }

        [Fact]
        public void TableDeltasKeepEarlierDeltasAndClearDeltasRemovesThem()
        {
            // The server already holds a FamilyDeltaTable at index "1".
            Package server = NewPackage("FamilyTable", null, Table("M8"), "FamilyDeltaTable", "1", "<DeltaTable />");
            Package user = NewPackage("FamilyTable", null, Table("M10"));
            PackageObjectType s = server.Objects[0].ObjectTypes[0], u = user.Objects[0].ObjectTypes[0];

            // Comparing a type with itself finds no difference and returns false.
            Assert.False(DeltaUtils.GenerateTableDeltas(s, s));
            Assert.True(DeltaUtils.GenerateTableDeltas(s, u));
            // The user now holds the server's earlier delta as the same object at index "1", and
            // the new delta, which mentions M10, at index "2".
            Assert.Same(s.GetPacket("FamilyDeltaTable", NS, "1"), u.GetPacket("FamilyDeltaTable", NS, "1"));
            Assert.Contains("M10", u.GetPacket("FamilyDeltaTable", NS, "2").Data.GetXMLString());
            DeltaUtils.PopulateWithOtherFamilyAspects(s, "FamilyDeltaTable", u);
            // Copying from the server again adds nothing, because its only delta packet is already
            // present.
            Assert.Equal(2, u.GetPacketCount("FamilyDeltaTable", NS));
            PackageObjectType copy = NewPackage().Objects[0].ObjectTypes[0];
            // With the last argument true, the copy gets its own packet object holding the same
            // XML.
            DeltaUtils.PopulateWithOtherFamilyAspects(s, "FamilyDeltaTable", copy, true);
            Assert.NotSame(s.GetPacket("FamilyDeltaTable", NS), copy.GetPacket("FamilyDeltaTable", NS));
            Assert.Equal(s.GetPacket("FamilyDeltaTable", NS).Data.GetXMLString(), copy.GetPacket("FamilyDeltaTable", NS).Data.GetXMLString());

            // Only the listed delta aspects are removed; the FamilyTable packet stays.
            DeltaUtils.ClearDeltas(user, DeltaUtils.m_OldDeltaAspects);
            Assert.Equal(0, u.GetPacketCount("FamilyDeltaTable", NS));
            Assert.NotNull(u.GetPacket("FamilyTable", NS));
        }

        [Fact]
        public void XmlDeltaGeneratorAppliesSavedDeltasOfIdentifiedNodes()
        {
            // DisplayName's term and Description's Locked attribute change. The third node is
            // replaced by one with a different CategoryParameter and a Term, so the delta holds a
            // deletion and an addition.
            string original = "<C>" + Ptv(DisplayName, "", "<Term>Bolt</Term>") + Ptv(Description, " Locked=\"no\"", "")
                + Ptv("0c0a119c-1e12-4c84-803f-101930972f5e", "", "") + "</C>";
            string changed = "<C>" + Ptv(DisplayName, "", "<Term>Screw</Term>") + Ptv(Description, " Locked=\"yes\"", "")
                + Ptv("cd6c7a72-a28a-4e50-99a9-2c7f4e13e5ad", "", "<Term>ACME</Term>") + "</C>";
            RoundTrip(original, changed, "ParamTemplateValue", new XMLNodeParamTemplateValueIdentifier());
            // an element that loses all its children
            XMLNodeIdentifier byRowId = new XMLNodeIdentifier("RowId");
            // r1 loses its only child and r2 loses Len.
            RoundTrip("<R><Row RowId=\"r1\"><Size>M6</Size></Row><Row RowId=\"r2\"><Size>M8</Size><Len>30</Len></Row></R>",
                "<R><Row RowId=\"r1\"></Row><Row RowId=\"r2\"><Size>M8</Size></Row></R>", "Row", byRowId);
            byRowId.ClearMap(); // the generators work on clones of it, so it has built no map to clear
            // family strings nodes told apart by an attribute of a sub node
            RoundTrip("<S><P><Term TermTemplateId=\"1\">a</Term></P><P><Term TermTemplateId=\"2\">b</Term></P></S>",
                "<S><P><Term TermTemplateId=\"1\">a</Term></P><P><Term TermTemplateId=\"2\">c</Term></P></S>", "P", FamStrings("Term", "TermTemplateId"));
        }

        [Fact]
        public void XmlDeltaGeneratorPassesOverNodesItCannotMatch()
        {
            // a deleted element that lacks its identifier's sub node is saved as deleted all the same
            foreach (XMLNodeIdentifier id in new[] { new XMLNodeIdentifier("Ref", "Id"), FamStrings("Ref", "Id") })
            {
                XmlElement deleted = SavedDelta("<P><Parameter><Value>1</Value></Parameter></P>", "<P />", "Parameter", id);
                Assert.Equal("10", ((XmlElement)deleted.SelectSingleNode("Parameter")).GetAttribute("CCDeltaStatus"));
            }

            // family resources kept: the deltas below an element the target lacks are passed over
            ErrorCollection errors = new ErrorCollection();
            // Unlike the two-document generator, the applier is built from the target XML and
            // collects errors instead.
            XMLDeltaGenerator applier = new XMLDeltaGenerator("<R />", errors);
            applier.KeepFamilyResources = true;
            // The delta changes B under A, but the target <R /> has no A.
            applier.Load(SavedDelta("<R><A><B>1</B></A></R>", "<R><A><B>2</B></A></R>", "A", null));
            applier.ApplyDeltas();
            // The target comes out unchanged.
            Assert.Equal("<R />", applier.ChangedXml.OuterXml);
        }

        [Fact]
        public void DeltaTesterFindsChildNodesOnlyTheSecondDocumentHas()
        {
            // on a difference RunBaseTest shows a message box, so the comparison is called itself
            MethodInfo equal = typeof(DeltaTester).GetMethod("EqualXmlDocs", BindingFlags.NonPublic | BindingFlags.Instance);
            // The second document has an extra sibling B in one case and B nested under A in the
            // other; both must compare unequal.
            foreach (string second in new[] { "<R><A /><B /></R>", "<R><A><B /></A></R>" })
            {
                XmlDocument first = new XmlDocument(), other = new XmlDocument();
                first.LoadXml("<R><A /></R>");
                other.LoadXml(second);
                Assert.False((bool)equal.Invoke(new DeltaTester(), new object[] { first, other }));
            }
        }

        private static XMLNodeFamStringsIdentifier FamStrings(string subNode, string attribute)
        {
            // The identifier is configured from a NodeID element naming the sub node and the
            // attribute that tell nodes apart.
            XmlDocument nodeId = new XmlDocument();
            nodeId.LoadXml("<NodeID SubNodeName=\"" + subNode + "\" AttrName=\"" + attribute + "\" />");
            XMLNodeFamStringsIdentifier id = new XMLNodeFamStringsIdentifier();
            id.Load(nodeId.DocumentElement);
            return id;
        }

        /// <summary>
        /// Asserts that a difference was found, then saves the delta under a fresh Delta root and
        /// returns that root. id may be null, as in the family-resources case.
        /// </summary>
        private static XmlElement SavedDelta(string original, string changed, string nodeName, XMLNodeIdentifier id)
        {
            XMLDeltaGenerator generator = new XMLDeltaGenerator(original, changed);
            generator.AddNodeIdentifier(nodeName, id);
            Assert.True(generator.GenerateDelta());
            XmlDocument delta = new XmlDocument();
            delta.AppendChild(delta.CreateElement("Delta"));
            generator.Save(delta.DocumentElement);
            return delta.DocumentElement;
        }

        private static void RoundTrip(string original, string changed, string nodeName, XMLNodeIdentifier id)
        {
            // the node ids come back from the saved delta
            ErrorCollection errors = new ErrorCollection();
            // The applier starts from the original document, so applying the delta must produce
            // the changed one.
            XMLDeltaGenerator applier = new XMLDeltaGenerator(original, errors);
            applier.Load(SavedDelta(original, changed, nodeName, id));
            applier.ApplyDeltas();
            Assert.Equal(0, errors.ErrorCount);
            Assert.Equal(changed, applier.ChangedXml.OuterXml);
        }

        [Fact]
        public void RunBaseTestAppliesTheDeltasOfTheRegressionFiles()
        {
            // DeltaTester reads and writes under Q:\transcripts\regression\apps\ContentCenter\Delta\.
            // Under MONO_IOMAP=all, Mono opens such a file at <current dir>/Q:/transcripts/.../name,
            // while File.Exists looks for one entry named with the whole path in the current dir:
            // the files are laid out at both.
            const string Windows = "Q:\\transcripts\\regression\\apps\\ContentCenter\\Delta\\";
            // File names and contents alternate; the runs are judged by the applied files for
            // old_FamilyResources1 and FamilyStrings1 read below.
            string[] files = {
                "old_FamilyResources", "<FamilyResources><Resource resid=\"1\">Bolt</Resource><Resource resid=\"2\">Nut</Resource><Resource resid=\"3\">Ring</Resource></FamilyResources>",
                "old_FamilyResources1", "<FamilyResources><Resource resid=\"1\">Pin</Resource><Resource resid=\"3\">Ring</Resource><Resource resid=\"4\">Washer</Resource></FamilyResources>",
                "FamilyStrings", Strings, "FamilyStrings1", Strings.Replace("1.26", "1.5") };
            string cwd = Environment.CurrentDirectory;
            // A random temp directory becomes the current directory, so the relative paths below
            // resolve inside it.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, Windows.Replace('\\', '/')));
            Environment.CurrentDirectory = dir;
            try
            {
                for (int i = 0; i < files.Length; i += 2)
                {
                    // Forward-slash form of the path, relative to the current directory.
                    File.WriteAllText(Windows.Replace('\\', '/') + files[i] + ".xml", files[i + 1]);
                    File.WriteAllText("file", files[i + 1]);
                    // The same content is written under a plain name and then moved to a name made
                    // of the whole backslash path.
                    File.Move("file", Windows + files[i] + ".xml");
                }
                // on a difference DeltaTester shows a message box and waits: that counts as a failure
                Assert.True(Task.Run(() => new DeltaTest().RunBaseTest()).Wait(TimeSpan.FromSeconds(30)));
                XmlDocument applied = new XmlDocument();
                // The applied results must equal the second file of each pair.
                applied.Load(Windows + "old_FamilyResources1_FamilyResDelta_Apply.xml");
                Assert.Equal(files[3], applied.DocumentElement.OuterXml);
                applied.Load(Windows + "FamilyStrings1_FamilyStringsDelta_Apply.xml");
                Assert.Equal(files[7], applied.DocumentElement.OuterXml);
            }
            finally
            {
                // The current directory is restored before the temp directory is deleted, so later
                // tests do not run from a removed directory.
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Arguments come in triples of aspect, index and XML; the index may be null, and with no
        /// arguments the type has no packets.
        /// </summary>
        private static Package NewPackage(params string[] aspectIndexXml)
        {
            Package package = new Package();
            PackageObjectType type = package.AddObject().AddObjectType();
            type.TypeName = "Family";
            type.TypeNamespace = NS;
            for (int i = 0; i < aspectIndexXml.Length; i += 3)
            {
                type.AddPacket(aspectIndexXml[i], NS, aspectIndexXml[i + 1]).Data.SetXMLString(aspectIndexXml[i + 2]);
            }
            return package;
        }

        private static string Xml(Package package, string aspect, string index)
        {
            // OuterXml of the root element is compared, so an XML declaration makes no difference.
            return package.Objects[0].ObjectTypes[0].GetPacket(aspect, NS, index).Data.GetDataXML().DocumentElement.OuterXml;
        }

        private static string Table(string size)
        {
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add("TableData");
            table.ExtendedProperties["controlColumns"] = "RID";
            table.Columns.Add("RID");
            table.Columns.Add("Size");
            table.Rows.Add("1", "M6");
            table.Rows.Add("2", size);
            StringWriter writer = new StringWriter();
            // The schema is written inline with the data so that reading it back restores the
            // columns and not just the values.
            ds.WriteXml(writer, XmlWriteMode.WriteSchema);
            return writer.ToString();
        }

        private static string Param(string id, string value)
        {
            return "<Parameter><CategoryParameterRef CategoryParameter=\"" + id + "\" /><Value>" + value + "</Value></Parameter>";
        }

        /// <summary>
        /// attributes is inserted verbatim, so it has to begin with a space when it is not empty.
        /// </summary>
        private static string Ptv(string param, string attributes, string inner)
        {
            return "<ParamTemplateValue" + attributes + "><CategoryParameterRef CategoryParameter=\"" + param + "\" />" + inner + "</ParamTemplateValue>";
        }

        /// <summary>
        /// newRow is placed after r2, and the two ColumnToTemplate nodes carry TermTemplateIds 2
        /// and 1, with the display name in the second.
        /// </summary>
        private static string NewFamily(string p2, string size, string newRow, string displayName)
        {
            return "<FamilyData>" + Param("p1", "1") + Param("p2", p2)
                + "<FamilyTable><Columns><Column ColumnId=\"c1\">Size</Column></Columns><Rows><Row RowId=\"r1\"><Cell ColumnId=\"c1\">M6</Cell></Row>"
                + "<Row RowId=\"r2\"><Cell ColumnId=\"c1\">" + size + "</Cell></Row>" + newRow + "</Rows></FamilyTable>"
                + "<ColumnToTemplate>" + Ptv(Description, "", "<Term TermTemplateId=\"2\">Hex</Term>") + Ptv(DisplayName, "", "<Term TermTemplateId=\"1\">" + displayName + "</Term>") + "</ColumnToTemplate></FamilyData>";
        }
    }
}
