/*
 * Builds one Stringtable per language from the translation alfdb files in a directory, or from
 * their delta variants. For each file, the language code is taken from the file name and used to
 * choose the code page. The file is then loaded to XML by TranslationTable or DeltaTable, and each
 * live record's text is stored under its integer id. Languages exposes the result keyed by
 * lowercase language code.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using Connectivity.Library.Common.XML;

namespace Connectivity.Library.Common.AlfDB
{
    //
    // Translation table conversion object
    //
    public class Translations
    {
        //
        // The language dictionary list
        // Key -> language id
        // Value -> the corresponding string table
        //
        Hashtable m_languages;
        public Hashtable Languages
        {
            get
            {
                return m_languages;
            }
        }

        string m_strDir;
        public Translations(string strDir)
        {
            Initialization(strDir, false);
        }

        public Translations(string strDir, bool isDelta)
        {
            Initialization(strDir, isDelta);
        }

        /// <summary>
        /// Replaces the language table before scanning, so calling this again discards earlier
        /// results rather than merging them.
        /// </summary>
        public void Initialization(string strDir, bool isDelta)
        {
            m_strDir = strDir;
            m_languages = new Hashtable();
            string[] files = null;
            if (!isDelta)
            {
                files = Directory.GetFiles(strDir, "translation.???.alfdb");
            }
            else
            {
                files = Directory.GetFiles(strDir, "translation.???_delta.alfdb");
            }
            for (long i = 0; i < files.Length; i++)
            {
                Regex regex = new Regex(@"translation\.(?<lang>.+)\.alfdb");
                string strFilename = Path.GetFileName(files[i]);
                // The group is everything between "translation." and ".alfdb", lowercased. For
                // example, "translation.DEU.alfdb" gives "deu", and a delta file gives a key such
                // as "enu_delta".
                string strLang = regex.Match(strFilename).Groups["lang"].Value.ToLower();
                
                Stringtable table = new Stringtable();
                // Hashtable.Add throws ArgumentException if two files yield the same language key.
                m_languages.Add(strLang, table);

                XmlDocument xmlDoc = null;
                if (!isDelta)
                {
                    TranslationTable trTab = new TranslationTable(AlfTableLoader.LangToCP(strLang));
                    xmlDoc = trTab.Load(files[i]);
                    if (xmlDoc != null)
                    {
                        XmlNodeList recNodeList = xmlDoc.SelectNodes("/file/record");
                        foreach (XmlNode recNode in recNodeList)
                        {
                            int rid = int.Parse(XmlUtil.GetElementText(recNode, "@rid"));
                            byte flags = byte.Parse(XmlUtil.GetElementText(recNode, "@flags"));
                            string value = XmlUtil.GetElementText(recNode, "value");
                            // Only the first value for a record id is kept, and later records with
                            // the same id are ignored.
                            if (((flags & 1) == 0) && (!table.ContainsKey(rid)))
                            {
                                // rid is stored as a boxed int, which the int lookups in
                                // Stringtable.Replace need in order to match.
                                table.Add(rid, value);
                            }
                        }
                    }
                }
                else
                {
                    // Remove(3, 6) drops the six characters after the three-letter code, so
                    // "enu_delta" becomes "enu" before the code page lookup.
                    DeltaTable delTable = new DeltaTable(AlfTableLoader.LangToCP(strLang.Remove(3, 6)));
                    xmlDoc = delTable.Load(files[i]);
                    if (xmlDoc != null)
                    {
                        XmlNodeList recNodeList = xmlDoc.SelectNodes("/file/record");
                        foreach (XmlNode recNode in recNodeList)
                        {
                            int deltaSourceIdx = int.Parse(XmlUtil.GetElementText(recNode, "@deltaSourceIdx"));
                            byte flags = byte.Parse(XmlUtil.GetElementText(recNode, "@flags"));
                            string value = XmlUtil.GetElementText(recNode.SelectSingleNode("delta"), "@value");
                            
                            //there's quite possible that an empty string in a xml file will be like this, [], not ""
                            //but we don't want the "[" and "]" in this value in strings.txt
                            //therefore we need the following 10 lines to fix the problem.
                            if (value.StartsWith("[") && value.EndsWith("]"))  //value is like '[CONTENT]'
                            {
                                // For example, "[Bolt]" becomes "Bolt", and "[]" becomes an empty
                                // string.
                                if (value.Length == 2)                        //value is '[]'
                                {
                                    value = string.Empty;
                                }
                                else
                                {
                                    value = value.Substring(1, value.Length - 2);
                                }
                            }
                            // As with full tables, the first entry for each source index wins.
                            if (((flags & 1) == 0) && (!table.ContainsKey(deltaSourceIdx)))
                            {
                                table.Add(deltaSourceIdx, value);
                            }
                        }
                    }
                }
            }
        }
    }
}
