using System.Xml;

namespace Connectivity.Library.Common.XML
{
	public static class XmlUtil
	{

		public static XmlElement AddElement(this XmlNode objNode, string strName, string strValue)
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if (objDoc == null)
			{
				objDoc = (XmlDocument)objNode;
			}
			
			XmlElement element;


			element = objDoc.CreateElement(strName);
			if (strValue != null)
			{
				element.InnerText = strValue;
			}

			objNode.AppendChild(element);
			return element;
		}

		public static XmlAttribute AddAttribute(this XmlNode objNode, string strName, string strValue)
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if (objDoc == null)
			{
				objDoc = (XmlDocument)objNode;
			}
			
			XmlAttribute attribute;


			attribute = objDoc.CreateAttribute(strName);
			if (strValue != null) attribute.Value = strValue;

			objNode.Attributes.SetNamedItem(attribute);
			return attribute;

		}

		public static XmlProcessingInstruction AddPI(XmlNode objNode, string strName, string strValue)
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if (objDoc == null)
			{
				objDoc = (XmlDocument)objNode;
			}
			
			XmlProcessingInstruction pi;


			pi = objDoc.CreateProcessingInstruction(strName,strValue);

			objNode.AppendChild(pi);
			return pi;
		}

		public static XmlDocument Parse(string strXml)
		{
			XmlDocument doc;
			doc = new XmlDocument();
			doc.LoadXml(strXml);
			return doc;
		}

		/// <summary>
		/// Grab text from the selected node without looking for CDATA.
		/// </summary>
		/// <param name="node">Node to select from.</param>
		/// <param name="strSelect">XPath expression for selecting which node to return.</param>
		/// <returns>Empty is nothing is found, otherwise the text of the node.</returns>
		public static string GetElementText(XmlNode node, string strSelect)
		{
			XmlNode nodeFind;

			nodeFind = node.SelectSingleNode(strSelect);

			if (nodeFind != null)
			{
                return nodeFind.InnerText;
			}
			return "";
		}
	}
}
