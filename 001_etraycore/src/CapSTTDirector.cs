/*
 * Builds the capacitor-switch state transition table for a unit type and high-voltage setting by
 * chaining AddTransition calls on the shared builder and finishing with Build. Each table starts
 * in None and moves on the first switch-complete trigger. It then cycles through its switching
 * states, and StopRequested from every active state leads to Stopped, which has no outgoing entry.
 * Handlers come from the builder itself, so the table and its callbacks share one source.
 * Unsupported unit and voltage pairs yield null, so callers must check the result.
 */
using System.Collections.Generic;
using etray_core;
using etray_core.gui.screen; // Include needed due to passing states.

namespace etray_core
{
    public class CapSTTDirector
    {
        /// <summary>
        /// Supplies both the fluent AddTransition chain and the Series, Parallel and Burn handlers
        /// placed into each transition.
        /// </summary>
        protected CapFSMTransitionBuilder _builder;
        protected List<CapFSMTransition> _stateTransitionTable;

        public CapSTTDirector(CapFSMTransitionBuilder builder)
        {
            _builder = builder;
        }

        /// <summary>
        /// Chooses one of three tables by exact match on unit and hiVoltage; for example
        /// UN_SmartThump at 16 gets the two-state series/parallel table, while UN_SmartThump at 30
        /// gets the four-state cycle.
        /// </summary>
        public List<CapFSMTransition> make(Const.UnitType unit, short hiVoltage)
        {
            // Since && binds tighter than ||, this reads as (SmartThump and 30) or (SmartThump_V2
            // and 20).
            if ( unit == Const.UnitType.UN_SmartThump && hiVoltage == 30 || unit == Const.UnitType.UN_SmartThump_V2 && hiVoltage == 20 )
            {
                // Cycle Series, ParClockwise, Burn, ParCounterClockwise, back to Series; each step
                // fires on the current state's completion trigger and runs the handler named for
                // the next state. From None any completion trigger lands in Series, calling
                // SeriesHandler unless the trigger was SwitchToSeriesComplete.
                return _builder.AddTransition( CapSwitchTrigger.SwitchToSeriesComplete, CapSwitchState.None, CapSwitchState.Series, null)
                               .AddTransition( CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.None, CapSwitchState.Series, _builder.SeriesHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToBurnComplete, CapSwitchState.None, CapSwitchState.Series, _builder.SeriesHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToSeriesComplete, CapSwitchState.Series, CapSwitchState.ParClockwise, _builder.ParallelHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.ParClockwise, CapSwitchState.Burn, _builder.BurnHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToBurnComplete, CapSwitchState.Burn, CapSwitchState.ParCounterClockwise, _builder.ParallelHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.ParCounterClockwise, CapSwitchState.Series, _builder.SeriesHandler)
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.Series, CapSwitchState.Stopped, null)
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.ParClockwise, CapSwitchState.Stopped, null)
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.ParCounterClockwise, CapSwitchState.Stopped, null)
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.Burn, CapSwitchState.Stopped, null)
                               .Build();
            }
            else if ( unit == Const.UnitType.UN_MThump && hiVoltage == 5 )
            {
                // Two-state toggle between Burn and Parallel; the first completion from None picks
                // the starting state with no handler.
                return _builder.AddTransition( CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.None, CapSwitchState.Burn, null)
                               .AddTransition( CapSwitchTrigger.SwitchToBurnComplete, CapSwitchState.None, CapSwitchState.Parallel, null)
                               .AddTransition( CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.Burn, CapSwitchState.Parallel, _builder.BurnHandler)
                               .AddTransition( CapSwitchTrigger.SwitchToBurnComplete, CapSwitchState.Parallel, CapSwitchState.Burn, _builder.ParallelHandler)
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.Burn, CapSwitchState.Stopped, null )
                               .AddTransition( CapSwitchTrigger.StopRequested, CapSwitchState.Parallel, CapSwitchState.Stopped, null )
                               .Build();
            }
            else if ( unit == Const.UnitType.UN_EZThump_V2 && hiVoltage == 3 || unit == Const.UnitType.UN_EZThump_V3 && hiVoltage == 3 || unit == Const.UnitType.UN_SmartThump && hiVoltage == 16 )
            {
                // Two-state toggle between Series and Parallel, entered from None without a
                // handler.
                return _builder
                               .AddTransition(CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.None, CapSwitchState.Series, null)
                               .AddTransition(CapSwitchTrigger.SwitchToSeriesComplete, CapSwitchState.None, CapSwitchState.Parallel, null)
                               .AddTransition(CapSwitchTrigger.SwitchToParallelComplete, CapSwitchState.Series, CapSwitchState.Parallel, _builder.SeriesHandler)
                               .AddTransition(CapSwitchTrigger.SwitchToSeriesComplete, CapSwitchState.Parallel, CapSwitchState.Series, _builder.ParallelHandler)
                               .AddTransition(CapSwitchTrigger.StopRequested, CapSwitchState.Series, CapSwitchState.Stopped, null)
                               .AddTransition(CapSwitchTrigger.StopRequested, CapSwitchState.Parallel, CapSwitchState.Stopped, null)
                               .Build();
            }
            else
            {
                // No table for this combination; callers receive null, not an empty list.
                return null;
            }
        }
    }
}
