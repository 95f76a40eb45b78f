// Plain stand-in for the family translators of another library of the product, which cannot be had
// (namespace Translators, loaded by name from the assembly CCCBL). They move a family between the old
// family XML (root Family, one element per packet, as PackageConversions.GetOldFamilyXML gathers them)
// and the new family XML that PackageConversions reads back (root FamilyData). What the elements hold
// is carried over untouched.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Translators
{
    public static class FromOldToNew
    {
        /// <summary>
        /// Each FamilyResources becomes a FamilyStrings element of its language (defaultLang when it
        /// names none); the Category elements of FamilyParameters are listed once more in a Categories
        /// element; Template elements with the same serverindex are one template, named without the
        /// ".ipt" of its part file; everything else is kept. Only the new format is known here, so
        /// isNew is not read.
        /// </summary>
        public static string TranslateFullXML(string xml, bool isNew, string defaultLang)
        {
            XmlDocument oldDoc = new XmlDocument();
            oldDoc.LoadXml(xml);

            XmlDocument doc = new XmlDocument();
            XmlElement root = Rename(doc, oldDoc.DocumentElement, "FamilyData", false);
            doc.AppendChild(root);
            XmlElement categories = doc.CreateElement("Categories");
            HashSet<string> templates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (XmlNode node in oldDoc.DocumentElement.ChildNodes)
            {
                if (node.Name == "FamilyResources")
                {
                    XmlElement strings = Rename(doc, (XmlElement)node, "FamilyStrings", true);
                    if (!strings.HasAttribute("xml:lang"))
                        strings.Attributes.Append(doc.CreateAttribute("xml", "lang", "http://www.w3.org/XML/1998/namespace")).Value = defaultLang;
                    root.AppendChild(strings);
                }
                else if (node.Name == "Template")
                {
                    string name = ((XmlElement)node).GetAttribute("serverindex");
                    if (name.EndsWith(".ipt", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring(0, name.Length - 4);
                    if (templates.Add(name))
                        ((XmlElement)root.AppendChild(doc.ImportNode(node, true))).SetAttribute("serverindex", name);
                }
                else
                {
                    if (node.Name == "FamilyParameters")
                        foreach (XmlNode category in node.SelectNodes("Category"))
                            categories.AppendChild(doc.ImportNode(category, true));
                    root.AppendChild(doc.ImportNode(node, true));
                }
            }

            if (categories.HasChildNodes)
                root.AppendChild(categories);
            return doc.OuterXml;
        }

        /// <summary>A copy of the element under another name, in doc, with or without its children.</summary>
        internal static XmlElement Rename(XmlDocument doc, XmlElement element, string name, bool withChildren)
        {
            XmlElement copy = doc.CreateElement(name);
            foreach (XmlAttribute attr in element.Attributes)
                copy.Attributes.Append((XmlAttribute)doc.ImportNode(attr, true));
            if (withChildren)
                foreach (XmlNode child in element.ChildNodes)
                    copy.AppendChild(doc.ImportNode(child, true));
            return copy;
        }
    }

    public static class FromNewToOld
    {
        /// <summary>
        /// The way back: each FamilyStrings element becomes the FamilyResources of its language, the
        /// Categories list is dropped (its categories stay in FamilyParameters), everything else
        /// (FamilyParameters, FamilyTable, the Template elements) is kept.
        /// </summary>
        public static string TranslateToOldFamilyXML(string newFamilyXml)
        {
            XmlDocument newDoc = new XmlDocument();
            newDoc.LoadXml(newFamilyXml);

            XmlDocument doc = new XmlDocument();
            XmlElement root = FromOldToNew.Rename(doc, newDoc.DocumentElement, "Family", false);
            doc.AppendChild(root);

            foreach (XmlNode node in newDoc.DocumentElement.ChildNodes)
            {
                if (node.Name == "FamilyStrings")
                    root.AppendChild(FromOldToNew.Rename(doc, (XmlElement)node, "FamilyResources", true));
                else if (node.Name != "Categories")
                    root.AppendChild(doc.ImportNode(node, true));
            }
            return doc.OuterXml;
        }
    }
}
