/*
 * Drives multishot captures through a TDR transceiver and passes assembled trace data on. The
 * constructor subscribes to the transceiver's multishot start and block events. It also uses one
 * MultishotTraceBuilder both as the visitor those event args are handed to and as the source that
 * calls back HandleTraceDataUpdated. capture builds the capture message from the parameters;
 * captureStop sends an abort.
 */
using System;
using etray_core.Capture;

namespace etray_core
{
    public class MultishotCaptureAdapter : AbstractCaptureAdapter, ITraceDataListener
    {
        protected MultishotTraceBuilder _msTraceBuilder;
        protected IMSEventArgsVisitor _msEventArgsVisitor;

        public MultishotCaptureAdapter(ITDRTransceiver tdrTransceiver) : base(tdrTransceiver)
        {
            subscribeToTDRTransceiver();
            _msTraceBuilder = new MultishotTraceBuilder();
            // The same builder object receives the events and later reports the finished data.
            _msEventArgsVisitor = _msTraceBuilder;
            _msTraceBuilder.addTraceDataListener(this);
        }

        public override void subscribeToTDRTransceiver()
        {
            _tdrTransceiver.MultishotRxStart += handle_MultishotRxStart;
            _tdrTransceiver.MultishotBlockReceived += handle_MultishotBlockReceived;
        }

        public override void unsubscribeFromTDRTransceiver()
        {
            _tdrTransceiver.MultishotRxStart -= handle_MultishotRxStart;
            _tdrTransceiver.MultishotBlockReceived -= handle_MultishotBlockReceived;
        }

        /// <summary>
        /// Expects the sender to implement both the trace data source and the signal source. It
        /// copies the list through CloneTraceDataList before raising the update.
        /// </summary>
        public void HandleTraceDataUpdated(object sender, EventArgs ea)
        {
            ITraceDataCollectionSource tds = sender as ITraceDataCollectionSource;
            _traceDataList = tds.CloneTraceDataList();
            IHardwareSignalSource hwss = sender as IHardwareSignalSource;
            _signal = hwss.GetSignal();
            OnTraceDataUpdated();
        }

        protected void handle_MultishotRxStart(object sender, MultishotTraceInfoEventArgs mstiea)
        {
            // Each event arg passes itself to the visitor, which picks the handling for its type.
            mstiea.acceptMSEventArgsVisitor(_msEventArgsVisitor);
        }

        protected void handle_MultishotBlockReceived(object sender, MultishotBlockEventArgs mbea)
        {
            mbea.acceptMSEventArgsVisitor(_msEventArgsVisitor);
        }

        public override void capture(CaptureParameters captureParams)
        {
            // The flag builder and the range adapter each visit the capture config before the
            // message builder combines them with gain and pulse width.
            MultishotFlagBuilder msfBuilder = new MultishotFlagBuilder();
            captureParams.CaptureConfig.acceptCaptureOptionVisitor(msfBuilder);
            RangeIndexAdapter ria = new RangeIndexAdapter(captureParams.Range);
            captureParams.CaptureConfig.acceptCaptureOptionVisitor(ria);
            MultishotCaptureBuilder msBuilder = new MultishotCaptureBuilder(captureParams.Gain, captureParams.Pulsewidth, ria, msfBuilder);
            _tdrTransceiver.sendMessage(msBuilder.CaptureMsg);
        }

        public override void captureStop(bool keepTDRPowerOn)
        {
            // All eight data bytes are zero, except byte 1, which becomes 0x01 when the TDR power
            // is to stay on.
            byte[] databytes = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            if (keepTDRPowerOn)
            {
                databytes[1] = 0x01;
            }
            _tdrTransceiver.sendMessage(new CanMessage(Const.CAN_CMD.CM_MSCaptureAbort, databytes));
        }
    }
}
