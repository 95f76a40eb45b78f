/*
 * Exception that keeps a CoreErrCodes value in Code and puts the code's name before the path in
 * its message.
 */
using System;

namespace Connectivity.Core.Exceptions
{
    public enum CoreErrCodes
    {
        AP_FILE_NOT_FOUND
    }

    public class CoreException : Exception
    {
        /// <summary>
        /// AP_FILE_NOT_FOUND with path "a.ipt" gives "AP_FILE_NOT_FOUND: a.ipt"; a null path leaves
        /// just "AP_FILE_NOT_FOUND: ".
        /// </summary>
        public CoreException(CoreErrCodes code, string path)
            : base(code.ToString() + ": " + path)
        {
            Code = code;
        }

        public readonly CoreErrCodes Code;
    }
}
