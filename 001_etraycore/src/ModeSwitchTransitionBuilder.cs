/*
 * Builds a mode-switch transition table fluently: each AddTransition call appends a trigger,
 * current state, next state and handler, and returns the builder for chaining. ARMHandler and
 * DirectHandler wrap the controller's two switch methods so callers can pass them as transition
 * handlers.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class ModeSwitchTransitionBuilder
    {

        protected List<ModeSwitchTransition> _stateTransitionTable;
        protected IModeSwitchController _controller;

        protected VoidDelegate _ARMHandler;
        protected VoidDelegate _DirectHandler;

        public ModeSwitchTransitionBuilder(IModeSwitchController controller)
        {
            _controller = controller;

            _ARMHandler = new VoidDelegate(controller.handle_switchToARM);
            _DirectHandler = new VoidDelegate(controller.handle_switchToDirect);

            _stateTransitionTable = new List<ModeSwitchTransition>();
        }

        public VoidDelegate ARMHandler { get { return _ARMHandler; } }

        public VoidDelegate DirectHandler { get { return _DirectHandler; } }

        public ModeSwitchTransitionBuilder AddTransition(ModeSwitchTrigger trigger
                                , ModeSwitchState currentState
                                , ModeSwitchState nextState
                                , VoidDelegate handler)
        {
            _stateTransitionTable.Add(new ModeSwitchTransition(trigger, currentState, nextState, handler));

            return this;
        }

        /// <summary>
        /// Returns the builder's own list rather than a copy, so transitions added later appear in
        /// it too; duplicates are kept as added.
        /// </summary>
        public List<ModeSwitchTransition> Build()
        {
            return _stateTransitionTable;
        }


    }
}
