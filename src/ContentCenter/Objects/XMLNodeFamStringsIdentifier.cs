using System;
using System.Xml;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// Derives XMLNodeIdentifier and handles spl attrib within FamStrings template value...
	/// </summary>
	public class XMLNodeFamStringsIdentifier : XMLNodeIdentifier
	{
		//attrib names in Param Template Value node in colTemp.xml
		private const string sAttrCategoryParameter = "CategoryParameter";
		private const string sAttrTemplateParameterId = "TemplateParameterId";
		private const string CC_ATTR_NAME2 = "AttrName2";
		private string m_AttributeName2;
		public XMLNodeFamStringsIdentifier()
		{
			m_AttributeName = sAttrCategoryParameter;
			m_AttributeName2 = sAttrTemplateParameterId;
		}
		public override XMLNodeIdentifier Clone()
		{
			XMLNodeFamStringsIdentifier newObj = new XMLNodeFamStringsIdentifier();
			newObj.m_SubNodeName = m_SubNodeName;
			newObj.m_AttributeName = m_AttributeName;
			newObj.m_AttributeName2 = m_AttributeName2;
			newObj.m_OptAttrName = m_OptAttrName;
			return (newObj);
		}
		public override string ElementID(XmlNode elem)
		{
			if(elem == null){return(String.Empty);}
			string idStr = String.Empty;
			int len = m_SubNodeName.Length;
			int curLen = m_AttributeName.Length;
			if(len == 0 && curLen == 0)
			{
				//The text within elem is itself is unique
				//used when various term sub-nodes under ParamTemplate...
				idStr = DeltaUtils.GetNodeText(elem);
			}
			else if(len == 0 && curLen > 0)
			{//within the node there is an attribute whose valu identifies the node...
				idStr = XMLNodeIdentifier.AttributeValue(elem, m_AttributeName);
				if(idStr.Length == 0)
				{
					idStr = XMLNodeIdentifier.AttributeValue(elem, m_AttributeName2);
				}
			}
			else if(len > 0)
			{//there is a sub node....get the valu from the elemen't sub nodes...
				idStr = base.ElementID(elem);
			}
			return(idStr);
		}
		public override void Load(XmlElement elem)
		{
			base.Load (elem);
			m_AttributeName2 = elem.GetAttribute(CC_ATTR_NAME2);
		}
		public override void Save(XmlElement elem)
		{
			base.Save (elem);
			elem.SetAttribute(CC_ATTR_NAME2, m_AttributeName2);
		}
		public override void CopyId(XmlNode fromNode , XmlNode toNode)
		{
			int len = m_SubNodeName.Length;
			int curLen = m_AttributeName.Length;
			int curLen2 = m_AttributeName2.Length;
			int lenOpt = m_OptAttrName.Length;
			if(len == 0 && curLen == 0 && curLen2 == 0 && lenOpt == 0)
			{
				//The text within elem is itself is unique...so copy the text
				//used when various term sub-nodes under ParamTemplate...
				DeltaUtils.SetNodeText(toNode, DeltaUtils.GetNodeText(fromNode));
				return;
			}
			XmlNode fromSubNode;
			XmlElement newElement;
			if((len == 0 && curLen > 0) || curLen2 > 0)
			{//within the node there is an attribute whose valu identifies the node...
				//used to handle 
				//<ParamTemplateValue CategoryParameter="65546"><DataType>text</DataType></ParamTemplateValue>
				XmlElement origElem = (XmlElement) fromNode;
				XmlElement copyElem = (XmlElement) toNode;
				string value = origElem.GetAttribute(m_AttributeName);
				if(value.Length > 0)
				{
					copyElem.SetAttribute(m_AttributeName, value);
				}
				else
				{
					value = origElem.GetAttribute(m_AttributeName2);
					copyElem.SetAttribute(m_AttributeName2, value);
				}
				//if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
				if(lenOpt > 0)
				{
					string str = origElem.GetAttribute(m_OptAttrName);
					if(str.Length > 0)
					{
						copyElem.SetAttribute(m_OptAttrName, str);
					}
				}
				return;
			}
			else
			{//there is a sub node....get the valu from the elemen't sub nodes...
				//used to handle the term
				//<ParamTemplateValue><Term TermTemplateId="10113">_x000D_
				//<Value><![CDATA[1.260000f ]]></Value>	
				//</Term></ParamTemplateValue>_x000D_
				fromSubNode = fromNode.SelectSingleNode(m_SubNodeName);
				if(fromSubNode == null)
				{ return; }
				newElement = toNode.OwnerDocument.CreateElement(m_SubNodeName);
				toNode.AppendChild(newElement);
				if(curLen == 0)
				{//value in the text..
					DeltaUtils.SetNodeText(newElement, DeltaUtils.GetNodeText(fromSubNode));
					return;
				}				
				//value in the attribute...
				XmlElement origSubNode = (XmlElement) fromSubNode;
				newElement.SetAttribute(m_AttributeName, origSubNode.GetAttribute(m_AttributeName));
				//if the optional is present then <m_AttributeName>+<m_OptAttrName> together should be treated as Unique id val
				if(lenOpt > 0)
				{
					string str = origSubNode.GetAttribute(m_OptAttrName);
					if(str.Length > 0)
					{
						newElement.SetAttribute(m_OptAttrName, str);
					}
				}
				return;
			}
		}
		
	}
}
