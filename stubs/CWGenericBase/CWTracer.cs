// Replaces the tracer of the outside DTM framework (CWGenericBase), which can't be had:
// method entry, exit and exceptions are written to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace CWGenericBase
{
    public enum TRACE_MODULE { TRACE_MODULE_BASEDTM, TRACE_PAC_CORE, TM_BOMODULE, TM_VALIDATION, UI }

    public class CWTracer
    {
        private readonly string m_Owner;

        public CWTracer(string owner)
        {
            m_Owner = owner;
        }

        public void TraceIn()
        {
            Trace.WriteLine(m_Owner + " -> " + new StackFrame(1).GetMethod().Name);
        }

        public void TraceOut()
        {
            Trace.WriteLine(m_Owner + " <- " + new StackFrame(1).GetMethod().Name);
        }

        public void Exception(TRACE_MODULE module, Exception ex)
        {
            Trace.WriteLine(m_Owner + " [" + module + "] exception: " + ex);
        }
    }
}
