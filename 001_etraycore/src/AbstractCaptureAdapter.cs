using etray_core.Capture;

namespace etray_core
{
    /// <summary>
    /// Start of the trace data pipeline: turns capture parameters into commands for the TDR board
    /// and the board's replies into traces. Subclasses handle one kind of board; this base keeps
    /// the last traces and signal and notifies the listeners when they change.
    /// </summary>
    public abstract class AbstractCaptureAdapter : AbstractTraceDataNotifier, ITDRTransceiverSubscriber
    {
        protected ITDRTransceiver _tdrTransceiver;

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
    }
}
