// Stands in for the board's CAN port driver (FS.NetDCU.CanPort: the port CanPort, the frame
// CanMsg and the received event CanEvent), which talks to the CAN controller of the board.
// There is no controller here: the frames written to the port go to the tray firmware simulated
// by CanSimLib (CanSim.tryToPutMessageIn), a thread runs the firmware's main loop
// (CanSim.SimThreadProc) and the Simulator's panel thread, and what the firmware sends
// (CanSim.getNextMessageOutId/getNextMessageOutData) is read back from the port as received
// frames. The simulated tray lives for the whole process: closing and reopening a port (as a
// bit-rate change does) does not reset it, as the real unit is not reset either. The bit rate
// is checked but not modelled: the simulated bus carries frames at any standard rate. Nobody
// stands at the simulated tray's panel, so a simulated operator presses its HV ON key once the
// tray is ready, as the program's HardwareBackendSimulator does. While the tray runs its
// bootloader (Bootloader, for the firmware update), the frames go to that instead.
using System;
using System.Collections.Generic;
using System.Threading;

using CanSimLib;

namespace FS.NetDCU.CanPort
{
    /// <summary>
    /// One CAN frame: 11-bit identifier and up to 8 data bytes.
    /// </summary>
    public class CanMsg
    {
        public uint id;
        public byte[] msg;

        public override string ToString()
        {
            return String.Format("{0}: {1}", id, msg == null ? "" : BitConverter.ToString(msg));
        }
    }

    /// <summary>
    /// A frame received on the port.
    /// </summary>
    public class CanEvent
    {
        public CanMsg data;
    }

    /// <summary>
    /// A CAN port of the board ("CAN1:"): Open at a bit rate, Write frames, Read received frames.
    /// </summary>
    public class CanPort : IDisposable
    {
        /// <summary>
        /// Bit rates a CAN controller can run at.
        /// </summary>
        private static readonly uint[] bitRates = { 10000, 20000, 50000, 100000, 125000, 250000, 500000, 800000, 1000000 };

        private const int MAX_DATA_BYTES = 8;

        /// <summary>
        /// The tray's state report (Const.Signal.SI_STATE; byte 0 the HV state) and the HV states
        /// the simulated operator watches: HV enabled and HV ready (Const.HVState).
        /// </summary>
        private const uint SI_STATE = 259;
        private const byte ST_HVENABLED = 4;
        private const byte ST_HVREADY = 5;

        /// <summary>
        /// The simulated operator presses HV ON this long after the tray reported HV enabled,
        /// once it is ready, and lets go when the tray reports the next state.
        /// </summary>
        private const int HV_ON_PRESS_MS = 1000;

        // the simulated tray behind every port, its frames still to be handed in, and the open ports
        private static readonly object trayLock = new object();
        private static CanSim tray;
        private static readonly Queue<CanMsg> toTray = new Queue<CanMsg>();
        private static readonly List<CanPort> openPorts = new List<CanPort>();

        // the tray's bootloader, and how long a pass of the loop waits while it runs
        private static readonly Bootloader bootloader = new Bootloader();
        private const int BOOTLOADER_PASS_MS = 1;

        // the simulated operator: the tray's last reported HV state, when HV ON is due, key held
        private static byte trayState;
        private static DateTime hvOnDue = DateTime.MaxValue;
        private static bool hvOnHeld;

        private readonly Queue<CanEvent> received = new Queue<CanEvent>();
        private bool isOpen;

        public CanPort(string portName)
        {
        }

        public bool IsOpen
        {
            get { lock (received) { return isOpen; } }
        }

        /// <summary>
        /// Opens the port at a bit rate; false for a rate a CAN controller cannot run at. The
        /// first port opened in the process powers up the simulated tray.
        /// </summary>
        public bool Open(uint bitRate)
        {
            if (Array.IndexOf(bitRates, bitRate) < 0)
            {
                return false;
            }
            lock (received)
            {
                received.Clear();
                isOpen = true;
            }
            lock (trayLock)
            {
                if (!openPorts.Contains(this))
                {
                    openPorts.Add(this);
                }
                if (tray == null)
                {
                    startTray();
                }
            }
            return true;
        }

        /// <summary>
        /// Closes the port; frames not read yet are dropped. Closing a closed port does nothing.
        /// </summary>
        public void Close()
        {
            lock (trayLock)
            {
                openPorts.Remove(this);
            }
            lock (received)
            {
                isOpen = false;
                received.Clear();
                Monitor.PulseAll(received);
            }
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Puts a frame on the bus. False when the port is closed or the frame is not a CAN frame
        /// (identifier above 11 bits, more than 8 data bytes).
        /// </summary>
        public bool Write(CanMsg frame)
        {
            if (frame == null || frame.id > 0x7FF || (frame.msg != null && frame.msg.Length > MAX_DATA_BYTES))
            {
                return false;
            }
            if (!IsOpen)
            {
                return false;
            }
            CanMsg copy = new CanMsg();
            copy.id = frame.id;
            copy.msg = frame.msg == null ? new byte[0] : (byte[])frame.msg.Clone();
            lock (trayLock)
            {
                toTray.Enqueue(copy);
            }
            return true;
        }

        /// <summary>
        /// Waits up to timeoutMs for a received frame; null when none came (or the port is closed).
        /// </summary>
        public CanEvent Read(int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (received)
            {
                while (received.Count == 0)
                {
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0)
                    {
                        return null;
                    }
                    Monitor.Wait(received, left);
                }
                return received.Dequeue();
            }
        }

