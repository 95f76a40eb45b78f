// Replaces the content server's library and search proxy types (CCServerProxies.Content).
// ContentQuery is the server's native query as SearchUtility writes it:
//   <Query xml:lang=""><return property="ObjectID" returnAs="FamilyId"/>
//     <constraint property="Value" propertyAlias="guid" operator="=" tolerance="0.1"><value>6</value></constraint></Query>
using System;
using System.Xml.Serialization;

namespace CCServerProxies.Content
{
    public class LibraryInfo
    {
        public string LibraryName { get; set; }
        public Guid RevisionId { get; set; }
        public CategoryAttribute[] Attributes { get; set; }
    }

    public class CategoryAttribute
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Family
    {
        public Guid FamilyId { get; set; }
    }

    [XmlRoot("Query")]
    public class ContentQuery
    {
        [XmlAttribute("lang", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string lang;
        [XmlElement("return")] public QueryReturn[] returns;
        [XmlElement("constraint")] public QueryConstraint[] constraints;
    }

    /// <summary>A value each result row carries: ObjectID (family guid), RowID, Category or Value (of the parameter whose guid is the alias).</summary>
    public class QueryReturn
    {
        [XmlAttribute] public string property;
        [XmlAttribute] public string propertyAlias;
        [XmlAttribute] public string returnAs;
        [XmlAttribute] public string referencedAs;
    }

    /// <summary>A row passes when its property compares true with one of the values, or with the value returned as valueReference.</summary>
    public class QueryConstraint
    {
        [XmlAttribute] public string property;
        [XmlAttribute] public string propertyAlias;
        [XmlAttribute("operator")] public string op;
        [XmlAttribute] public double tolerance;
        [XmlAttribute] public string value;
        [XmlAttribute] public string valueReference;
        [XmlElement("value")] public string[] values;
    }
}
