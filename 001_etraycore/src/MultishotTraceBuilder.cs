/*
 * Rebuilds a stream of multishot events into a list of traces and notifies listeners once the last
 * announced trace is complete. A trace-info event restarts the list with the announced count and
 * samples per trace. Each block event appends its data to the current trace. A last-block event
 * marks the current trace filled and then either starts the next trace or, after the final one,
 * raises TraceDataAvailable. The info event must come first, because it creates the list that
 * block events write into.
 */
namespace etray_core {
    using System;
    using System.Collections.Generic;

    using etray_core.Capture;
    using static etray_core.Util;
    using static etray_core.IOBoard;

    /// <summary>
    /// Clients are supposed to add TraceDataListener instances.
    /// Signaled is an ITraceDataNotifier interface.
    /// </summary>
    public class MultishotTraceBuilder: ITraceDataNotifier, ITraceDataCollectionSource, IHardwareSignalSource, IMSEventArgsVisitor {

        #region event declarations etc.
        protected event System.EventHandler TraceDataAvailable;
        #endregion

        /// <summary>
        /// list of traces, may contain faults and non-faults etc. other downstream processors have to
        /// sort this out! (MultishotTraceBuilders' job is, however, to provide traces as well as can be
        /// obtained)
        /// </summary>
        protected List<TraceData> _tdList;
        /// <summary>
        /// Counts down by one as each trace is finished, and reaches 0 when all announced traces
        /// are in.
        /// </summary>
        protected int _numberOfTraces;
        protected int _samplesPerTrace;
        // current index of the trace
        protected int _traceListIndex;
        // index within current TraceData.TraceBuffer
        protected int _traceDataBufferIndex;

        public void addTraceDataListener(ITraceDataListener tdl) {
            // Removal with a new delegate works because EventHandler delegates with the same
            // target and method compare equal.
            TraceDataAvailable += new System.EventHandler(tdl.HandleTraceDataUpdated);
        }

        public void removeTraceDataListener(ITraceDataListener tdl) {
            TraceDataAvailable -= new System.EventHandler(tdl.HandleTraceDataUpdated);
        }

        /// <summary>
        /// mock an IOBoard Signal
        /// </summary>
        /// <returns></returns>
        public Signal GetSignal() {
            return new TDRSyncronizedBuffer();
        }

        /// <summary>
        /// Deep-copies each trace, so callers can change the result without touching the builder's
        /// list.
        /// </summary>
        public List<TraceData> CloneTraceDataList() {
            List<TraceData> tdl = new List<TraceData>();

            foreach (TraceData td in _tdList) {
                tdl.Add(td.clone());
            }

            return tdl;
        }

        #region MS-EventArgs-Visitor implementation
        public void visit(MultishotTraceInfoEventArgs mstiea) {
            _numberOfTraces = mstiea.TraceInfo.NumberOfTraces;
            _samplesPerTrace = mstiea.TraceInfo.SamplesPerTrace;
            // The count is only a capacity hint. Just the first trace is created here, and each
            // further trace is added when the previous one finishes.
            _tdList = new List<TraceData>(_numberOfTraces);
            _traceListIndex = 0;
            _traceDataBufferIndex = 0;
            _tdList.Add(new TraceData(_samplesPerTrace));
        }

        public void visit(MultishotBlockEventArgs msbea) {
            MultishotBlock msb = msbea.MultishotBlock;
            CopyMultishotBlock(msb);
        }

        protected void CopyMultishotBlock(MultishotBlock block) {
            // Writes continue from where the last block stopped, so a trace is filled by its
            // blocks in order. For example, 1000 samples sent in blocks of 250 take four blocks.
            for (int i = 0; i < block.Data.Length; i++) {
                _tdList[_traceListIndex].TraceBuffer[_traceDataBufferIndex] = (byte)block.Data[i];
                _tdList[_traceListIndex].Count++;
                _traceDataBufferIndex++;
            }
        }

        public void visit(MultishotLastBlockEventArgs mslbea) {
            MultishotBlock msb = mslbea.MultishotBlock;
            CopyMultishotBlock(msb);
            _tdList[_traceListIndex].Filled = true;
            // With 3 traces announced, the first two last-blocks move on to traces 1 and 2. The
            // third brings the count to 0 and raises the event, leaving 3 traces in the list.
            _numberOfTraces--;
            if (_numberOfTraces > 0) {
                _traceListIndex++;
                _traceDataBufferIndex = 0;
                _tdList.Add(new TraceData(_samplesPerTrace));
            } else {
                // multishots are taken now!
                OnTraceDataUpdated();
            }
        }

        #endregion

        #region utility methods
        /// <summary>
        /// Does nothing when no listener is attached. Otherwise it passes this builder as sender
        /// with empty event args.
        /// </summary>
        public void OnTraceDataUpdated() {
            if (TraceDataAvailable != null) {
                TraceDataAvailable(this, new EventArgs());
            }
        }
        #endregion
    }
}
