using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using CCServerProxies.Security;
using Connectivity.Library.Common.Resources;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
	/// <summary>
	/// SignInUtil privides functionality to sign a user in/out of content center.
	/// </summary>
	public class SignInUtil
	{
		public SignInUtil()
		{
		}

		~SignInUtil()
		{
		}
		public SecurityContext SecurityContext
		{
			get
			{
				return m_secCtxt;
			}
		}
		public static void SetSecurityContext(long userID, string ticket, string remoteHost, string userName, string passWord, string knowledgeVault, SecurityContext.AccessOptionEnum accessOption, bool canEdit)
		{
			m_secCtxt =  null;
			if(remoteHost != null && remoteHost != String.Empty)
			{
				m_secCtxt = new SecurityContext(userID, ticket, remoteHost, userName, passWord, knowledgeVault, accessOption);
				m_canEditContent = canEdit;
			}
		}

      private bool IsDisableSSO()
      {
         RegistryKey keyContent = RegistryUtils.GetContentKeyHKCU ();
         if (keyContent != null)
         {
            int? nValue;
            nValue = (int?)keyContent.GetValue("SeparateLogIn");
            if (nValue != null && 1 == (int)nValue)
            {
               return true;
            }
         }
         return false;
      }

		public bool IsSignedIn()
		{
			if (GetSecurityContext() != null)
				return true;

			return false;
		}

      public bool IsSignedInAsAnonymous_Quiet()
      {
         if (m_secCtxt == null)
         {
            return false;
         }

         return true;;
      }

      public bool IsSignedInAsAnonymous()
		{
			if(GetAnonymousSecurityContext() != null)
				return true;

			return false;
		}

		private bool SignInWithUI()
		{

			Inventor.Application app = InvAppWrapper.Application;
			if(app == null)
				return false;

			try
			{
				Inventor.CommandManager cmdMgr = app.CommandManager;
				if (cmdMgr == null)
					return false;

				Inventor.ControlDefinition controlDef = null;
				if (IsDisableSSO())
				   controlDef = cmdMgr.ControlDefinitions["ContentLoginCmdIntName"];
				else
				   controlDef = cmdMgr.ControlDefinitions["LoginCmdIntName"];
				if (controlDef == null)
					return false;

				controlDef.Enabled = true;
				controlDef.Execute2(true);

				if (m_secCtxt != null)
				{
               
					controlDef.Enabled = false;
				}
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				return false;
			}
         catch (System.Reflection.TargetInvocationException)
         {
            return false;
         }
         catch (System.ApplicationException)
         {
            return false;
         }
			return true;
		}
      
   /// <summary>
      /// Retrieves the anonymous security context.
      /// </summary>
      /// <returns>
      /// 
      /// The anonymous security context if one has already been established or if one has been 
      /// created through sign in; else, null.
      /// </returns>
      public SecurityContext GetAnonymousSecurityContext()
      {
         // Security context is a singleton.  If it doesn't exist, 
         // then we must configure it by logging in.
         if (m_secCtxt == null)
         {
            // Failed to finish sign in process, still null
            if (!SignInWithUI())
            {
               return null;
            }

            // Login cancelled
            if (m_secCtxt == null)
            {
              return null;
            }
         }

         return m_secCtxt;
      }

      /// <summary>
      /// Retrieves the security context.
      /// </summary>
      /// <returns>
      /// 
      /// The security context if one has already been established or if one has been 
      /// created through sign in; else, null.
      /// </returns>
      public SecurityContext GetSecurityContext()
      {
         // Security context is a singleton.  If it doesn't exist, 
         // then we must configure it by logging in.
         if (m_secCtxt == null || m_secCtxt.UserID == 0 || m_secCtxt.UserID == -1 )
         {
            // If it's anonymous
            if (m_secCtxt != null)
            {
               AnonymousMessage();
               return null;
            }

            // Failed to finish sign in process, still null
            if (!SignInWithUI())
            {
               return null;
            }

            // Login cancelled
            if (m_secCtxt == null || m_secCtxt.UserID == 0 || m_secCtxt.UserID == -1 )
            {
               if (m_secCtxt != null)
               {
                  AnonymousMessage();
               }
               return null;
            }
         }

         if (m_canEditContent == false)
         {
            NoEditPermisMessage();
            return null;
         }

         return m_secCtxt;
      }
      
      private void AnonymousMessage()
      {
			string strCaption = m_resources.GetString("SignIn.Caption");
         MessageBox.Show(m_resources.GetString("SignIn.AnonymousLogIn"), 
            strCaption , 
            MessageBoxButtons.OK, 
            MessageBoxIcon.Error);
      }

		private void NoEditPermisMessage()
		{
			string strCaption = m_resources.GetString("SignIn.Caption");
			MessageBox.Show(m_resources.GetString("TU.SoapExCode:303"), 
				strCaption , 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Error);
		}

		private static SecurityContext m_secCtxt = null;
		private ResourceManagerUtil m_resources = new ResourceManagerUtil();
		private static bool    m_canEditContent = true;
	}
}
