/*
 * Runs a duty-cycle state machine as a list of transitions, each holding a trigger, a from-state,
 * a to-state and a controller callback. The machine starts in None, and Start moves it to On.
 * OnTimeExpired then moves it to WaitForThumpComplete, ThumpComplete moves it to Off, and
 * OffTimeExpired returns it to On. This loop continues until Cancel, from any of those three
 * states, returns it to None. Event finds the first row that matches both the trigger and the
 * current state.
 */
using System.Collections.Generic;

namespace DutyCycle
{
    public class DutyCycleFSM : IDutyCycleFSMEvent
    {
        //transition table
        protected List<DutyCycleFSMTransition> _stateTransitionTable;
        //current state
        protected DutyCycleFSMState _state;
        /// <summary>
        /// Supplies every handler; its methods are bound while the table is built, so a null
        /// controller makes the constructor throw.
        /// </summary>
        protected IDutyCycleFSMController _controller;

        public DutyCycleFSM(IDutyCycleFSMController controller)         
        {
            // None is the idle state, and only Start leaves it.
            _state = DutyCycleFSMState.None;
            _controller = controller;
            _stateTransitionTable = new List<DutyCycleFSMTransition>();
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.Start,
                    DutyCycleFSMState.None,
                    DutyCycleFSMState.On,
                    _controller.handle_on
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.OnTimeExpired,
                    DutyCycleFSMState.On,
                    DutyCycleFSMState.WaitForThumpComplete,
                    _controller.handle_waitForThumpComplete
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.ThumpComplete,
                    DutyCycleFSMState.WaitForThumpComplete,
                    DutyCycleFSMState.Off,
                    _controller.handle_off
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.OffTimeExpired,
                    DutyCycleFSMState.Off,
                    DutyCycleFSMState.On,
                    _controller.handle_on
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.Cancel,
                    DutyCycleFSMState.On,
                    DutyCycleFSMState.None,
                    _controller.handle_cancelled
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.Cancel,
                    DutyCycleFSMState.Off,
                    DutyCycleFSMState.None,
                    _controller.handle_cancelled
                )
            );
            _stateTransitionTable.Add(
                new DutyCycleFSMTransition(
                    DutyCycleFSMEvent.Cancel,
                    DutyCycleFSMState.WaitForThumpComplete,
                    DutyCycleFSMState.None,
                    _controller.handle_cancelled
                )
            );
        }

        /**
         * Event; based on current state, call corresponding state transition and move to latest state
         */
        public void Event(DutyCycleFSMEvent trigger)
        {
            // If no row matches, e.g. ThumpComplete while On, the state stays unchanged and
            // nothing is called.
            foreach (DutyCycleFSMTransition t in _stateTransitionTable)
            {
                if (trigger == t.Trigger && _state == t.CurrentState)
                {
                    // State is set before the handler runs, so a handler that raises another Event
                    // already sees the new state; e.g. handle_on raising OnTimeExpired moves On to
                    // WaitForThumpComplete.
                    _state = t.NextState;
                    if (t.Handler != null)
                    {
                        t.Handler();
                    }
                    // Stopping at the first match means table order would decide between rows that
                    // share a trigger and state.
                    return;
                }
            }
        }
    }
}
