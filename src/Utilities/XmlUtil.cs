using System;
using System.Xml;

using System.Globalization;

namespace Connectivity.Library.Common.Utilities
{
	public class XmlUtil
	{
		/// <summary>
		/// A Util class has all static methods. 
		/// This hides the constructor
		/// </summary>
		private XmlUtil()
		{
		}

		/// <summary>
		/// Adds a new element
		/// </summary>
		static public XmlElement AddElement( XmlNode objNode, string strName )
		{
			return AddElement( objNode, strName, null );
		}

		/// <summary>
		/// Adds a new element with a value
		/// </summary>
		static public XmlElement AddElement( XmlNode objNode, string strName, string strValue )
		{
			XmlDocument objDoc = objNode.OwnerDocument;
			if( objDoc == null )
				objDoc = (XmlDocument)objNode;
			XmlElement element = objDoc.CreateElement( strName );
			if( strValue != null )
				element.InnerText = strValue;
			objNode.AppendChild( element );
			return element;
		}
	
		static public XmlAttribute AddAttribute( XmlNode objNode, string strName, string strValue )
		{
			// This is the key. If the document changed to this node, the attributes were lost.
			XmlDocument objDoc = objNode.OwnerDocument;	
			if( objDoc == null )
				objDoc = (XmlDocument)objNode;
			XmlAttribute attribute = objDoc.CreateAttribute(strName);
			if( strValue != null )
				attribute.Value = strValue;
			objNode.Attributes.SetNamedItem( attribute );
			return attribute;
		}

		static public XmlProcessingInstruction AddPI( XmlNode objNode, string strName, string strValue )
		{
			// This is the key. If the document changed to this node, the attributes were lost.
			XmlDocument objDoc = objNode.OwnerDocument;	
			if( objDoc == null )
				objDoc = (XmlDocument)objNode;
			XmlProcessingInstruction pi = objDoc.CreateProcessingInstruction( strName, strValue );
			objNode.AppendChild( pi );
			return pi;
		}	

		static public XmlDocument Parse( string strXml )
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml( strXml );
			return doc;
		}

		/// <summary>
		/// Returns the text value of the node as selected in strSelect.
		/// If the node isn't found, returns empty.
		/// </summary>
		static public string GetElementText( XmlNode node, string strSelect )
		{
			XmlNode objNode = node.SelectSingleNode( strSelect );
			if( objNode == null )
				return string.Empty;
			return objNode.InnerText;
		}
		private static NumberFormatInfo NFI;
		static XmlUtil()
		{
			XmlUtil.NFI = new NumberFormatInfo();
			XmlUtil.NFI.NumberDecimalDigits = 6;
		}
		public static string ToString(double value)
		{
			return Math.Round(value, 6).ToString(XmlUtil.NFI);
		}

		public static double ToDouble(string strValue)
		{
			return Math.Round(XmlConvert.ToDouble(strValue), 6);
		}
	}
}
