/*
 * Tests DeltaPublisher by building family tables as DataSets whose settings live in extended
 * properties, turning them into library XML with GenerateXmlFromDataSet, and comparing one-line
 * text dumps of what comes back. Family builds a table, Xml converts it, and Dump flattens table
 * settings, column settings and cells into a single string, so one Assert.Equal covers a whole
 * table. Delta runs generateDeltaTableXml between two tables and reads the result back as a
 * DataSet, for GenerateConflict. The package tests build a one-object package through
 * FamilyPackage and FamilyType, then call UpdatePacket, the derivation helpers, resource-delta
 * correction and the dump-to-disk methods on it. The dump test works in a fresh temp directory
 * that its finally block removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.ContentCenter.Objects.ContentPackage;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class DeltaPublisherTests
    {
        /// <summary>
        /// Packets are added and looked up under the same schema URI that Package exposes, so these
        /// tests and DeltaPublisher agree on the namespace.
        /// </summary>
        static readonly string NS = Package.LIBRARY_SCHEMA_URI;

        // A family table as the library stores it: a "TableData" table with an RID column, its settings kept as
        // extended properties. Columns are "name" or "name:key=value,key=value"; rows are cells, "-" for empty.
        static DataTable Family(string controlColumns, string columns, params string[] rows)
        {
            // The table is created inside a DataSet because Xml passes table.DataSet to
            // GenerateXmlFromDataSet; a table with no DataSet would hand it null.
            var table = new DataSet("FamilyTable").Tables.Add("TableData");
            table.ExtendedProperties["controlColumns"] = controlColumns;
            // Example: "A:dataType=double,formula={B}" splits on ':' into "A" and
            // "dataType=double,formula={B}"; the first part names the column and the rest splits
            // on ',' into key=value pairs. A value holding ':' or ',' would be cut apart.
            foreach (string[] spec in columns.Split(' ').Select(c => c.Split(':')))
            {
                DataColumn column = table.Columns.Add(spec[0]);
                foreach (string prop in spec.Skip(1).SelectMany(p => p.Split(',')))
                    column.ExtendedProperties[prop.Split('=')[0]] = prop.Split('=')[1];
            }
            foreach (string row in rows)
                table.Rows.Add(row.Split(' ').Select(v => v == "-" ? null : v).ToArray());
            return table;
        }

        static XmlDocument Xml(DataTable table) => DeltaPublisher.GenerateXmlFromDataSet(table.DataSet);

        // Table settings, columns with their settings, then rows (in order, or by RID); empty cells show as "-".
        static string Dump(DataTable t, bool byRid = false)
        {
            // Keys are sorted so a dump does not depend on the order in which properties were set;
            // e.g. "dataType=double,formula={B}".
            Func<PropertyCollection, string> props = p => string.Join(",", p.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + p[k]));
            IEnumerable<DataRow> rows = t.Rows.Cast<DataRow>();
            // Layout is table settings, '|', columns as name(settings) joined by spaces, '|', then
            // rows as comma-joined cells with "-" for DBNull. Example: "controlColumns=A|RID()
            // A(dataType=double)|o1,1 o2,2".
            return props(t.ExtendedProperties) + "|"
                + string.Join(" ", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "(" + props(c.ExtendedProperties) + ")")) + "|"
                + string.Join(" ", (byRid ? rows.OrderBy(r => r["RID"]) : rows).Select(r => string.Join(",", r.ItemArray.Select(v => v is DBNull ? "-" : v))));
        }

        /// <summary>
        /// An XML document is dumped after being read back through GenerateDeltaDataSet, so the
        /// dump shows the table as the library parses it.
        /// </summary>
        static string Dump(XmlDocument xml) => Dump(DeltaPublisher.GenerateDeltaDataSet(xml).Tables["TableData"]);

        static DataSet Delta(DataTable from, DataTable to)
        {
            XmlDocument a = Xml(from), b = Xml(to);
            bool changed = false;
            // The changed flag is needed only because the method takes it by ref; its value is
            // ignored here.
            return DeltaPublisher.GenerateDeltaDataSet(DeltaPublisher.generateDeltaTableXml(ref a, ref b, ref changed));
        }

        // A family package as the library builds one: one object with a "Family" type in the library schema.
        internal static Package FamilyPackage(Guid revision)
        {
            var package = new Package();
            PackageObject obj = package.AddObject();
            // This object id is what aspects.xml reports as its ID in the dump test.
            obj.ObjectID = "fam-1";
            PackageObjectType type = obj.AddObjectType();
            type.TypeName = "Family";
            type.TypeNamespace = Package.LIBRARY_SCHEMA_URI;
            type.TypeRevision = revision;
            return package;
        }

        internal static PackageObjectType FamilyType(Package package) => package.Objects[0].ObjectTypes[0];

        [Fact]
        public void DeltaTableMergesForwardAndBackwardBetweenTwoFamilyTables()
        {
            // The two tables differ in every way the delta must carry: D exists only in the parent
            // and C only in the update, A gains a formula, controlColumns grows to "A;C", r2
            // changes A and empties B, r3 is dropped and r4 is added.
            DataTable parent = Family("A", "RID A:dataType=double B:dataType=string D:dataType=double", "r1 1 x 5", "r2 2 y 6", "r3 3 z 7");
            DataTable updated = Family("A;C", "RID A:dataType=double,formula={B} B:dataType=string C:dataType=double", "r1 1 x 10", "r2 20 - 11", "r4 4 w 12");
            XmlDocument parentXml = Xml(parent), updatedXml = Xml(updated);
            string parentDump = Dump(parentXml), updatedDump = Dump(updatedXml);

            bool changed = false;
            // Both documents are passed by ref; the returned delta describes parent to updated,
            // and changed reports whether they differ.
            XmlDocument delta = DeltaPublisher.generateDeltaTableXml(ref parentXml, ref updatedXml, ref changed);
            Assert.True(changed);
            var columns = new List<string>();
            // r4 is listed as in use so the forward merge keeps the new row; with it the result
            // matches the updated table exactly.
            var rows = new List<string> { "r4" };
            Assert.Equal(updatedDump, Dump(DeltaPublisher.mergeDeltaTableXml(parentXml, delta, "Forward", ref columns, ref rows)));
            // The backward step clears A's formula, which comes back as an empty one.
            Assert.Equal(parentDump.Replace("A(dataType=double)", "A(dataType=double,formula=)"),
                Dump(DeltaPublisher.mergeDeltaTableXml(updatedXml, delta, "backward", ref columns, ref rows)));

            // Forward, a column or row still in use is kept, and a new row not in use is left out.
            columns = new List<string> { "D" };
            rows = new List<string> { "r3" };
            // With D and r3 listed, the forward merge keeps the dropped column and row. r3 then
            // ends with "-" because it has no value in the new column C, which follows D.
            string kept = Dump(DeltaPublisher.mergeDeltaTableXml(parentXml, delta, "forward", ref columns, ref rows));
            Assert.Contains(" D(dataType=double) ", kept);
            Assert.EndsWith(" r3,3,z,7,-", kept);
            // r4 is left out because it is not in the rows list.
            Assert.DoesNotContain("r4", kept);

            XmlDocument same = Xml(parent), copy = Xml(parent);
            // changed is still true from the first call, so this shows the method assigns false
            // rather than only ever setting it.
            DeltaPublisher.generateDeltaTableXml(ref same, ref copy, ref changed);
            Assert.False(changed);
        }

        [Fact]
        public void ResortDataRowsPutsTheRowsInUseFirstInTheirListedOrder()
        {
            XmlDocument xml = Xml(Family("A", "RID A", "r1 1", "r2 2", "r3 3", "r4 4"));
            // r9 is not in the table and is passed over.
            var rows = new List<string> { "r3", "r9", "r1" };
            DeltaPublisher.ResortDataRows(ref xml, ref rows);
            // Listed rows come first in list order (r3, then r1), and the rest keep their original
            // order (r2, r4).
            Assert.EndsWith("|r3,3 r1,1 r2,2 r4,4", Dump(xml));
        }

        [Fact]
        public void GenerateConflictMapsEachNewRowToTheOtherSidesNewValueColumns()
        {
            // Each side's new rows are empty in the other side's new value columns (not text, formula or merge columns).
            DataTable parent = Family("A", "RID A:dataType=double", "r1 1");
            // mine adds X, S and SPLIT plus row r5; theirs adds Y, a formula column F and row r6.
            // Only X and Y count as new value columns.
            DataTable mine = Family("A", "RID A:dataType=double X:dataType=double S:dataType=string SPLIT:dataType=double", "r1 1", "r5 5");
            DataTable theirs = Family("A", "RID A:dataType=double Y:dataType=double F:dataType=double,formula={A}", "r1 1", "r6 6");

            var emptyCells = new Hashtable();
            // GenerateConflict returns true and fills emptyCells keyed by RID, each entry an
            // ArrayList of column names. r5 comes from mine and has no Y; r6 comes from theirs and
            // has no X.
            Assert.True(DeltaPublisher.GenerateConflict(Delta(parent, mine), Delta(parent, theirs), ref emptyCells));
            Assert.Equal(new[] { "r5", "r6" }, emptyCells.Keys.Cast<string>().OrderBy(k => k));
            Assert.Equal(new object[] { "Y" }, ((ArrayList)emptyCells["r5"]).ToArray());
            Assert.Equal(new object[] { "X" }, ((ArrayList)emptyCells["r6"]).ToArray());
        }

        [Fact]
        public void MergedFamilySplitsIntoItsFamiliesAndKnitsBack()
        {
            // Each row records its source family and its row id there in the PreMergeFamilyIdR10
            // and PreMergeRowIdR10 columns. g4 has empty strings in both, so it belongs to no
            // family.
            DataTable merged = Family("A", "RID A:dataType=double PreMergeFamilyIdR10:k=f PreMergeRowIdR10:k=r", "g1 1 F1 o1", "g2 2 F1 o2", "g3 3 F2 o1", "g4 4  ");
            Hashtable families = new Hashtable(), familyIdColumn = new Hashtable(), rowIdColumn = new Hashtable(), newRows = new Hashtable();

            // The four hashtables are filled by ref and handed back unchanged to
            // GenerateMergedFamily. Each family becomes a table named by its id, with rows under
            // their old row ids and without the two tracking columns.
            DataSet merging = DeltaPublisher.GenerateMergingFamily(merged.DataSet, ref families, ref familyIdColumn, ref rowIdColumn, ref newRows);
            Assert.Equal("controlColumns=A|RID() A(dataType=double)|o1,1 o2,2", Dump(merging.Tables["F1"], true));
            // Only g4, which has no family id, is kept aside as a new row.
            Assert.Equal(new[] { "g4" }, newRows.Keys.Cast<string>());

            // A row added to a family since is knitted in under a new RID.
            merging.Tables["F2"].Rows.Add("o2", "5");
            DataTable back = DeltaPublisher.GenerateMergedFamily(merging, families, familyIdColumn, rowIdColumn, newRows).Tables["TableData"];
            DataRow added = back.Select("PreMergeFamilyIdR10 = 'F2' AND PreMergeRowIdR10 = 'o2' AND A = '5'").Single();
            // The knitted-in row gets a GUID for its RID instead of one of the g ids.
            Assert.True(Guid.TryParse((string)added["RID"], out _));
            back.Rows.Remove(added);
            // Once the new row is removed, the result matches the original merged table, including
            // RIDs, tracking values and column settings.
            Assert.Equal(Dump(merged, true), Dump(back, true));
        }

        [Fact]
        public void CorrectFamilyTableRangeFormatGivesColourRangesFourValues()
        {
            XmlDocument xml = Xml(Family("", "RID C1:classType=1,formula=[1;2] C2:classType=1,formula=[1;2;3;4;5] C3:classType=2,formula=[1;2]"));
            DeltaPublisher.CorrectFamilyTableRangeFormat(ref xml);
            // Only classType=1 formulas are normalised to four ';'-separated values: two values
            // are padded with empty ones and five are cut to four. C3 stays as it was.
            Assert.Contains("C1(classType=1,formula=[1;2;;]) C2(classType=1,formula=[1;2;3;4]) C3(classType=2,formula=[1;2])", Dump(xml));
        }

        [Fact]
        public void CorrectFamilyFormulaPointsLengthFormulasAtBLOnlyInRealFamilyTables()
        {
            XmlDocument real = Xml(Family("", "RID B_L L:formula={G_L}*2+{NLG}"));
            XmlDocument other = Xml(Family("", "RID L:formula={G_L}"));
            DeltaPublisher.CorrectFamilyFormula(ref real);
            DeltaPublisher.CorrectFamilyFormula(ref other);
            // Because B_L exists, both {G_L} and {NLG} are rewritten to {B_L}; the table without
            // B_L keeps its formula.
            Assert.Contains("L(formula={B_L}*2+{B_L})", Dump(real));
            Assert.Contains("L(formula={G_L})", Dump(other));
        }

        // These three fail when DeltaPublisher looks in another schema namespace than Package.
        [Fact]
        public void UpdatePacketReplacesOrAddsPacketsOfTheFamilyType()
        {
            Package package = FamilyPackage(Guid.NewGuid());
            // An existing FamilyTable packet with <Old/> lets the first call below show that a
            // replacement happens.
            FamilyType(package).AddPacket("FamilyTable", NS).Data.SetXMLString("<Old/>");
            var doc = new XmlDocument();
            doc.LoadXml("<New/>");

            // The calls cover the XmlDocument, XML-string and bytes-with-format overloads. The
            // second Template call has the same index as the first, so it replaces it and the
            // count stays at three.
            DeltaPublisher.UpdatePacket(ref package, "FamilyTable", null, doc);
            DeltaPublisher.UpdatePacket(ref package, "FamilyStrings", "en-US", "<S/>");
            DeltaPublisher.UpdatePacket(ref package, "Template", "part.ipt", new byte[] { 1 }, "BIN");
            DeltaPublisher.UpdatePacket(ref package, "Template", "part.ipt", new byte[] { 2, 3 }, "IPT");

            PackageObjectType type = FamilyType(package);
            Assert.Equal(3, type.Packets.Length);
            Assert.Equal("New", type.GetPacket("FamilyTable", NS).Data.GetDataXML().DocumentElement.Name);
            PackagePacketData strings = type.GetPacket("FamilyStrings", NS, "en-US").Data;
            // A packet stored from an XML string is given the "XML" format.
            Assert.Equal(new[] { "XML", "S" }, new[] { strings.Format, strings.GetDataXML().DocumentElement.Name });
            PackagePacketData template = type.GetPacket("Template", NS, "part.ipt").Data;
            // The second Template call's bytes and format won.
            Assert.Equal(new byte[] { 2, 3 }, template.GetDataUncompressedBytes());
            Assert.Equal("IPT", template.Format);
        }

        [Fact]
        public void DerivativeFamilyInfoCountsTheDerivationDepth()
        {
            Guid revision = Guid.NewGuid();
            Package package = FamilyPackage(revision);
            // With no DerivativeFamilyInfo packet the depth is 0.
            Assert.Equal(0, DeltaPublisher.getDerivationDepth(package));

            XmlDocument info = DeltaPublisher.generateDerivativeFamilyInfo("Lib", "srv", "lib-1", package);
            // SrcRevision is the family type's revision, and Depth is the current depth plus one.
            Assert.Equal("<DerivedFamilyInfo LibName=\"Lib\" LibServer=\"srv\" LibInternalName=\"lib-1\" SrcRevision=\"" + revision + "\" Depth=\"1\" />", info.OuterXml);
            DeltaPublisher.UpdatePacket(ref package, "DerivativeFamilyInfo", null, info);
            Assert.Equal(1, DeltaPublisher.getDerivationDepth(package));
            Assert.Equal("2", DeltaPublisher.generateDerivativeFamilyInfo("Lib", "srv", "lib-1", package).DocumentElement.GetAttribute("Depth"));

            // A Depth that is not a number reads as 0 rather than throwing.
            DeltaPublisher.UpdatePacket(ref package, "DerivativeFamilyInfo", null, "<DerivedFamilyInfo Depth=\"x\"/>");
            Assert.Equal(0, DeltaPublisher.getDerivationDepth(package));
        }

        [Fact]
        public void CorrectResourceDeltasGivesEveryLanguageEveryResourceDelta()
        {
            Package package = FamilyPackage(Guid.Empty);
            // Two CCDelta entries, each holding one resource and stored under index "i1".
            FamilyType(package).AddPacket("FamilyResDelta", NS, "i1").Data.SetXMLString(
                "<FamilyResDelta><CCDelta Index=\"en-US\"><Resource resid=\"r1\"/></CCDelta><CCDelta Index=\"de-DE\"><Resource resid=\"r2\"/></CCDelta></FamilyResDelta>");

            DeltaPublisher.CorrectResourceDeltasInUserPackage(ref package);

            XmlNodeList deltas = FamilyType(package).GetPacket("FamilyResDelta", NS, "i1").Data.GetDataXML().SelectNodes("/FamilyResDelta/CCDelta");
            // Both sides are sorted, so the order of the CCDelta elements does not matter, only
            // which languages are present.
            Assert.Equal(DeltaUtils.m_AllCCLanguages.OrderBy(l => l), deltas.Cast<XmlElement>().Select(d => d.GetAttribute("Index")).OrderBy(l => l));
            // Every language ends up with both resources, r1 and r2.
            Assert.All(deltas.Cast<XmlNode>(), d => Assert.Equal("r1 r2", string.Join(" ", d.SelectNodes("Resource/@resid").Cast<XmlNode>().Select(a => a.Value).OrderBy(r => r))));
        }

        [Fact]
        public void DumpPackageToPathWritesThePacketsThatAspectsXmlLists()
        {
            Package package = FamilyPackage(Guid.Empty);
            PackageObjectType type = FamilyType(package);
            type.AddPacket("FamilyTable", NS).Data.SetXMLString("<FT/>");
            type.AddPacket("FamilyStrings", NS, "TubeAndPipeX100StandardPart").Data.SetXMLString("<FS/>");
            type.AddPacket("ClientRevision", NS).Data.SetXMLString("<CR SourceFamilyRevision=\"s\" Rev=\"1\"/>");
            DeltaPublisher.UpdatePacket(ref package, "Template", "part.ipt", new byte[] { 9 }, "IPT");
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Ordinal sorting puts upper-case names before "aspects.xml" and "part.IPT".
            Func<string, string> files = d => string.Join(" ", Directory.GetFiles(Path.Combine(dir, d)).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            try
            {
                DeltaPublisher.DumpPackageToPath(package, Path.Combine(dir, "all"), true);
                // Packets are written as Name.XML. The FamilyStrings index
                // "TubeAndPipeX100StandardPart" gives FamilyStrings-TPDomain.XML, and the Template
                // packet is not in this dump.
                Assert.Equal("ClientRevision.XML FamilyStrings-TPDomain.XML FamilyTable.XML", files("all"));
                // FamilyTable.XML holds exactly the bytes of the packet's Data.Value.
                Assert.Equal(type.Packets[0].Data.Value, File.ReadAllBytes(Path.Combine(dir, "all", "FamilyTable.XML")));

                // As family source: only source aspects, named as aspects.xml lists them.
                DeltaPublisher.DumpPackageToPath(package, dir, false, true);
                // aspects.xml is written into the same directory and lists each aspect with the
                // file name its packet was dumped under.
                DeltaPublisher.CreateAspactsXML(package, dir, true);
                var aspects = new XmlDocument();
                aspects.Load(Path.Combine(dir, "aspects.xml"));
                Assert.Equal("fam-1", aspects.DocumentElement.GetAttribute("ID"));
                Assert.Equal("FamilyStrings:FamilyStrings-TPDomain.XML ClientRevision:ClientRevision.XML Template:part.IPT",
                    string.Join(" ", aspects.SelectNodes("/Package/aspect").Cast<XmlElement>().Select(a => a.GetAttribute("aspect") + ":" + a.GetAttribute("dataPacket"))));
                // FamilyTable is left out here, and the Template file takes its extension from the
                // packet format in upper case.
                Assert.Equal("ClientRevision.XML FamilyStrings-TPDomain.XML aspects.xml part.IPT", files(""));
                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(dir, "part.IPT")));
                // ClientRevision is written without its SourceFamilyRevision attribute.
                Assert.DoesNotContain("SourceFamilyRevision", File.ReadAllText(Path.Combine(dir, "ClientRevision.XML")));
            }
            finally
            {
                // The directory may not exist if the first dump failed before creating it.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
