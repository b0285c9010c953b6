/*
 * Tests the finite state machines that drive the capacitor switch, the mode switch, the HV status
 * symbol and the one-shot HVPS capability handling. SwitchRecorder implements all three controller
 * interfaces and logs each callback by name, so a test can compare the calls a machine made. Run
 * feeds position flags to a capacitor machine one frame at a time and describes each frame as the
 * state after processing, plus the callbacks made in that frame. The other tests drive their
 * machines through triggers, HV states or CAN messages and check the events or callbacks that
 * result.
 */
using System.Collections.Generic;
using etray_core;
using etray_core.gui.screen;
using etray_core.StateMachines;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// Motor test (capacitor and mode switch), HV symbol and HVPS capability one-shot machines.
    /// </summary>
    public class SwitchingStateMachineTests
    {
        /// <summary>
        /// Each method only appends its name to Calls, so one instance can serve every machine
        /// under test.
        /// </summary>
        private class SwitchRecorder : ICapSwitchController, IModeSwitchController, IOneShotController
        {
            public readonly List<string> Calls = new List<string>();
            public void handle_switchToSeries() { Calls.Add("series"); }
            public void handle_switchToParallel() { Calls.Add("parallel"); }
            public void handle_switchToBurn() { Calls.Add("burn"); }
            public void handle_switchToARM() { Calls.Add("arm"); }
            public void handle_switchToDirect() { Calls.Add("direct"); }
            public void setHandler() { Calls.Add("set"); }
            public void resetHandler() { Calls.Add("reset"); }
        }

        /// <summary>
        /// Position flags as reported in a frame; tests OR them together to simulate a frame that
        /// reports more than one completed position.
        /// </summary>
        private const int PAR = Const.STATE_PAR_POS, SER = Const.STATE_SER_POS, BYPASS = Const.STATE_CAPBYPASS_POS;

        // as the motor test screen builds it
        private static CapSwitchFSM CapFsm(Const.UnitType unit, short hiVoltage, SwitchRecorder rec)
        {
            // The director makes the transition table for the unit type and voltage, and the
            // builder binds the table's actions to the recorder's switch calls.
            return new CapSwitchFSM(new CapSTTDirector(new CapFSMTransitionBuilder(rec)).make(unit, hiVoltage));
        }

        /// <summary>
        /// Clears the calls before each frame, so each entry shows only that frame's callbacks,
        /// written as State:call+call, for example "ParClockwise:parallel".
        /// </summary>
        private static string Run(CapSwitchFSM fsm, SwitchRecorder rec, params int[] flagSequence)
        {
            List<string> seen = new List<string>();
            foreach (int flags in flagSequence)
            {
                rec.Calls.Clear();
                fsm.process(flags, Const.Action.AC_NONE);
                seen.Add(fsm.State + (rec.Calls.Count > 0 ? ":" + string.Join("+", rec.Calls) : ""));
            }
            return string.Join(" ", seen);
        }

        [Fact]
        public void SmartThumpCapacitorCycleRunsSeriesParallelBurnParallel()
        {
            SwitchRecorder rec = new SwitchRecorder();
            CapSwitchFSM fsm = CapFsm(Const.UnitType.UN_SmartThump_V2, 20, rec);
            Assert.Equal("Series:series ParClockwise:parallel Burn:burn ParCounterClockwise:parallel Series:series",
                Run(fsm, rec, PAR, SER, PAR, BYPASS, PAR));
        }

        [Fact]
        public void CapacitorSwitchRules()
        {
            SwitchRecorder rec = new SwitchRecorder();
            CapSwitchFSM fsm = CapFsm(Const.UnitType.UN_SmartThump, 30, rec);
            // a frame without a completed position changes nothing; the first completion starts in Series
            Assert.Equal("None Series", Run(fsm, rec, 0, SER));
            // bypass is checked before parallel, parallel before series
            Assert.Equal(CapSwitchTrigger.SwitchToBurnComplete, fsm.deriveTrigger(BYPASS | PAR | SER, Const.Action.AC_NONE));
            Assert.Equal(CapSwitchTrigger.SwitchToParallelComplete, fsm.deriveTrigger(PAR | SER, Const.Action.AC_NONE));
            // a completion that does not fit the state is ignored
            Assert.Equal("Series Series", Run(fsm, rec, PAR, BYPASS));
            // A stop request moves the machine to Stopped, and later frames change nothing and
            // make no calls.
            fsm.EventOccurred(CapSwitchTrigger.StopRequested);
            Assert.Equal(CapSwitchState.Stopped, fsm.State);
            Assert.Equal("Stopped Stopped Stopped", Run(fsm, rec, SER, PAR, BYPASS));

            // the single-stage MThump alternates burn and parallel, dual-stage units series and parallel
            fsm = CapFsm(Const.UnitType.UN_MThump, 5, rec);
            // For MThump the first report PAR yields Burn with no call, the next PAR yields
            // Parallel with a burn call, and BYPASS yields Burn with a parallel call.
            Assert.Equal("Burn Parallel:burn Burn:parallel", Run(fsm, rec, PAR, PAR, BYPASS));
            fsm = CapFsm(Const.UnitType.UN_EZThump_V3, 3, rec);
            Assert.Equal("Parallel Series:parallel Parallel:series", Run(fsm, rec, SER, SER, PAR));

            // units without cap switching get no table, and their machine ignores everything
            Assert.Null(new CapSTTDirector(new CapFSMTransitionBuilder(rec)).make(Const.UnitType.UN_SmartThump_V2, 30));
            Assert.Null(CapSwitchControllerFactory.create(Const.UnitType.UN_SmartThump_V2, 30, null));
            fsm = CapFsm(Const.UnitType.UN_SmartThump_V2, 30, rec);
            // Built from the null table, the machine stays None and makes no calls.
            Assert.Equal("None None", Run(fsm, rec, SER, PAR));
        }

        [Fact]
        public void ModeSwitchAlternatesDirectAndARM()
        {
            SwitchRecorder rec = new SwitchRecorder();
            ModeSwitchFSM fsm = new ModeSwitchFSM(new ModeSTTDirector(new ModeSwitchTransitionBuilder(rec)).make());
            // Reported flags 2 and 4 together derive the ARM completion, while 1 and 8 derive no
            // trigger.
            Assert.Equal(ModeSwitchTrigger.SwitchToARMComplete, fsm.deriveTrigger(2 | 4, Const.Action.AC_NONE));
            Assert.Equal(ModeSwitchTrigger.NoTrigger, fsm.deriveTrigger(1 | 8, Const.Action.AC_NONE));

            // the unit reports its position in every state frame
            fsm.process(4, Const.Action.AC_NONE);   // the first report only picks the start
            Assert.Empty(rec.Calls);
            fsm.process(4, Const.Action.AC_NONE);   // still Direct: ask for ARM
            fsm.process(2, Const.Action.AC_NONE);   // ARM reached: ask for Direct
            fsm.process(2, Const.Action.AC_NONE);   // still ARM: wait
            Assert.Equal(new[] { "arm", "direct" }, rec.Calls);
            fsm.EventOccurred(ModeSwitchTrigger.StopRequested);
            fsm.process(4, Const.Action.AC_NONE);
            // After the stop, a new report makes no further call, so the count stays at the
            // earlier two.
            Assert.Equal(2, rec.Calls.Count);

            // a stop before the first report ends the machine too
            fsm = new ModeSwitchFSM(new ModeSTTDirector(new ModeSwitchTransitionBuilder(rec)).make());
            fsm.EventOccurred(ModeSwitchTrigger.StopRequested);
            fsm.process(4, Const.Action.AC_NONE);
            fsm.process(2, Const.Action.AC_NONE);
            // The fresh machine shares the recorder, so the two calls are the earlier ones, and
            // neither report adds any.
            Assert.Equal(2, rec.Calls.Count);
        }

        [Fact]
        public void HVSymbolChangesOnlyWhenTheShownSymbolChanges()
        {
            // Events fire only when the shown symbol changes: HVOFF shows grounded, HVREADY keeps
            // it, HVON shows live, DISCHARGING shows grounded, and DANGER and HVOFF_TDR keep
            // grounded.
            HVStatusSymbolFSM fsm = new HVStatusSymbolFSM(HVStatusSymbolState.None);
            List<string> shown = new List<string>();
            fsm.Live += delegate { shown.Add("live"); };
            fsm.Grounded += delegate { shown.Add("grounded"); };
            fsm.Hidden += delegate { shown.Add("hidden"); };

            fsm.trigger(Const.HVState.ST_HVOFF, false);
            fsm.trigger(Const.HVState.ST_HVREADY, false);
            fsm.trigger(Const.HVState.ST_HVON, false);
            fsm.trigger(Const.HVState.ST_DISCHARGING, false);
            fsm.trigger(Const.HVState.ST_DANGER, false);      // fault states keep the symbol
            fsm.trigger(Const.HVState.ST_HVOFF_TDR, false);
            Assert.Equal(new[] { "grounded", "live", "grounded" }, shown);

            // a hidden symbol stays hidden while hiding is asked for, and shows again after
            fsm.trigger(Const.HVState.ST_HVON, true);
            fsm.trigger(Const.HVState.ST_HVON, true);
            fsm.trigger(Const.HVState.ST_HVON, false);
            fsm.trigger(Const.HVState.ST_HVOFF, false);
            Assert.Equal(new[] { "grounded", "live", "grounded", "hidden", "live", "grounded" }, shown);
        }

        [Fact]
        public void CapabilityOneShotFiresOncePerBoardInfoUntilSettingsAreSent()
        {
            // wired as the view controller wires it to the bus
            SwitchRecorder rec = new SwitchRecorder();
            // The listener forwards received and sent CAN messages to a one-shot machine that
            // starts in Reset and calls the recorder's set and reset.
            HVPSCapabilityListener listener = new HVPSCapabilityListener(new OneShotFSM(OneShotFSM.OneShotFSMState.Reset, rec));
            // Messages with id 261 act as the board info here, while id 259 is used as a message
            // that fires nothing.
            CanEventArgs boardInfo = Received(261);
            CanMessageSendEventArgs settingsSent = new CanMessageSendEventArgs(new CanMessage(Const.CAN_CMD.CM_SetSettings));
            listener.CanMessageSent(this, settingsSent);
            // Sending the settings while the machine is in Reset does nothing.
            Assert.Empty(rec.Calls);
            listener.CanMessageReceived(this, boardInfo);
            listener.CanMessageReceived(this, boardInfo);
            listener.CanMessageReceived(this, Received(259));
            listener.CanMessageSent(this, new CanMessageSendEventArgs(new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE)));
            // The first board info fires set once; the repeat, the other id and another sent
            // command do not.
            Assert.Equal(new[] { "set" }, rec.Calls);
            listener.CanMessageSent(this, settingsSent);
            listener.CanMessageSent(this, settingsSent);
            // Only the first settings message after set fires reset; the second does nothing.
            Assert.Equal(new[] { "set", "reset" }, rec.Calls);
            listener.CanMessageReceived(this, boardInfo);
            // After the reset, a new board info fires set again.
            Assert.Equal(new[] { "set", "reset", "set" }, rec.Calls);
        }

        private static CanEventArgs Received(uint id)
        {
            CanEventArgs cea = new CanEventArgs();
            // The event carries only the id and an eight-byte payload left at zero.
            cea.CanEvent = new FS.NetDCU.CanPort.CanEvent { data = new FS.NetDCU.CanPort.CanMsg { id = id, msg = new byte[8] } };
            return cea;
        }
    }
}
