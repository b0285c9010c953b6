/*
 * Runs a scripted session against the simulated tray and prints each reply. Main creates the
 * shared static tray and starts the panel thread, then alternates Send and Run. Send packs a
 * command into a receive object. Run steps the firmware and drains every transmit object into
 * Print, which decodes the payload by id and maps enum bytes to text through Name. The tray must
 * exist before Send or Run is called.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using CanSimLib;

namespace CanSimExample
{
    /// <summary>
    /// Runs the simulated tray the way the CAN port stand-in does: commands go in with
    /// tryToPutMessageIn, SimThreadProc runs the firmware, the replies come out with
    /// getNextMessageOutId/getNextMessageOutData. It starts the tray, works the panel and the HV
    /// sequence, takes a TDR capture of a small trace file, sends a command the firmware does not
    /// know, and prints every reply.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Print looks up byte 0 of the state, error-log and safety reports in this table by
        /// position; a byte past its end prints as a number.
        /// </summary>
        private static readonly string[] hvStates = {
            "NONE", "POWERED_UP", "SELFTEST_DONE", "HVOFF", "HVENABLED", "HVREADY", "HVON_DISCHARGED",
            "HVON", "MALFUNCTION", "DANGER", "DISCHARGING", "HVON_DISCHARGING", "HVOFF_TDR" };
        private static readonly string[] actions = {
            "NONE", "DischargingCable", "DischargingCap", "SwitchingToDirect", "SwitchingToSerial",
            "WaitingForNominal", "ChargingUp", "ReleaseShoot", "SwitchingToARM", "SwitchingToPar",
            "SwitchingToGround", "Selftest", "SwitchingHVPS", "SwitchingToNoCap" };
        private static readonly string[] safety = {
            "CLOSED", "DISABLED", "HVON", "FOHM", "KEYSW", "EMERG", "EXTKEYSW", "EXTEMERG", "HVOFF", "CAPOVP" };

        /// <summary>
        /// Set once at the start of Main; Send, Run and Print all go through it.
        /// </summary>
        private static CanSim tray;

        private static int Main(string[] args)
        {
            tray = new CanSim();
            Simulator panel = Simulator.getInstance();
            // A background thread, so the process can end even if the panel thread is still
            // running.
            panel.startBackgroundSimThread();

            Console.WriteLine("== power up, the host asks for the state");
            Send(145);                    // CM_Aquire
            Send(48);                     // CM_REQUEST_STATE
            Run(200);

            Console.WriteLine("== settings: unit 2, 8 kV, pulse board 1");
            Send(49, 0, 2, 8, 0, 0, 1);   // CM_SetSettings
            Run(300);

            Console.WriteLine("== panel: emergency stop released, key switch on, HV-off key released, F-Ohm closed");
            panel.setEmergency(1);
            panel.setKeySwitch(1);
            panel.setHVOff(1);
            panel.setFOhm(1);
            Run(100);

            Console.WriteLine("== CM_EnableHv, then the HV ON key");
            Send(51);
            Run(600);
            panel.setHVOn(1);
            Run(300);
            panel.setHVOn(0);
            Run(300);

            Console.WriteLine("== CM_ARM, CM_Nominal 64 (half of full scale)");
            Send(53);
            Run(200);
            // The firmware takes the nominal value from byte 7, so seven bytes pad it into place.
            Send(55, 0, 0, 0, 0, 0, 0, 0, 64);
            Run(4500);

            Console.WriteLine("== HV-off key pressed");
            panel.setHVOff(0);
            Run(1200);
            panel.setHVOff(1);
            Run(100);

            Console.WriteLine("== TDR: CM_TDR, CM_Capture of 2 frames from a trace file");
            string traceFile = Path.Combine(Path.GetTempPath(), "cansim-example-trace.xml");
            StringBuilder xml = new StringBuilder("<values>");
            // Sixteen samples 100, 103, ..., 145 fill exactly two 8-byte frames: frame 0 gets
            // 100..121 and frame 1 gets 124..145.
            for (int i = 0; i < 16; i++)
            {
                xml.Append("<value>").Append(100 + 3 * i).Append("</value>");
            }
            xml.Append("</values>");
            File.WriteAllText(traceFile, xml.ToString());
            // Because a file name is set, loadTrace uses this file instead of the default; it does
            // not end in .xtrc, so it is read as a values list.
            Simulator.setFileName(traceFile);
            Send(50);
            Run(200);
            // Byte 2 is 0x15: the high nibble gives delay 1 and the low nibble pulse 5. Byte 6 is
            // frames minus one. Flags byte 0 asks for neither a trigger wait nor a live recapture.
            Send(58, 0, 3, 0x15, 0, 0, 1, 1, 0);  // gain 3, delay 1, pulse 5, start 0, step 1, 2 frames
            Run(500);
            Send(56);                             // CM_HvOff leaves TDR mode
            Run(200);
            File.Delete(traceFile);

            Console.WriteLine("== a command the firmware does not know (200)");
            // The firmware's switch has no case for this id, so it answers with a CommandRefused
            // error log whose bytes 4 and 5 carry 200.
            Send(200);
            Run(200);

            panel.abortSimThread();
            return 0;
        }

        private static void Send(ushort id, params byte[] data)
        {
            ulong payload = 0;
            for (int i = 0; i < data.Length && i < 8; i++)
            {
                // Byte i goes to bits 8i..8i+7 (little-endian), the layout the firmware reads.
                // Bytes past the eighth are ignored.
                payload |= (ulong)data[i] << (8 * i);
            }
            Console.WriteLine("   -> {0} [{1}]", id, BitConverter.ToString(data));
            // A zero return means all receive objects are still full, so the command is lost.
            if (tray.tryToPutMessageIn(id, payload) == 0)
            {
                Console.WriteLine("      (no free receive object)");
            }
        }

        /// <summary>
        /// Runs the firmware for about ms milliseconds and prints what it sends.
        /// </summary>
        private static void Run(int ms)
        {
            // The span is measured by the clock, not by passes, so how many loop passes run
            // depends on machine speed.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                CanSim.SimThreadProc();
                ushort id;
                // An id of 0 means no transmit object is waiting. Draining after every pass keeps
                // the two transmit objects free for the next reports.
                while ((id = tray.getNextMessageOutId()) != 0)
                {
                    Print(id, tray.getNextMessageOutData());
                }
            }
        }

        private static void Print(ushort id, ulong payload)
        {
            byte[] d = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                d[i] = (byte)(payload >> (8 * i));
            }
            string text;
            switch (id)
            {
                case 258:
                    text = String.Format("SI_ERRORLOG       {0}/{1} error {2} (command {3})", Name(hvStates, d[0]), Name(actions, d[1]), d[3], d[4] | (d[5] << 8));
                    break;
                case 259:
                    text = String.Format("SI_STATE          {0}/{1} flags 0x{2:X} reset reason {3}", Name(hvStates, d[0]), Name(actions, d[1]), d[3] | (d[4] << 8) | (d[5] << 16), d[6]);
                    break;
                case 260:
                    // Bytes 0 and 1 are battery counts of 1.44375 mV, so 8658 gives 12.50 V. The 5
                    // V rail uses 25.6 mV counts, so 195 gives 4.99 V. Byte 5 is a signed
                    // temperature.
                    text = String.Format("SI_LVINFO         battery {0:0.00} V, 5 V rail {1:0.00} V, {2} °C", ((d[0] << 8) | d[1]) * 1.44375 / 1000, d[2] * 0.0256, (sbyte)d[5]);
                    break;
                case 261:
                    text = String.Format("SI_BOARDINFO      firmware {0}.{1}, board code {2}", d[0], d[1], (d[3] << 8) | d[4]);
                    break;
                case 262:
                    int uref = (d[0] << 8) | d[1];
                    int umon = (d[4] << 8) | d[5];
                    // Before URef has been read it is 0; the check prints 0% instead of a division
                    // by zero.
                    text = String.Format("SI_HVINFO         URef {0} UMon {1} ({2:0}% of URef)", uref, umon, uref == 0 ? 0 : 100.0 * umon / uref);
                    break;
                case 263:
                    text = String.Format("SI_SAFETY_CIRCUIT {0}/{1} cause: {2}", Name(hvStates, d[0]), Name(actions, d[1]), Name(safety, d[3]));
                    break;
                case 265:
                    text = "SI_SWITCHOFF";
                    break;
                case 266:
                    // Only the low nibble of byte 2 is the pulse width, and byte 6 holds the frame
                    // count minus one.
                    text = String.Format("SI_TDRSTART       gain {0} pulse {1} start {2} step {3} frames {4}", d[1], d[2] & 0x0F, (d[3] << 8) | d[4], d[5], d[6] + 1);
                    break;
                case 267:
                    text = String.Format("SI_SELFTEST       step {0} error {1}", d[1], d[2]);
                    break;
                case 268:
                    text = "SI_TDRTRIGGERED";
                    break;
                default:
                    // Ids with bit 1024 set are TDR frames; the lower ten bits hold the frame
                    // index.
                    if ((id & 1024) != 0)
                    {
                        text = String.Format("TDR frame {0,-7} samples {1}", id & 1023, BitConverter.ToString(d));
                    }
                    else
                    {
                        text = String.Format("signal {0} [{1}]", id, BitConverter.ToString(d));
                    }
                    break;
            }
            Console.WriteLine("   <- {0}", text);
        }

        private static string Name(string[] names, byte value)
        {
            // Values past the end of the table print as their number.
            return value < names.Length ? names[value] : value.ToString();
        }
    }
}
