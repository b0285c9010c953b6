/*
 * Runs a table-driven mode-switch state machine. process turns CAN flag bits into a trigger and
 * hands it to EventOccurred. EventOccurred scans the transition table in order and takes the first
 * row whose trigger and current state both match; it updates the state and then runs that row's
 * handler. The state starts at None, and a trigger with no matching row leaves it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public class ModeSwitchFSM
    {
        #region Fields
        protected List<ModeSwitchTransition> _stateTransitionTable;
        protected ModeSwitchState _state;
        #endregion

        #region Constructors

        public ModeSwitchFSM( List<ModeSwitchTransition> stateTransitionTable)
        {
            _stateTransitionTable = stateTransitionTable;
            _state = ModeSwitchState.None;
        }
        #endregion
        #region Methods

        public void process(int flags, Const.Action action)
        {
            ModeSwitchTrigger trigger = deriveTrigger(flags, action);
            EventOccurred(trigger);
        }
        public void EventOccurred(ModeSwitchTrigger trigger)
        {
            foreach (ModeSwitchTransition stateTransition in _stateTransitionTable)
            {
                // First match wins, so a later row with the same trigger and state never fires.
                // The state is updated before the handler runs, so the handler sees the new state.
                if (trigger == stateTransition.Trigger && _state == stateTransition.CurrentState)
                {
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
        /// Bit 2 is tested before bit 4, so flags 6 give SwitchToARMComplete, flags 4 give
        /// SwitchToDirectComplete, and flags 0 or 1 give NoTrigger.
        /// </summary>
        public ModeSwitchTrigger deriveTrigger(int flags, Const.Action action)
        {
            // for MThump we are mainly focussing on the mode switching information
            // from the CANBus
            if (2 == (2 & flags))
            {
                return ModeSwitchTrigger.SwitchToARMComplete;
            }
            else if (4 == (4 & flags))
            {
                return ModeSwitchTrigger.SwitchToDirectComplete;
            }
            return ModeSwitchTrigger.NoTrigger;
        }
        #endregion
    }
}
