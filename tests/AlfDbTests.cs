/*
 * Tests for the AlfDB readers: each table loader turns a binary table file written by
 * AlfTableWriter into an XML document without its deleted rows, a compressed data file serves
 * entries by name, Translations builds string tables per language, Stringtable fills placeholders,
 * and Database finds its folder through the host's registry key and serves the catalog and support
 * files under it. Every file is written into a fresh temporary folder per test, and that folder is
 * deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Connectivity.Library.Common.AlfDB;
using Microsoft.Win32;
using Xunit;
using static Connectivity.Library.Common.Tests.AlfTableWriter;

namespace Connectivity.Library.Common.Tests
{
    public class AlfDbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the Guid gives every test its own folder
        /// and parallel runs cannot share files.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alfdb" + Guid.NewGuid())).FullName;

        /// <summary>
        /// Runs after each test and deletes the folder recursively, removing every file that test
        /// wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(m_dir, true);

        /// <summary>Per loader: the columns of a row and the XML of its record.</summary>
        private static readonly Dictionary<string, (Func<AlfTableLoader2> loader, object[] cols, string xml)> Tables = new()
        {
            ["attribute"] = (() => new AttributeTable(1252), new object[] { 7, "Length", "12" },
                "><partId>7</partId><name>Length</name><value>12</value>"),
            ["legacy"] = (() => new LegacyTable(1252), new object[] { "Std/Bolts", 7 },
                "><branch>Std/Bolts</branch><idPart>7</idPart>"),
            ["part"] = (() => new PartTable(1252), new object[] { "S", "I", "Bolt", "R", "L", "1;2", 9, 5, "M8", "A", 3, "T", "O", "M" },
                "><standard>S</standard><partInfo>I</partInfo><desc>Bolt</desc><recipe>R</recipe><slide>L</slide><categoryIds>1;2</categoryIds>" +
                "<tableKey>9</tableKey><flags>5</flags><isMetric>True</isMetric><isFeature>False</isFeature><isUserPart>True</isUserPart>" +
                "<designation>M8</designation><revisionLabel>A</revisionLabel><version>3</version><type>T</type><standardsOrg>O</standardsOrg><customManuf>M</customManuf>"),
            ["delta"] = (() => new DeltaTable(1252), new object[] { 7, Blob(new object[] { 1, (byte)8, 3, 4, "[Bolt]" }, new object[] { 2, (byte)22, 3, 5, 12 }) },
                " deltaSourceIdx=\"7\"><delta arrayRecordId=\"1\" dataType=\"8\" recordId=\"3\" entryId=\"4\" value=\"[Bolt]\"></delta>" +
                "<delta arrayRecordId=\"2\" dataType=\"22\" recordId=\"3\" entryId=\"5\" value=\"12\"></delta>"),
            ["deltatext"] = (() => new DeltaTextTable(1252), new object[] { "T1.xml", Blob(new object[] { 1, 2, 3, "8.8" }) },
                " fileName=\"T1.xml\"><delta arrayRecordId=\"1\" rowId=\"2\" colId=\"3\" value=\"8.8\"></delta>"),
            ["material"] = (() => new MaterialTable(1252), new object[] { "Steel", "STL", "Stahl" },
                "><name>Steel</name><refKey>STL</refKey><translation>Stahl</translation>"),
            ["recipe"] = (() => new RecipeTable(1252), new object[] { "Hole", Blob(new object[] { 1, "Thread", "THR", "Gewinde", 0xC0, 2 }),
                    Blob(new object[] { 1, "Axis", "AX", "Achse" }), Blob(new object[] { 1, 4, 1 }) },
                "><name>hole</name><features><feature recordId=\"1\" name=\"Thread\" refKey=\"THR\" translation=\"Gewinde\" flags=\"192\" featureType=\"2\" isSimple=\"True\" hasThread=\"True\"></feature></features>" +
                "<imates><imate recordId=\"1\" name=\"Axis\" refKey=\"AX\" translation=\"Achse\"></imate></imates>" +
                "<material-index><materialLink recordId=\"1\" idMaterial=\"4\" flags=\"1\" usedByPart=\"True\"></materialLink></material-index>"),
            ["tabledef"] = (() => new TableDefTable(1252), new object[] { "vt", "c", "x", 5, 6, "cc", Blob(new object[] { 1, "L", "Length", "mm", "", "P", 141, "F" }) },
                "><valueTable>vt</valueTable><connect>c</connect><exclude>x</exclude><importTableKey>5</importTableKey><partTableKey>6</partTableKey><controlColumns>cc</controlColumns>" +
                "<cols><col recordId=\"1\" name=\"L\" desc=\"Length\" unit=\"mm\" formula=\"\" propertyName=\"P\" flags=\"141\" type=\"5\" classType=\"1\" isFormula=\"False\" isInTable=\"True\" " +
                "isControlFeature=\"False\" isVisible=\"False\" isGeometryParam=\"False\" controlledFeatureProperty=\"F\"></col></cols>"),
            ["translation"] = (() => new TranslationTable(1252), new object[] { "Bolt", 9 }, "><value>Bolt</value>"),
        };

        /// <summary>Writes the table's row twice: deleted as row 1, live as row 2.</summary>
        private static void WriteTable(string path, string table)
        {
            // The Database test writes into Catalogs/C1 and support, which do not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Both rows carry identical columns, so only flags 1 on row 1 can make the loader drop
            // it.
            Write(path, (1, 1, Tables[table].cols), (2, 0, Tables[table].cols));
        }

        private static void AssertTable(string table, XmlDocument doc)
        {
            // The writer puts version 1, the row count and the highest rid in the header. For
            // WriteTable that gives "1 2 2": the deleted row still counts towards recordCount.
            Assert.Equal("1 2 2", string.Join(" ", new[] { "version", "recordCount", "lastIndex" }.Select(doc.DocumentElement.GetAttribute)));
            // Only rid 2 with flags 0 survives. Each fragment in Tables continues right after the
            // flags attribute, so a plain record starts with ">" and a record with attributes of
            // its own (delta, deltatext) starts with a space.
            Assert.Equal("<record rid=\"2\" flags=\"0\"" + Tables[table].xml + "</record>", doc.DocumentElement.InnerXml);
        }

        /// <summary>
        /// One case per key of Tables; a loader added there also needs a line here.
        /// </summary>
        [Theory]
        [InlineData("attribute")]
        [InlineData("legacy")]
        [InlineData("part")]
        [InlineData("delta")]
        [InlineData("deltatext")]
        [InlineData("material")]
        [InlineData("recipe")]
        [InlineData("tabledef")]
        [InlineData("translation")]
        public void LoaderTurnsTableFileIntoXmlWithoutDeletedRows(string table)
        {
            string path = Path.Combine(m_dir, table + ".alfdb");
            WriteTable(path, table);
            // The loader is built fresh and reads the whole file path itself; the resulting
            // XmlDocument is checked directly.
            AssertTable(table, Tables[table].loader().Load(path));
        }

        [Fact]
        public void CompressedDataFileReturnsEntryByNameInAnyCase()
        {
            string path = Path.Combine(m_dir, "table.alfcf");
            // The size given is the uncompressed size; the stored size is taken from the data
            // length, so Nut.xml gets sizes 20 and 2.
            WriteData(path, ("Bolt.xml", 10, 0x1234, new byte[] { 1, 2, 3 }), ("Nut.xml", 20, 0x5678, new byte[] { 4, 5 }));
            var cdf = new CompressedDataFile(path);

            // The stored name is Nut.xml, so an upper-case lookup only succeeds if matching
            // ignores case.
            CompressedData data = cdf["NUT.XML"];
            Assert.Equal(2, cdf.Count);
            Assert.Equal(new byte[] { 4, 5 }, data.m_compData);
            // Checksum, stored size and uncompressed size come back as written. The stored size is
            // 2, the length of { 4, 5 }, not the declared 20.
            Assert.Equal((0x5678, 2, 20), (data.m_intCRC, data.m_intCompSize, data.m_intUncompSize));
        }

        [Fact]
        public void TranslationsBuildAStringTablePerLanguageInItsCodePageAndFromDeltaFiles()
        {
            // Each language suffix is paired with the code page its file is written in. Most of
            // these texts cannot be encoded in 1252, so a result only matches if the loader
            // decodes with the page for that suffix.
            var texts = new Dictionary<string, (int cp, string text)>
            {
                ["jpn"] = (932, "ボルト"), ["chs"] = (936, "螺栓"), ["kor"] = (949, "볼트"), ["cht"] = (950, "螺絲"),
                ["csy"] = (1250, "Šroub"), ["rus"] = (1251, "Болт"), ["deu"] = (1252, "Flügelmutter"),
            };
            // Each language file holds a single live row, rid 2, whose only column is the text's
            // bytes in that code page.
            foreach (var t in texts)
                Write(Path.Combine(m_dir, "translation." + t.Key + ".alfdb"), (2, 0, new object[] { Encoding.GetEncoding(t.Value.cp).GetBytes(t.Value.text) }));
            // Rows rid 1 and 2 carry source indexes 7 and 8 with values "[Bolt]" and "[]"; the
            // results at 527 are keyed by 7 and 8, not by rid, and lose their brackets.
            Write(Path.Combine(m_dir, "translation.enu_delta.alfdb"),
                (1, 0, new object[] { 7, Blob(new object[] { 0, (byte)8, 0, 0, "[Bolt]" }) }),
                (2, 0, new object[] { 8, Blob(new object[] { 0, (byte)8, 0, 0, "[]" }) }));

            // Without the second argument the result holds exactly the seven languages, so the
            // enu_delta file is left out.
            var languages = new Translations(m_dir).Languages;
            Assert.Equal(texts.Keys.OrderBy(k => k), languages.Keys.Cast<string>().OrderBy(k => k));
            foreach (var t in texts)
                Assert.Equal(t.Value.text, ((Stringtable)languages[t.Key])[2]);

            // Passing true loads the delta file under its own name, enu_delta.
            var delta = (Stringtable)new Translations(m_dir, true).Languages["enu_delta"];
            Assert.Equal(("Bolt", "", 2), ((string)delta[7], (string)delta[8], delta.Count));
        }

        [Fact]
        public void StringtableEvaluateFillsNumberedPlaceholders()
        {
            var table = new Stringtable { [12] = "Length", [3] = "mm" };
            // %12% and %3% are replaced from the table; the trailing "5%" has no closing percent
            // sign and stays as it is.
            Assert.Equal("Length [mm] 5%", table.Evaluate("%12% [%3%] 5%"));
        }

        /// <summary>
        /// Database() with no arguments reads RegistryVersion under Current Version, then the
        /// Database value under that version's Content\Servers\local key.
        /// </summary>
        [Fact]
        public void DatabaseFoundThroughTheHostsRegistryKeyServesItsFiles()
        {
            // The key the host writes; the test sets its own version and puts back what was there.
            const string Base = @"SOFTWARE\Autodesk\Inventor\", Ver = "AlfDbTests", Current = Base + "Current Version";
            // Records whether Current Version existed, so the cleanup removes that key only if
            // this test created it.
            bool existed = Registry.CurrentUser.OpenSubKey(Current) != null;
            Database db;
            using (RegistryKey current = Registry.CurrentUser.CreateSubKey(Current))
            {
                // Keeps the user's existing RegistryVersion so that it can be restored afterwards.
                object old = current.GetValue("RegistryVersion");
                current.SetValue("RegistryVersion", Ver);
                using (RegistryKey local = Registry.CurrentUser.CreateSubKey(Base + Ver + @"\Content\Servers\local"))
                    local.SetValue("Database", m_dir);
                // The constructor runs inside try so the registry is put back even if it throws.
                try { db = new Database(); }
                finally
                {
                    if (old != null) current.SetValue("RegistryVersion", old); else current.DeleteValue("RegistryVersion");
                    Registry.CurrentUser.DeleteSubKeyTree(Base + Ver);
                    if (!existed) Registry.CurrentUser.DeleteSubKey(Current);
                }
            }
            // The location comes from the registry value written above.
            Assert.Equal(m_dir, db.Location);

            // Every file is written after the Database was built, so the assertions below rely on
            // it reading them when its properties are accessed.
            File.WriteAllText(Path.Combine(m_dir, "browse.xml"), "<browse id=\"b\"/>");
            // C2 is listed but gets no folder, which is why its PartDeltaXml is null at 579.
            File.WriteAllText(Path.Combine(m_dir, "libraryinfo.xml"), "<serverinfo><catalogs><catalog name=\"C1\"/><catalog name=\"C2\"/></catalogs></serverinfo>");
            string cat = Path.Combine(m_dir, "Catalogs", "C1"), support = Path.Combine(m_dir, "support");
            // The first eleven entries are in the same order as the served array at 580, which the
            // loop at 582 relies on. The translation file is last and is checked at 585 instead.
            var files = new (string dir, string file, string table)[]
            {
                (cat, "attribute.alfdb", "attribute"), (cat, "legacy.alfdb", "legacy"), (cat, "part.alfdb", "part"), (cat, "part_delta.alfdb", "delta"),
                (cat, "tabledef.alfdb", "tabledef"), (cat, "tableDef_delta.alfdb", "delta"), (cat, "table_delta.alfdb", "deltatext"),
                (support, "materials.alfdb", "material"), (support, "materials_delta.alfdb", "delta"), (support, "recipes.alfdb", "recipe"),
                (support, "recipes_delta.alfdb", "delta"), (support, "translation.enu.alfdb", "translation"),
            };
            foreach (var f in files)
                WriteTable(Path.Combine(f.dir, f.file), f.table);
            // Each compressed file holds one entry with a single distinct byte, so the
            // concatenation at 584 shows which file served which lookup.
            WriteData(Path.Combine(cat, "table.alfcf"), ("T1.xml", 1, 0, new byte[] { 1 }));
            WriteData(Path.Combine(support, "images.alfcf"), ("Bolt.bmp", 1, 0, new byte[] { 2 }));
            WriteData(Path.Combine(support, "recipes.alfcf"), ("hole.xml", 1, 0, new byte[] { 3 }));

            Assert.Equal("b", db.BrowseXml.DocumentElement.GetAttribute("id"));
            var catalog = (Catalog)db.Catalogs["C1"];
            Assert.Equal(2, db.Catalogs.Count);
            Assert.Null(((Catalog)db.Catalogs["C2"]).PartDeltaXml);
            var served = new[] { catalog.AttributeXml, catalog.LegacyXml, catalog.PartXml, catalog.PartDeltaXml, catalog.TableDefXml, catalog.TableDefDeltaXml,
                catalog.TableDataDeltaXml, db.MaterialsXml, db.MaterialsDeltaXml, db.RecipesXml, db.RecipesDeltaXml };
            for (int i = 0; i < served.Length; i++)
                AssertTable(files[i].table, served[i]);
            // Each lookup uses a different letter case from the stored name: T1.xml, Bolt.bmp and
            // hole.xml.
            Assert.Equal(new byte[] { 1, 2, 3 }, new[] { catalog.TableData["t1.XML"], db.ImageData["bolt.bmp"], db.RecipeData["Hole.xml"] }.SelectMany(d => d.m_compData));
            // WriteTable gives the translation row rid 2, so "Bolt" appears under key 2 of the enu
            // table.
            Assert.Equal("Bolt", ((Stringtable)db.Trans.Languages["enu"])[2]);
        }
    }
}
