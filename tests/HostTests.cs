/*
 * Exercises the library's registry and preference helpers, its host wrapper and its query utility
 * against the shared test host. Each test instance points the host's content query handler at
 * Answer, which evaluates the query XML against the two rows in Library and builds the result XML,
 * so every host query here is answered from those rows. Occurrences and documents are assembled by
 * Part and Set from id-value pairs. Registry tests wrap their work in HostRegistry, which points
 * the host's current registry version at a private key and undoes that on disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Connectivity.Library.Common.ContentCenter.Objects;
using Inventor;
using Microsoft.Win32;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    /// <summary>The library's jobs on the host: preferences, registry, help, wrapper, occurrences and queries.</summary>
    public class HostTests
    {
        /// <summary>
        /// Internal names for the two property sets built by Part and by the location test.
        /// </summary>
        private const string CL = "{B9600981-DEE8-4547-8D7C-E525B3A1727A}", DT = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";
        /// <summary>
        /// Appears wrapped in braces inside pipe file names; the parsed member id comes back
        /// without the braces.
        /// </summary>
        private const string Guid1 = "0c1d2e3f-0000-4000-8000-000000000001";
        /// <summary>
        /// One host is shared by every test through TestHost, so values a test sets, such as the
        /// software version or the help manager, persist into later tests unless restored.
        /// </summary>
        private static readonly Inventor.Application App = TestHost.App;
        private readonly APIQueryUtil m_util = new APIQueryUtil();

        // The content the host's query answers from: one standard row, one row under the newer parameter ids.
        private static readonly Dictionary<string, string>[] Library =
        {
            Row("kLibraryObject", "lib1", "kFamilyObject", "F-A", "kFamilyMemberObject", "3#famA#row1",
                "d99d1e27-aa94-4de2-af4c-c348882a6f4f", "cat9", "e705e1f4-09cb-413e-91f9-551b4188271e", "Hex Bolt",
                "8e5e0294-fc51-4c8f-b3d7-003dc5ed94f6", "mem3", "cf1d0246-76d9-4b4a-8305-fa0409afb5c1", "famA",
                "016b6077-bfbe-49bd-92c9-d8d59c39c941", "M6x20",
                "E2CC04C6-09A4-4218-9B13-CC2651121187", "oldFam", "9345FE05-DA15-4943-BE2B-92536398CD61", "oldMem"),
            Row("kLibraryObject", "lib2", "kFamilyObject", "F-T", "kFamilyMemberObject", "M-T",
                "0DA51C36-8FD3-4028-86CC-0C9C9E96136A", "cat9", "1C0B589C-8BBE-4e1e-80CF-07C0DE42AC2A", "Hex Bolt",
                "A368EA03-DB8A-4d6e-962B-2AA46306B8F5", "mem3"),
        };

        public HostTests()
        {
            // Each new test instance reassigns the handler, so the throwing handler set in the
            // DoQuery test does not leak into other tests.
            App.ContentCenter.QueryHandler = Answer;
        }

        // RegistryUtils

        [Fact]
        public void LanguageOverrideIsKeptInThePreferences()
        {
            RegistryUtils.SetCCLanguageID("de-DE");
            Assert.Equal("de-DE", RegistryUtils.GetCCLanguageID());
            // The second set replaces the first, and GetInventorLanguageID returns the override
            // rather than the language of the host locale.
            RegistryUtils.SetCCLanguageID("fr-FR");
            Assert.Equal("fr-FR", RegistryUtils.GetInventorLanguageID());
        }

        [Fact]
        public void LanguageFallsBackToTheHostLocale()
        {
            // With an empty override the language comes from the host locale: 1031 gives de-DE.
            RegistryUtils.SetCCLanguageID("");
            App.Locale = 1031;
            Assert.Equal("de-DE", RegistryUtils.GetInventorLanguageID());
        }

        [Fact]
        public void ContentKeysLieUnderTheHostRegistryVersion()
        {
            // Content keys are placed under the version name that HostRegistry writes, here
            // HostTests.
            using (new HostRegistry())
            {
                Assert.EndsWith(@"\HostTests\System\Preferences\Vault", RegistryUtils.GetContentKeyHKCU().Name, StringComparison.OrdinalIgnoreCase);
                // HKCU2 finds nothing before the content key exists; after the HKCU3 call it
                // returns a key too, and a value written through HKCU2 must read back through
                // HKCU3.
                Assert.Null(RegistryUtils.GetContentKeyHKCU2());
                Assert.EndsWith(@"\HostTests\Content", RegistryUtils.GetContentKeyHKCU3(false).Name, StringComparison.OrdinalIgnoreCase);
                RegistryUtils.GetContentKeyHKCU2().SetValue("HostTestsValue", 7);
                Assert.Equal(7, RegistryUtils.GetContentKeyHKCU3(false).GetValue("HostTestsValue"));
            }
        }

        [Fact]
        public void SizeAndLocationAreStoredAndRestored()
        {
            using (new HostRegistry())
            {
                int w = 1, h = 2, x = 3, y = 4;
                // Nothing has been stored yet under the fresh version key, so the ref values must
                // come back exactly as passed.
                RegistryUtils.RestoreSizeLocation(ref w, ref h, ref x, ref y);
                Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { w, h, x, y });
                RegistryUtils.StoreSizeLocation(800, 600, 10, 20);
                // The second store overwrites the first, and the restore returns 640, 480, 5, 6.
                RegistryUtils.StoreSizeLocation(640, 480, 5, 6);
                RegistryUtils.RestoreSizeLocation(ref w, ref h, ref x, ref y);
                Assert.Equal(new[] { 640, 480, 5, 6 }, new[] { w, h, x, y });
            }
        }

        [Fact]
        public void ConfigureFormSizeIsKeptInThePreferences()
        {
            RegistryUtils.SetConfigureFormSize(new Size(500, 300));
            Assert.Equal(new Size(500, 300), RegistryUtils.GetConfigureFormSize());
            // A size with a zero dimension reads back as Size.Empty rather than 500 by 0.
            RegistryUtils.SetConfigureFormSize(new Size(500, 0));
            Assert.Equal(Size.Empty, RegistryUtils.GetConfigureFormSize());
        }

        [Fact]
        public void HelpTopicIsShownFromTheHelpFileOfTheHostVersion()
        {
            App.SoftwareVersion.Major = 29;
            App.SoftwareVersion.Minor = 1;
            // Version 29.1 yields ADMMain_29_1.chm, and the shown topic is recorded on the shared
            // help manager.
            Assert.Equal("ADMMain_29_1.chm", RegistryUtils.GetHelpFilePath());
            Assert.True(RegistryUtils.ShowHelpOfTheTopic("configure"));
            Assert.Equal(("ADMMain_29_1.chm", "configure"), (App.HelpManager.LastHelpFile, App.HelpManager.LastTopic));
            HelpManager help = App.HelpManager;
            // Without a help manager, showing a topic returns false; the manager is put back in
            // finally because other tests share it.
            App.HelpManager = null;
            try
            {
                Assert.False(RegistryUtils.ShowHelpOfTheTopic("other"));
            }
            finally
            {
                App.HelpManager = help;
            }
        }

        [Fact]
        public void InventorVersionIsTheNumberInTheDisplayVersion()
        {
            // Only the number before the build text is kept: 2025.1 (Build 123) gives 2025.1.
            App.SoftwareVersion.DisplayVersion = "2025.1 (Build 123)";
            Assert.Equal("2025.1", RegistryUtils.GetInventorVersion(InvAppWrapper.InventorVersion));
        }

        // InvAppWrapper

        [Fact]
        public void ActivateKeepsTheFirstHost()
        {
            // A second Activate with another host leaves the first, shared host in place.
            InvAppWrapper.Activate(new Inventor.Application());
            Assert.Same(App, InvAppWrapper.Application);
        }

        [Fact]
        public void WrapperReadsWhatTheHostSupplies()
        {
            App.GeneralOptions.TextAppearance = "DejaVu Sans";
            App.GeneralOptions.TextSize = 11;
            App.ContentCenterOptions.DataLocation = @"C:\CC\Data";
            App.ContentCenterOptions.CheckFamiliesUpdates = true;
            App.ContentCenter.Language = "ja-JP";
            App.MainFrameHWND = 4242;
            // OriginalFontName is the name as requested, so the check holds even if the font is
            // substituted on this machine; the font is disposed after reading.
            using (Font font = InvAppWrapper.CurrentFont)
            {
                Assert.Equal(("DejaVu Sans", 11f), (font.OriginalFontName, font.Size));
            }
            Assert.Equal(@"C:\CC\Data", InvAppWrapper.DCLocation);
            Assert.True(InvAppWrapper.CheckFamiliesUpdates);
            Assert.Equal("ja-JP", InvAppWrapper.CCLanguage);
            // The main frame handle 4242 is handed back as an IntPtr.
            Assert.Equal(new IntPtr(4242), new InvAppWrapper.InvAppMainFrameHandle().Handle);
        }

        // APIQueryUtil on occurrences

        [Theory]
        [InlineData(null, null, null, "", "False||||False|False|False|False")]
        [InlineData("Hex Bolt", "3#famA#row1", null, "", "True||famA|3#famA#row1|True|False|False|True")]
        [InlineData("Hex Bolt", "", null, "", "False||||True|False|False|True")]
        [InlineData("Hex Bolt (R10)", "<alf_moniker><QuickLink><LibraryId value='{lib1}'/><SublibraryId value='cat9'/><FamilyId value='famA'/><MemberId value='mem3'/></QuickLink></alf_moniker>", null, "", "True|cat9|famA|mem3|False|True|False|True")]
        [InlineData("Hex Bolt (R8)", "cat9@mem3", "Hex Bolt", "", "True|cat9|Hex Bolt|mem3|False|False|False|True")]
        [InlineData("Hex Bolt (R7.0)", "", "Hex Bolt", @"C:\p\a.cat9.famA.mem3.x.ipt", "True|cat9|Hex Bolt|mem3|False|False|False|True")]
        [InlineData("Pipe (Piping 7.0)", "", null, @"C:\p\pipe.{" + Guid1 + "}.ipt", "True|||" + Guid1 + "|False|False|True|True")]
        [InlineData("Pipe (Piping 7.0)", "", null, @"C:\p\pipe.x.ipt", "False|||x|False|False|True|True")]
        public void GetIDsAndStatusReadsTheOccurrenceProperties(string desc, string catalogNumber, string name, string file, string expected)
        {
            // refresh, moniker and tp start as true, so an expected False shows the call cleared
            // them.
            string cat = "", fam = "", mem = "";
            bool refresh = true, moniker = true, tp = true, std = false;
            PropertySet dt = null, cl = null, cc = null;
            bool ok = m_util.GetIDsAndStatus(Part(desc, catalogNumber, name, file), ref cat, ref fam, ref mem, ref refresh, ref moniker, ref tp, ref std, ref dt, ref cl, ref cc);
            // Fields read ok, catalog, family, member, refresh, moniker, tp, std. With no property
            // sets everything is empty and false. Catalog number 3#famA#row1 gives family famA and
            // the whole number as member, with refresh set. R8 with cat9@mem3 takes the family
            // from the name property, Hex Bolt. R7.0 takes cat9 and mem3 from the file name
            // a.cat9.famA.mem3.x.ipt. Piping takes the braced GUID from the file name, and a file
            // name without one gives x but not ok.
            Assert.Equal(expected, string.Join("|", ok, cat, fam, mem, refresh, moniker, tp, std));
        }

        [Fact]
        public void GetFamMemIDsFromDocQueriesTheHostUnlessTheIDsAreInTheDocument()
        {
            string fam = "", mem = "";
            // cat9@mem3 with family Hex Bolt is sent to the host and matches the first row, giving
            // F-A and 3#famA#row1.
            Assert.True(m_util.GetFamMemIDsFromDoc(Part("Hex Bolt (R8)", "cat9@mem3", "Hex Bolt", ""), ref fam, ref mem));
            Assert.Equal(("F-A", "3#famA#row1"), (fam, mem));
            // A catalog number in the version#family#row form is read directly, giving family famA
            // without asking the host.
            Assert.True(m_util.GetFamMemIDsFromDoc(Part("Hex Bolt", "3#famA#row1", null, ""), ref fam, ref mem));
            Assert.Equal(("famA", "3#famA#row1"), (fam, mem));
            // mem4 matches no row, and a null occurrence is refused.
            Assert.False(m_util.GetFamMemIDsFromDoc(Part("Hex Bolt (R8)", "cat9@mem4", "Hex Bolt", ""), ref fam, ref mem));
            Assert.False(m_util.GetFamMemIDsFromDoc(Part("Hex Bolt (R8)", "cat9@mem3", null, ""), ref fam, ref mem)); // no family name to read
            Assert.False(m_util.GetFamMemIDsFromDoc(null, ref fam, ref mem));
        }

        [Fact]
        public void IsInLibraryLocationComparesWithTheContentCenterFilePath()
        {
            App.FileLocations.ContentCenterPath = @"C:\CC\";
            PropertySet dt = Set(DT, 50, "en-US"), cl = Set(CL, 19, "Bolts: Hex", 21, "M6*20");
            // The expected path is the content center path, then the language from property 50,
            // the family from property 19 and the member from property 21 plus .ipt, with ':' and
            // '*' turned into '_'; case is ignored, so c:\cc\EN-US matches.
            Assert.True(m_util.IsInLibraryLocation(@"c:\cc\EN-US\Bolts_ Hex\M6_20.ipt", App, dt, cl));
            // An .iam file does not match the .ipt name that the member leads to.
            Assert.False(m_util.IsInLibraryLocation(@"C:\CC\en-US\Bolts_ Hex\M6_20.iam", App, dt, cl));
            // A member value that already ends in .ipt gets no second extension.
            cl.get_ItemByPropId(21).Value = "M6x20.ipt";
            Assert.True(m_util.IsInLibraryLocation(@"C:\CC\en-US\Bolts_ Hex\M6x20.ipt", App, dt, cl));
        }

        // APIQueryUtil on monikers and file names

        [Fact]
        public void GetIDsFromMonikerReadsPlainAndEncodedMonikers()
        {
            const string moniker = "<alf_moniker><QuickLink><LibraryId value=\"{L1}\"/><FamilyId value=\"F1\"/><MemberId value=\"M1\"/></QuickLink></alf_moniker>";
            // The second text swaps brackets and quotes for #lt;, #gt; and #quot; and must give
            // the same ids, with the braces on the library id kept.
            foreach (string text in new[] { moniker, moniker.Replace("<", "#lt;").Replace(">", "#gt;").Replace("\"", "#quot;") })
            {
                string lib = "", fam = "", mem = "";
                m_util.GetIDsFromMoniker(text, ref lib, ref fam, ref mem);
                Assert.Equal(("{L1}", "F1", "M1"), (lib, fam, mem));
            }
        }

        [Fact]
        public void GetLibraryAndLegacyIDFromMonikerTellsStandardFromTransportationPlus()
        {
            // In the attribute form the library id loses its braces and tp is set false.
            Assert.Equal("L1|C1|F1|M1|False", FromMoniker("<alf_moniker><QuickLink><LibraryId value='{L1}'/><SublibraryId value='C1'/><FamilyId value='F1'/><MemberId value='M1'/></QuickLink></alf_moniker>"));
            // In the element form the library id keeps its braces, the other ids lose theirs, and
            // tp is true.
            Assert.Equal("{L2}|C2|F2|M2|True", FromMoniker("<key><QuickLink><LibraryId>{L2}</LibraryId><SublibraryId>{C2}</SublibraryId><FamilyId>{F2}</FamilyId><MemberId>{M2}</MemberId></QuickLink></key>"));
            // Text in neither form leaves the inputs l, c, f, m and tp untouched.
            Assert.Equal("l|c|f|m|True", FromMoniker("<other/>"));
        }

        [Fact]
        public void SplitMonikerNeedsThreeTokens()
        {
            // Splits on '#' into version, family and row; with only two tokens, all three come
            // back empty.
            APIQueryUtil.SplitMoniker("3#famA#row1", out string version, out string fam, out string row);
            Assert.Equal(("3", "famA", "row1"), (version, fam, row));
            APIQueryUtil.SplitMoniker("famA#row1", out version, out fam, out row);
            Assert.Equal(("", "", ""), (version, fam, row));
        }

        [Fact]
        public void GetLibraryAndLegacyIDFromPropsTakesWhatTheFileNameAndPropertiesHold()
        {
            // Dotted file names give catalog, family and member from the second to fourth parts; a
            // braced GUID gives the member alone and sets tp.
            Assert.Equal("cat9|famA|mem3|False", FromProps(@"C:\p\a.cat9.famA.mem3.x.ipt", false, false));
            Assert.Equal("||" + Guid1 + "|True", FromProps(@"C:\p\pipe.{" + Guid1 + "}.ipt", false, false));
            // For a standard part, a non-empty property 6 replaces the family and a non-empty
            // property 16 replaces the catalog; empty or null values keep what the file name gave.
            Assert.Equal("cat9|Hex Bolt|mem3|False", FromProps(@"C:\p\a.cat9.famA.mem3.x.ipt", true, false, 16, "", 6, "Hex Bolt"));
            Assert.Equal("P7|famA|mem3|False", FromProps(@"C:\p\a.cat9.famA.mem3.x.ipt", true, false, 16, "P7", 6, null));
            Assert.Equal("||" + Guid1 + "|True", FromProps(@"C:\p\pipe.{" + Guid1 + "}.ipt", false, true));
        }

        // APIQueryUtil queries through the host

        [Fact]
        public void QueryForFamilyFindsTheFamilyOfACatalog()
        {
            string fam = "";
            // An empty catalog is refused; cat9 finds family F-A.
            Assert.False(m_util.QueryForFamily(App, "", ref fam));
            Assert.True(m_util.QueryForFamily(App, "cat9", ref fam));
            Assert.Equal("F-A", fam);
            // A catalog with no row clears the family that was passed in.
            fam = "Hex Bolt";
            Assert.False(m_util.QueryForFamily(App, "cat8", ref fam));
            Assert.Equal("", fam);
        }

        [Fact]
        public void QueryFamilyMemberFindsFamilyAndMember()
        {
            // With tp false the query matches the first row, and with tp true it uses the second
            // row's parameter ids; mem4 matches neither, so both outputs come back empty.
            Assert.Equal("F-A|3#famA#row1", QueryMember("cat9", "Hex Bolt", "mem3", false));
            Assert.Equal("F-T|M-T", QueryMember("cat9", "Hex Bolt", "mem3", true));
            Assert.Equal("|", QueryMember("cat9", "Hex Bolt", "mem4", false));
            // This overload takes the family id alone and looks it up, turning famA into F-A.
            string fam = "famA", mem = "";
            m_util.QueryFamilyMember(App, ref fam, ref mem);
            Assert.Equal("F-A", fam);
        }

        [Fact]
        public void DoQueryReturnsTheHostAnswerOrNothing()
        {
            const string query = "<ContentQuery><Constraint Type='kLibraryObject'><Property Name='InternalName' Value='lib2'/></Constraint><Return Type='kFamilyMemberObject'><Property Name='InternalName' ReturnAs='MemberId'/></Return></ContentQuery>";
            // The constraint has no InternalName, so Answer matches on its Type, kLibraryObject,
            // finds lib2 and returns M-T; XElement writes attribute values in double quotes.
            Assert.Contains("Value=\"M-T\"", m_util.DoQuery(App, query));
            // A handler that throws makes DoQuery return an empty string instead of passing the
            // exception on.
            App.ContentCenter.QueryHandler = q => throw new InvalidOperationException();
            Assert.Equal("", m_util.DoQuery(App, query));
        }

        [Fact]
        public void QueryForMergedFamilyMemberFindsTheMergedRow()
        {
            // oldFam and oldMem sit under the first row's older parameter ids, so the merged
            // member is F-A with 3#famA#row1, under the ReturnAs names familyId and memberId.
            XmlDocument result = m_util.QueryForMergedFamilyMember(App, "oldFam", "oldMem");
            Assert.Equal("F-A", result.SelectSingleNode("//Property[@Name='familyId']/@Value").Value);
            Assert.Equal("3#famA#row1", result.SelectSingleNode("//Property[@Name='memberId']/@Value").Value);
            // A member id with no row gives a document without any Result element.
            Assert.Empty(m_util.QueryForMergedFamilyMember(App, "oldFam", "other").SelectNodes("//Result"));
        }

        [Fact]
        public void MemberExistLooksInTheGivenLibrary()
        {
            // The member is found only in the library its row names.
            Assert.True(APIQueryUtil.MemberExist("3#famA#row1", "lib1"));
            Assert.False(APIQueryUtil.MemberExist("3#famA#row1", "lib2"));
            Assert.False(APIQueryUtil.MemberExist("3#famA#row2", "lib1"));
        }

        private string FromMoniker(string moniker)
        {
            // Inputs start as l, c, f, m with tp true, so the returned string shows exactly which
            // values the call overwrote.
            string lib = "l", cat = "c", fam = "f", mem = "m";
            bool tp = true;
            m_util.GetLibraryAndLegacyIDFromMoniker(moniker, ref lib, ref cat, ref fam, ref mem, ref tp);
            return string.Join("|", lib, cat, fam, mem, tp);
        }

        private string FromProps(string file, bool isStd, bool isTP, params object[] props)
        {
            string lib = "", cat = "", fam = "", mem = "";
            // tp starts as the opposite of isTP, so the returned flag shows what the call set.
            bool tp = !isTP;
            m_util.GetLibraryAndLegacyIDFromProps(new Document { FullFileName = file }, isStd, isTP, Set(CL, props), ref lib, ref cat, ref fam, ref mem, ref tp);
            return string.Join("|", cat, fam, mem, tp);
        }

        private string QueryMember(string cat, string fam, string mem, bool tp)
        {
            m_util.QueryFamilyMember(App, cat, ref fam, ref mem, tp);
            return fam + "|" + mem;
        }

        /// <summary>An occurrence of a placed part; a null description leaves out the property sets.</summary>
        private static ComponentOccurrence Part(string desc, string catalogNumber, string name, string file)
        {
            // When a description is given, the sets hold the description under 14, the catalog
            // number under 16 and the name under 6.
            var doc = new Document { FullFileName = file };
            if (desc != null)
            {
                doc.PropertySets.Add(Set(DT));
                doc.PropertySets.Add(Set(CL, 14, desc, 16, catalogNumber, 6, name));
            }
            // Definition = { Document = doc } without new assigns into the Definition the
            // occurrence already holds rather than creating one.
            return new ComponentOccurrence { Definition = { Document = doc } };
        }

        private static PropertySet Set(string internalName, params object[] idsAndValues)
        {
            var set = new PropertySet { InternalName = internalName };
            // Arguments come in id-value pairs; an id that is not a boxed int makes the cast
            // throw, and an odd count makes the last index throw.
            for (int i = 0; i < idsAndValues.Length; i += 2)
            {
                set.Properties.Add(new Property { PropId = (int)idsAndValues[i], Value = idsAndValues[i + 1] });
            }
            return set;
        }

        private static Dictionary<string, string> Row(params string[] namesAndValues)
        {
            // Keys compare case-insensitively, so queries may spell the parameter GUIDs in either
            // case, and a repeated name keeps its last value.
            var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                row[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return row;
        }

        /// <summary>Plays the host's content query: rows meeting every constraint, with the returns asked for.</summary>
        private static string Answer(string queryXml)
        {
            // A row is kept when every Constraint matches, either as a LIKE with value % or when
            // the row's value equals the Value. That value is looked up under the constraint's
            // InternalName, or its Type when InternalName is missing. A query without constraints
            // keeps both rows.
            XElement query = XDocument.Parse(queryXml).Root;
            IEnumerable<Dictionary<string, string>> rows = Library.Where(row => query.Elements("Constraint").All(c =>
            {
                string value = (string)c.Element("Property").Attribute("Value");
                return (string)c.Attribute("Operator") == "LIKE" && value == "%"
                    || row.TryGetValue((string)c.Attribute("InternalName") ?? (string)c.Attribute("Type"), out string have) && have == value;
            }));
            // Each kept row becomes a Result with one Property per Return, named by ReturnAs and
            // valued from the row under the Return's Type; a Type the row lacks makes the indexer
            // throw.
            return new XElement("ContentQueryResult", new XElement("Results", rows.Select(row => new XElement("Result",
                query.Elements("Return").Select(r => new XElement("Property",
                    new XAttribute("Name", (string)r.Element("Property").Attribute("ReturnAs")),
                    new XAttribute("Value", row[(string)r.Attribute("Type")]))))))).ToString();
        }

        /// <summary>Writes what the host writes for its registry version (a version of these tests' own) and removes it again.</summary>
        private sealed class HostRegistry : IDisposable
        {
            /// <summary>
            /// Current holds the RegistryVersion value read as the host's registry version; Version
            /// is the private key these tests point it at.
            /// </summary>
            private const string Current = @"Software\Autodesk\Inventor\Current Version", Version = @"Software\Autodesk\Inventor\HostTests";
            private readonly object m_previous;

            public HostRegistry()
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Current))
                {
                    // The previous value is kept so Dispose can restore it, or remove the key when
                    // there was none.
                    m_previous = key.GetValue("RegistryVersion");
                    key.SetValue("RegistryVersion", "HostTests");
                }
                // Creates the preferences key in advance so that the first content key lookup
                // finds it.
                Registry.CurrentUser.CreateSubKey(Version + @"\System\Preferences\Vault").Close();
            }

            public void Dispose()
            {
                // Deleting the whole version tree removes whatever the tests wrote, such as
                // HostTestsValue; false makes a missing tree no error.
                Registry.CurrentUser.DeleteSubKeyTree(Version, false);
                if (m_previous == null)
                {
                    Registry.CurrentUser.DeleteSubKey(Current, false);
                    return;
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Current))
                {
                    key.SetValue("RegistryVersion", m_previous);
                }
            }
        }
    }
}
