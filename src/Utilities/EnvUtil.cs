/*
 * Builds cache, log and settings folder paths under the running Inventor application's app-data
 * folder. The folder is fetched once from the active COM instance and kept in static fields, so
 * Inventor must be running the first time a path is requested. Paths take the shape
 * <appdata>\Content Center[\appString]\Cache|Logs|Settings[\specificDir]; nothing here creates the
 * folders.
 */
using System;
using System.IO;


using InvApplication = Inventor.Application;

using Win32API = Connectivity.Library.Common.Windows.Win32API;
using System.Runtime.InteropServices;

namespace Connectivity.Library.Common.Utilities
{
	/// <summary>
	/// Static Utility class to get access to Inventor Environment Paths
	/// </summary>
	public class EnvUtil
	{
        /// <summary>
        /// NONE adds no type subfolder, which leaves &lt;appdata&gt;\Content
        /// Center[\appString][\specificDir].
        /// </summary>
        public enum StorageServerType
        {
            NONE,
            CACHE,
            LOG,
            SETTINGS
        }

		private static String _AllUsersAppDataPath;
		private static String _CurrentUserAppDataPath;

		private EnvUtil()
		{ }

		public static String GetStoragePath(StorageServerType serverType)
		{
			return GetStoragePath(serverType, null, null);
		}

		/// <summary>
		/// Returns the storage path that should be used for file caching, log files, 
		/// or xml data files
		/// </summary>
		/// <param name="serverType">
		/// log, cache, or settings
		/// </param>
		public static String GetStoragePath(StorageServerType serverType, String appString, string specificDir)
		{
			String sAppPath;
			// Only SETTINGS uses the current-user property; every other type uses
			// AllUsersAppDataPath. For example, with an app-data folder of C:\Data,
			// GetStoragePath(LOG, "Lib", null) returns C:\Data\Content Center\Lib\Logs.
			if (serverType== StorageServerType.SETTINGS)
			{
				sAppPath = CurrentUserAppDataPath;
			}
			else
			{
				sAppPath = AllUsersAppDataPath;
			}

			sAppPath = Path.Combine(sAppPath, "Content Center");

			if(appString != null)
				sAppPath = Path.Combine(sAppPath, appString);

			switch(serverType)
			{
				case StorageServerType.CACHE:
					sAppPath = Path.Combine(sAppPath,"Cache");
					break;
				case StorageServerType.LOG:
					sAppPath = Path.Combine(sAppPath,"Logs");
					break;
				case StorageServerType.SETTINGS:
					sAppPath = Path.Combine(sAppPath,"Settings");
					break;
				default:
					break;
			}

			if (specificDir != null)
				sAppPath = Path.Combine(sAppPath, specificDir);

			return sAppPath;

		}
		
		private static String GetInvAppDataPath(Boolean bAllUsers)
		{
			// Attaches to the running Inventor through the Running Object Table and reads its
			// AllUsersAppDataPath or CurrentUserAppDataPath; this throws when Inventor isn't running.
			InvApplication invApp = (InvApplication)Win32API.GetActiveObject("Inventor.Application");
            string appPath = bAllUsers ? invApp.AllUsersAppDataPath : invApp.CurrentUserAppDataPath;
			// Releases the runtime callable wrapper, so no reference to Inventor is kept after the
			// string has been read.
			Marshal.ReleaseComObject(invApp);

			return appPath;
		}

		public static String AllUsersAppDataPath
		{
			get
			{
				// Lazy cache: only the first access calls into Inventor, and if that call returns
				// null, the next access asks Inventor again.
				if (_AllUsersAppDataPath == null)
				{
					_AllUsersAppDataPath = GetInvAppDataPath(true);
				}
				return _AllUsersAppDataPath;
			}
		}

		public static String CurrentUserAppDataPath
		{
			get
			{
				if (_CurrentUserAppDataPath == null)
				{
					_CurrentUserAppDataPath = GetInvAppDataPath(false);
				}
				return _CurrentUserAppDataPath;
			}
		}

	}
}
