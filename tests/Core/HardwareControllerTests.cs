/*
 * Runs the program's HardwareController against its built-in simulated unit and checks two things:
 * the startup handshake and a multishot TDR capture. Each test puts fresh settings and a new
 * controller into the process-wide singletons and then calls init. It polls the controller's
 * state, since the replies arrive after the calls return. The finally block clears the controller
 * singleton, so the next test in the collection starts without it.
 */
using System;
using System.Collections.Generic;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// The hardware controller against the program's simulated unit (Settings.SimulateBackend).
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class HardwareControllerTests
    {
        [Fact]
        public void StartupWithTheSimulatedUnitResetsItSendsTheSettingsAndEndsReady()
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            s.SimulateBackend = true;
            HardwareController hc = new HardwareController();
            HardwareControllerSingleton.setInstance(hc);
            List<int> sent = new List<int>();
            try
            {
                hc.init();
                // The handler and the checks below both lock the list, so the handler never adds
                // while the test reads.
                hc.Connector.sentCANMessages += delegate(object o, CanMessageSendEventArgs e) { lock (sent) { sent.Add(e.CanMessage.Cmd); } };

                // The failure message includes the state reached, to show where startup stopped.
                Assert.True(Poll.Until(() => hc.HardwareState == HardwareState.INIT_OK), "state " + hc.HardwareState);
                Assert.Equal(InitErrorCode.None, hc.getInitErrorCode(null));
                Assert.True(hc.HardwareAvailable);
                Assert.NotNull(hc.BoardInfo);
                Assert.Equal(Const.HVState.ST_HVOFF, hc.State.HVState);
                Assert.Equal(Const.Action.AC_NONE, hc.State.Action);
                Assert.True(Util.HW.isReadyForCommand());
                // acquire, ask for the state; the unit was left running, so it is reset and asked
                // again; after its self test it gets the settings
                lock (sent)
                {
                    // IndexOf gives -1 for a command that was never sent, which fails the order
                    // checks below.
                    int aquire = sent.IndexOf((int)Const.CAN_CMD.CM_Aquire);
                    int reset = sent.IndexOf((int)Const.CAN_CMD.CM_Boot);
                    int settings = sent.IndexOf((int)Const.CAN_CMD.CM_SetSettings);
                    Assert.True(aquire == 0 && sent[1] == (int)Const.CAN_CMD.CM_REQUEST_STATE, string.Join(",", sent));
                    Assert.True(reset > 1 && settings > reset, string.Join(",", sent));
                    // GetRange(reset, settings - reset) runs from the reset up to the settings
                    // command, without it: with reset 3 and settings 7 it takes indices 3 to 6.
                    Assert.Contains((int)Const.CAN_CMD.CM_REQUEST_STATE, sent.GetRange(reset, settings - reset));
                }
                // the decoded signals are queued for the screens
                List<Const.Signal> received = new List<Const.Signal>();
                // Drains the controller's queue; only the presence of both signals is checked, not
                // their order.
                while (hc.HasAvailableMessages())
                {
                    received.Add(hc.NextMessage().SignalTyp);
                }
                Assert.Contains(Const.Signal.SI_BOARDINFO, received);
                Assert.Contains(Const.Signal.SI_STATE, received);

            }
            finally
            {
                HardwareControllerSingleton.makeNull();
            }
        }

        [Fact]
        public void AMultishotBoardGetsItsTdrTraceFromTheSimulatedUnit()
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_MThump, 16, 0, 16);
            s.UnitSettings.CaptureBoardType = Const.CaptureBoardType.MULTISHOT;
            s.SimulateBackend = true;
            HardwareController hc = new HardwareController();
            HardwareControllerSingleton.setInstance(hc);
            try
            {
                hc.init();
                Assert.True(Poll.Until(() => hc.HardwareState == HardwareState.INIT_OK), "state " + hc.HardwareState);
                // asked until the unit reports TDR mode, as the measuring screens do
                Assert.True(Poll.Until(delegate
                {
                    // CM_TDR is sent again on each poll until the unit reports TDR mode.
                    if (hc.State.HVState != Const.HVState.ST_HVOFF_TDR)
                    {
                        hc.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                    }
                    return hc.State.HVState == Const.HVState.ST_HVOFF_TDR;
                }), "HV state " + hc.State.HVState);

                // 10.24 us: 1024 samples of 10 ns, the cable's open end at 6 us
                AbstractRange range = RangeFactory.createRange(Const.CaptureBoardType.MULTISHOT, false, false);
                // 10.24 µs at 10 ns a sample gives 1024 samples, the count asserted below.
                range.requestTraceTimeUSec(10.24);
                hc.capture(new CaptureParameters(1, 0, range, GainFactory.createGain(Const.CaptureBoardType.MULTISHOT),
                    PulsewidthFactory.createPulsewidth(Const.CaptureBoardType.MULTISHOT), 0,
                    new etray_core.Capture.MultishotCaptureConfigBuilder().TDRFullTrace()));
                Assert.True(Poll.Until(() => hc.CloneTraceDataList().Count > 0), "no trace");

                List<Util.TraceData> traces = hc.CloneTraceDataList();
                Util.TraceData trace = Assert.Single(traces);
                Assert.True(trace.Filled);
                Assert.Equal(1024, trace.Count);

                // Waits for the HV off report, so the shared unit is left switched off for the
                // next test.
                hc.HVOff();
                Assert.True(Poll.Until(() => hc.State.HVState == Const.HVState.ST_HVOFF));
            }
            finally
            {
                HardwareControllerSingleton.makeNull();
            }
        }
    }
}
