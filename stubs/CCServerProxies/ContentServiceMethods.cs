// Replaces the content server's content service proxy (CCServerProxies.Content): the calls work on
// the server data kept in the folder that the security context's remote host names, one folder per
// library (named after it) holding plain XML files:
//   library.xml      <Library id="12" guid="..." revision="..." dataVersion="41">
//                      <Attribute name="..." value="..."/> <DirtyFamily>family guid</DirtyFamily></Library>
//   <family guid>.xml <Family category="..." dataVersion="41"> <Package>(see Package.cs)</Package>
//                      <Member rowId="1"><Value parameter="parameter guid">6</Value></Member></Family>
// A library needs update (3) when a family's dataVersion is below the library's (missing = 0).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using CCServerProxies.Security;

namespace CCServerProxies.Content
{
    public static class ContentServiceMethods
    {
        public static string[] GetObjectDataIndexes(SecurityContext sc, string libraryName, Guid objectId, string objectNamespace, string objectType, string aspectNamespace, string aspect)
        {
            return Packets(sc, libraryName, objectId, objectNamespace, objectType, aspectNamespace, aspect, out _, out _).Select(p => p.index).ToArray();
        }

        /// <summary>The family's packets of the aspect at the index (all of them for a null index); throws when there is none.</summary>
        public static Package GetObjectData(SecurityContext sc, string libraryName, Guid objectId, string objectNamespace, string objectType, string aspectNamespace, string aspect, string index)
        {
            PackagePacket[] packets = Packets(sc, libraryName, objectId, objectNamespace, objectType, aspectNamespace, aspect, out PackageObject obj, out PackageObjectType type)
                .Where(p => index == null || p.index == index).ToArray();
            if (packets.Length == 0)
            {
                throw new KeyNotFoundException(objectId + ": no " + aspect + " " + index);
            }
            PackageObjectType found = new PackageObjectType { name = type.name, @namespace = type.@namespace, revision = type.revision, packet = packets };
            return new Package { @object = new[] { new PackageObject { objectid = obj.objectid, type = new[] { found } } } };
        }

        public static LibraryInfo GetLibraryInfo(SecurityContext sc, string libraryName)
        {
            if (!File.Exists(LibraryFile(sc, libraryName)))
            {
                return null;
            }
            XmlElement lib = Load(LibraryFile(sc, libraryName)).DocumentElement;
            Guid.TryParse(lib.GetAttribute("revision"), out Guid revision);
            return new LibraryInfo
            {
                LibraryName = libraryName,
                RevisionId = revision,
                Attributes = lib.SelectNodes("Attribute").Cast<XmlElement>()
                    .Select(a => new CategoryAttribute { Name = a.GetAttribute("name"), Value = a.GetAttribute("value") }).ToArray()
            };
        }

        public static void UpdateLibraryInfo(SecurityContext sc, string libraryName, LibraryInfo info)
        {
            XmlDocument doc = Load(LibraryFile(sc, libraryName));
            XmlElement lib = doc.DocumentElement;
            lib.SetAttribute("revision", info.RevisionId.ToString());
            foreach (XmlNode old in lib.SelectNodes("Attribute"))
            {
                lib.RemoveChild(old);
            }
            foreach (CategoryAttribute attr in info.Attributes ?? new CategoryAttribute[0])
            {
                XmlElement e = doc.CreateElement("Attribute");
                e.SetAttribute("name", attr.Name);
                e.SetAttribute("value", attr.Value);
                lib.AppendChild(e);
            }
            doc.Save(LibraryFile(sc, libraryName));
        }

        /// <summary>3 when a family's data is older than the library's, else 1 when families are dirty, else 0.</summary>
        public static int NeedsUpdate(SecurityContext sc, string libraryName)
        {
            XmlElement lib = Load(LibraryFile(sc, libraryName)).DocumentElement;
            int version = DataVersion(lib);
            if (FamilyFiles(sc, libraryName).Any(f => DataVersion(Load(f).DocumentElement) < version))
            {
                return 3;
            }
            return lib.SelectNodes("DirtyFamily").Count > 0 ? 1 : 0;
        }

        public static Family[] GetAllDirtyFamilies(SecurityContext sc, string libraryName)
        {
            return Load(LibraryFile(sc, libraryName)).DocumentElement.SelectNodes("DirtyFamily").Cast<XmlNode>()
                .Select(n => new Family { FamilyId = new Guid(n.InnerText) }).ToArray();
        }

