using System;

namespace etray_core
{
    /// <summary>
    /// The link to the TDR capture board: capture commands go out through sendMessage, legacy
    /// traces come back block by block through receivedTdrTrace, multishot traces through
    /// MultishotRxStart followed by MultishotBlockReceived for every block.
    /// </summary>
    public interface ITDRTransceiver : IMessageTransmitter, ITDREvents
    {
        /// <summary>
        /// Raised when the board announces a multishot transfer (number of traces, samples per
        /// trace).
        /// </summary>
        event EventHandler<MultishotTraceInfoEventArgs> MultishotRxStart;

        /// <summary>
        /// Raised for every complete block of multishot samples; the block that completes a trace
        /// comes as MultishotLastBlockEventArgs.
        /// </summary>
        event EventHandler<MultishotBlockEventArgs> MultishotBlockReceived;
    }
}
