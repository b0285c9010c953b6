using System.Collections.Generic;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// Table-driven capacitor switch: an event moves the state only if a row matches both the
    /// trigger and the current state.
    /// </summary>
    public class CapSwitchFSM
    {
        #region Fields
        protected List<CapFSMTransition> _stateTransitionTable;
        protected CapSwitchState _state;
        #endregion

        #region Constructors

        /// <summary>
        /// A null table (unit without cap switching) gives a machine that ignores every event.
        /// </summary>
        public CapSwitchFSM(List<CapFSMTransition> stateTransitionTable)
        {
            _stateTransitionTable = stateTransitionTable ?? new List<CapFSMTransition>();
            _state = CapSwitchState.None;
        }
        #endregion

        #region Methods

        public CapSwitchState State
        {
            get { return _state; }
        }

        public void process(int flags, Const.Action action)
        {
            CapSwitchTrigger trigger = deriveTrigger(flags, action);
            EventOccurred(trigger);
        }

        public void EventOccurred(CapSwitchTrigger trigger)
        {
            // The first matching row wins; with no match the state stays unchanged.
            foreach (CapFSMTransition stateTransition in _stateTransitionTable)
            {
                if (trigger == stateTransition.Trigger && _state == stateTransition.CurrentState)
                {
                    // The state changes before the handler runs, so the handler already sees the
                    // new state.
                    _state = stateTransition.NextState;

                    if (stateTransition.Handler != null)
                    {
                        stateTransition.Handler();
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// The capacitor position reported in the state flags is the completed switch; the
        /// bypass bit is checked before parallel, and parallel before series.
        /// </summary>
        public CapSwitchTrigger deriveTrigger(int flags, Const.Action action)
        {
            if (Const.STATE_CAPBYPASS_POS == (Const.STATE_CAPBYPASS_POS & flags))
            {
                return CapSwitchTrigger.SwitchToBurnComplete;
            }
            else if (Const.STATE_PAR_POS == (Const.STATE_PAR_POS & flags))
            {
                return CapSwitchTrigger.SwitchToParallelComplete;
            }
            else if (Const.STATE_SER_POS == (Const.STATE_SER_POS & flags))
            {
                return CapSwitchTrigger.SwitchToSeriesComplete;
            }
            return CapSwitchTrigger.NoTrigger;
        }
        #endregion
    }
}
