using System.Collections.Generic;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// Fluent builder for the cap switch transition table; each entry is added in call order.
    /// </summary>
    public class CapFSMTransitionBuilder
    {
        protected List<CapFSMTransition> _stateTransitionTable;
        protected ICapSwitchController _controller;

        protected VoidDelegate _seriesHandler;
        protected VoidDelegate _parallelHandler;
        protected VoidDelegate _burnHandler;

        public CapFSMTransitionBuilder(ICapSwitchController controller)
        {
            _controller = controller;

            // Handlers are bound to the controller so transitions can refer to them; a unit without
            // a cap switch controller (the factory gives null) gets none.
            if (controller != null)
            {
                _seriesHandler = new VoidDelegate(controller.handle_switchToSeries);
                _parallelHandler = new VoidDelegate(controller.handle_switchToParallel);
                _burnHandler = new VoidDelegate(controller.handle_switchToBurn);
            }

            _stateTransitionTable = new List<CapFSMTransition>();
        }

        public VoidDelegate SeriesHandler { get { return _seriesHandler; } }

        public VoidDelegate ParallelHandler { get { return _parallelHandler; } }

        public VoidDelegate BurnHandler { get { return _burnHandler; } }

        public CapFSMTransitionBuilder AddTransition(CapSwitchTrigger trigger
                                , CapSwitchState currentState
                                , CapSwitchState nextState
                                , VoidDelegate handler)
        {
            _stateTransitionTable.Add(new CapFSMTransition(trigger, currentState, nextState, handler));

            return this;
        }

        /// <summary>
        /// Returns the internal list itself, so later AddTransition calls change the built table
        /// too.
        /// </summary>
        public List<CapFSMTransition> Build()
        {
            return _stateTransitionTable;
        }
    }
}
