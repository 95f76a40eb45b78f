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
			
			XmlElement foo;


			foo = objDoc.CreateElement(strName);
			if (strValue != null)
			{
				foo.InnerText = strValue;
			}

			objNode.AppendChild(foo);
			return foo;
		}

		public static XmlAttribute AddAttribute(this XmlNode objNode, string strName, string strValue)
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if (objDoc == null)
			{
				objDoc = (XmlDocument)objNode;
			}
			
			XmlAttribute foo;


			foo = objDoc.CreateAttribute(strName);
			if (strValue != null) foo.Value = strValue;

			objNode.Attributes.SetNamedItem(foo);
			return foo;

		}

		public static XmlProcessingInstruction AddPI(XmlNode objNode, string strName, string strValue)
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if (objDoc == null)
			{
				objDoc = (XmlDocument)objNode;
			}
			
			XmlProcessingInstruction foo;


			foo = objDoc.CreateProcessingInstruction(strName,strValue);

			objNode.AppendChild(foo);
			return foo;
		}

		public static XmlDocument Parse(string strXml)
		{
			XmlDocument foo;
			foo = new XmlDocument();
			foo.LoadXml(strXml);
			return foo;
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
