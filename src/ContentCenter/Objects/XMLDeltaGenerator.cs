/*
 * Compares two XML documents element by element and records their differences as a tree of
 * XMLNodeDeltaRecord objects. That tree can be written into a delta element, read back, and
 * replayed on a third document. Each element of the changed document is paired with an element of
 * the original either by name or, when a node identifier is registered for that name, by the
 * identifier's element ID. The default namespace is stripped from the text before parsing and
 * restored by ChangedXml. Generating uses the two-string constructor, GenerateDelta and Save;
 * applying uses the other constructor, then Load, ApplyDeltas and ChangedXml, with identifiers
 * registered before Load.
 */
using System;
using System.Collections;
using System.Xml;
using System.Diagnostics;
namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class XMLDeltaGenerator
    {
        /// <summary>
        /// An empty string leaves that document null, which makes GenerateDelta return false. Both
        /// strings write to the same default namespace field, so when both declare one, the changed
        /// text's value is kept.
        /// </summary>
        public XMLDeltaGenerator(string oriXML,
                                   string newXML)
        {
            if (oriXML.Length > 0)
            {
                m_OriXML = new XmlDocument();
                // The namespace must be removed before LoadXml, because the unprefixed names
                // passed to SelectSingleNode match only elements in no namespace.
                PurgeDefaultNamespace(ref oriXML, ref m_DefaultNamespace);
                m_OriXML.LoadXml(oriXML);
            }

            if (newXML.Length > 0)
            {
                m_NewXML = new XmlDocument();
                PurgeDefaultNamespace(ref newXML, ref m_DefaultNamespace);
                m_NewXML.LoadXml(newXML);
            }
        }

        /// <summary>
        /// Used for applying: only the target document is loaded, and errors from ApplyDeltas are
        /// added to the given collection.
        /// </summary>
        public XMLDeltaGenerator(string newXML, ErrorCollection collection)
        {
            m_ErrorCollection = collection;
            if (newXML.Length > 0)
            {
                m_NewXML = new XmlDocument();
                PurgeDefaultNamespace(ref newXML, ref m_DefaultNamespace);
                m_NewXML.LoadXml(newXML);
            }
        }

        /// <summary>
        /// A null identifier is ignored; registering a second identifier under a name already
        /// present makes Hashtable.Add throw.
        /// </summary>
        public void AddNodeIdentifier(string nodeName, XMLNodeIdentifier identifier)
        {
            if (identifier == null)
            {
                return;
            }
            if (m_NodeIdentifiers == null)
            {
                m_NodeIdentifiers = new Hashtable();
            }
            m_NodeIdentifiers.Add(nodeName, identifier);
        }

        /// <summary>
        /// Rebuilds the record tree from scratch under a root record that has no owner, generator
        /// or element, and returns whether any difference was found. Returns false when either
        /// document is missing.
        /// </summary>
        public bool GenerateDelta()
        {
            if ((m_NewXML == null) || (m_OriXML == null))
            {
                return false;
            }
            ClearDeltaRecords();
            m_RecordsRoot = new XMLNodeDeltaRecord(null, null, null);

            // The document elements themselves are not compared; only their descendants are.
            GenerateDeltaOneLevel(m_OriXML.DocumentElement, m_NewXML.DocumentElement, m_RecordsRoot);

            return AnyDeltaGenerated;
        }

        public bool AnyDeltaGenerated
        {
            get
            {
                // Any recorded change sets kAnyChildChanged on every ancestor, so the root carries
                // it exactly when something changed.
                return ((m_RecordsRoot != null) && m_RecordsRoot.IsStatusOn(XMLNodeDeltaRecord.Action.kAnyChildChanged));
            }
        }

        public XMLNodeDeltaRecord RecordsRoot
        {
            get
            {
                return m_RecordsRoot;
            }
        }

        /// <summary>
        /// Writes the registered identifiers, then the record tree, into dest; nothing is written
        /// when no delta was generated. dest must belong to a document, since new elements are
        /// created from its OwnerDocument.
        /// </summary>
        public void Save(XmlNode dest)
        {
            if (!AnyDeltaGenerated)
            {
                return;
            }
            // save Node identifiers
            XmlDocument doc = dest.OwnerDocument;
            // The identifiers are written ahead of the records so that Load can register them
            // before building the records.
            if ((m_NodeIdentifiers != null) && (m_NodeIdentifiers.Count > 0))
            {
                XmlElement idNodes = doc.CreateElement(CC_DELTA_NODE_IDS);
                dest.AppendChild(idNodes);
                IDictionaryEnumerator it = m_NodeIdentifiers.GetEnumerator();
                while (it.MoveNext())
                {
                    SaveNodeId((string)it.Key, (XMLNodeIdentifier)it.Value, idNodes);
                }
            }
            m_RecordsRoot.Save(dest);
        }

        public virtual XMLNodeIdentifier NodeIdentifier(string nodeName)
        {
            return NodeIdentifier(m_NodeIdentifiers, nodeName);
        }

        public virtual XMLNodeIdentifier NodeIdentifier(Hashtable htable, string nodeName)
        {
            if (htable == null)
            {
                return null;
            }
            return (XMLNodeIdentifier)htable[nodeName];
        }


        /// <summary>
        /// Rebuilds the identifiers and the record tree from a delta element written by Save. Saved
        /// identifiers are registered only for names not yet registered, so identifiers added
        /// beforehand keep priority.
        /// </summary>
        public void Load(XmlNode root)
        {
            ClearDeltaRecords();
            XmlNode IdNodes = root.SelectSingleNode(CC_DELTA_NODE_IDS);
            if (IdNodes != null)
            {
                foreach (XmlNode nodeID in IdNodes.SelectNodes(CC_DELTA_NODE_ID))
                {
                    LoadNodeID(nodeID);
                }
            }
            m_RecordsRoot = new XMLNodeDeltaRecord(null, this, null);
            m_RecordsRoot.Load(root, this);
        }

        /// <summary>
        /// Returns a new table of cloned identifiers, or null when none are registered. An entry
        /// whose clone throws is written to the trace output and left out of the copy.
        /// </summary>
        public Hashtable NodeIDMapCopy()
        {
            if (m_NodeIdentifiers == null)
            {
                return m_NodeIdentifiers;
            }
            IDictionaryEnumerator it = m_NodeIdentifiers.GetEnumerator();
            if (it == null)
            {
                return null;
            }
            Hashtable copy = new Hashtable();
            it.Reset();
            while (it.MoveNext())
            {
                try
                {
                    XMLNodeIdentifier id = ((XMLNodeIdentifier)it.Value).Clone();
                    copy.Add(it.Key, id);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.ToString());
                }
            }
            return copy;
        }
        /// <summary>
        /// Does nothing unless a delta was loaded and a target document exists; the target is
        /// changed in place.
        /// </summary>
        public void ApplyDeltas()
        {
            if ((m_RecordsRoot == null) || (m_NewXML == null))
            {
                return;
            }
            m_RecordsRoot.ApplyDeltas(m_NewXML.DocumentElement, null);
        }

        public ErrorCollection Errors
        {
            get
            {
                return m_ErrorCollection;
            }
        }

        public XmlDocument ChangedXml
        {
            get
            {
                // Restores the stripped default namespace as an xmlns attribute on the root before
                // returning the target document.
                if (!string.IsNullOrEmpty(m_DefaultNamespace))
                {
                    m_NewXML.DocumentElement.SetAttribute("xmlns", m_DefaultNamespace);
                }
                return m_NewXML;
            }
        }

        /// <summary>
        /// Removes the first xmlns="..." declaration found anywhere in the text and returns its
        /// value through nameSpaceName; when none is found, both arguments stay as they were. For
        /// &lt;a xmlns="u" b="1"/&gt;, nameSpaceName becomes u and the text becomes &lt;a
        /// b="1"/&gt;.
        /// </summary>
        public static void PurgeDefaultNamespace(ref string xmlStr, ref string nameSpaceName)
        {
            if (xmlStr == string.Empty)
            {
                return;
            }
            int pos = xmlStr.IndexOf("xmlns=\"");
            if (pos == -1)
            {
                return;
            }
            // Seven is the length of xmlns=", so the search for the closing quote starts at the
            // first character of the value.
            int endPos = xmlStr.IndexOf('\"', pos + 7);
            if (endPos == -1)
            {
                return;
            }

            nameSpaceName = xmlStr.Substring(pos + 7, endPos - (pos + 7));
            xmlStr = xmlStr.Remove(pos, endPos - pos + 1);
        }

        public bool SkipDeletedNodeCheck
        {
            get
            {
                return m_SkipDeletedNodeCheck;
            }
            set
            {
                m_SkipDeletedNodeCheck = value;
            }
        }

        public bool KeepFamilyResources
        {
            get { return m_bKeepDeletedFamResource; }
            set { m_bKeepDeletedFamResource = value; }
        }



        /// <summary>
        /// Each identifier becomes a NodeID child with its registered name in a Name attribute; the
        /// identifier's own Save writes the rest.
        /// </summary>
        protected void SaveNodeId(string name, XMLNodeIdentifier Id, XmlElement elem)
        {
            XmlElement newElem = elem.OwnerDocument.CreateElement(CC_DELTA_NODE_ID);
            elem.AppendChild(newElem);
            newElem.SetAttribute(CC_NAME, name);
            Id.Save(newElem);
        }

        protected void LoadNodeID(XmlNode nodeID)
        {
            XmlElement nodeIDElem = (XmlElement)nodeID;
            string name = nodeIDElem.GetAttribute(CC_NAME);
            // NodeID elements without a Name are skipped.
            if (name == string.Empty)
            {
                return;
            }
            XMLNodeIdentifier Id = NodeIdentifier(name);
            if (Id != null)
            { // already registered on this generator; keep the existing node identifier
                return;
            }
            Id = new XMLNodeIdentifier();
            Id.Load(nodeIDElem);
            AddNodeIdentifier(name, Id);
        }

        protected void ClearDeltaRecords()
        {
            m_RecordsRoot = null;
        }

        /// <summary>
        /// Records the differences among the element children of one level and recurses into paired
        /// children. Returns without recording when any argument is null or neither node has
        /// children.
        /// </summary>
        protected void GenerateDeltaOneLevel(XmlNode origNode,
                                              XmlNode changedNode,
                                              XMLNodeDeltaRecord parentDR)
        {
            if ((origNode == null) || (changedNode == null) || (parentDR == null) ||
                (!origNode.HasChildNodes && !changedNode.HasChildNodes))
            {
                return;
            }
            // Each level works on its own cloned identifiers.
            Hashtable idMapCopy = NodeIDMapCopy();
            XmlNode childNode = changedNode.FirstChild;
            while (childNode != null)
            {
                if (childNode.NodeType == XmlNodeType.Element)
                {
                    string nodeName = childNode.Name;
                    XMLNodeIdentifier Id = NodeIdentifier(idMapCopy, nodeName);
                    // The record attaches itself to parentDR on construction, even for a child
                    // that is then ignored. Such a record keeps status zero, so Save and
                    // ApplyDeltas skip it.
                    XMLNodeDeltaRecord rec = new XMLNodeDeltaRecord(parentDR, this, childNode);
                    XmlNode origChildNode = null;
                    if (Id == null)
                    {
                        // Without an identifier, the first same-named child of the original is
                        // taken, so repeated siblings all pair with that first one.
                        origChildNode = origNode.SelectSingleNode(nodeName);
                    }
                    else
                    {
                        if (Id.IgnoreNode(childNode))
                        {
                            childNode = childNode.NextSibling;
                            continue;
                        }
                        string elemId = string.Empty;
                        try
                        {
                            Hashtable idMap = Id.GetID2NodeMap(origNode, nodeName);
                            elemId = Id.ElementID(childNode);
                            // A child whose ID is absent from the original's map gets no pair and
                            // counts as added.
                            origChildNode = (XmlNode)idMap[elemId];
                        }
                        catch (Exception e)
                        {
                            // Any failure inside an identifier is rethrown as an
                            // ApplicationException carrying the inner exception's text.
                            throw new ApplicationException("Caught exception during GenerateDeltaOneLevel.\n" + e.ToString());
                        }
                    }
                    if (origChildNode == null)
                    {
                        // An added element is saved whole, so its children are not compared.
                        rec.SetStatusOn(XMLNodeDeltaRecord.Action.kAdded);
                    }
                    else
                    {
                        CompareNodes(rec, origChildNode, childNode);
                        if (childNode.HasChildNodes || origChildNode.HasChildNodes)
                        {
                            GenerateDeltaOneLevel(origChildNode, childNode, rec);
                        }
                    }
                }
                childNode = childNode.NextSibling;
            }
            // Deletions are found in a second pass over the original's children.
            ProcessDeletedNodes(origNode, changedNode, parentDR);
        }


        /// <summary>
        /// Sets kTextChanged when the text differs. Records each attribute that is new or has a
        /// different value as changed, and each attribute missing from the new element as deleted.
        /// Any exception is swallowed, leaving whatever was recorded before it.
        /// </summary>
        protected void CompareNodes(XMLNodeDeltaRecord deltaRec, XmlNode oldElem, XmlNode newElem)
        {
            if ((oldElem == null) || (newElem == null))
            {
                return;
            }
            try
            {
                if (DeltaUtils.GetNodeText(oldElem) != DeltaUtils.GetNodeText(newElem))
                {
                    deltaRec.SetStatusOn(XMLNodeDeltaRecord.Action.kTextChanged);
                }
                //
                // Process Attributes
                //
                XmlAttributeCollection newAttrLst = newElem.Attributes;
                XmlAttributeCollection oldAttrLst = oldElem.Attributes;
                if (newAttrLst == null && oldAttrLst == null)
                {
                    return;
                }
                if (newAttrLst != null)
                {
                    IEnumerator it = newAttrLst.GetEnumerator();
                    if (it != null)
                    {
                        it.Reset();
                        while (it.MoveNext())
                        {
                            XmlAttribute newAttr = (XmlAttribute)it.Current;
                            if (newAttr != null)
                            {
                                XmlAttribute oldAttr = null;
                                if (oldAttrLst != null)
                                {
                                    oldAttr = oldAttrLst[newAttr.Name];
                                }
                                if (oldAttr != null)
                                {
                                    if (oldAttr.Value != newAttr.Value)
                                    {
                                        deltaRec.AddChangedAttrib(newAttr.Name);
                                    }
                                }
                                else
                                {
                                    deltaRec.AddChangedAttrib(newAttr.Name);
                                }
                            }
                        }
                    }
                }
                //
                // What attributes got deleted?
                // 
                if (oldAttrLst != null)
                {
                    IEnumerator it = oldAttrLst.GetEnumerator();
                    if (it != null)
                    {
                        it.Reset();
                        while (it.MoveNext())
                        {
                            XmlAttribute oldAttr = (XmlAttribute)it.Current;
                            if (oldAttr != null)
                            {
                                XmlAttribute newAttr = null;
                                if (newAttrLst != null)
                                {
                                    newAttr = newAttrLst[oldAttr.Name];
                                }
                                if (newAttr == null)
                                {
                                    deltaRec.AddDeletedAttrib(oldAttr.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Marks the original's children that have no counterpart in the new node as deleted
        /// records under parentDR. Pairing works as in GenerateDeltaOneLevel but in the opposite
        /// direction. Does nothing when SkipDeletedNodeCheck is set.
        /// </summary>
        protected void ProcessDeletedNodes(XmlNode origNode,
                                            XmlNode newNode,
                                            XMLNodeDeltaRecord parentDR)
        {
            if (m_SkipDeletedNodeCheck)
            {
                return;
            }
            Hashtable idMapCopy = NodeIDMapCopy();
            XmlNode origChild = origNode.FirstChild;
            while (origChild != null)
            {
                if (origChild.NodeType == XmlNodeType.Element)
                {
                    string name = origChild.Name;
                    XMLNodeIdentifier Id = NodeIdentifier(idMapCopy, name);
                    XmlNode childNode = null;
                    if (Id == null)
                    {
                        childNode = newNode.SelectSingleNode(name);
                    }
                    else
                    {
                        if (Id.IgnoreNode(origChild))
                        {
                            origChild = origChild.NextSibling;
                            continue;
                        }
                        Hashtable idMap = Id.GetID2NodeMap(newNode, name);
                        string elemId = Id.ElementID(origChild);
                        childNode = (XmlNode)idMap[elemId];
                    }
                    // The deleted record keeps the original element, since the changed document
                    // has none; Save uses its name and identifier.
                    if (childNode == null)
                    {
                        //This node got deleted from the changed XML
                        XMLNodeDeltaRecord rec = new XMLNodeDeltaRecord(parentDR, this, origChild);
                        rec.SetStatusOn(XMLNodeDeltaRecord.Action.kDeleted);
                    }
                }
                origChild = origChild.NextSibling;
            }
        }
        private XmlDocument m_OriXML;
        private XmlDocument m_NewXML;
        private Hashtable m_NodeIdentifiers;
        private const string CC_DELTA_NODE_IDS = "CCDeltaNodeIDs";
        private const string CC_DELTA_NODE_ID = "NodeID";
        private const string CC_NAME = "Name";
        private XMLNodeDeltaRecord m_RecordsRoot;
        private ErrorCollection m_ErrorCollection;
        private string m_DefaultNamespace;
        private bool m_SkipDeletedNodeCheck;
        private bool m_bKeepDeletedFamResource;
    }
}
