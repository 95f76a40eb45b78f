/*
 * Collects error records raised while deltas are applied, each holding a code and its arguments
 * joined with semicolons. The list is created on the first AddError, so ErrorOccured stays false
 * and ErrorCount zero until then. FirstError and NextError walk the list through one shared
 * cursor.
 */
using System;
using System.Collections;

namespace Connectivity.Library.Common.ContentCenter.Objects
{
    public class ErrorCollection
    {
        public enum ErrorCode
        {
            kNoError = 0,
            kElemChgFailed,
            kDeltaAppliedToWrongElem
        }

        public class Error
        {
            /// <summary>
            /// Arguments are joined with ";", so {"a","b"} gives "a;b"; an empty array leaves
            /// m_Params null.
            /// </summary>
            public Error(ErrorCode code, string[] args)
            {
                m_Code = code;
                for (int i = 0; i < args.Length; i++)
                {
                    if (i > 0)
                    {
                        m_Params += ";";
                    }
                    m_Params += args[i];
                }
            }

            public readonly ErrorCode m_Code;
            public readonly string m_Params;
        }
        public void AddError(ErrorCode code, params string[] args)
        {
            Error error = new Error(code, args);
            if (m_Errors == null)
            {
                m_Errors = new ArrayList();
            }

            m_Errors.Add(error);
        }

        /// <summary>
        /// Resets the shared cursor, so starting a new walk restarts any walk already in progress.
        /// </summary>
        public Error FirstError()
        {
            m_Iter = -1;
            return NextError();
        }

        /// <summary>
        /// Returns null past the end or when no error was added; the cursor keeps advancing on each
        /// call.
        /// </summary>
        public Error NextError()
        {
            m_Iter++;
            if (m_Errors == null || (m_Iter >= m_Errors.Count))
            {
                return null;
            }
            return (Error)m_Errors[m_Iter];
        }

        public bool ErrorOccured
        {
            get
            {
                return m_Errors != null;
            }
        }

        public int ErrorCount
        {
            get
            {
                return m_Errors == null ? 0 : m_Errors.Count;
            }
        }

        private int m_Iter = -1;
        private ArrayList m_Errors;
    }


}
