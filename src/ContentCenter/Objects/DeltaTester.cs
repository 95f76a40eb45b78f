/*
 * Runs file-based regression checks on XML delta generation. For each numbered variant of a base
 * document, it computes a delta against the base, writes the delta out, applies it back onto the
 * base and compares the result with the variant. Test drives this loop and passes the
 * AspectDeltaGenerator's tag and ambiguous node IDs to each XMLDeltaGenerator. EqualXmlDocs,
 * EqualXmlNodes and EqualAttributes do the structural comparison. All inputs and outputs sit in
 * one regression folder and are named from the test name, the variant number and the aspect tag.
 */
using System;
using System.Xml;
using System.Diagnostics;


namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// Summary description for DeltaTester.
	/// </summary>
	public class DeltaTester
	{			
        private const string REGRESSION_PATH = "Q:\\transcripts\\regression\\apps\\ContentCenter\\Delta\\";

        public DeltaTester()
		{

		}

        /// <summary>
        /// Returns false on any exception, on a missing aspect root in the saved delta, or on
        /// errors while applying the delta. Returns true once the variants run out. A mismatch
        /// after applying only shows a message box and does not change the result.
        /// </summary>
        public bool Test(string sTestName , AspectDeltaGenerator testGen)
        {
            System.IO.StreamWriter sw = null;
            try
            {                
                string tag = testGen.GetDeltaAspectName();

                XmlDocument xmlOld = new XmlDocument();
                xmlOld.Load(REGRESSION_PATH + sTestName + ".xml");
                // Variants are numbered from 1 with no gaps. For test name FamilyStrings the loop
                // reads FamilyStrings1.xml, then FamilyStrings2.xml and so on, and stops at the
                // first missing number.
                int it = 1;
                while (true)
                {
                    string deltafile = REGRESSION_PATH + sTestName + it.ToString() + ".xml";

                    if (!System.IO.File.Exists(deltafile))
                        break;                    

                    // Delta output name, for example FamilyStrings2_T.xml for variant 2 and tag T.
                    // Deleting the file first means the appending writer starts from an empty
                    // file.
                    string filename = REGRESSION_PATH + sTestName + it.ToString() + "_"  + tag + ".xml" ;                                        
                    // delete file if it already exists
                    System.IO.File.Delete(filename);
                    sw = new System.IO.StreamWriter(filename, true);                   
                    if (sw != null)
                    {                                                            
                        XmlDocument xml = new XmlDocument();
                        xml.Load(deltafile);
                        XMLDeltaGenerator xmlGen = new XMLDeltaGenerator(xmlOld.InnerXml, xml.InnerXml);
                        // Deleted nodes are included in the comparison, and the aspect generator
                        // registers its ambiguous node IDs before GenerateDelta runs.
                        xmlGen.SkipDeletedNodeCheck = false;
                        testGen.ProvideAmbiguousNodeIDs(xmlGen);
                        // A false result means no delta was produced. Only a marker line is
                        // written, and the apply step is skipped for this variant.
                        if (!xmlGen.GenerateDelta())
                        {
                            sw.WriteLine("No Deltas");
                            sw.Close();
                        }
                        else
                        {
                            XmlDocument doc = new XmlDocument();
                            // The delta is saved under an element named after the aspect tag, and
                            // the later lookup by that same name depends on it.
                            XmlNode res = doc.CreateNode( XmlNodeType.Element, tag,  "");
                            doc.AppendChild(res);

                            XmlNode node = doc.DocumentElement;
                            xmlGen.Save(res);
                            sw.WriteLine(node.OuterXml);
                            sw.Close();

                            ErrorCollection errorHandler = new ErrorCollection();

                            string path = "//" + testGen.GetDeltaAspectName();
                            XmlNode node2 = doc.SelectSingleNode(path);
                            if (node2 == null)
                                return false;


                            // A second generator starts again from the base document and reads the
                            // saved delta back in, so the round trip goes through the serialized
                            // delta.
                            XMLDeltaGenerator xmlGen2 = new XMLDeltaGenerator(xmlOld.InnerXml , errorHandler );
                            testGen.ProvideAmbiguousNodeIDs(xmlGen2);
                            xmlGen2.Load(node2);
                            try
                            {
                                xmlGen2.ApplyDeltas();
                                if (errorHandler.ErrorCount > 0)
                                    return false;

                                deltafile = REGRESSION_PATH + sTestName + it.ToString() + "_"  + tag + "_Apply.xml" ;
                                System.IO.File.Delete(deltafile);
                                // The applied result is kept as a file ending in _Apply.xml beside
                                // the delta, then compared with the variant.
                                xmlGen2.ChangedXml.Save(deltafile);
                                if (!EqualXmlDocs(xml, xmlGen2.ChangedXml))
                                {
                                    System.Windows.Forms.MessageBox.Show(string.Format("Difference in {0}", deltafile));
                                }
                            }
                            catch (Exception e)
                            {                                
                                Trace.WriteLine(e.ToString());
                                return false;                                
                            }

                        }
                    }
                    it++;
                }

                return true;

            }
            catch (Exception e)
            {                
                if (sw != null)
                    sw.Close();
                Trace.WriteLine(e.ToString());
                return false;                
            }

        }

        private bool EqualXmlDocs(XmlDocument xml1, XmlDocument xml2)
        {            
            return this.EqualXmlNodes(xml1.DocumentElement, xml2.DocumentElement);
        }

        /// <summary>
        /// Text nodes match only when their values are equal. Other nodes need equal attributes,
        /// and nodes without children compare by inner text. Otherwise children are compared
        /// pairwise in document order, and both child lists must end together, so every child node
        /// counts, comments included.
        /// </summary>
        private bool EqualXmlNodes(XmlNode node1, XmlNode node2)
        {
            if (node1 == null || node2 == null)
                return false;

            if (node1 is XmlText)
            {
                if (node2 is XmlText)
                {
                    if (node1.Value == node2.Value)
                        return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
                
            if ( !EqualAttributes(node1.Attributes, node2.Attributes))
                return false;

            if (!node1.HasChildNodes && !node2.HasChildNodes)
            {
                if (node1.InnerText != node2.InnerText)
                    return false;
                else
                    return true;
            }

                       
                        
            bool equal = true;
            // iterate over the childnodes.
            System.Collections.IEnumerator iter1 = node1.ChildNodes.GetEnumerator();
            System.Collections.IEnumerator iter2 = node2.ChildNodes.GetEnumerator();

            while (equal && iter1.MoveNext())
            {
                // get childnodes.
                XmlNode childNode1 = iter1.Current as XmlNode;
                if (iter2 == null)
                    return false;
                if (!iter2.MoveNext())
                    return false;

                XmlNode childNode2 = iter2.Current as XmlNode;
                equal = equal && EqualXmlNodes(childNode1, childNode2);                    
            }
            return equal && !iter2.MoveNext();
        }

        /// <summary>
        /// Attributes match by name and value regardless of order. Each matching pair is removed
        /// from a table built from the first set, so any leftover name, unmatched value or unknown
        /// name fails. An empty xmlns attribute on the second node is ignored.
        /// </summary>
        private bool EqualAttributes(XmlAttributeCollection attr1, XmlAttributeCollection attr2)
        {

            System.Collections.IEnumerator iterator = attr1.GetEnumerator();
            System.Collections.Hashtable hash = new System.Collections.Hashtable();
            while (iterator.MoveNext())
            {
                XmlAttribute attribute = iterator.Current as XmlAttribute;
                string name = attribute.Name;
                hash.Add(name, attribute);
            }

            System.Collections.IEnumerator iterator2 = attr2.GetEnumerator();
            while (iterator2.MoveNext())
            {
                XmlAttribute attribute = iterator2.Current as XmlAttribute;
                string name = attribute.Name;

                // exception namespace...
                if (name == "xmlns" && attribute.Value == string.Empty)
                {
                    continue;
                }

                if (hash.Contains(name))
                {
                    if ( ((XmlAttribute)hash[name]).Value == attribute.Value )
                        hash.Remove(name);
                }
                else
                {
                    return false;
                }
            }

            if (hash.Count > 0)
            {
                return false;
            }

            return true;
        }

	}
}
