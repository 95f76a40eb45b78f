using System;
using System.Text;

using InvApp = Inventor.Application;

namespace Connectivity.Library.Common.Utilities
{
    public class ServerSOAPException : System.Runtime.InteropServices.COMException
    {
        /// <summary>
        /// Server returns Error messages as SOAP Exceptions.  SOAP Exceptions contain a Code and Message.
        /// While we want to display and allow the user to respond to a message, an unresolved SOAP Exception 
        /// is returned to Inventor as a general failure.
        /// VBA can not read properties or fields other than HResult (as a 32 bit number).
        /// This Exception is intended to wrap the framework Exception in an Exception Inventor can read.  
        /// Server SOAP Exception codes are encoded into the HRESULT as [ severity | facility | code ].  
        /// </summary>

        #region Encoding

        private int MAKE_HRESULT(int sev, int fac, int code) 
        {
            /// <summary>make an HRESULT out of 1 bit severity, 15 bit facility and 16 bit code</summary>	
            /// Facility itf = 4, ErrorSeverity = 1

            return (int)(((uint)sev << 31) | ((uint)fac << 16) | (uint)code);
        }

        private const int SEVERITY_ERROR = 1;
	    private const int FACILITY_ITF   = 4;
       
        #endregion

        public ServerSOAPException(System.Exception ex)
            : base(ex.Message, ex)
        {
            this.HResult = unchecked((int)0x80004005); //E_FAIL -2147467259; 
            

            if (ex is System.Web.Services.Protocols.SoapException)
            {
                string message = (ex as System.Web.Services.Protocols.SoapException).Message;    
                if (message != string.Empty)
                {
                    int messageCode = int.Parse(message); 
                    this.HResult = MAKE_HRESULT(SEVERITY_ERROR, FACILITY_ITF, messageCode);
                }
            }
            else if (ex is ServerSOAPException)
            {
                this.HResult = ex.HResult;
            }
        }
        
    }
}
