using System;
using System.Xml;
using System.Collections;
using System.Diagnostics;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Base class used in Comparison operations with two XML trees
    /// Identifies XmlNode by unique value
    /// Unique value can be either element's text value or attribute value
    /// </summary>
    public class XMLNodeIdentifier : ICloneable
    {
        //These are the start parameters to be passed to the class instance.

        //Name of subNode. Can be empty if identifier is in the current XmlNode and not in the linked node
        protected string m_SubNodeName;
        //Name of attribute within the sub node  Can be empty if identifier is in the text value and not in the attribute
        protected string m_AttributeName;
        //If the id is of the form <attrName1attrName2...> then <OptAttrName> contains the remaining attribute names beyond 2 attributes
        protected string m_OptAttrName;


        //Hash of map id values with actual xmlNodes. This map is created by calling <GetID2NodeMap> and used elsewhere...
        protected Hashtable m_Id2NodeMap;


        //Names of parameters in class's save and load procedures
        protected const string CC_SUBNODE_NAME = "SubNodeName";
        protected const string CC_ATTR_NAME = "AttrName";
        protected const string CC_OPT_ATTR_NAME = "OptAttrName";


        /// <summary>
        /// This constructor does nothing - needed for Save and Load operations
        /// </summary>
        public XMLNodeIdentifier()
        {
            m_SubNodeName = String.Empty;
            m_AttributeName = String.Empty;
            m_OptAttrName = String.Empty;
        }

        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="subNode">subNode name</param>
        /// <param name="subnodeAttr">attribute to be used within a sub node</param>
        /// <param name="optionalAttr">optional attribute appended to the id</param>
        public XMLNodeIdentifier(string subNode, string subnodeAttr, string optionalAttr)
        {
            m_SubNodeName = subNode;
            m_AttributeName = subnodeAttr;
            m_OptAttrName = optionalAttr;
        }
        /// <summary>
        ///Constructor with parameters
        /// </summary>
        /// <param name="subNode">subNode name</param>
        /// <param name="subNodeAttr">attribute to be used within a sub node</param>
        public XMLNodeIdentifier(string subNode, string subNodeAttr)
            : this(subNode, subNodeAttr, String.Empty)
        {

        }
        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="attributeName">attribute to be used within current node</param>
        public XMLNodeIdentifier(string attributeName)
            : this(String.Empty, attributeName, String.Empty)
        {

        }
        /// <summary>
        /// Copy constructor...
        /// </summary>
        /// <param name="src">object id copying from</param>
        public XMLNodeIdentifier(XMLNodeIdentifier src)
            : this(src.SubNode, src.Attrib, src.OptionalAttrib)
        {

        }
        #region public read-only members

        /// <summary>
        /// Makes a clone of the instance
        /// </summary>
        /// <returns>Cloned object</returns>
        public virtual XMLNodeIdentifier Clone()
        {
            //A deep copy is meaningful here; though we could also use the copy constructor.
            XMLNodeIdentifier newObj = new XMLNodeIdentifier(m_SubNodeName, m_AttributeName, m_OptAttrName);
            return (newObj);
        }

        //We expect XMLNodeIdentifier to always be a cloneable object,
        //so implement IClneable...
        object ICloneable.Clone()
        {
            return (this.Clone());
        }

        /// <summary>
        /// Read-only property returning subNode name
        /// </summary>
        public string SubNode
        {
            get { return m_SubNodeName; }
        }
        /// <summary>
        /// read-only property - returns attribute name in the subNode
        /// </summary>
        public string Attrib
        {
            get { return m_AttributeName; }
        }

        public string OptionalAttrib
        {
            get
            {
                return m_OptAttrName;
            }
            set
            {
                m_OptAttrName = value;
            }
        }
        /// <summary>
        /// This method is to be implemented by a derived class if some extra checking is required
        /// This method is useful when there are multiple nodeNames with the same sub-nodeNames.
        /// THe nodeName varies based on its position within the XML tree
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public virtual bool IgnoreNode(XmlNode elem)
        {
            return false;
        }
        /// <summary>
        /// This method is called to retrieved the unique id for this node.
        /// </summary>
        /// <param name="elem"></param>
        /// <returns>String representing the unique id</returns>
        public virtual string ElementID(XmlNode elem)
        {
            string idStr = String.Empty;
            int len = m_SubNodeName.Length;
            int curLen = m_AttributeName.Length;
            int lenOpt = m_OptAttrName.Length;
            if (len == 0 && curLen == 0)
            {
                //The text within elem is itself is unique
                idStr = DeltaUtils.GetNodeText(elem);
            }
            else if (len == 0 && curLen > 0)
            {//within the node there is an attribute whose valu identifies the node...
                idStr = XMLNodeIdentifier.AttributeValue(elem, m_AttributeName);
                //if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
                if (lenOpt > 0)
                {
                    idStr += XMLNodeIdentifier.AttributeValue(elem, m_OptAttrName);
                }
            }
            else if (len > 0)
            {//there is a sub node....get the valu from the elemen't sub nodes...
                XmlNode subElem = elem.SelectSingleNode(m_SubNodeName);
                if (subElem == null)
                { return String.Empty; }
                if (curLen == 0)
                {//value in the text..
                    idStr = DeltaUtils.GetNodeText(subElem);
                }
                else
                {//value in the attribute...
                    idStr = XMLNodeIdentifier.AttributeValue(subElem, m_AttributeName);
                    //if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
                    if (lenOpt > 0)
                    {
                        idStr += XMLNodeIdentifier.AttributeValue(subElem, m_OptAttrName);
                    }

                }
            }
            return (idStr);
        }

        /// <summary>
        /// This method is to be implemented by a derive class. This method copies the id from the fromNode to toNode
        /// </summary>
        /// <param name="fromNode"></param>
        /// <param name="toNode"></param>
        public virtual void CopyId(XmlNode fromNode, XmlNode toNode)
        {
            int len = m_SubNodeName.Length;
            int curLen = m_AttributeName.Length;
            int lenOpt = m_OptAttrName.Length;
            if (len == 0 && curLen == 0 && lenOpt == 0)
            {
                //The text within elem is itself is unique...so copy the text
                DeltaUtils.SetNodeText(toNode, DeltaUtils.GetNodeText(fromNode));
                return;
            }
            XmlNode fromSubNode;
            XmlElement newElement;
            if (len == 0 && curLen > 0)
            {//within the node there is an attribute whose valu identifies the node...
                XmlElement origElem = (XmlElement)fromNode;
                XmlElement copyElem = (XmlElement)toNode;
                copyElem.SetAttribute(m_AttributeName, origElem.GetAttribute(m_AttributeName));
                //if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
                if (lenOpt > 0)
                {
                    string str = origElem.GetAttribute(m_OptAttrName);
                    if (str.Length > 0)
                    {
                        copyElem.SetAttribute(m_OptAttrName, str);
                    }
                }
                return;
            }
            //there is a sub node....get the valu from the elemen't sub nodes...
            fromSubNode = fromNode.SelectSingleNode(m_SubNodeName);
            if (fromSubNode == null)
            { return; }
            newElement = toNode.OwnerDocument.CreateElement(m_SubNodeName);
            toNode.AppendChild(newElement);
            if (curLen == 0)
            {//value in the text..
                DeltaUtils.SetNodeText(newElement, DeltaUtils.GetNodeText(fromSubNode));
                return;
            }
            //value in the attribute...
            XmlElement origSubNode = (XmlElement)fromSubNode;
            newElement.SetAttribute(m_AttributeName, origSubNode.GetAttribute(m_AttributeName));
            //if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
            if (lenOpt > 0)
            {
                string str = origSubNode.GetAttribute(m_OptAttrName);
                if (str.Length > 0)
                {
                    newElement.SetAttribute(m_OptAttrName, str);
                }
            }
            return;
        }
        /// <summary>
        /// Creates a hash of unique-id and the node that has the id.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        public Hashtable GetID2NodeMap(XmlNode root, string nodeName)
        {
            if (m_Id2NodeMap == null)
            {
                m_Id2NodeMap = new Hashtable(StringComparer.OrdinalIgnoreCase);
            }
            if (m_Id2NodeMap.Count > 0)
            {//already built..
                return (m_Id2NodeMap);
            }
            //Build the map if not already built...
            XmlNodeList nodeList = root.SelectNodes(nodeName);
            if (nodeList == null) return (m_Id2NodeMap);
            foreach (XmlNode elem in nodeList)
            {
                if (IgnoreNode(elem))
                {
                    continue;
                }
                string id = ElementID(elem);
                if (id.Length == 0)
                {//no unique id found..so skip
                    continue;
                }
                try
                {
                    m_Id2NodeMap.Add(id, elem);
                }
                catch (Exception e)
                {//id already added to the hashtable..
                    Trace.WriteLine(e.ToString());
                };
            }
            return (m_Id2NodeMap);
        }
        /// <summary>
        /// clears all temp maps
        /// </summary>
        public void ClearMap()
        {
            if (m_Id2NodeMap != null)
                m_Id2NodeMap.Clear();
        }
        #region Save/Load
        /// <summary>
        /// Save's this NodeId parameters to the src XmlElement
        /// </summary>
        /// <param name="elem"></param>
        public virtual void Save(XmlElement elem)
        {
            elem.SetAttribute(CC_SUBNODE_NAME, m_SubNodeName);
            elem.SetAttribute(CC_ATTR_NAME, m_AttributeName);
            elem.SetAttribute(CC_OPT_ATTR_NAME, m_OptAttrName);
        }

        /// <summary>
        ///  Loads its class parameters from the element passed
        /// </summary>
        /// <param name="elem"></param>
        public virtual void Load(XmlElement elem)
        {
            m_SubNodeName = elem.GetAttribute(CC_SUBNODE_NAME);
            m_AttributeName = elem.GetAttribute(CC_ATTR_NAME);
            m_OptAttrName = elem.GetAttribute(CC_OPT_ATTR_NAME);
        }
        #endregion
        #endregion
        #region helpers

        protected static string AttributeValue(XmlNode node, string attrName)
        {
            string strVal = string.Empty;
            XmlAttributeCollection coll = node.Attributes;
            if (coll == null) return (strVal);
            XmlAttribute attrNode = coll[attrName];
            if (attrNode == null) return (strVal);
            return (attrNode.Value);
        }
        #endregion
    }
}
