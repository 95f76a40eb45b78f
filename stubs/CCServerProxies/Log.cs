// Replaces the content server's performance log proxy (CCServerProxies.Performance): it times the
// named operation and writes it to the trace when disposed.
using System;
using System.Diagnostics;

namespace CCServerProxies.Performance
{
    public class Log : IDisposable
    {
        private readonly string m_operation;
        private readonly string m_details;
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        public Log(string operation, string details)
        {
            m_operation = operation;
            m_details = details;
        }

        public void Dispose()
        {
            m_watch.Stop();
            Trace.WriteLine(m_operation + " " + m_details + " " + m_watch.ElapsedMilliseconds + " ms");
        }
    }
}
