/*
 * Formats CAN traffic for the trace monitor. Sent messages are logged at debug level. Received
 * messages are decoded by signal id through IOBoard.fromDataMessage, and a hex dump of the eight
 * data bytes is used when decoding returns null. Both static methods have event-handler
 * signatures, so they can be subscribed directly to send and receive events.
 */
using System;
using System.Windows.Forms;
using static etray_core.Util;


namespace etray_core
{
    internal class CanLogger
    {
        public static void CanMessageSent(object sender, CanMessageSendEventArgs ea)
        {
            TraceMonitor.Debug("CAN(S): " + ea.CanMessage.ToString());
        }

        public static void CanMessageReceived(object sender, CanEventArgs ea)
        {
            try
            {
                object decoded = IOBoard.fromDataMessage((Const.Signal)ea.CanEvent.data.id, ea.CanEvent.data.msg);
                string msg = String.Empty;

                if (decoded == null)
                {
                    // The hex dump reads indices 0 through 7, so a msg array shorter than eight
                    // bytes throws IndexOutOfRangeException, which the catch below logs.
                    msg = String.Format("CAN(R): Si {0}, D: {1:x2} {2:x2} {3:x2} {4:x2} {5:x2} {6:x2} {7:x2} {8:x2}",
                        ((Const.Signal)ea.CanEvent.data.id).ToString(),
                        ea.CanEvent.data.msg[0],
                        ea.CanEvent.data.msg[1],
                        ea.CanEvent.data.msg[2],
                        ea.CanEvent.data.msg[3],
                        ea.CanEvent.data.msg[4],
                        ea.CanEvent.data.msg[5],
                        ea.CanEvent.data.msg[6],
                        ea.CanEvent.data.msg[7]);
                    TraceMonitor.Debug(msg);
                }
                else
                {
                    msg = "CAN(R): " + IOBoard.fromDataMessage((Const.Signal)ea.CanEvent.data.id, ea.CanEvent.data.msg);
                }

                // Only ids 271 and 258 go to TraceMonitor.Write; every other id, decoded or not,
                // stays at debug level.
                if (
                    (271 == ea.CanEvent.data.id)
                    || (258 == ea.CanEvent.data.id)
                   )
                {
                    TraceMonitor.Write(msg);
                }
                else
                {
                    TraceMonitor.Debug(msg);
                }
            }
            catch (Exception e)
            {
                // Logging instead of rethrowing keeps a bad frame from escaping the event handler.
                TraceMonitor.LogException(e);
            }
        }
    }
}
