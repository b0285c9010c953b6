using System;
using System.Collections.Generic;
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Start of the trace data pipeline: turns capture parameters into commands for the TDR board
    /// and the board's replies into traces. Subclasses handle one kind of board; this base keeps
    /// the last traces and signal and notifies the listeners when they change.
    /// </summary>
    public abstract class AbstractCaptureAdapter : ITDRTransceiverSubscriber, ITraceDataNotifier
    {
        protected ITDRTransceiver _tdrTransceiver;

        /// <summary>
        /// The traces of the last completed capture.
        /// </summary>
        protected List<TraceData> _traceDataList = new List<TraceData>();

        /// <summary>
        /// The signal that goes with the last completed capture.
        /// </summary>
        protected IOBoard.Signal _signal;

        protected event EventHandler TraceDataAvailable;

        protected AbstractCaptureAdapter(ITDRTransceiver tdrTransceiver)
        {
            _tdrTransceiver = tdrTransceiver;
        }

        public abstract void subscribeToTDRTransceiver();

        public abstract void unsubscribeFromTDRTransceiver();

        /// <summary>
        /// Sends the commands for one capture; the traces arrive later through the transceiver.
        /// </summary>
        public abstract void capture(CaptureParameters captureParams);

        /// <summary>
        /// Aborts a running capture; with keepTDRPowerOn the TDR board stays powered.
        /// </summary>
        public abstract void captureStop(bool keepTDRPowerOn);

        /// <summary>
        /// Deep copy, so listeners cannot change the adapter's traces.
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
