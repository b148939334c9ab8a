// Stands in for the identity SDK's trace tools (DPTraceTools.DPTraceSource): writes the SDK's
// trace lines to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DPTraceTools
{
    /// <summary>
    /// A traced scope: <see cref="TraceHdr"/> writes its entry and Dispose its exit.
    /// </summary>
    public sealed class DPTraceSource : IDisposable
    {
        private readonly string _name;

        private DPTraceSource(string name)
        {
            _name = name;
            Trace.WriteLine("> " + _name);
        }

        public static DPTraceSource TraceHdr([CallerMemberName] string name = "")
        {
            return new DPTraceSource(name);
        }

        public static void TraceMessage(string format, params object[] args)
        {
            Trace.WriteLine(String.Format(format, args));
        }

        public static void TraceError(Exception e)
        {
            Trace.TraceError(e.ToString());
        }

        public void Dispose()
        {
            Trace.WriteLine("< " + _name);
        }
    }
}
