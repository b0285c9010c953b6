/*
 * Carries a MultishotTraceInfo as event data and lets an IMSEventArgsVisitor dispatch on it; the
 * info is set once in the constructor and only read afterwards.
 */
using System;

namespace etray_core
{
    public class MultishotTraceInfoEventArgs : EventArgs, IMSEventArgsSubject
    {
        protected MultishotTraceInfo _msTraceInfo;
        public MultishotTraceInfoEventArgs(MultishotTraceInfo mti)
        {
            _msTraceInfo = mti;
        }

        public MultishotTraceInfo TraceInfo
        {
            get { return _msTraceInfo; }
        }

        public void acceptMSEventArgsVisitor(IMSEventArgsVisitor v)
        {
            v.visit(this);
        }
    }
}
