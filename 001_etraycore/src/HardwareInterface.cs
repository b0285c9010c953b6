using System;

namespace etray_core
{
    /// <summary>
    /// A unit that answers the program's CAN commands without the CAN port of the board; it is
    /// implemented by HardwareBackendSimulator and used by BridgeConnector when
    /// Settings.SimulateBackend is set.
    /// </summary>
    public interface HardwareInterface
    {
        /// <summary>
        /// Raised for every message the unit sends to the program.
        /// </summary>
        event EventHandler<CanMessageSendEventArgs> newCanMessageSend;

        /// <summary>
        /// Raised with the high-voltage values the unit reports while HV is switched on.
        /// </summary>
        event EventHandler<KeepAlive> keepAliveEvent;

        /// <summary>
        /// Hands a message from the program to the unit; 0 means accepted.
        /// </summary>
        int receiveMessage(CanMessage message);

        /// <summary>
        /// Processes the received messages; blocks for good, so it runs on its own thread.
        /// </summary>
        void run();
    }
}
