/*
 * Holds one mode-switch transition: the trigger, the state it applies in, the state it leads to
 * and the handler to run. All four are set once in the constructor and exposed through read-only
 * properties.
 */
namespace etray_core
{
    public class ModeSwitchTransition
    {
        protected ModeSwitchTrigger _trigger;
        protected ModeSwitchState _currentState;
        protected ModeSwitchState _nextState;
        protected VoidDelegate _handler;

        public ModeSwitchTransition(ModeSwitchTrigger trigger, ModeSwitchState currentState, ModeSwitchState nextState, VoidDelegate handler)
        {
            _trigger = trigger;
            _currentState = currentState;
            _nextState = nextState;
            _handler = handler;
        }

        public ModeSwitchTrigger Trigger
        {
            get { return _trigger; }
        }
        public ModeSwitchState CurrentState
        {
            get { return _currentState; }
        }
        public ModeSwitchState NextState
        {
            get { return _nextState; }
        }
        public VoidDelegate Handler
        {
            get { return _handler; }
        }
    }
}
