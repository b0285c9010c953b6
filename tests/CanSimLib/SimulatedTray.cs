using System;
using System.Collections.Generic;
using CanSimLib;

namespace etray.tests.CanSimLib
{
    /// <summary>
    /// Drives the simulated tray as the CAN port stand-in does: commands go in through
    /// tryToPutMessageIn, SimThreadProc runs the firmware, replies come out of
    /// getNextMessageOutId/getNextMessageOutData. Every new instance powers the tray up again.
    /// </summary>
    internal class SimulatedTray
    {
        public const ushort SI_ERRORLOG = 258;
        public const ushort SI_STATE = 259;
        public const ushort SI_BOARDINFO = 261;
        public const ushort SI_SAFETY_CIRCUIT = 263;
        public const ushort SI_TDRSTART = 266;
        public const ushort SI_TDRTRIGGERED = 268;
        public const ushort TDR_FRAME = 1024;

        public const byte ST_SELFTEST_DONE = 2, ST_HVOFF = 3, ST_HVREADY = 5, ST_HVON_DISCHARGED = 6,
            ST_HVON = 7, ST_DISCHARGING = 10, ST_HVOFF_TDR = 12;

        private static bool panelThreadStarted;

        private readonly CanSim tray;

        public readonly List<Message> Received = new List<Message>();

        public class Message
        {
            public ushort Id;
            public byte[] Data;
        }

        public SimulatedTray()
        {
            tray = new CanSim();
            Panel = Simulator.getInstance();
            if (!panelThreadStarted)
            {
                Panel.startBackgroundSimThread();
                panelThreadStarted = true;
            }
            Panel.setHVOn(0);
        }

        public Simulator Panel { get; private set; }

        /// <summary>Emergency stop released, key switch on, HV-off key released, F-Ohm closed.</summary>
        public void PanelReady()
        {
            Panel.setEmergency(1);
            Panel.setKeySwitch(1);
            Panel.setHVOff(1);
            Panel.setFOhm(1);
        }

        public void Send(ushort id, params byte[] data)
        {
            ulong payload = 0;
            for (int i = 0; i < data.Length; i++)
            {
                payload |= (ulong)data[i] << (8 * i);
            }
            if (tray.tryToPutMessageIn(id, payload) == 0)
            {
                throw new InvalidOperationException("no free receive object");
            }
        }

        /// <summary>
        /// Runs the firmware until a message matching the condition arrives (returned) or the
        /// time is up (null).
        /// </summary>
        public Message RunUntil(Func<Message, bool> condition, int timeoutMs = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                CanSim.SimThreadProc();
                ushort id;
                while ((id = tray.getNextMessageOutId()) != 0)
                {
                    ulong payload = tray.getNextMessageOutData();
                    Message m = new Message { Id = id, Data = new byte[8] };
                    for (int i = 0; i < 8; i++)
                    {
                        m.Data[i] = (byte)(payload >> (8 * i));
                    }
                    Received.Add(m);
                    if (condition(m))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        public Message RunUntilState(byte hvState, int timeoutMs = 5000)
        {
            return RunUntil(m => m.Id == SI_STATE && m.Data[0] == hvState, timeoutMs);
        }

        /// <summary>Power-up, settings (unit 2, pulse board 1) and a ready panel: HV off.</summary>
        public void StartUnit()
        {
            PanelReady();
            Send(48);
            Send(49, 0, 2, 8, 0, 0, 1);
            if (RunUntilState(ST_HVOFF) == null)
            {
                throw new InvalidOperationException("the tray did not reach HV off");
            }
        }

        /// <summary>From HV off: CM_EnableHv and the HV ON key, up to HV on (discharged).</summary>
        public void SwitchHvOn()
        {
            Send(51);
            if (RunUntilState(ST_HVREADY) == null)
            {
                throw new InvalidOperationException("the tray did not become HV ready");
            }
            Panel.setHVOn(1);
            Message on = RunUntilState(ST_HVON_DISCHARGED);
            Panel.setHVOn(0);
            if (on == null)
            {
                throw new InvalidOperationException("the HV ON key did not switch HV on");
            }
        }
    }
}
