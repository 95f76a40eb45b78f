/*
 * Runs content queries through SearchUtility against two libraries that the constructor writes
 * into a ServerFolder before signing in. The Metric library has family A (Bolts, rows 6 and 8 with
 * names) and family B (Nuts, row 6 without a name), and the Inch library has family C (Bolts, row
 * 6.35). Query wraps constraints in a fixed set of returned properties, and Rows flattens each
 * result to a sorted string such as "A1 M6x20", so a whole search is checked with one array
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CCServerProxies.Security;
using Connectivity.Library.Common.ContentCenter.Objects;
using Xunit;

namespace Connectivity.Library.Common.Tests
{
    public class SearchUtilityTests : IDisposable
    {
        /// <summary>
        /// Parameter IDs of the diameter and name columns; the values only need to be distinct.
        /// </summary>
        private const string Diameter = "11111111-1111-1111-1111-111111111111", Name = "22222222-2222-2222-2222-222222222222";
        private static readonly Guid Metric = new Guid("aaaaaaaa-0000-0000-0000-00000000000a"), Inch = new Guid("aaaaaaaa-0000-0000-0000-00000000000b");
        private static readonly Guid FamilyA = new Guid("ffffffff-0000-0000-0000-00000000000a"), FamilyB = new Guid("ffffffff-0000-0000-0000-00000000000b"), FamilyC = new Guid("ffffffff-0000-0000-0000-00000000000c");
        private readonly ServerFolder m_server = new ServerFolder();
        private readonly SecurityContext m_sc;

        public SearchUtilityTests()
        {
            // Leaving n out writes no Name value for the row, so its result has no name and reads
            // as "B1".
            string Member(int row, string d, string n = null) => $"<Member rowId='{row}'><Value parameter='{Diameter}'>{d}</Value>"
                + (n == null ? "" : $"<Value parameter='{Name}'>{n}</Value>") + "</Member>";
            m_server.Library("Metric", 1, Metric);
            m_server.Family("Metric", FamilyA, "Bolts", Member(1, "6", "M6x20") + Member(2, "8", "M8x20"));
            m_server.Family("Metric", FamilyB, "Nuts", Member(1, "6"));
            m_server.Library("Inch", 2, Inch);
            m_server.Family("Inch", FamilyC, "Bolts", Member(1, "6.35", "1/4-20"));
            m_sc = m_server.SignIn();
        }

        public void Dispose() => m_server.Dispose();

        private static Dictionary<string, string> Libraries() => new Dictionary<string, string> { { Metric.ToString(), "Metric" }, { Inch.ToString(), "Inch" } };

        /// <summary>
        /// Every query returns the library, family, member and Name values that Rows reads back.
        /// </summary>
        private static string Query(string constraints) => "<ContentQuery>"
            + "<Return Type='kLibraryObject'><Property Name='Library' ReturnAs='Lib'/></Return>"
            + "<Return Type='kFamilyObject'><Property Name='InternalName' ReturnAs='FamilyId'/></Return>"
            + "<Return Type='kFamilyMemberObject'><Property Name='InternalName' ReturnAs='MemberId'/></Return>"
            + $"<Return Type='kCategoryParameterObject' InternalName='{Name}'><Property Name='Value' ReturnAs='Name'/></Return>"
            + constraints + "</ContentQuery>";

        /// <summary>
        /// more injects extra attributes into the constraint, such as a Tolerance.
        /// </summary>
        private static string Parameter(string guid, string op, string value, string more = "") =>
            $"<Constraint Type='kCategoryParameterObject' InternalName='{guid}' ReferencedAs='P' Operator='{op}' {more}><Property Name='Value' Value='{value}'/></Constraint>";

        /// <summary>Each result as family letter, row and name, e.g. "A1 M6x20".</summary>
        private static string[] Rows(string result)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);
            return doc.SelectNodes("ContentQueryResult/Results/Result").Cast<XmlNode>().Select(r =>
            {
                // Of the member ID split on '#', item 1 is checked against the family ID and item
                // 2 is used as the row.
                string[] member = r.SelectSingleNode("Property[@Name='MemberId']/@Value").Value.Split('#');
                Assert.Equal(member[1], r.SelectSingleNode("Property[@Name='FamilyId']/@Value").Value);
                // Only family C belongs to the Inch library, so every other family must report
                // Metric.
                Assert.Equal((member[1] == FamilyC.ToString() ? Inch : Metric).ToString(), r.SelectSingleNode("Property[@Name='Lib']/@Value").Value);
                // The last character of the family ID picks the letter: FamilyC ends in 'c', 'c' -
                // 'a' is 2, and "ABC"[2] is 'C'. With no Name value the string ends in a space,
                // which Trim removes, leaving "B1".
                return ("ABC"[member[1].Last() - 'a'] + member[2] + " " + r.SelectSingleNode("Property[@Name='Name']/@Value")?.Value).Trim();
            }).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void SearchRunsTheQueryOverTheLibraries()
        {
            SearchUtility search = new SearchUtility();
            // Bolts with diameter >= 6 keeps A1 (6), A2 (8) and C1 (6.35), while the Nuts family B
            // is excluded by category.
            Assert.True(search.SetQuery(Query("<Constraint Type='kCategoryObject' Operator='=' InternalName='Bolts'/>" + Parameter(Diameter, ">=", "6")), Libraries()));
            Assert.True(search.Search(m_sc, "en-US", false));
            Assert.Equal(new[] { "A1 M6x20", "A2 M8x20", "C1 1/4-20" }, Rows(search.GetResult()));

            Assert.False(search.SetQuery(Query(Parameter(Diameter, "=", "6", "Tolerance='small'")), Libraries())); // cannot be read
            // After a rejected query, Search also reports failure.
            Assert.False(search.Search(m_sc, "en-US", false));
            // An unknown library ID is accepted by SetQuery; it fails only when the search runs.
            Assert.True(search.SetQuery(Query(""), new Dictionary<string, string> { { Guid.NewGuid().ToString(), "Unknown" } }));
            Assert.False(search.Search(m_sc, "en-US", false)); // every library failed
        }

        [Fact]
        public void ANewQueryLeavesTheCallersLibrariesAlone()
        {
            SearchUtility search = new SearchUtility();
            Dictionary<string, string> libraries = Libraries();
            // Setting a query twice with the same dictionary must leave it at its two entries, and
            // an empty culture name still searches.
            search.SetQuery(Query(""), libraries);
            search.SetQuery(Query(""), libraries);
            Assert.Equal(2, libraries.Count);
            Assert.True(search.Search(m_sc, "", false));
        }

        /// <summary>
        /// Each row pairs a constraint with the expected rows joined by '|', listed in the sorted
        /// order that Rows returns.
        /// </summary>
        public static IEnumerable<object[]> Constraints() => new[]
        {
            new object[] { "", "A1 M6x20|A2 M8x20|B1|C1 1/4-20" }, // a parameter returned does not filter
            new object[] { "<Constraint Type='kCategoryObject' Operator='&lt;&gt;' InternalName='Bolts'/>", "B1" },
            new object[] { "<Constraint Type='kCategoryObject' Operator='='><Property Name='Value' Value='Nuts'/><Property Name='Value' Value='Screws'/></Constraint>", "B1" },
            new object[] { Parameter("cf1d0246-76d9-4b4a-8305-fa0409afb5c1", "=", FamilyC.ToString()), "C1 1/4-20" }, // the family
            new object[] { $"<Constraint Type='kLibraryObject'><Property Name='InternalName' Value='{Inch}'/></Constraint>", "C1 1/4-20" },
            new object[] { Parameter(Diameter, "=", "6.3", "Tolerance='0.1'"), "C1 1/4-20" },
            new object[] { Parameter(Diameter, "&lt;", "6.35"), "A1 M6x20|B1" },
        };

        [Theory]
        [MemberData(nameof(Constraints))]
        public void ConstraintsSelectTheMembers(string constraint, string expected)
        {
            SearchUtility search = new SearchUtility();
            Assert.True(search.SetQuery(Query(constraint), Libraries()));
            Assert.True(search.Search(m_sc, "en-US", false));
            Assert.Equal(expected.Split('|'), Rows(search.GetResult()));
        }
    }
}
