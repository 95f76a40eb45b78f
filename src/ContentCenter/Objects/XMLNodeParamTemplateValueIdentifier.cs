/*
 * Node identifier keyed on the CategoryParameter attribute of each element's CategoryParameterRef
 * child. It skips every element whose key is not one of a fixed set of eight values, so
 * GetID2NodeMap maps only those parameters. The default Hashtable compares keys exactly, so a key
 * that differs only in letter case is skipped.
 */
using System.Xml;
using System.Collections;
namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// Implements a handler to handle the CategoryParameter "uuid" within the ParamTemplateValue elements
	/// within ColTemp.xml file. Ignores all nodes other than those defined in the list within the 
	/// function IGnoreNode
	/// </summary>
	public class XMLNodeParamTemplateValueIdentifier : XMLNodeIdentifier
	{
		//constants to represent various attrutbe values
		private const string DISPLAY_NAME = "05415f3d-3907-474b-a020-eb9d644f4cf3";
		private const string DESCRIPTION = "13903e3d-64b1-4950-80da-f627842ea37f";
		private const string STANDARD_ORG = "8f5914e1-4693-403f-8ab5-d37768198c9d";
		private const string STANDARD = "0c0a119c-1e12-4c84-803f-101930972f5e";
		private const string MANUFACTURER = "cd6c7a72-a28a-4e50-99a9-2c7f4e13e5ad";
		private const string STD_REV = "91d5a463-65c2-4fde-b823-3b7fea5e8e17";
		private const string INTERNAL_NAME = "cf1d0246-76d9-4b4a-8305-fa0409afb5c1";
		private const string FOLDER_NAME = "3f06958e-8713-4116-9be7-ed6184ecc97b";
		//template strings
		private const string sCategoryParameterRef = "CategoryParameterRef";
		private const string sCategoryParameter = "CategoryParameter";

		/// <summary>
		/// Used as a set; the stored value 1 is never read here.
		/// </summary>
		private Hashtable m_AllowedParams;

		private void InitParamsTable()
		{
			if(m_AllowedParams == null){m_AllowedParams = new Hashtable();}
			m_AllowedParams.Add(DISPLAY_NAME, 1);
			m_AllowedParams.Add(DESCRIPTION, 1);
			m_AllowedParams.Add(STANDARD_ORG, 1);
			m_AllowedParams.Add(STANDARD, 1);
			m_AllowedParams.Add(MANUFACTURER, 1);
			m_AllowedParams.Add(STD_REV, 1);
			m_AllowedParams.Add(INTERNAL_NAME, 1);
			m_AllowedParams.Add(FOLDER_NAME, 1);
		}
		public XMLNodeParamTemplateValueIdentifier() : base(sCategoryParameterRef, sCategoryParameter)
		{
			InitParamsTable();
		}
		/// <summary>
		/// Rebuilds from the constructor, so an OptionalAttrib set on this instance and any map it
		/// has built are not carried over.
		/// </summary>
		public override XMLNodeIdentifier Clone()
		{
			return (new XMLNodeParamTemplateValueIdentifier());
		}
		/// <summary>
		/// Returns true, which skips the element, when the element is null, lacks the child, has an
		/// empty key, or has a key outside the allowed set.
		/// </summary>
		public override bool IgnoreNode(XmlNode elem)
		{
			if(elem == null){return(true);}
			XmlNode paramNode = elem.SelectSingleNode(sCategoryParameterRef);
			if(paramNode == null){return(true);}
			string key = (paramNode as XmlElement).GetAttribute(m_AttributeName);
			if(key == string.Empty){return(true);}
			if( !(m_AllowedParams.Contains(key)) ){return(true);}
			return(false);
		}
	}//class
}
