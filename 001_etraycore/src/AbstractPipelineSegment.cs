using System;
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// One stage of the trace data pipeline. A segment listens to the stage before it, takes a
    /// copy of its traces and signal, works on the copy in OperateOnTraceData, and then notifies
    /// its own listeners, which read the result through CloneTraceDataList and GetSignal.
    /// </summary>
    public abstract class AbstractPipelineSegment : AbstractTraceDataNotifier, ITraceDataListener
    {
        /// <summary>
        /// Works on _traceDataList in place before the listeners are notified.
        /// </summary>
        protected abstract void OperateOnTraceData();

        /// <summary>
        /// The sender must be a trace data collection source; a sender that is no signal source
        /// passes on no signal.
        /// </summary>
        public void HandleTraceDataUpdated(object sender, EventArgs ea)
        {
            ITraceDataCollectionSource traceSource = sender as ITraceDataCollectionSource;
            IHardwareSignalSource signalSource = sender as IHardwareSignalSource;

            _traceDataList = (traceSource != null) ? traceSource.CloneTraceDataList() : new List<TraceData>();
            _signal = (signalSource != null) ? signalSource.GetSignal() : null;

            OperateOnTraceData();
            OnTraceDataUpdated();
        }
    }
}
