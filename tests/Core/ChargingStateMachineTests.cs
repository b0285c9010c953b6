using System;
using System.Collections.Generic;
using System.Threading;
using DutyCycle;
using etray_core;
using etray_core.Testing.DutyCycle;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// The charge monitor and duty cycle machines of the pinpointing test, wired as that screen
    /// wires them.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class ChargingStateMachineTests
    {
        /// <summary>
        /// The program's charge timing controller, whose limit threads the test ends itself: the
        /// limits are minutes long, so no wait ends by time while the test runs.
        /// </summary>
        private class DrivenChargeMonitorController : ChargeMonitorController
        {
            public bool TimersWaiting
            {
                get
                {
                    return (_minChargeTimeThread.ThreadState & ThreadState.WaitSleepJoin) != 0
                        && (_maxChargeTimeThread.ThreadState & ThreadState.WaitSleepJoin) != 0;
                }
            }

            public void EndMinimumWait()
            {
                _areMinChargeTimeout.Set();
                _minChargeTimeThread.Join();
            }

            public void EndMaximumWait()
            {
                _areMaxChargeTimeout.Set();
                _maxChargeTimeThread.Join();
            }
        }

        private class ChargeSetup
        {
            public readonly ChargeMonitorFSM Fsm;
            public readonly ChargeAbortObserver Aborts;
            public readonly DrivenChargeMonitorController Timers = new DrivenChargeMonitorController();

            public ChargeSetup()
            {
                Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
                s.UnitSettings.MinimumSurgeRate = 600;
                s.UnitSettings.MaximumSurgeRate = 1200;
                Fsm = new ChargeMonitorFSM(Timers);
                new TimeoutObserver(Timers, Fsm);
                Aborts = new ChargeAbortObserver(Timers);
                Fsm.Event(ChargingEvent.StartTest);
                Fsm.Event(ChargingEvent.Charging);
                // the timer threads are aborted when the charge ends; under Mono an abort that
                // meets a thread still starting can take the process down
                Assert.True(Poll.ForThreads(() => Timers.TimersWaiting));
            }
        }

        [Fact]
        public void ChargeTimeOutsideTheSurgeRateLimitsAbortsTheTest()
        {
            // done before the minimum time: the capacitor charged too fast
            ChargeSetup fast = new ChargeSetup();
            fast.Fsm.Event(ChargingEvent.ChargingComplete);
            Assert.True(fast.Aborts.EventDetected);
            Assert.Equal("Cap charging too fast", fast.Aborts.ChargeAbortReason);

            // not done by the maximum time: too slow
            ChargeSetup slow = new ChargeSetup();
            slow.Timers.EndMinimumWait();
            Assert.False(slow.Aborts.EventDetected);
            slow.Timers.EndMaximumWait();
            Assert.True(slow.Aborts.EventDetected);
            Assert.Equal("Cap charging too slow", slow.Aborts.ChargeAbortReason);

            // done between the limits: back to ready, where a missing breakdown is the next abort
            ChargeSetup ok = new ChargeSetup();
            ok.Timers.EndMinimumWait();
            ok.Fsm.Event(ChargingEvent.ChargingComplete);
            Assert.False(ok.Aborts.EventDetected);
            ok.Fsm.Event(ChargingEvent.NoBreakdown);
            Assert.Equal("No Breakdown", ok.Aborts.ChargeAbortReason);
        }

        private class ChargeRecorder : IChargeMonitorController
        {
            public readonly List<string> Calls = new List<string>();
            public void handle_startTest() { Calls.Add("start"); }
            public void handle_charging() { Calls.Add("charging"); }
            public void handle_chargingComplete() { Calls.Add("complete"); }
            public void handle_minTimeoutAbort() { Calls.Add("tooFast"); }
            public void handle_maxTimeoutAbort() { Calls.Add("tooSlow"); }
            public void handle_systemAbort() { Calls.Add("abort"); }
            public void handle_noBreakdownAbort() { Calls.Add("noBreakdown"); }
        }

        private static string Run(params ChargingEvent[] events)
        {
            ChargeRecorder rec = new ChargeRecorder();
            ChargeMonitorFSM fsm = new ChargeMonitorFSM(rec);
            foreach (ChargingEvent e in events)
            {
                fsm.Event(e);
            }
            return string.Join(" ", rec.Calls);
        }

        [Fact]
        public void ChargeMonitorTransitionRules()
        {
            const ChargingEvent Start = ChargingEvent.StartTest, Charging = ChargingEvent.Charging, Min = ChargingEvent.MinChargingTimeout,
                Max = ChargingEvent.MaxChargingTimeout, Complete = ChargingEvent.ChargingComplete, Abort = ChargingEvent.SystemAbort,
                NoBreakdown = ChargingEvent.NoBreakdown;
            // only the start leaves None; charge cycles repeat; timeouts out of turn are ignored;
            // the maximum time counts only after the minimum; Stopped is final
            Assert.Equal("start charging complete charging tooSlow", Run(Charging, Abort, NoBreakdown, Start,
                Max, Charging, Min, Complete, Min, Charging, Max, Min, Max, Start, Charging, Abort, NoBreakdown));
            // a system abort stops every active state; no breakdown only counts while ready
            Assert.Equal("start abort", Run(Start, Abort, Complete, Charging));
            Assert.Equal("start charging abort", Run(Start, Charging, Abort, Min));
            Assert.Equal("start charging abort", Run(Start, Charging, Min, Abort, Complete));
            Assert.Equal("start charging tooFast", Run(Start, Charging, NoBreakdown, Complete));
            Assert.Equal("start noBreakdown", Run(Start, NoBreakdown, Charging));
        }

        /// <summary>
        /// The program's duty cycle controller with its calls recorded.
        /// </summary>
        private class RecordedDutyCycleController : DutyCycleController
        {
            public readonly List<string> Calls = new List<string>();
            private void add(string call) { lock (Calls) { Calls.Add(call); } }
            public string Log { get { lock (Calls) { return string.Join(" ", Calls); } } }
            public override void handle_on() { add("on"); base.handle_on(); }
            public override void handle_waitForThumpComplete() { add("wait"); base.handle_waitForThumpComplete(); }
            public override void handle_off() { add("off"); base.handle_off(); }
            public override void handle_cancelled() { add("cancelled"); base.handle_cancelled(); }
        }

        [Fact]
        public void DutyCycleAlternatesOnAndOffTimesAroundTheLastThump()
        {
            Settings s = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            s.UnitSettings.DutyCycleOnTimeMins = 0;
            s.UnitSettings.DutyCycleOffTimeMins = 0;
            RecordedDutyCycleController controller = new RecordedDutyCycleController();
            DutyCycleFSM fsm = new DutyCycleFSM(controller);
            DutyCycleTimeoutObserver observer = new DutyCycleTimeoutObserver(controller, fsm);

            fsm.Event(DutyCycleFSMEvent.Start);
            // the on time ends, and the machine waits for the running thump to complete
            Assert.True(Poll.ForThreads(() => controller.Log == "on wait"));
            Assert.True(observer.OnTimeExpired);
            fsm.Event(DutyCycleFSMEvent.ThumpComplete);
            // the pause ends and the next on time starts
            Assert.True(Poll.ForThreads(() => controller.Log == "on wait off on wait"));
            Thread.Sleep(100); // let the timer thread end before Cancel aborts it
            fsm.Event(DutyCycleFSMEvent.Cancel);
            Assert.Equal("on wait off on wait cancelled", controller.Log);
        }

        private class DutyRecorder : IDutyCycleFSMController
        {
            public readonly List<string> Calls = new List<string>();
            public void handle_on() { Calls.Add("on"); }
            public void handle_waitForThumpComplete() { Calls.Add("wait"); }
            public void handle_off() { Calls.Add("off"); }
            public void handle_cancelled() { Calls.Add("cancelled"); }
        }

        [Fact]
        public void DutyCycleIgnoresEventsOutOfTurnAndCancelsFromEveryActiveState()
        {
            DutyRecorder rec = new DutyRecorder();
            DutyCycleFSM fsm = new DutyCycleFSM(rec);
            foreach (DutyCycleFSMEvent e in new[] { DutyCycleFSMEvent.Cancel, DutyCycleFSMEvent.OnTimeExpired, DutyCycleFSMEvent.Start,
                DutyCycleFSMEvent.Start, DutyCycleFSMEvent.ThumpComplete, DutyCycleFSMEvent.OffTimeExpired, DutyCycleFSMEvent.Cancel,
                DutyCycleFSMEvent.Cancel, DutyCycleFSMEvent.Start, DutyCycleFSMEvent.OnTimeExpired, DutyCycleFSMEvent.Cancel,
                DutyCycleFSMEvent.Start, DutyCycleFSMEvent.OnTimeExpired, DutyCycleFSMEvent.ThumpComplete, DutyCycleFSMEvent.Cancel })
            {
                fsm.Event(e);
            }
            Assert.Equal("on cancelled on wait cancelled on wait off cancelled", string.Join(" ", rec.Calls));
        }
    }
}
