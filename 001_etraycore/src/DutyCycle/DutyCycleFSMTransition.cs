/*
 * Holds one row of the duty-cycle transition table: the trigger, the state it applies in, the
 * state to move to, and a callback that may be null and runs after the move.
 */
using etray_core;

namespace DutyCycle
{
    public class DutyCycleFSMTransition
    {
        public DutyCycleFSMTransition(DutyCycleFSMEvent trigger, DutyCycleFSMState currentState, DutyCycleFSMState nextState, VoidDelegate handler)
        {
            Trigger = trigger;
            CurrentState = currentState;
            NextState = nextState;
            Handler = handler;
        }

        public DutyCycleFSMEvent Trigger { get; set; }
        public DutyCycleFSMState CurrentState { get; set; }
        public DutyCycleFSMState NextState { get; set; }
        public VoidDelegate Handler { get; set; }
    }
}
