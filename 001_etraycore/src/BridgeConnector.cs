using System;
using System.Collections.Generic;
using System.Threading;

using FS.NetDCU.CanPort;

namespace etray_core
{
    /// <summary>
    /// The bus under BackendConnector. It runs either the CAN port of the board (driver
    /// FS.NetDCU.CanPort) or, when the settings ask for a simulated backend, a HardwareInterface
    /// that answers in place of the unit. Received frames are read on a thread of their own and
    /// handed to the receive callback given at construction.
    /// </summary>
    public class BridgeConnector
    {
        /// <summary>
        /// Bit rates of the CAN bus. The board starts at 250 kbit/s; multishot boards can be
        /// switched to 1 Mbit/s once they run.
        /// </summary>
        public enum CANBaudRate
        {
            BAUD_RATE_250K = 250000,
            BAUD_RATE_1MBPS = 1000000
        }

        /// <summary>
        /// Device name of the CAN controller the board is wired to.
        /// </summary>
        private const string CAN_PORT_NAME = "CAN1:";

        /// <summary>
        /// How long one read waits for a frame, so the reader notices a stop request in time.
        /// </summary>
        private const int READ_TIMEOUT_MS = 100;

        /// <summary>
        /// Simulators whose run loop has been started; run() never returns, so each gets only one
        /// thread however many bridges use it.
        /// </summary>
        private static readonly List<HardwareInterface> runningSimulators = new List<HardwareInterface>();

        private readonly object portLock = new object();
        private readonly HardwareInterface simulator;
        private readonly Action<CanEvent> frameReceived;
        private CanPort port;
        private Thread readerThread;
        private volatile BackendConnector.ReaderWriterStates readerWriterState = BackendConnector.ReaderWriterStates.UNDEFINED;
        private CANBaudRate baudRate = CANBaudRate.BAUD_RATE_250K;

        /// <summary>
        /// simulator null selects the CAN port of the board. frameReceived is called on the
        /// reader thread (or the simulator thread) for every frame that arrives.
        /// </summary>
        public BridgeConnector(HardwareInterface simulator, Action<CanEvent> frameReceived)
        {
            this.simulator = simulator;
            this.frameReceived = frameReceived;
        }

        public BackendConnector.ReaderWriterStates getReaderWriterState()
        {
            return readerWriterState;
        }

        /// <summary>
        /// Brings the link up: INIT while it starts, RUNNING once frames can flow, ERROR when the
        /// CAN port cannot be opened.
        /// </summary>
        public void startupInterface()
        {
            readerWriterState = BackendConnector.ReaderWriterStates.INIT;
            if (simulator != null)
            {
                startSimulator();
                readerWriterState = BackendConnector.ReaderWriterStates.RUNNING;
                return;
            }
            reinitCanInterface();
        }

        /// <summary>
        /// Closes and reopens the CAN controller at the current bit rate, e.g. after the board
        /// stopped answering. The simulated link has no controller and stays as it is.
        /// </summary>
        public void reinitCanInterface()
        {
            if (simulator != null)
            {
                return;
            }
            if (openPort())
            {
                startReader();
                readerWriterState = BackendConnector.ReaderWriterStates.RUNNING;
            }
            else
            {
                readerWriterState = BackendConnector.ReaderWriterStates.ERROR;
            }
        }

        /// <summary>
        /// Switches the bus to another bit rate. The board must have been told first, because the
        /// frames of the other side are unreadable until both run at the same rate.
        /// </summary>
        public void changeBaudRate(CANBaudRate newBaudRate)
        {
            if (baudRate == newBaudRate)
            {
                return;
            }
            TraceMonitor.Write(string.Format("CAN bus: switching from {0} to {1}", baudRate, newBaudRate));
            baudRate = newBaudRate;
            if (simulator == null && readerWriterState == BackendConnector.ReaderWriterStates.RUNNING)
            {
                reinitCanInterface();
            }
        }

        /// <summary>
        /// Puts one frame on the bus. Returns false when the link is not running or the frame was
        /// refused.
        /// </summary>
        public bool write(uint id, byte[] data)
        {
            if (readerWriterState != BackendConnector.ReaderWriterStates.RUNNING)
            {
                return false;
            }
            if (simulator != null)
            {
                return simulator.receiveMessage(new CanMessage((int)id, data)) == 0;
            }
            lock (portLock)
            {
                if (port == null)
                {
                    return false;
                }
                try
                {
                    return port.Write(new CanMsg { id = id, msg = data });
                }
                catch (Exception e)
                {
                    TraceMonitor.LogException(e);
                    return false;
                }
            }
        }

        #region CAN port of the board

        /// <summary>
        /// (Re)opens the port at the current bit rate.
        /// </summary>
        private bool openPort()
        {
            lock (portLock)
            {
                try
                {
                    if (port == null)
                    {
                        port = new CanPort(CAN_PORT_NAME);
                    }
                    else
                    {
                        port.Close();
                    }
                    if (port.Open((uint)baudRate))
                    {
                        return true;
                    }
                    TraceMonitor.Write(string.Format("CAN bus: cannot open {0} at {1}", CAN_PORT_NAME, baudRate));
                }
                catch (Exception e)
                {
                    TraceMonitor.LogException(e);
                }
                return false;
            }
        }

        private void startReader()
        {
            if (readerThread != null && readerThread.IsAlive)
            {
                return;
            }
            readerThread = new Thread(readFrames);
            readerThread.IsBackground = true;
            readerThread.Name = "CAN reader";
            readerThread.Start();
        }

        /// <summary>
        /// Reader loop: waits for frames and hands each one on. A failing read (e.g. while the
        /// port is being reopened) is retried after a short pause.
        /// </summary>
        private void readFrames()
        {
            while (true)
            {
                CanEvent canEvent = null;
                try
                {
                    CanPort current;
                    lock (portLock)
                    {
                        current = port;
                    }
                    canEvent = current == null ? null : current.Read(READ_TIMEOUT_MS);
                }
                catch (Exception e)
                {
                    TraceMonitor.LogException(e);
                    Thread.Sleep(READ_TIMEOUT_MS);
                }
                if (canEvent != null)
                {
                    deliver(canEvent);
                }
            }
        }

        #endregion

        #region Simulated unit

        private void startSimulator()
        {
            simulator.newCanMessageSend += handle_simulatorMessage;
            lock (runningSimulators)
            {
                if (runningSimulators.Contains(simulator))
                {
                    return;
                }
                runningSimulators.Add(simulator);
            }
            Thread simulatorThread = new Thread(simulator.run);
            simulatorThread.IsBackground = true;
            simulatorThread.Name = "Backend simulator";
            simulatorThread.Start();
        }

        /// <summary>
        /// A message of the simulated unit arrives as a CAN frame whose identifier is the
        /// message's command (signal) number.
        /// </summary>
        private void handle_simulatorMessage(object sender, CanMessageSendEventArgs ea)
        {
            CanMessage message = ea.CanMessage;
            deliver(new CanEvent { data = new CanMsg { id = (uint)message.Cmd, msg = message.Data } });
        }

        #endregion

        /// <summary>
        /// A receiver that throws must not stop the reading, so the exception is only logged.
        /// </summary>
        private void deliver(CanEvent canEvent)
        {
            try
            {
                frameReceived(canEvent);
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
            }
        }
    }
}
