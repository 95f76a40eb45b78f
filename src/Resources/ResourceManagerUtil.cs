/*
 * Looks up strings and objects in a ResourceManager for a culture given by name. The instance
 * methods pass this manager, the static overloads taking a base name and assembly build a new
 * ResourceManager on each call, and every path ends in the overloads that take a ResourceManager.
 */
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace Connectivity.Library.Common.Resources
{
	public class ResourceManagerUtil : ResourceManager
	{
		public ResourceManagerUtil():base( "Connectivity.Library.ContentCenterCommon.Resources.CommonResources", Assembly.GetExecutingAssembly()){}
		public ResourceManagerUtil( string resourceId, Assembly assembly ) : base( resourceId, assembly ) {}

		public string GetString( string strresourceName, string strculture )
		{
			return GetString( this, strresourceName, strculture );
		}

		public object GetObject( string strresourceName, string strculture )
		{
			return GetObject( this, strresourceName, strculture );
		}

		public static string GetString( string resourceId, Assembly assembly, string strresourceName, string strculture )
		{
			return GetString( new ResourceManager( resourceId, assembly ), strresourceName, strculture );
		}

		public static object GetObject( string resourceId, Assembly assembly, string strresourceName, string strculture )
		{
			return GetObject( new ResourceManager( resourceId, assembly ), strresourceName, strculture );
		}

		public static string GetString( ResourceManager rm, string strresourceName, string strculture )
		{
			CultureInfo culture = null;
			// An empty name leaves culture null, so ResourceManager falls back to the current UI
			// culture; a null name is not treated as empty and reaches the CultureInfo
			// constructor.
			if( strculture !="" )
				culture = new CultureInfo( strculture );
			return rm.GetString( strresourceName, culture );
		}
		
		public static object GetObject( ResourceManager rm,  string strresourceName, string strculture )
		{
			CultureInfo culture = null;
			if( strculture !="" )
				culture = new CultureInfo( strculture );
			return rm.GetObject( strresourceName, culture );
		}
	}
}
