/*
 * Wraps user32, shell32 and OLE calls for window styles, window placement, menus, Recycle Bin
 * deletion and attaching to a running COM application. GetActiveObject turns a ProgID into a
 * CLSID, trying CLSIDFromProgIDEx first and CLSIDFromProgID second, then asks oleaut32 for the
 * instance registered as running. Win32Window wraps a raw HWND as an IWin32Window, so Windows
 * Forms can use a native window as a dialog owner. TilePanelWindows measures the working area with
 * a briefly shown maximized form and splits that area between two windows placed side by side.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Security;

namespace Connectivity.Library.Common.Windows
{
		/// <summary>
	/// Win32 API helper class
	/// </summary>
	public class Win32API
	{
		#region Constants
		/// <summary>
		/// Negative indices passed as nIndex to GetWindowLong and SetWindowLong; they select the
		/// owner, the style and the extended style.
		/// </summary>
		public const int GWL_HWNDPARENT = -8;
		public const int GWL_STYLE = -16;
		public const int GWL_EXSTYLE = -20;
		/// <summary>
		/// SWP_ flags are OR-ed into SetWindowPos's wFlags; TilePanelWindows passes NOZORDER and
		/// NOOWNERZORDER, so only position and size change.
		/// </summary>
		public const int SWP_NOMOVE = 0x0002;
		public const int SWP_NOSIZE = 0x0001;
		public const int SWP_NOZORDER = 0x0004;
		public const int SWP_NOOWNERZORDER = 0x0200;
		/// <summary>
		/// FO_DELETE selects the delete operation in wFunc, and FOF_ALLOWUNDO sends deleted items
		/// to the Recycle Bin instead of removing them permanently.
		/// </summary>
		private const uint FO_DELETE  = 0x0003;
		private const ushort FOF_ALLOWUNDO = 0x0040;
		internal const String OLE32   = "ole32.dll";
		internal const String OLEAUT32 = "oleaut32.dll";

		#endregion Constants

		#region Structures, Enums...

			/// <summary>
			/// Values for the GWL_STYLE word; WS_MINIMIZEBOX shares its bit with WS_GROUP and
			/// WS_MAXIMIZEBOX shares its bit with WS_TABSTOP, so the meaning of those bits depends
			/// on the kind of window.
			/// </summary>
			[Flags]
		public enum WindowStyleFlags: uint
		{
			WS_OVERLAPPED   = 0x00000000,
			WS_POPUP        = 0x80000000,
			WS_CHILD        = 0x40000000,
			WS_MINIMIZE     = 0x20000000,
			WS_VISIBLE      = 0x10000000,
			WS_DISABLED     = 0x08000000,
			WS_CLIPSIBLINGS = 0x04000000,
			WS_CLIPCHILDREN = 0x02000000,
			WS_MAXIMIZE     = 0x01000000,
			WS_BORDER       = 0x00800000,
			WS_DLGFRAME     = 0x00400000,
			WS_VSCROLL      = 0x00200000,
			WS_HSCROLL      = 0x00100000,
			WS_SYSMENU      = 0x00080000,
			WS_THICKFRAME   = 0x00040000,
			WS_GROUP        = 0x00020000,
			WS_TABSTOP      = 0x00010000,
			WS_MINIMIZEBOX  = 0x00020000,
			WS_MAXIMIZEBOX  = 0x00010000
		}

		/// <summary>
		/// Values for the GWL_EXSTYLE word; the zero-valued members name defaults, so testing for
		/// them with HasFlag is always true.
		/// </summary>
		[Flags]
		public enum ExtendedWindowStyleFlags: int
		{
			WS_EX_DLGMODALFRAME    = 0x00000001,
			WS_EX_NOPARENTNOTIFY   = 0x00000004,
			WS_EX_TOPMOST          = 0x00000008,
			WS_EX_ACCEPTFILES      = 0x00000010,
			WS_EX_TRANSPARENT      = 0x00000020,
			WS_EX_MDICHILD         = 0x00000040,
			WS_EX_TOOLWINDOW       = 0x00000080,
			WS_EX_WINDOWEDGE       = 0x00000100,
			WS_EX_CLIENTEDGE       = 0x00000200,
			WS_EX_CONTEXTHELP      = 0x00000400,
			WS_EX_RIGHT            = 0x00001000,
			WS_EX_LEFT             = 0x00000000,
			WS_EX_RTLREADING       = 0x00002000,
			WS_EX_LTRREADING       = 0x00000000,
			WS_EX_LEFTSCROLLBAR    = 0x00004000,
			WS_EX_RIGHTSCROLLBAR   = 0x00000000,
			WS_EX_CONTROLPARENT    = 0x00010000,
			WS_EX_STATICEDGE       = 0x00020000,
			WS_EX_APPWINDOW        = 0x00040000,
			WS_EX_LAYERED          = 0x00080000,
			WS_EX_NOINHERITLAYOUT  = 0x00100000,
		}
		/// <summary>
		/// Filled by GetWindowRect in screen coordinates; width is right minus left and height is
		/// bottom minus top.
		/// </summary>
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public UInt32 wFunc;
			/// <summary>
			/// The shell reads pFrom as a list of paths separated by nulls and ended by an extra
			/// null; the marshaler adds only one terminator, so callers append the second
			/// themselves.
			/// </summary>
			public string pFrom;
			public string pTo;
			public UInt16 fFlags;
			public Int32 fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}
		public struct APPBARDATA
		{
			public uint cbSize;
			public IntPtr hWnd;
			public uint uCallbackMessage;
			public uint uEdge;
			public RECT rc;
			public int lParam;
		}
		#endregion Structures, Enums...

		#region DLL Imports

		[DllImport("user32.dll", EntryPoint="SetParent")]
		public static extern int SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll", EntryPoint="SetWindowLong")]
		public static extern int SetWindowLong(IntPtr hWnd,int nIndex, uint dwNewLong);
		
		[DllImport("user32.dll", EntryPoint="GetWindowLong")]
		public static extern uint GetWindowLong(IntPtr hwnd, int nIndex);

		[DllImport("user32.dll", EntryPoint="GetDesktopWindow")]
		public static extern IntPtr GetDesktopWindow();

		/// <summary>
		/// Fills rc with the window's outer bounds in screen coordinates.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="GetWindowRect")]
		public static extern IntPtr GetWindowRect(IntPtr hwnd,ref RECT rc);

		[DllImport("user32.dll", EntryPoint="SetWindowPos")]
		internal static extern int SetWindowPos(IntPtr hwnd,
					IntPtr hWndInsertAfter, 
					int x, int y,
					int cx, int cy,
					int wFlags);
		[DllImport("user32.dll", EntryPoint="GetMenu")]
		public static extern IntPtr GetMenu(IntPtr hwnd);

		[DllImport("user32.dll", EntryPoint="GetSubMenu")]
		public static extern IntPtr GetSubMenu(IntPtr hMenu, int nPos);

		[DllImport("user32.dll", EntryPoint="GetMenuItemID")]
		public static extern IntPtr GetMenuItemID(IntPtr hMenu, int nPos);

		[DllImport("user32.dll")]
		public static extern int SetMenuItemBitmaps(IntPtr hMenu, IntPtr nPosition,int wFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);
    
		/// <summary>
		/// Returns zero on success and an error code otherwise; SHFileOperationDelete treats any
		/// nonzero result as failure.
		/// </summary>
		[DllImport("shell32.dll", CallingConvention =CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		private static extern int SHFileOperation([In] ref SHFILEOPSTRUCT lpFileOp);


		#region  GetObject

		/// <summary>
		/// PreserveSig = false turns a failing HRESULT into an exception, which is what lets
		/// GetActiveObject fall back to CLSIDFromProgID.
		/// </summary>
		[DllImport(OLE32, PreserveSig = false)]
		[ResourceExposure(ResourceScope.None)]
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		private static extern void CLSIDFromProgIDEx([MarshalAs(UnmanagedType.LPWStr)] String progId, out Guid clsid);

		/// <summary>
		/// The CLSIDFromProgID function retrieves the class identifier (CLSID) associated with the specified
		/// program identifier (ProgID). Note:  CLSIDFromProgID cannot create a
		/// CLSID from a ProgID when a classs CLSID key has been deleted from the system
		/// registry. Do not remove the CLSID key from the system registry.
		/// A program identifier is a mnemonic name that is defined for a classs CLSID. A ProgID can contain up to 39 characters.
		/// </summary>
		/// <param name="progId">
		/// [in] Pointer to the ProgID for which the corresponding CLSID is to be retrieved.
		/// Note that if the ProgID is an OLE 1.0 class, then CLSIDFromProgID returns CO_E_CLASSSTRING
		/// instead of a valid CLSID.
		/// </param>
		/// <param name="clsid">
		/// [out] Pointer to the CLSID Value is NULL in the event of an error.
		/// </param>
		/// <returns>
		///  This function can return one of these values.
		///  S_OK
		///  Success
		///  CO_E_CLASSSTRING
		///  ProgID is an OLE 1.0 ProgID.
		///  Windows7 OS - This can return REGDB_E_WRITEREGDB, the AppID and Shell Extensions registry hives are now disabled by default.
		///  Applications that access these registry settings may fail; To re-enable this functionality, 
		///  a key attribute has been added to the registry.
		/// </returns>
		/// <remarks>PreserveSig set to 'false' causes the PInvoke layer to convert the 
		/// HResult return value to an exception.</remarks>
		[DllImport(OLE32, PreserveSig = false)]
		[ResourceExposure(ResourceScope.None)]
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		private static extern void CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] String progId, out Guid clsid);

		/// <summary>
		/// The GetActiveObject function provides access to a running object that has been registered with the OLE
		/// libraries.
		/// </summary>
		/// <param name="rclsid">
		/// [in] Reference to the classs CLSID.
		/// </param>
		/// <param name="reserved">
		/// This parameter is reserved and should be null.
		/// </param>
		/// <param name="ppunk">
		/// [out] Address of output variable that receives the IUnknown interface pointer of the active object. If the CLSID that the
		/// rclsid parameter specifies is not registered, this parameter will return null on failure; if the object
		/// being requested was registered by a Running Object Table (ROT) enabled application but is not registered
		/// because its process is running on another system, this parameter will return null without returning an
		/// error code.
		/// </param>
		/// <returns>S_OK.</returns>
		[DllImport(OLEAUT32, PreserveSig = false)]
		[ResourceExposure(ResourceScope.None)]
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern void GetActiveObject(ref Guid rclsid, IntPtr reserved,
					[MarshalAs(UnmanagedType.Interface)] out Object ppunk);

		#endregion

		#endregion DLL Imports.

		/// <summary>
		/// Sends one path to the Recycle Bin with no owner window, and throws a plain Exception
		/// when the shell reports an error or when a file still exists at the path afterwards.
		/// </summary>
		public static void SHFileOperationDelete(String path)
		{
			SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT();
			fileOp.hwnd = IntPtr.Zero;
			fileOp.wFunc = FO_DELETE;
			// The struct starts zeroed, so after this OR FOF_ALLOWUNDO is the only flag; with no
			// flag that suppresses confirmation, the shell may show its own prompts.
			fileOp.fFlags |= FOF_ALLOWUNDO;
			// The extra null makes a double-null-terminated list that holds this single path.
			fileOp.pFrom = path + "\0";
			fileOp.pTo = "";
			fileOp.fAnyOperationsAborted = 0;
			fileOp.hNameMappings = IntPtr.Zero;
			fileOp.lpszProgressTitle = "";
			if ((SHFileOperation(ref fileOp) != 0) || File.Exists(path))
				throw new Exception();
		}

		[System.Security.SecurityCritical]
		public static object GetActiveObject(String progID)
		{
			Object obj = null;
			Guid clsid;

			// Call CLSIDFromProgIDEx first then fall back on CLSIDFromProgID if
			// CLSIDFromProgIDEx doesn't exist.
			try
			{
				// Any exception from the Ex call, not only a missing entry point, leads to the
				// fallback; if the fallback also fails, its exception propagates.
				CLSIDFromProgIDEx(progID, out clsid);
			}
			catch (Exception)
			{
				CLSIDFromProgID(progID, out clsid);
			}

			// The reserved argument is passed as IntPtr.Zero, as the API requires.
			GetActiveObject(ref clsid, IntPtr.Zero, out obj);
			return obj;
		}
	}

	/// <summary>
	/// IWin32Window implementation encapsulating an HWND
	/// </summary>
	public class Win32Window : IWin32Window
	{
		/// <summary>
		/// Holds the handle exactly as given; the class never validates it or releases it.
		/// </summary>
		private IntPtr	m_hWnd = IntPtr.Zero;

		public Win32Window(IntPtr hWnd)
		{
			m_hWnd = hWnd;
		}

		public static void SetChildModelessBehavior(IntPtr hWndChild, 
			IntPtr hWndParent)
		{
		}

		
		/// <summary>
		/// Puts hWndLeft at the left edge with its current width and makes hWndRight fill the rest;
		/// both windows get the full usable height.
		/// </summary>
		public static void TilePanelWindows(IntPtr hWndLeft, IntPtr hWndRight)
		{
			// A maximized form's bounds give the screen area without the taskbar; the form is
			// shown only long enough to read Bounds and is then closed.
			Form frm = new Form();
			frm.Visible = false;
			frm.WindowState = FormWindowState.Maximized;
			frm.Show();
			Rectangle rcWorking = frm.Bounds;
			frm.Close();

			IntPtr hDesktop = Win32API.GetDesktopWindow();
			Win32API.RECT rc = new Win32API.RECT();

			Win32API.GetWindowRect(hDesktop, ref rc);

			// The 4-pixel insets pull the rectangle in from every edge; for a working area of 0,0
			// to 1920,1040 they give left 4, top 4, right 1916, bottom 1036.
			rc.left = rcWorking.Left + 4;
			rc.right = rcWorking.Right - 4;
			rc.top = rcWorking.Top + 4;
			rc.bottom = rcWorking.Bottom - 4;

			Win32API.RECT rcLeft = new Win32API.RECT();

			Win32API.GetWindowRect(hWndLeft, ref rcLeft);

			// The left window keeps its current width; if it spans x 100 to 400, nWidth is 300.
			int nWidth = rcLeft.right - rcLeft.left;

			//careful with apwindow style,..this
			//places the hwnd in the taskbar list
			//because it forces top-level
			Win32API.SetWindowPos(hWndLeft, IntPtr.Zero,
				0,
				0,  
				nWidth,
				rc.bottom,
				Win32API.SWP_NOZORDER | 
				Win32API.SWP_NOOWNERZORDER);

			// The right window starts where the left one ends; continuing the example, it is
			// placed at x 300 with width 1916 - 300 = 1616 and height 1036, the same height as the
			// left window.
			Win32API.SetWindowPos(hWndRight, IntPtr.Zero,
				nWidth,
				0,
				rc.right - nWidth,
				rc.bottom,
				Win32API.SWP_NOZORDER | 
				Win32API.SWP_NOOWNERZORDER);

		}

		/// <summary>
		/// Exposes the wrapped HWND so Windows Forms can use it, for example as the owner passed to
		/// ShowDialog.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return m_hWnd;
			}
		}
	}
}
