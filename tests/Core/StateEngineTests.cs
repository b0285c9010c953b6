/*
 * Tests the cooperative state engine by building small State graphs whose handlers append to a
 * shared log, then stepping the engine with check() and comparing the log and the engine's current
 * state and history. A handler's return value steers the engine: AGAIN makes it call the same
 * handler again on a later check, NEXT moves on, and NONE keeps the engine in the state. performTo
 * and performNext only queue a change, and later checks carry it out. Invalid or ambiguous
 * transitions, duplicate states and aliases, and a handler that throws are checked as well.
 */
using System;
using System.Collections.Generic;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// The cooperative state machine the measuring-method screens run their steps on.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class StateEngineTests
    {
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Builds an enter handler that logs the name with the run counter and returns AGAIN while
        /// the run is below waitRuns; with waitRuns 1, run 0 waits and run 1 goes on, so "enter b0"
        /// and "enter b1" both appear.
        /// </summary>
        private State.enterState Enter(string name, int waitRuns = 0)
        {
            return delegate(EnterStateArgs a) { log.Add("enter " + name + a.Run); return a.Run < waitRuns ? Transition.TransitionState.AGAIN : Transition.TransitionState.NEXT; };
        }

        /// <summary>
        /// Logs the id of the state being moved to, taken from GoTo, and always returns NEXT, so
        /// leaving a state never holds up a transition.
        /// </summary>
        private State.leaveState Leave(string name)
        {
            return delegate(LeaveStateArgs a) { log.Add("leave " + name + ">" + a.GoTo.Id); return Transition.TransitionState.NEXT; };
        }

        public StateEngineTests()
        {
            // The collection attribute keeps these tests from running in parallel with other tests
            // that reset the same settings.
            CoreSettings.Fresh();
        }

        [Fact]
        public void CheckRunsLeaveTransitionEnterAndInUntilAHandlerWaits()
        {
            // b's enter waits one run, and its in-handler returns NONE, so the engine stays in b
            // and calls the in-handler again on each check with a rising run count.
            State b = new State("b", Enter("b", 1), delegate(InStateArgs a) { log.Add("in b" + a.Run); return Transition.TransitionState.NONE; }, Leave("b"));
            State a0 = new State("a", Enter("a"), null, Leave("a"));
            // The start handler returns AGAIN on run 0, so the transition spans checks; execute
            // and end only follow once start returns NEXT.
            a0.addNextState(b,
                delegate(TransitionArgs t) { log.Add("start" + t.Run); return t.Run < 1 ? Transition.TransitionState.AGAIN : Transition.TransitionState.NEXT; },
                delegate(TransitionArgs t) { log.Add("execute"); return Transition.TransitionState.NEXT; },
                delegate(TransitionArgs t) { log.Add("end " + t.FromState.Id + ">" + t.ToState.Id); return Transition.TransitionState.NEXT; });
            StateEngine engine = new StateEngine();
            engine.setStartState(a0);

            engine.check();                 // a has no in-handler: it waits for performTo
            Assert.Empty(log);              // and the start state is not entered
            engine.performTo(b);
            Assert.Empty(log);              // performTo only queues the change
            engine.check();
            Assert.Equal(new[] { "leave a>b", "start0" }, log);
            // The current state stays a while the transition is still running.
            Assert.Same(a0, engine.CurrentState);
            engine.check();
            engine.check();
            // The full order is leave, start (repeated), execute, end, enter (repeated), then in.
            Assert.Equal(new[] { "leave a>b", "start0", "start1", "execute", "end a>b", "enter b0", "enter b1", "in b0" }, log);
            engine.check();
            Assert.Equal("in b1", log[log.Count - 1]);
            Assert.Same(b, engine.CurrentState);
            // The history holds the states that were left, here only a.
            Assert.Equal(new[] { a0 }, engine.StateHistory);
        }

        [Fact]
        public void TransitionsAreFoundByStateIdOrAliasAndMustBeUnique()
        {
            State start = new State("start");
            State next = new State("next") { Alias = "N" };
            State other = new State("other");
            start.addNextState(next);
            start.addNextState(null);
            // A second transition to the same destination is rejected.
            Assert.Throws<Exception>(() => start.addNextState(next, null));
            // A transition is found by the destination's alias as well as by its id.
            Assert.True(start.existTransition("N"));
            Assert.True(start.existTransition("next"));
            Assert.False(start.existTransition("other"));
            Assert.False(start.existTransition(other));
            Assert.Same(next, start.getTransition().DestinationState);

            // the single outgoing transition is "next"; with two it must be named
            start.addNextState(other);
            // With two outgoing transitions, the call without a destination throws.
            Assert.Throws<Exception>(() => start.getTransition());
            State copy = start.clone();
            Assert.True(copy.existTransition(next) && copy.existTransition(other));
            // The clone keeps its own transitions: removing N from start leaves it in copy, and a
            // second removal returns false.
            Assert.True(start.removeTransition("N"));
            Assert.False(start.removeTransition("N"));
            Assert.True(copy.existTransition(next));

            StateEngine engine = new StateEngine();
            engine.setStartState(start);
            // next was removed from start, so performTo(next) finds no transition.
            Assert.Throws<Exception>(() => engine.performTo(next));
            engine.performTo("other");
            engine.check();
            Assert.Same(other, engine.CurrentState);

            // an alias may not repeat another state's id or alias
            engine.addPossibleState(next);
            // The same state may not be added twice, and a new alias may not equal an existing id
            // or alias.
            Assert.Throws<Exception>(() => engine.addPossibleState(next));
            Assert.Throws<Exception>(() => engine.addPossibleState(new State("x") { Alias = "next" }));
            Assert.Throws<Exception>(() => engine.addPossibleState(new State("y") { Alias = "N" }));
            engine.addPossibleState(new State("z") { Alias = "Z" });
        }

        [Fact]
        public void ForwardStatePassesOnAndAFailingHandlerStopsTheEngine()
        {
            // end's in-handler always throws, so the engine fails as soon as it runs.
            State end = new State("end", delegate(InStateArgs a) { throw new InvalidOperationException("broken"); });
            State forward = new ForwardState("forward", end);
            State start = new State("start");
            start.addNextState(forward);
            StateEngine engine = new StateEngine();
            engine.setStartState(start);
            engine.performNext();

            // The engine wraps the handler's exception, naming the failing state in its message
            // and keeping the original as InnerException.
            Exception ex = Assert.Throws<Exception>(() => engine.check());
            // the forward state went on by itself within the same check
            Assert.Same(end, engine.CurrentState);
            Assert.Contains("end", ex.Message);
            Assert.IsType<InvalidOperationException>(ex.InnerException);
            // Both start and forward were left, so both appear in the history.
            Assert.Equal(new[] { start, forward }, engine.StateHistory);
            // after a failure the engine stays where it stopped
            engine.check();
            Assert.Same(end, engine.CurrentState);
        }
    }
}
