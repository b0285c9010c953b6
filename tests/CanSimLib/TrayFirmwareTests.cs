/*
 * Drives the simulated tray firmware end to end through SimulatedTray. Each test builds a fresh
 * tray, which powers it up again, and sends numbered CAN commands with Send. It then pumps the
 * firmware with RunUntil until a reply matches a predicate or the timeout passes, and asserts on
 * the reply bytes. RunUntil returns at the first match, so each later wait sees only replies after
 * it; anything skipped while waiting is kept only in Received. The tray and its panel are static,
 * so this class shares the SimulatedTray collection with CanSimThreadTests.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace etray.tests.CanSimLib
{
    /// <summary>
    /// The simulated tray firmware through CanSim, as the CAN port stand-in drives it. The tray
    /// and its panel are static, so these tests run one after the other.
    /// </summary>
    [Collection("SimulatedTray")]
    public class TrayFirmwareTests
    {
        [Fact]
        public void StateRequestIsAnsweredWithStateAndBoardInfo()
        {
            SimulatedTray tray = new SimulatedTray();

            tray.Send(48);

            // Only the self-test-done state ends this wait; state replies with any other HV state
            // are skipped.
            var state = tray.RunUntil(m => m.Id == SimulatedTray.SI_STATE && m.Data[0] == SimulatedTray.ST_SELFTEST_DONE);
            // This wait sees only replies after the matched state, so the board info must follow
            // it.
            var boardInfo = tray.RunUntil(m => m.Id == SimulatedTray.SI_BOARDINFO);
            Assert.NotNull(state);
            Assert.NotNull(boardInfo);
            Assert.Equal(0, state.Data[1]);                     // no action running
            Assert.Equal(1, state.Data[6]);                     // reset reason: power-on
        }

        [Fact]
        public void HvGoesOnWithTheHvOnKeyTheShotTakesTheArmedCaptureAndTheHvOffCommandEndsIt()
        {
            SimulatedTray tray = new SimulatedTray();
            tray.StartUnit();
            // Enters TDR mode and goes back to HV off before HV is switched on; the replies of
            // these two waits are not checked.
            tray.Send(50);                                      // CM_TDR
            tray.RunUntilState(SimulatedTray.ST_HVOFF_TDR);
            tray.Send(56);                                      // CM_HvOff: the TDR unit waits to switch off
            tray.RunUntilState(SimulatedTray.ST_HVOFF);

            tray.SwitchHvOn();
            tray.Send(53);                                      // CM_ARM
            // Send puts data[i] into byte i of the 64-bit payload, so the wiper value 20 lands in
            // the top byte, bits 56 to 63.
            tray.Send(55, 0, 0, 0, 0, 0, 0, 0, 20);             // CM_Nominal, wiper 20
            var charging = tray.RunUntilState(SimulatedTray.ST_HVON);
            // Charging reports action byte 6, asserted below; the charged reply is HV on with
            // action byte 5.
            var charged = tray.RunUntil(m => m.Id == SimulatedTray.SI_STATE && m.Data[0] == SimulatedTray.ST_HVON && m.Data[1] == 5);
            // a capture armed soon after TDR mode is taken by the shot
            tray.Send(58, 0, 3, 0x05, 0, 0, 1, 2, 4);           // CM_Capture, 3 frames, waits for the trigger
            // The condition never matches, so this only runs the firmware for 300 ms before the
            // shot is released; every reply in that time goes to Received and is not returned.
            tray.RunUntil(m => false, 300);
            tray.Send(57);                                      // CM_ReleaseShoot
            // The trigger report has to come before the start report, since the second wait sees
            // only replies after the first.
            var triggered = tray.RunUntil(m => m.Id == SimulatedTray.SI_TDRTRIGGERED);
            var start = tray.RunUntil(m => m.Id == SimulatedTray.SI_TDRSTART);
            tray.Send(56);                                      // CM_HvOff
            var discharging = tray.RunUntilState(SimulatedTray.ST_DISCHARGING);
            var off = tray.RunUntilState(SimulatedTray.ST_HVOFF);

            Assert.Equal(6, charging.Data[1]);                  // charging up
            Assert.NotNull(charged);                            // at the nominal value
            Assert.NotNull(triggered);
            Assert.Equal(4, start.Data[7]);                     // the order's trigger flag
            Assert.NotNull(discharging);
            Assert.NotNull(off);
            Assert.Equal(0, tray.Panel.hvStrikerOpen());
            Assert.Equal(0, tray.Panel.dischargeStrikerOpen());
        }

        [Fact]
        public void AModeCommandLeavesTheUnitDischargedWaitingForTheNominalValue()
        {
            SimulatedTray tray = new SimulatedTray();
            tray.StartUnit();
            tray.SwitchHvOn();

            tray.Send(53);                                      // CM_ARM
            // Byte 1 equal to 5 is all this waits for; the HV state of that reply is checked in
            // the assertions below.
            var waiting = tray.RunUntil(m => m.Id == SimulatedTray.SI_STATE && m.Data[1] == 5);
            tray.Send(24);                                      // CM_SwitchToSerial while waiting
            // Bit 32 of byte 3 is tested on its own, apart from the 0xC0 striker bits checked
            // below, so one status byte can show serial mode and open strikers at once.
            var switched = tray.RunUntil(m => m.Id == SimulatedTray.SI_STATE && m.Data[1] == 5 && (m.Data[3] & 32) != 0);

            Assert.Equal(SimulatedTray.ST_HVON_DISCHARGED, waiting.Data[0]);
            Assert.Equal(0xC0, waiting.Data[3] & 0xC0);         // HV and discharge strikers open
            Assert.NotNull(switched);                           // serial, and waiting again
            Assert.Equal(SimulatedTray.ST_HVON_DISCHARGED, switched.Data[0]);
        }

        [Fact]
        public void TdrCaptureReturnsTheSamplesOfTheTraceFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "h6-cansim-test.xtrc");
            // Two different 24-byte patterns, so samples from the wrong gain would not pass: gain
            // 2 counts down from 200 to 177, and gain 3 counts up from 10 by 5 to 125.
            byte[] gain2 = Enumerable.Range(0, 24).Select(i => (byte)(200 - i)).ToArray();
            byte[] gain3 = Enumerable.Range(0, 24).Select(i => (byte)(10 + 5 * i)).ToArray();
            File.WriteAllText(file, "<?xml version=\"1.0\"?><traces>"
                + "<trace gain=\"2\" pulseWidth=\"5\">" + Hex(gain2) + "</trace>"
                + "<trace gain=\"3\" pulseWidth=\"5\">" + Hex(gain3) + "</trace></traces>");
            try
            {
                // The file name is set on the static Simulator before the tray is created and
                // powered up.
                global::CanSimLib.Simulator.setFileName(file);
                SimulatedTray tray = new SimulatedTray();
                tray.StartUnit();

                tray.Send(50);                                  // CM_TDR
                Assert.NotNull(tray.RunUntilState(SimulatedTray.ST_HVOFF_TDR));
                tray.Send(58, 0, 3, 0x05, 0, 0, 1, 2, 0);      // gain 3, pulse 5, start 0, step 1, 3 frames
                var start = tray.RunUntil(m => m.Id == SimulatedTray.SI_TDRSTART);
                // Frame ids are TDR_FRAME ORed with the frame index; with 3 frames the last is
                // 1024 | 2 = 1026.
                tray.RunUntil(m => m.Id == (SimulatedTray.TDR_FRAME | 2));

                Assert.NotNull(start);
                Assert.Equal(3, start.Data[1]);
                Assert.Equal(2, start.Data[6]);                 // frames - 1
                // Frame replies are sorted by id and their 8 data bytes joined: 3 frames of 8
                // bytes give 24 bytes, the full gain-3 trace.
                byte[] samples = tray.Received.Where(m => (m.Id & SimulatedTray.TDR_FRAME) != 0)
                    .OrderBy(m => m.Id).SelectMany(m => m.Data).ToArray();
                Assert.Equal(gain3, samples);
            }
            finally
            {
                // Runs in finally, so a failed assertion still leaves no trace file behind.
                File.Delete(file);
            }
        }

        [Fact]
        public void HvCannotBeEnabledWhileTheEmergencyStopIsPressedAndItsReleaseIsReported()
        {
            SimulatedTray tray = new SimulatedTray();
            tray.StartUnit();
            // A 0 presses the emergency stop again, since PanelReady released it with 1.
            tray.Panel.setEmergency(0);

            // Byte 3 of the safety report gives the cause of an open circuit; 0 means closed.
            var safety = tray.RunUntil(m => m.Id == SimulatedTray.SI_SAFETY_CIRCUIT && m.Data[3] != 0); // an open circuit
            tray.Send(51);                                      // CM_EnableHv
            var refused = tray.RunUntil(m => m.Id == SimulatedTray.SI_ERRORLOG);
            tray.Send(48);
            var state = tray.RunUntil(m => m.Id == SimulatedTray.SI_STATE);
            tray.Panel.setEmergency(1);
            var closed = tray.RunUntil(m => m.Id == SimulatedTray.SI_SAFETY_CIRCUIT && m.Data[3] == 0);

            Assert.Equal(7, safety.Data[3]);                    // emergency stop open
            Assert.Equal(1, refused.Data[3]);                   // command refused
            Assert.Equal(51, refused.Data[4]);
            Assert.Equal(SimulatedTray.ST_HVOFF, state.Data[0]);
            Assert.NotNull(closed);                             // released again: reported closed
        }

        [Fact]
        public void OpeningTheSafetyCircuitWhileHvIsOnSwitchesHvOff()
        {
            SimulatedTray tray = new SimulatedTray();
            tray.StartUnit();
            tray.SwitchHvOn();

            tray.Panel.setHVOff(0);                             // HV-off key pressed
            var safety = tray.RunUntil(m => m.Id == SimulatedTray.SI_SAFETY_CIRCUIT && m.Data[3] != 2); // past the HV-on report (2)
            var off = tray.RunUntilState(SimulatedTray.ST_HVOFF);

            Assert.NotNull(safety);
            Assert.Equal(8, safety.Data[3]);                    // HV-off key
            Assert.Equal(SimulatedTray.ST_HVON_DISCHARGED, safety.Data[0]);
            Assert.NotNull(off);
            Assert.Equal(0, tray.Panel.lightsHvOffButton());
        }

        [Fact]
        public void TheSettingsAreAnsweredWithTheSafetyCircuit()
        {
            SimulatedTray tray = new SimulatedTray();
            tray.PanelReady();

            tray.Send(48);
            tray.Send(49, 0, 2, 8, 0, 0, 1);                   // CM_SetSettings

            // There is no StartUnit wait here, so the first safety report after the settings is
            // the one checked, and any earlier replies are discarded.
            var safety = tray.RunUntil(m => m.Id == SimulatedTray.SI_SAFETY_CIRCUIT);
            Assert.NotNull(safety);
            Assert.Equal(0, safety.Data[3]);                    // closed
            Assert.Equal(SimulatedTray.ST_HVOFF, safety.Data[0]);
        }

        [Fact]
        public void ACommandTheFirmwareDoesNotKnowIsRefused()
        {
            SimulatedTray tray = new SimulatedTray();

            // The 7 goes into payload byte 0; the error log gives it back in byte 2, with the
            // command number 200 in byte 4.
            tray.Send(200, 7);

            var refused = tray.RunUntil(m => m.Id == SimulatedTray.SI_ERRORLOG);
            Assert.NotNull(refused);
            Assert.Equal(1, refused.Data[3]);                   // command refused
            Assert.Equal(200, refused.Data[4]);
            Assert.Equal(7, refused.Data[2]);                   // the command's id
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separator: the bytes 0xC8 and 0x0A give
        /// "C80A".
        /// </summary>
        private static string Hex(byte[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in values)
            {
                sb.Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
