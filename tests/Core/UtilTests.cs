/*
 * Checks the shared helpers in Util against fixed inputs: formatting, firmware file names,
 * rounding, message keys, elapsed-time math, high-voltage settings, unit variants and the TDR
 * payload. Most tests first call CoreSettings.Fresh, because Util reads the unit type, voltages,
 * offsets and translator from the settings that call sets up. The returned Settings object is then
 * changed in place to steer the next assertions. The tests share one collection, so they never run
 * beside other tests that use those settings.
 */
using System;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// Putting the class in this collection keeps it from running in parallel with other classes
    /// that rebuild the same settings singletons.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class UtilTests
    {
        [Fact]
        public void FormatShowsUnitsAndCableVelocityInTheUsersLengthUnit()
        {
            CoreSettings.Fresh();
            Assert.Equal("EZThump V2", Util.Format.formatUnitTypeName(Const.UnitType.UN_EZThump_V2));
            Assert.Equal("-", Util.Format.formatUnitTypeName(Const.UnitType.UN_NONE));
            Assert.Equal("30 kV / 25 kV, 1600 J", Util.Format.formatUnitSubTypeName(Const.UnitType.UN_SmartThump, 30, 25, 1600));
            // same thump voltage is not repeated; a TDR-only unit has no capacitor to name
            Assert.Equal("30 kV", Util.Format.formatUnitSubTypeName(Const.UnitType.UN_TDR3050, 30, 30, 1600));
            // V/2 is kept in m/µs; feet convert, the micro sign is the display font's code (0xB5)
            Assert.Equal("80.0 m/\u00B5s", Util.Format.formatCableVelocityInLengthPerMicroSeconds(80, Settings.MeasuringUnit.Meter));
            // 80 m/µs times 3.28084 ft/m is 262.47, which is shown with one decimal as 262.5.
            Assert.Equal("262.5 ft/\u00B5s", Util.Format.formatCableVelocityInLengthPerMicroSeconds(80, Settings.MeasuringUnit.Feet));
        }

        [Fact]
        public void DelayTimeAndFirmwareFileNameRules()
        {
            // Only the displayed text for index 7 and for an out-of-range index is pinned; the
            // values in between are not checked.
            Assert.Equal("15", Util.Format.formatDelayTime(7));
            // an index past the table shows the longest delay instead of failing
            Assert.Equal("55", Util.Format.formatDelayTime(200));

            string major, minor;
            // The name must be "firmware_v", then two dot-separated number parts, then ".hex".
            // Both parts come back as text.
            Assert.True(Util.Format.getFWInfoFromFilename("firmware_v3.12.hex", out major, out minor));
            Assert.Equal("3", major);
            Assert.Equal("12", minor);
            // Case is ignored in the prefix and the extension, and a leading zero in the minor
            // part is kept ("01", not "1").
            Assert.True(Util.Format.getFWInfoFromFilename("FIRMWARE_V4.01.HEX", out major, out minor));
            Assert.Equal("01", minor);
            // Each rejected name covers one rule: a single part, three parts, the wrong prefix,
            // the wrong extension and a null name. Every one also clears both out values to null.
            foreach (string bad in new[] { "firmware_v3.hex", "firmware_v3.1.2.hex", "other_v3.12.hex", "firmware_v3.12.bin", null })
            {
                Assert.False(Util.Format.getFWInfoFromFilename(bad, out major, out minor));
                Assert.Null(major);
                Assert.Null(minor);
            }
        }

        [Fact]
        public void RoundToHalfRoundsMidpointsAwayFromZero()
        {
            // Values round to the nearest half: 80.3 is 0.2 from 80.5 and 0.3 from 80.0, so it
            // gives 80.5, while 80.2 gives 80.0.
            Assert.Equal(80.5, Util.Round.RoundToHalfAfterKomma(80.3));
            Assert.Equal(80.0, Util.Round.RoundToHalfAfterKomma(80.2));
            // 80.25 lies exactly between 80.0 and 80.5 and goes up, and -80.25 mirrors it to
            // -80.5.
            Assert.Equal(80.5, Util.Round.RoundToHalfAfterKomma(80.25));
            Assert.Equal(-80.5, Util.Round.RoundToHalfAfterKomma(-80.25));
        }

        [Fact]
        public void MessageKeysNameTextsTheLanguageHas()
        {
            Settings s = CoreSettings.Fresh();
            LanguageTranslator tr = s.Translator;
            Assert.Equal("LocateOption.MoveCableEnd", Util.getKeyForMenuItem(Const.Option.MOVE_CABLE_END));
            Assert.Equal("LocateOption.Description.StoreFulltraceToUsb", Util.getKeyForMenuItemDescription(Const.Option.STORE_FULLTRACE_TO_USB));

            // a missing key falls back to its last part, so a found text differs from it
            for (Const.Security sc = Const.Security.SC_NONE; sc <= Const.Security.SC_CAPOVP; sc++)
            {
                // Counting with ++ from SC_NONE to SC_CAPOVP reaches every Security value only if
                // their values run without gaps.
                foreach (string key in new[] { Util.getKeyForHvOpenSecurity(sc), Util.getKeyForEnableHvSecurity(sc) })
                {
                    // The text after the last dot is what a missing key would give back, so a
                    // different result shows the language file has that key.
                    Assert.NotEqual(key.Substring(key.LastIndexOf('.') + 1), tr.getTranslation(key));
                }
            }
            Assert.Equal("Switching to serial stage...", Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
            // AC_NONE shares its value with several aliases; whichever name the runtime gives, it reads "Ready"
            Assert.Equal("Ready", Util.getSwitchingToMsg(Const.Action.AC_NONE));
            foreach (Const.Action a in Enum.GetValues(typeof(Const.Action)))
            {
                // Substring(3) drops the three-character "AC_" prefix. The message must differ
                // from that bare name, so every Action needs a text.
                string name = a.ToString().Substring(3);
                Assert.NotEqual(name, Util.getSwitchingToMsg(a));
            }
        }

        [Fact]
        public void ElapsedTimeRules()
        {
            long ticksPerMs = TimeSpan.TicksPerMillisecond;
            // The stamp is in DateTime ticks: 3.5 s ago is past the 3 s limit and 1 s ago is not.
            Assert.True(Util.lastEventOlderThan(DateTime.Now.Ticks - 3500 * ticksPerMs, 3000));
            Assert.False(Util.lastEventOlderThan(DateTime.Now.Ticks - 1000 * ticksPerMs, 3000));

            // The mask clears the sign bit, so the counter stays in 0..int.MaxValue just as the
            // stamps it is compared with.
            int now = Environment.TickCount & int.MaxValue;
            // Going back 5 s past 0 wraps to the top of the range: with now = 2000, 2000 - 5000 +
            // 2147483648 = 2147480648.
            int fiveSecondsAgo = now >= 5000 ? now - 5000 : now - 5000 + int.MaxValue + 1;
            Assert.True(Util.lastEnvironmentTicksOlderThan(fiveSecondsAgo, 3000));
            Assert.False(Util.lastEnvironmentTicksOlderThan(fiveSecondsAgo, 60000));
            // a stamp ahead of the counter was taken before it wrapped to 0: long ago
            int beforeWrap = (int)((now + 1000L) & int.MaxValue);
            Assert.True(Util.lastEnvironmentTicksOlderThan(beforeWrap, 60000));

            // The release was 1 s ago, so about 2000 ms of a 3000 ms interval remain. The 1500
            // lower bound allows for time spent running the test.
            long released = DateTime.Now.Ticks - 1000 * ticksPerMs;
            Assert.InRange(Util.timeInMsToNextShoot(released, 3000), 1500, 2000);
            // This interval is given in seconds (3), and it yields the same remainder as 3000 ms
            // above.
            Assert.InRange(Util.timeInMsToNextThump(released, 3), 1500, 2000);
            // With no interval the result goes negative by the elapsed time, here at least 1000
            // ms.
            Assert.True(Util.timeInMsToNextThump(released, 0) <= -1000);
        }

        [Fact]
        public void HVSettingIsLinearOverTheUnitVoltageWithCalibrationOffsets()
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 30, 30, 16);
            // The expected values match 127 times voltage divided by the 30 kV unit voltage,
            // rounded: 10 kV gives 42.3, which rounds to 42. 40 kV is above the unit voltage and
            // gives the top value 127, and a negative voltage gives 0.
            Assert.Equal(42, Util.calcHVSetting(10));
            Assert.Equal(127, Util.calcHVSetting(40));
            Assert.Equal(0, Util.calcHVSetting(-1));
            Assert.Equal(66, Util.calculateHVSetVoltage(15.5));
            // offsets in hundredths of a kV: +0.1 kV at 1 kV, +0.4 kV at 30 kV, interpolated between
            s.HvOffset1kV = 10;
            s.HvOffsetMaxkV = 40;
            // At 1 kV the offset is +0.1 kV: 1.1 / 30 × 127 = 4.66, which rounds to 5.
            Assert.Equal(5, Util.calculateHVSetVoltage(1));
            // At 15.5 kV the offset is 0.1 + 14.5/29 × 0.3 = 0.25 kV: 15.75 / 30 × 127 = 66.7,
            // which rounds to 67.
            Assert.Equal(67, Util.calculateHVSetVoltage(15.5));
            // a SmartThump's unit voltage is its hipot voltage; none configured gives no setting
            s.UnitSettings.HiVoltage = 0;
            Assert.Equal(0, Util.calcHVSetting(10));
        }

        [Fact]
        public void MinimumThumpTimeIsTheChargeTimeOfTheCapacitor()
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            s.UnitSettings.Capacitor = 1000;
            // C = 2 * 1000 J / (16 kV)^2, Q = C * 16 kV = 0.125 As, at 60 mA 2.08 s: 3 s
            Assert.Equal(3, Util.getMinimumThumpTime(16));
            // At 8 kV the charge halves to 0.0625 As, which takes 1.04 s at 60 mA. Both expected
            // values match rounding the seconds up.
            Assert.Equal(2, Util.getMinimumThumpTime(8));
            // A zero voltage or a zero capacitor both give no waiting time.
            Assert.Equal(0, Util.getMinimumThumpTime(0));
            s.UnitSettings.Capacitor = 0;
            Assert.Equal(0, Util.getMinimumThumpTime(16));
        }

        [Fact]
        public void UnitDecoderTellsVariantsApart()
        {
            CoreSettings.Fresh();
            // Fresh with no arguments leaves the unit unconfigured.
            Assert.False(Util.UnitDecoder.isConfigured());

            CoreSettings.Fresh(Const.UnitType.UN_SmartThump, 30, 30, 25);
            Assert.True(Util.UnitDecoder.isSmartThump25());
            Assert.False(Util.UnitDecoder.isSmartThump16());
            Assert.Equal(25, Util.Unit.MaxThumpVoltage);

            CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            Assert.True(Util.UnitDecoder.isSmartThump16_20V2());
            CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 30, 30, 16);
            Assert.False(Util.UnitDecoder.isSmartThump16_20V2());

            CoreSettings.Fresh(Const.UnitType.UN_EZThump_V3, 4);
            Assert.True(Util.UnitDecoder.isEZThump4());
            Assert.Equal(4, Util.Unit.MaxThumpVoltage);
            CoreSettings.Fresh(Const.UnitType.UN_EZThump_V3, 3, 3, 0, true);
            Assert.True(Util.UnitDecoder.isEZThumpV3_3KV_Dual());
            Assert.False(Util.UnitDecoder.isEZThumpV2_3KV_Dual());

            CoreSettings.Fresh(Const.UnitType.UN_MThump, 5, 5, 0, true);
            Assert.False(Util.UnitDecoder.isMThump5_SingleStage());
            // The same 0.5 value gives 5 here but 500 on the single-stage MThump below, so the
            // dual flag changes the limit.
            Assert.Equal(5, Util.Unit.MaxCurrentForHipotResistorValue(0.5));
        }

        [Fact]
        public void HVPSRangeAndItsCurrentLimitFollowTheVoltage()
        {
            // the single-stage MThump's low range reaches 1 kV and allows 500 mA, the full range 70 mA
            CoreSettings.Fresh(Const.UnitType.UN_MThump, 5, 5);
            // 0.5 falls in the low range and gets 500, while 4 falls in the full range and gets
            // 70.
            Assert.Equal(500, Util.Unit.MaxCurrentForHipotResistorValue(0.5));
            Assert.Equal(70, Util.Unit.MaxCurrentForHipotResistorValue(4));
            Assert.True(Util.HVPS.areFlagsCorrectForVoltage(1.0, Const.STATE_HVPS_LR));
            Assert.True(Util.HVPS.areFlagsCorrectForVoltage(1.1, Const.STATE_HVPS_FR));
            // on dual-stage units the low range reaches half the thump voltage
            CoreSettings.Fresh(Const.UnitType.UN_EZThump_V3, 3, 3, 0, true);
            Assert.True(Util.HVPS.areFlagsCorrectForVoltage(1.5, Const.STATE_HVPS_LR));
            Assert.False(Util.HVPS.areFlagsCorrectForVoltage(1.6, Const.STATE_HVPS_LR));
            // Setting both range flags at once is rejected even for a voltage that fits the low
            // range.
            Assert.False(Util.HVPS.areFlagsCorrectForVoltage(1.0, Const.STATE_HVPS_LR | Const.STATE_HVPS_FR));
            // units without ranges always run the full range
            CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            Assert.True(Util.HVPS.areFlagsCorrectForVoltage(0.5, Const.STATE_HVPS_FR));
        }

        [Fact]
        public void CapturePayloadIsReadBackByTheBoardsTDRStartDecoder()
        {
            // The arguments map, in order, to Gain, PulseWidth, Step, Start, DelayTime, Frames and
            // Flags, as the asserts below read them back.
            byte[] data = Util.tdr(5, 3, 2, 0x1234, 7, 256, 0x41);
            IOBoard.TDRStart start = IOBoard.TDRStart.fromDataMessage(data);
            Assert.Equal(5, start.Gain);
            Assert.Equal(3, start.PulseWidth);
            Assert.Equal(7, start.DelayTime);
            Assert.Equal(0x1234, start.Start);
            Assert.Equal(2, start.Step);
            Assert.Equal(256, start.Frames);
            Assert.Equal(0x41, start.Flags);
            // the frame count is sent minus one and limited to 1..256
            Assert.Equal(1, IOBoard.TDRStart.fromDataMessage(Util.tdr(5, 3, 2, 0, 7, 0, 0)).Frames);
            // A count of 0 comes back as 1 and 300 comes back as 256.
            Assert.Equal(256, IOBoard.TDRStart.fromDataMessage(Util.tdr(5, 3, 2, 0, 7, 300, 0)).Frames);
        }
    }
}
