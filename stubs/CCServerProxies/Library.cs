// Replaces the content server's library and search proxy types (CCServerProxies.Content).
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

        // The return and constraint elements, as SetQuery writes them.
        [XmlAnyElement]
        public System.Xml.XmlElement[] items;
    }
}
