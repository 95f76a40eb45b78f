using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
   
   /// <summary>
   /// This class invokes methods on an update tool COM Object. The update tool 
   /// classes are not marked com visible so that the user need not register them.
   /// </summary>
   public class UpdateToolUtility
   {
      public UpdateToolUtility()
      {
         m_appInventor = InvAppWrapper.Application;
         m_updateToolDisp = null;
         Guid guidUpdateTool = new Guid(m_GUID_ICCUpdateTool);
         m_updateToolType = Type.GetTypeFromCLSID(guidUpdateTool);
      }
      ~UpdateToolUtility()
      {
          if (m_appInventor != null) 
          {
            m_appInventor = null;
          }

          if (m_updateToolDisp != null)
          {
             System.Runtime.InteropServices.Marshal.ReleaseComObject(m_updateToolDisp);
             m_updateToolDisp = null;
          }
      }

      public void CreateInstance()
      {         
         try
         {
            m_updateToolDisp = Activator.CreateInstance(m_updateToolType);
         }
         catch (Exception)
         {
         }
      }
      /// <summary>
      /// if no version is available invokes the wizard.
      /// if a version is available given rules inetracts with users to determine
      /// if the local server (if any) is adequate to apply the version this 
      /// determination included decisions to force use to the site.
      /// Callable after login only. else call ignored
      /// </summary>
      /// 
      public void OnBeginCommand()
      {
         if (m_updateToolDisp == null)
            return;

         try
         {
            Object[] args = new Object[1];
            args[0] = m_appInventor;
            m_updateToolType.InvokeMember ("OnBeginCommand",  BindingFlags.InvokeMethod, null, m_updateToolDisp, args);
         }
         catch (Exception e)
         {
            Trace.WriteLine(e.ToString());
         }
      }

      public void OnEndCommand()
      {
         if (m_updateToolDisp == null)
            return;

         try
         {
            m_updateToolType.InvokeMember ("OnEndCommand",  BindingFlags.InvokeMethod, null, m_updateToolDisp, null);
         }
         catch (Exception e)
         {
            Trace.WriteLine(e.ToString());
         }
      }

      public void ShowWizard()
      {
         if (m_updateToolDisp == null)
            return;

         try
         {
            m_updateToolType.InvokeMember ("ShowWizard",  BindingFlags.InvokeMethod, null, m_updateToolDisp, null);
         }
         catch (Exception e)
         {
            Trace.WriteLine(e.ToString());
         }
      }

      public void GetNeedRefreshCache(ref bool bRefreshCache)
      {
         if (m_updateToolDisp == null)
            return;

         try
         {
            Object[] args = new Object[1];
            args[0] = bRefreshCache;
            ParameterModifier[] modifiers = new ParameterModifier[1]{new ParameterModifier(1)};
            modifiers[0][0] = true;
             
            m_updateToolType.InvokeMember ("GetNeedRefreshCache", BindingFlags.InvokeMethod, null, m_updateToolDisp, args, modifiers, null, null);
            bRefreshCache = (bool)args[0];
         }
         catch (Exception e)
         {
            Trace.WriteLine(e.ToString());
         }
      }

      private   const string m_GUID_ICCUpdateTool = "C395F276-9927-491D-AB6B-F8333A162F9F";
      private Inventor.Application m_appInventor = null;

      private Type   m_updateToolType;
      private Object m_updateToolDisp;

   }
}
