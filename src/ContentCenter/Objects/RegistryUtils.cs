
/*
 * Reads and writes per-user settings for a content library add-in. The language override and the
 * configure-form size go through the add-in's preference file with Preferences open, create, read
 * and write calls. Window size and position go through the current-user registry, under a path
 * built from the Inventor RegistryVersion value. Most methods catch exceptions, trace them and
 * fall back to an empty string, a null key, unchanged arguments or a zero size. A help file name
 * is also derived from the running application's version, and help topics are shown through its
 * help manager.
 */
using Microsoft.Win32;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Inventor;
using InventorAddInUtils;

using File = System.IO.File;
using IO = System.IO;
using Directory = System.IO.Directory;
using System.Security;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    /// <summary>
    /// Every member is static and shares no mutable state, so callers never need an instance or a
    /// particular order of calls.
    /// </summary>
    public class RegistryUtils
    {
        #region ENUM

        //TableEdit_Enabled comes with read/write,
        //publish behaves same as DISABLED mode with limitation in publishing.
        public enum ContentCenterEdit
        {
            DISABLED = 0,
            TABLEEDIT_ENABLED = 1,
            PUBLISH_ENABLED = 2
        }

        #endregion

        #region Const variables

        /// <summary>
        /// Subkey whose RegistryVersion value becomes the middle segment of each per-version path,
        /// for example Software\Autodesk\Inventor\R1\Content when that value is R1.
        /// </summary>
        private const string m_InventorCurrentVersionString = @"Software\Autodesk\Inventor\Current Version";
        private const string m_InventorRegistryVersionString = @"RegistryVersion";
        private const string m_InventorString = @"Software\Autodesk\Inventor";
        private const string m_ContentString = @"Content";
        private const string m_LanguageString = @"Language";
        private const string m_LibsString = @"Libraries";
        /// <summary>
        /// Child of the Vault-path key; it holds the Width, Height, XPos and YPos values used by
        /// StoreSizeLocation and RestoreSizeLocation.
        /// </summary>
        private const string m_LibClientString = @"LibClient";
        /// <summary>
        /// Value names inside the preference file's Content key, not the registry Content key.
        /// </summary>
        private const string m_ConfigureWidth = @"ConfigureWidth";
        private const string m_ConfigureHeight = @"ConfigureHeight";
        private const string m_InventorInstalledVersionString = "InstallLocation";
        private const string m_VaultString = @"System\Preferences\Vault";

        #endregion

        #region Methods

        public RegistryUtils()
        {

        }

        /// <summary>
        /// Opens the preference file with true, as the read-side methods do, and returns the
        /// CCLanguageOverride value. It returns the empty string when the Language key cannot be
        /// opened or anything throws; the using block disposes the file after the value is read.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetCCLanguageID()
        {
            string sLanguage = "";
            using (PreferenceFile pf = new PreferenceFile(true, "Autodesk.ContentCenter.Inventor.addin", false))
            {
                try
                {
                    IntPtr hKey = IntPtr.Zero;

                    // The return code is ignored here; only a nonzero handle lets the read go
                    // ahead.
                    Preferences.OpenKey(pf.Id(), m_LanguageString, ref hKey);

                    if (hKey != IntPtr.Zero)
                        Preferences.Read(hKey, "CCLanguageOverride", ref sLanguage);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetCCLanguageID() " + e.ToString());
                }
            }
            return sLanguage;
        }

        /// <summary>
        /// A nonzero OpenKey result counts as failure and a CreateKey is tried next. If both fail,
        /// the method returns without writing, and the using block still disposes the preference
        /// file.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void SetCCLanguageID(string strlanguage)
        {
            using (PreferenceFile pf = new PreferenceFile(false, "Autodesk.ContentCenter.Inventor.addin", false))
            {
                try
                {
                    IntPtr hKey = IntPtr.Zero;

                    if (Preferences.OpenKey(pf.Id(), m_LanguageString, ref hKey) != 0)
                        if (Preferences.CreateKey(pf.Id(), m_LanguageString, ref hKey) != 0)
                            return;

                    if (hKey != IntPtr.Zero)
                        Preferences.Write(hKey, "CCLanguageOverride", strlanguage);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::SetCCLanguageID() " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Prefers the add-in's language override and falls back to the application's locale
        /// converted to a culture name such as en-US.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetInventorLanguageID()
        {
            // This default survives only if GetCCLanguageID itself throws. If it returns the empty
            // string and the locale lookup then throws, the result is the empty string.
            string LocalID = "en-US";

            try
            {
                LocalID = GetCCLanguageID(); 
                if (LocalID == null || LocalID == string.Empty)
                {
                    CultureInfo culture = new CultureInfo(InvAppWrapper.Application.Locale);
                    LocalID = culture.Name;
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetInventorLanguageID() " + e.ToString());
            }

            return LocalID;
        }

        /// <summary>
        /// Reads RegistryVersion and opens
        /// Software\Autodesk\Inventor\&lt;version&gt;\System\Preferences\Vault for writing. If the
        /// Current Version key or its value is missing, the dereference throws and null is
        /// returned. A non-null key belongs to the caller, who must close it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static RegistryKey GetContentKeyHKCU()
        {
            RegistryKey returnKey = null;

            try
            {
                RegistryKey opKey = Registry.CurrentUser.OpenSubKey(m_InventorCurrentVersionString);
                string RegVersion = opKey.GetValue(m_InventorRegistryVersionString).ToString();
                opKey.Close();
                string sKey = m_InventorString + @"\" + RegVersion + @"\" + m_VaultString;

                returnKey = Registry.CurrentUser.OpenSubKey(sKey, true);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetContentKeyHKCU() " + e.ToString());
            }
            return returnKey;
        }

        /// <summary>
        /// Same lookup as GetContentKeyHKCU, but it opens the Content key; returns null when that
        /// key does not exist.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static RegistryKey GetContentKeyHKCU2()
        {
            RegistryKey returnKey = null;

            try
            {
                RegistryKey opKey = Registry.CurrentUser.OpenSubKey(m_InventorCurrentVersionString);
                string RegVersion = opKey.GetValue(m_InventorRegistryVersionString).ToString();
                opKey.Close();
                string sKey = m_InventorString + @"\" + RegVersion + @"\" + m_ContentString;

                returnKey = Registry.CurrentUser.OpenSubKey(sKey, true);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetContentKeyHKCU2() " + e.ToString());
            }
            return returnKey;
        }

        /// <summary>
        /// The bWrite flag only affects an existing key. A missing Content key is created through
        /// CreateSubKey, which returns it writable even when bWrite is false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static RegistryKey GetContentKeyHKCU3(bool bWrite)
        {
            RegistryKey returnKey = null;

            try
            {
                RegistryKey opKey = Registry.CurrentUser.OpenSubKey(m_InventorCurrentVersionString);
                string RegVersion = opKey.GetValue(m_InventorRegistryVersionString).ToString();
                opKey.Close();
                string sKey = m_InventorString + @"\" + RegVersion + @"\" + m_ContentString;

                returnKey = Registry.CurrentUser.OpenSubKey(sKey, bWrite);
                if (returnKey == null)
                {
                    returnKey = Registry.CurrentUser.CreateSubKey(sKey);
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetContentKeyHKCU3() " + e.ToString());
            }
            return returnKey;
        }

        /// <summary>
        /// Opens LibClient for writing and disposes the parent key. A null parent key makes
        /// OpenSubKey throw, which is caught, so null is returned.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static RegistryKey GetLibraryClientKey()
        {
            RegistryKey returnKey = null;

            try
            {
                using (RegistryKey contentKey = GetContentKeyHKCU())
                    returnKey = contentKey.OpenSubKey(m_LibClientString, true);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::GetLibraryClientKey() " + e.ToString());
            }
            return returnKey;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void StoreSizeLocation(int width, int height, int xpos, int ypos)
        {
            try
            {
                // If the Vault key itself is missing, contentKey is null, the CreateSubKey call
                // throws and the outer catch skips storing.
                RegistryKey regKey = GetLibraryClientKey();
                if (regKey == null)
                {
                    // key has not been previously created.
                    using (RegistryKey contentKey = GetContentKeyHKCU())
                        regKey = contentKey.CreateSubKey(m_LibClientString);
                }
                if (regKey != null)
                {
                    // The int arguments are written as DWORD values, which RestoreSizeLocation's
                    // int casts depend on.
                    regKey.SetValue(@"Width", width);
                    regKey.SetValue(@"Height", height);
                    regKey.SetValue(@"XPos", xpos);
                    regKey.SetValue(@"YPos", ypos);
                    regKey.Close();
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::StoreSizeLocation() " + e.ToString());
            }
        }

        /// <summary>
        /// Overwrites the arguments only when LibClient exists. Values are read in order, so if
        /// XPos is missing its null cast throws after width and height were already set; xpos and
        /// ypos then keep the caller's values.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void RestoreSizeLocation(ref int width, ref int height, ref int xpos, ref int ypos)
        {
            try
            {
                RegistryKey regKey = GetLibraryClientKey();
                if (regKey != null)
                {
                    width = (int)regKey.GetValue("Width");
                    height = (int)regKey.GetValue("Height");
                    xpos = (int)regKey.GetValue("XPos");
                    ypos = (int)regKey.GetValue("YPos");
                    regKey.Close();
                }
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Exception in RegistryUtils::RestoreSizeLocation() " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the first run of digits and dots. For example, "Version 12.1.0 (x64)" gives
        /// "12.1.0" and a string with none gives an empty string. The alternation repeats \d, so it
        /// is the same as [\d.]+.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings")]
        public static string GetInventorVersion(string version)
        {
            Regex re = new Regex(@"(\d|\.|\d)+");

            return re.Match(version).ToString();
        }

        /// <summary>
        /// Builds only a file name, with no directory. For example, Major 12 and Minor 0 give
        /// ADMMain_12_0.chm.
        /// </summary>
        public static string GetHelpFilePath()
        {
            SoftwareVersion ver = InvAppWrapper.Application.SoftwareVersion;
            return "ADMMain_" + ver.Major.ToString() + "_" + ver.Minor.ToString() + ".chm";
        }

        /// <summary>
        /// Returns false only when the application has no help manager. An exception from
        /// DisplayHelpTopic or from the version lookup is not caught.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public static bool ShowHelpOfTheTopic(string strReference)
        {
            string strfilename = GetHelpFilePath();
            HelpManager helpManager = InvAppWrapper.Application.HelpManager;
            if (helpManager == null)
                return false;
            helpManager.DisplayHelpTopic(strfilename, strReference);
            return true;
        }

        // Configure size form registry

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static System.Drawing.Size GetConfigureFormSize()
        {
            // Returns a zero size unless both stored dimensions are nonzero, so width 800 with
            // height 0 gives 0 by 0. It also returns zero when the Content key is absent or any
            // exception occurs.
            using (PreferenceFile pf = new PreferenceFile(true, "Autodesk.ContentCenter.Inventor.addin", false))
            {
                try
                {
                    IntPtr hKey = IntPtr.Zero;

                    Preferences.OpenKey(pf.Id(), m_ContentString, ref hKey);

                    int width = 0;
                    int height = 0;

                    if (hKey != IntPtr.Zero)
                    {
                        Preferences.Read(hKey, m_ConfigureWidth, ref width);
                        Preferences.Read(hKey, m_ConfigureHeight, ref height);
                    }

                    if (width == 0 || height == 0)
                        return new System.Drawing.Size(0, 0);
                    else
                        return new System.Drawing.Size(width, height);
                }
                catch
                {
                    return new System.Drawing.Size(0, 0);
                }
            }
        }

        /// <summary>
        /// Uses the same open-then-create sequence as SetCCLanguageID and writes both dimensions as
        /// given, so a zero width later reads back as a zero size. Exceptions are swallowed without
        /// a trace.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void SetConfigureFormSize(System.Drawing.Size s)
        {
            using (PreferenceFile pf = new PreferenceFile(false, "Autodesk.ContentCenter.Inventor.addin", false))
            {
                try
                {
                    IntPtr hKey = IntPtr.Zero;

                    if (Preferences.OpenKey(pf.Id(), m_ContentString, ref hKey) != 0)
                        if (Preferences.CreateKey(pf.Id(), m_ContentString, ref hKey) != 0)
                            return;

                    if (hKey != IntPtr.Zero)
                    {
                        Preferences.Write(hKey, m_ConfigureWidth, s.Width);
                        Preferences.Write(hKey, m_ConfigureHeight, s.Height);
                    }
                }
                catch
                { }
            }
        }
        #endregion

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped at compile time
        /// unless the caller defines TRACE.
        /// </summary>
        [Conditional("TRACE")]
        public static void Dummy()
        {
            Trace.WriteLine("This is dummy");
        }
   }
}
