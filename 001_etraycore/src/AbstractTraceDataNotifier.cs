using System;
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Keeps the last traces and signal of a stage of the trace data pipeline and notifies the
    /// listeners when they change; the capture adapters and the pipeline segments build on it.
    /// </summary>
    public abstract class AbstractTraceDataNotifier : ITraceDataNotifier
    {
        protected event EventHandler TraceDataAvailable;

        /// <summary>
        /// The traces of the last update, owned by this stage.
        /// </summary>
        protected List<TraceData> _traceDataList = new List<TraceData>();

        /// <summary>
        /// The signal that came with the last update; null if there was none.
        /// </summary>
        protected IOBoard.Signal _signal;

        /// <summary>
        /// Deep copy, so listeners cannot change this stage's traces.
        /// </summary>
        public List<TraceData> CloneTraceDataList()
        {
            List<TraceData> traceDataList = new List<TraceData>(_traceDataList.Count);
            foreach (TraceData traceData in _traceDataList)
            {
                traceDataList.Add(traceData.clone());
            }
            return traceDataList;
        }

        public IOBoard.Signal GetSignal()
        {
            return _signal;
        }

        public void OnTraceDataUpdated()
        {
            EventHandler handler = TraceDataAvailable;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public void addTraceDataListener(ITraceDataListener tdl)
        {
            TraceDataAvailable += new EventHandler(tdl.HandleTraceDataUpdated);
        }

        public void removeTraceDataListener(ITraceDataListener tdl)
        {
            TraceDataAvailable -= new EventHandler(tdl.HandleTraceDataUpdated);
        }
    }
}