        private void deliver(CanEvent canEvent)
        {
            lock (received)
            {
                if (!isOpen)
                {
                    return;
                }
                received.Enqueue(canEvent);
                Monitor.PulseAll(received);
            }
        }

        #region the simulated tray

        /// <summary>
        /// Powers up the tray with its panel as a unit standing ready: emergency stop released,
        /// key switch on, HV-off key not pressed, F-Ohm loop closed. Called under trayLock.
        /// </summary>
        private static void startTray()
        {
            tray = new CanSim();
            Simulator panel = Simulator.getInstance();
            panel.setEmergency(1);
            panel.setKeySwitch(1);
            panel.setHVOff(1);
            panel.setFOhm(1);
            panel.startBackgroundSimThread();

            Thread trayThread = new Thread(runTray);
            trayThread.IsBackground = true;
            trayThread.Name = "Simulated tray";
            trayThread.Start();
        }

        /// <summary>
        /// The tray's loop: hands in the written frames (a frame waits while all receive objects
        /// of the firmware are full), runs one pass of the firmware, and passes every frame the
        /// firmware sent to the open ports. While the tray runs its bootloader, the bootloader
        /// takes the frames and the firmware stands still; START_APPLI starts the firmware anew.
        /// </summary>
        private static void runTray()
        {
            while (true)
            {
                List<CanEvent> sent = new List<CanEvent>();
                lock (trayLock)
                {
                    while (toTray.Count > 0)
                    {
                        CanMsg frame = toTray.Peek();
                        if (bootloader.Running)
                        {
                            foreach (CanMsg reply in bootloader.answer(frame))
                            {
                                CanEvent canEvent = new CanEvent();
                                canEvent.data = reply;
                                sent.Add(canEvent);
                            }
                            if (!bootloader.Running)
                            {
                                tray = new CanSim();
                            }
                        }
                        else if (!bootloader.startsOnReset(frame) &&
                            tray.tryToPutMessageIn((ushort)frame.id, toPayload(frame.msg)) == 0)
                        {
                            break;
                        }
                        toTray.Dequeue();
                    }
                }

                if (bootloader.Running)
                {
                    Thread.Sleep(BOOTLOADER_PASS_MS);
                }
                else
                {
                    CanSim.SimThreadProc();
                }

                lock (trayLock)
                {
                    ushort id;
                    while ((id = tray.getNextMessageOutId()) != 0)
                    {
                        CanEvent canEvent = new CanEvent();
                        canEvent.data = new CanMsg();
                        canEvent.data.id = id;
                        canEvent.data.msg = toBytes(tray.getNextMessageOutData());
                        sent.Add(canEvent);
                    }
                    foreach (CanEvent canEvent in sent)
                    {
                        bootloader.watchTray(canEvent.data);
                        operatorWatches(canEvent.data);
                        foreach (CanPort port in openPorts)
                        {
                            port.deliver(canEvent);
                        }
                    }
                    operatorAtPanel();
                }
            }
        }

        /// <summary>
        /// The simulated operator reads the tray's state reports: HV enabled starts the wait for
        /// HV ON; any state past HV ready ends it and lets go of the key.
        /// </summary>
        private static void operatorWatches(CanMsg frame)
        {
            if (frame.id != SI_STATE)
            {
                return;
            }
            trayState = frame.msg[0];
            if (trayState == ST_HVENABLED)
            {
                if (hvOnDue == DateTime.MaxValue)
                {
                    hvOnDue = DateTime.Now.AddMilliseconds(HV_ON_PRESS_MS);
                }
            }
            else if (trayState != ST_HVREADY)
            {
                hvOnDue = DateTime.MaxValue;
                if (hvOnHeld)
                {
                    Simulator.getInstance().setHVOn(0);
                    hvOnHeld = false;
                }
            }
        }

        /// <summary>
        /// Presses the panel's HV ON key when it is due and the tray is ready.
        /// </summary>
        private static void operatorAtPanel()
        {
            if (trayState == ST_HVREADY && !hvOnHeld && DateTime.Now >= hvOnDue)
            {
                Simulator.getInstance().setHVOn(1);
                hvOnHeld = true;
            }
        }

        /// <summary>
        /// CanSim carries the payload as one ulong: byte i is bits 8i..8i+7.
        /// </summary>
        private static ulong toPayload(byte[] data)
        {
            ulong payload = 0;
            for (int i = 0; i < data.Length && i < MAX_DATA_BYTES; i++)
            {
                payload |= (ulong)data[i] << (8 * i);
            }
            return payload;
        }

        private static byte[] toBytes(ulong payload)
        {
            byte[] data = new byte[MAX_DATA_BYTES];
            for (int i = 0; i < MAX_DATA_BYTES; i++)
            {
                data[i] = (byte)(payload >> (8 * i));
            }
            return data;
        }

        #endregion
    }
}
