/*
 * Holds one shared Inventor application object for the process and reads Content Center and
 * display settings from it. Activate must run before any property is read, because each getter
 * goes straight to the stored object. DeActivate releases the COM reference and clears the field
 * so that a later Activate can store a new object.
 */
using System;
using System.Windows.Forms;
using Inventor;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public sealed class InvAppWrapper
    {
        static private Inventor.Application m_pApplication = null;

        //the constructor
        private InvAppWrapper()
        {
        }

        //exposed interfaces
        static public Inventor.Application Application
        {
            get
            {
                return m_pApplication;
            }
        }

        static public System.Drawing.Font CurrentFont
        {
            get
            {

                // The text appearance setting is used as the font family name, and the text size
                // is used as the em size.
                GeneralOptions generalOptions = m_pApplication.GeneralOptions;
                int textSize = generalOptions.TextSize;
                string textAppearance = generalOptions.TextAppearance;

                return new System.Drawing.Font(textAppearance, textSize);
            }
        }

        static public string DCLocation
        {
            get
            {
                string strDCLocation;
                ContentCenterAccessOptionEnum accessOption;
                // The access option is returned alongside the location but is discarded.
                m_pApplication.ContentCenterOptions.GetAccessOption(out accessOption, out strDCLocation);
                return strDCLocation;
            }
        }

        static public bool CheckFamiliesUpdates
        {
            get
            {
                return m_pApplication.ContentCenterOptions.CheckFamiliesUpdates;
            }
        }

        static public string CCLanguage
        {
            get
            {
                return m_pApplication.ContentCenter.Language;
            }
        }

        static public string InventorVersion
        {
            get
            {
                return m_pApplication.SoftwareVersion.DisplayVersion;
            }
        }

        /// <summary>
        /// Wraps Inventor's main window handle so that WinForms dialogs can take it as their owner.
        /// The handle is read again on each access.
        /// </summary>
        public class InvAppMainFrameHandle : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle
            {
                get
                { return new System.IntPtr(InvAppWrapper.Application.MainFrameHWND); }
            }
        }


        //static methods

        static public void Activate(object pAppDisp)
        {
            // Only the first activation is kept. Further calls are ignored until DeActivate clears
            // the field.
            if (m_pApplication == null)
            {
                m_pApplication = (Inventor.Application)pAppDisp;
            }
        }

        static public void DeActivate()
        {
            if (m_pApplication != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_pApplication);
                m_pApplication = null;
            }
        }


    }
}