        /// <summary>
        /// One row per distinct set of returned values of the library's members that meet every
        /// constraint: its property compares true with one of the constraint's values, or with the
        /// value returned as its valueReference (two missing values are equal).
        /// </summary>
        public static XmlNode Search(SecurityContext sc, string libraryId, ContentQuery query, bool recurse)
        {
            XmlDocument results = new XmlDocument();
            XmlNode rows = results.AppendChild(results.CreateElement("results"));
            HashSet<string> seen = new HashSet<string>();
            foreach (string file in FamilyFiles(sc, libraryId))
            {
                XmlElement family = Load(file).DocumentElement;
                string familyId = new Guid(Path.GetFileNameWithoutExtension(file)).ToString();
                foreach (XmlElement member in family.SelectNodes("Member"))
                {
                    XmlElement row = results.CreateElement("row");
                    Dictionary<string, string> referenced = new Dictionary<string, string>();
                    foreach (QueryReturn ret in query.returns ?? new QueryReturn[0])
                    {
                        string value = Property(family, familyId, member, ret.property, ret.propertyAlias);
                        if (value != null)
                        {
                            row.SetAttribute(ret.returnAs, value);
                        }
                        if (ret.referencedAs != null)
                        {
                            referenced[ret.referencedAs] = value;
                        }
                    }
                    bool passes = (query.constraints ?? new QueryConstraint[0]).All(c =>
                    {
                        string actual = Property(family, familyId, member, c.property, c.propertyAlias);
                        IEnumerable<string> expected = c.valueReference != null
                            ? new[] { referenced.TryGetValue(c.valueReference, out string r) ? r : null }
                            : (c.values ?? new string[0]).Concat(c.value != null ? new[] { c.value } : new string[0]);
                        return expected.Any(e => Compare(actual, c.op, e, c.tolerance));
                    });
                    if (passes && seen.Add(row.OuterXml))
                    {
                        rows.AppendChild(row);
                    }
                }
            }
            return results;
        }

        private static string Property(XmlElement family, string familyId, XmlElement member, string property, string alias)
        {
            switch (property)
            {
                case "ObjectID": return familyId;
                case "Category": return family.GetAttribute("category");
                case "RowID": return member.GetAttribute("rowId");
                case "Value":
                    XmlElement value = member.SelectNodes("Value").Cast<XmlElement>()
                        .FirstOrDefault(v => new Guid(v.GetAttribute("parameter")) == new Guid(alias));
                    return value?.InnerText;
                default: throw new NotSupportedException(property);
            }
        }

        private static bool Compare(string actual, string op, string expected, double tolerance)
        {
            if (actual == null || expected == null)
            {
                return actual == expected && op == "=";
            }
            if (string.Equals(op, "LIKE", StringComparison.OrdinalIgnoreCase))
            {
                string pattern = "^" + Regex.Escape(expected).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(actual, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            int order;
            if (double.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out double a) &&
                double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
            {
                order = Math.Abs(a - b) <= tolerance ? 0 : a.CompareTo(b);
            }
            else
            {
                order = string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
            }
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case "<=": return order <= 0;
                case ">": return order > 0;
                case ">=": return order >= 0;
                default: throw new NotSupportedException(op);
            }
        }

        private static IEnumerable<PackagePacket> Packets(SecurityContext sc, string libraryName, Guid objectId, string objectNamespace, string objectType, string aspectNamespace, string aspect, out PackageObject obj, out PackageObjectType type)
        {
            string file = FamilyFiles(sc, libraryName).First(f => new Guid(Path.GetFileNameWithoutExtension(f)) == objectId);
            XmlNode stored = Load(file).DocumentElement["Package"];
            Package package = (Package)new XmlSerializer(typeof(Package)).Deserialize(new XmlNodeReader(stored));
            foreach (PackageObject o in package.@object ?? new PackageObject[0])
            {
                foreach (PackageObjectType t in o.type ?? new PackageObjectType[0])
                {
                    if (Same(t.name, objectType) && Same(t.@namespace, objectNamespace))
                    {
                        obj = o;
                        type = t;
                        return (t.packet ?? new PackagePacket[0]).Where(p => Same(p.aspect, aspect) && Same(p.@namespace, aspectNamespace));
                    }
                }
            }
            throw new KeyNotFoundException(objectId + ": no " + objectType);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static int DataVersion(XmlElement e)
        {
            int.TryParse(e.GetAttribute("dataVersion"), out int version);
            return version;
        }

        private static string LibraryFile(SecurityContext sc, string libraryName)
        {
            return Path.Combine(sc.RemoteHost, libraryName, "library.xml");
        }

        private static IEnumerable<string> FamilyFiles(SecurityContext sc, string libraryName)
        {
            return Directory.GetFiles(Path.Combine(sc.RemoteHost, libraryName), "*.xml")
                .Where(f => Guid.TryParse(Path.GetFileNameWithoutExtension(f), out _));
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }
    }
}
