/*
 * Keeps named wall-clock timers in one static table shared by all callers, and appends each begin,
 * end and checkpoint as a line of text to a log file, but only when logging is switched on in the
 * current user's registry. The registry is read once, on the first log call. BeginTimer records
 * the start time and EndTimer forgets it; a name that was never started measures from now, so its
 * elapsed time is about zero.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

namespace Connectivity.Library.Common.Performance
{
	/// <summary>
	/// Summary description for Stopwatch.
	/// </summary>
	public class Stopwatch
	{
		private static Hashtable g_stopWatches = new Hashtable();
		private static bool g_bInitialized = false;
		private static bool g_bLogging = false;
		/// <summary>
		/// Used when logging is on but no LibraryLoggingPath value is set.
		/// </summary>
		private static string g_sLogPath = @"c:\temp\librarylog.txt";
		
		public Stopwatch()
		{
		}

		private static void InitializeGlobals()
		{
			if (!g_bInitialized)
			{
				// LibraryLogging must be stored as a DWORD, because the (int) cast throws for any
				// other value type; any value above zero turns logging on.
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Autodesk");
				if (regKey != null)
				{
					Object obj = regKey.GetValue("LibraryLogging");
					if (obj != null)
						g_bLogging = ((int)obj > 0);

					if (g_bLogging)
					{
						obj = regKey.GetValue("LibraryLoggingPath");
						if (obj != null)
							g_sLogPath = (String)obj;
					}
					regKey.Close();
				}
				// Set even when the key is missing, so the registry is read only once per process
				// and later changes to it are ignored.
				g_bInitialized = true;
			}
		}

		public static void LogInfo(String sInfo)
		{
			InitializeGlobals();
			if (g_bLogging)
			{
				// The file is opened in append mode and closed again for every message; it is
				// created if missing, but its folder must already exist.
				StreamWriter sw = new StreamWriter(
					g_sLogPath, true);
				if (sw != null)
				{
					sw.WriteLine(sInfo);
					sw.Close();
				}
			}
		}

		public static void BeginTimer(String sTimerName) 
		{
			g_stopWatches[sTimerName] = DateTime.Now;
			GetTimerElapsedTime(sTimerName, "--->BeginTimer<---");
		}	

		public static void EndTimer(String sTimerName) 
		{
			GetTimerElapsedTime(sTimerName, "--->EndTimer<---");
			g_stopWatches.Remove(sTimerName);
		} 
    
		public static DateTime GetTimerStart(String sTimerName) 
		{ 
			if (!g_stopWatches.ContainsKey(sTimerName))
				return DateTime.Now;
			return (DateTime)g_stopWatches[sTimerName]; 
		} 
    
		public static TimeSpan GetTimerElapsedTime(String sTimerName) 
		{
			return GetTimerElapsedTime(sTimerName, "");
		}
		public static TimeSpan GetTimerElapsedTime(String sTimerName, 
								String sCheckPoint) 
		{
			TimeSpan ts = DateTime.Now - 
				GetTimerStart(sTimerName); 


			LogInfo("Timer [" + sTimerName + 
				"], Checkpoint [" + sCheckPoint + "]: " 
				+ ts.TotalMilliseconds.ToString());

			return ts;
		} 		
	}
}
