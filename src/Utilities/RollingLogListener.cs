/*
 * A trace listener that writes to a file whose name carries the date and time it was opened, and
 * that switches to a new file on the first write after each local midnight; failures can also be
 * copied to the Windows event log. A derived class supplies its settings through Initialize, which
 * the base constructor calls; RollingLogListener reads them from an application config section.
 * Missing settings fall back to built-in defaults, and each new line written gets a timestamp
 * prefix.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Configuration;
using System.Collections;

using Connectivity.Library.Common.Windows;

namespace Connectivity.Library.Common.Utilities
{
	/// <summary>
	///
	/// Rolling Logger abstract base class
	///
	/// This is the BCL "Rolling Logger" modified to automatically create 
	/// the path to the file when opening the log stream. 
	///
	/// Users would derive from this class and implement an abstract Initialize 
	/// method,
	/// so it is easy to have 
	///		a) custom global log files or 
	///		b) per application or 
	///		c) custom log files (all within your
	///		control), -- All need to call the base class 
	///		constructor passing the rolling log 
	///		configuration (embedded config file)
	/// e.g. to have custom global log files... the Initialize method could implement
	/// reading the rolling log config from the app config file.
	///
	/// </summary>
	public abstract class RollingLogger : TextWriterTraceListener
	{
		/// <summary>
		/// Defaults used when Initialize returns null or leaves a value empty; the file name is the
		/// base, then the formatted date, then the extension, with no separator added.
		/// </summary>
		private string m_baseFileName = @"c:\temp\sl";
		private string m_format = @"-yyyyMMddHHmm";
		private string m_ext = ".log";

		/// <summary>
		/// Starts at DateTime.MinValue, so the first Write or WriteLine always rotates, reopening
		/// the file and setting the next midnight.
		/// </summary>
		private DateTime m_nextCheck;

		private System.Diagnostics.EventLog m_log;

		public RollingLogger()
		{
			// Initialize is called from the base constructor, so an override runs before the
			// derived class's constructor body and before its instance field initializers.
			RollingLoggerData rollingLoggerData = Initialize();
            if (rollingLoggerData != null)
            {
                // Only a source that is already registered is used; none is created here.
                if (rollingLoggerData.EventLogSource != null &&
                    rollingLoggerData.EventLogSource.Length > 0 &&
                    EventLog.SourceExists(rollingLoggerData.EventLogSource) == true)
                {
                    m_log = new EventLog();
                    m_log.Source = rollingLoggerData.EventLogSource;
                }

                if (rollingLoggerData.BaseFileName != null &&
                    rollingLoggerData.BaseFileName.Length > 0)
                {
                    m_baseFileName = rollingLoggerData.BaseFileName;
                }

                if (rollingLoggerData.LogFileExtension != null &&
                    rollingLoggerData.LogFileExtension.Length > 0)
                {
                    m_ext = rollingLoggerData.LogFileExtension;
                }

                if (rollingLoggerData.DateFormat != null &&
                    rollingLoggerData.DateFormat.Length > 0)
                {
                    m_format = rollingLoggerData.DateFormat;
                }
            }
			// DatedFile opens the file in append mode with ReadWrite sharing, so other writers can
			// hold the same file open at the same time.
			Writer = DatedFile(m_baseFileName, m_format, m_ext);
		}
			
		public abstract RollingLoggerData Initialize();

		public override void Fail(string message)
		{
			// The message goes to the event log as an Error entry first; the base Fail then
			// reports it through the listener as usual.
			if (m_log != null)
				m_log.WriteEntry(message, EventLogEntryType.Error);
			
			base.Fail (message);
		}

		public override void Fail(string message, string detailed)
		{
			if (m_log != null)
				m_log.WriteEntry(message + "\r\n" + detailed, EventLogEntryType.Error);

			base.Fail (message, detailed); 
		}

		public override void Write(string message)
		{
			WriteDate();
			base.Write(message);
		}

		public override void WriteLine(string message)
		{
			WriteDate();
			base.WriteLine(message);
		}

		/// <summary>
		/// Checks for rotation and adds the timestamp; it runs before every Write and WriteLine.
		/// </summary>
		private void WriteDate()
		{
			DateTime now = DateTime.Now;
			if (now >= m_nextCheck)
			{
				DateTime dt = now;
				// Stripping the milliseconds, seconds, minutes and hours and adding one day gives
				// the next local midnight: 14:30:05.250 becomes 00:00:00 on the following day.
				dt = dt.AddMilliseconds(-dt.Millisecond);
				dt = dt.AddSeconds(-dt.Second);
				dt = dt.AddMinutes(-dt.Minute);
				dt = dt.AddHours(-dt.Hour);
				dt = dt.AddDays(1);

				m_nextCheck = dt;

				// Flushing before Close sends buffered text to the old file before Writer is
				// replaced by the new one.
				this.Flush();
				this.Close();
				Writer = DatedFile(m_baseFileName, m_format, m_ext);
			}
			
			// NeedIndent is true only at the start of a line, so a timestamp is written once per
			// line and not before text that continues a line.
			if (NeedIndent)
				Writer.Write(now.ToString() + " ");
		
		}

		private static void EnsureDirectoryExists(String filepath)
		{
			string sDir = Path.GetDirectoryName(filepath);
			if (!String.IsNullOrEmpty(sDir) && !Directory.Exists(sDir))
				Directory.CreateDirectory(sDir);
		}

		private static TextWriter DatedFile(string basename, string format, string ext)
		{
			// Invariant culture keeps the date part of the name the same in every locale; because
			// the default format goes down to minutes, a rotated file's name includes the hour and
			// minute it was opened.
			string date = DateTime.Now.ToString(format, System.Globalization.DateTimeFormatInfo.InvariantInfo);

			string filepath = basename+date+ext;

			EnsureDirectoryExists(filepath);


			// FileMode.Append creates the file if needed and writes at its end, so reopening a
			// name that already exists continues that file.
			FileStream file_stream = new FileStream(filepath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			
			return new StreamWriter(file_stream);
		}
	}

	/// <summary>
	/// 
	/// Passed into RollingLogger constructor in Initialize implementation
	/// 
	/// </summary>
	public class RollingLoggerData
	{
		/// <summary>
		/// The parameterized constructor stores its arguments as given, nulls included;
		/// RollingLogger treats null or empty values as a request for its own defaults.
		/// </summary>
		private string m_baseFileName = @"c:\temp\sl";
		private string m_format = @"-yyyyMMddHHmm";
		private string m_ext = ".log";
		private string m_eventLogSource = String.Empty;

		public RollingLoggerData()
		{}

		public RollingLoggerData(string baseFileName, string dateFormat, string logFileExtension, string eventLogSource)
		{
			m_baseFileName = baseFileName;
			m_format = dateFormat;
			m_ext = logFileExtension;
			m_eventLogSource = eventLogSource;
		}
	
		public string BaseFileName
		{
			get { return m_baseFileName; }
		}

		public string DateFormat
		{
			get { return m_format; }
		}

		public string LogFileExtension
		{
			get { return m_ext; }
		}

		public string EventLogSource
		{
			get { return m_eventLogSource; }
		}
	}

	/// <summary>
	/// Summary description for RollingLogListener.
	/// </summary>
	public class RollingLogListener : RollingLogger
	{
		private const string kLoggingConfigSection = @"autodesk.inventor.content/logging";
		
		/// <summary>
		/// Reads the section as an IDictionary; a missing section returns null, so every default
		/// applies, and a missing key becomes a null field that also falls back to its default.
		/// </summary>
		public override RollingLoggerData Initialize()
		{
			RollingLoggerData rollingLoggerData = null;

			IDictionary appConfig = 
				(IDictionary)ConfigurationManager.GetSection(kLoggingConfigSection);

			if (appConfig != null)
			{
				// GetStoragePath reaches the running Inventor on first use, so this line throws if
				// Inventor isn't running.
				String sLogFilePath = EnvUtil.GetStoragePath(EnvUtil.StorageServerType.LOG);

				String sLogFileName =
					(String)appConfig["basefilename"];
				if (!String.IsNullOrEmpty(sLogFileName))
					sLogFileName = Path.Combine(sLogFilePath, sLogFileName);
				String sEventLogSource = 
					(string)appConfig["eventlogsource"];

				String sDateFormat = 
					(string)appConfig["dateformat"];

			
				String sLogFileExt =
					(string)appConfig["logfileextension"];

				rollingLoggerData = new RollingLoggerData(sLogFileName, 
					sDateFormat, sLogFileExt, sEventLogSource);
			}
			return rollingLoggerData;
		}
	}
}
