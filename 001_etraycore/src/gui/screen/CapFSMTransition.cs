/*
 * Holds the data of one CapSwitch transition: a trigger, the state it starts from, the state it
 * leads to and a handler delegate. The constructor sets all four, and they stay writable
 * afterwards.
 */
namespace etray_core.gui.screen
{
    public class CapFSMTransition
    {
        public CapSwitchTrigger Trigger { get; set; }
        public CapSwitchState CurrentState { get; set; }
        public CapSwitchState NextState { get; set; }
        public VoidDelegate Handler { get; set; }

        public CapFSMTransition(CapSwitchTrigger trigger, CapSwitchState currentState, CapSwitchState nextState, VoidDelegate handler)
        {
            Trigger        = trigger;
            CurrentState   = currentState;
            NextState      = nextState;
            Handler        = handler;
        }
    }
}
