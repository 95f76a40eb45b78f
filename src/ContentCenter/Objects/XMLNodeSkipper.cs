/*
 * Identifier whose IgnoreNode rejects every node, so GetID2NodeMap on it returns an empty map.
 */
using System.Xml;
namespace Connectivity.Library.Common.ContentCenter.Objects
{
	internal class XMLNodeSkipper : XMLNodeIdentifier
	{
		public override XMLNodeIdentifier Clone()
		{
			return(new XMLNodeSkipper());
		}
		
		public override bool IgnoreNode(XmlNode elem)
		{
			return(true);
		}

	}//class
}
