/*
 * Table-driven state machine for charging. The constructor fills a list of transitions bound to
 * the controller's handlers, and Event scans that list in order, taking the first entry whose
 * trigger and current state match. A match sets the new state and then runs its handler, if any;
 * an event with no match is ignored without error. Stopped has no outgoing entry, so once there
 * every later event is ignored.
 */
namespace etray_core
{
    public enum ChargingState 
    {
        /// <summary>
        /// None is the start state and is left only by StartTest.
        /// </summary>
        None = 0,
        Ready,
        ChargingToMinimum,
        ChargingToNominal,
        Stopped,
    };

    public enum ChargingEvent
    {
        StartTest = 0,
        Charging,
        MinChargingTimeout,
        ChargingComplete,
        SystemAbort,
        MaxChargingTimeout,
        NoBreakdown
    };

    // Finite state machine controlling the charging state of the system
    public class ChargeMonitorFSM : IChargeMonitorEvent
    {
        // State transition table.
        protected System.Collections.Generic.List<ChargeMonitorTransition> _stt;
	
        // Current state of the system.
        protected ChargingState _state;

        // Function event handler class.
        protected IChargeMonitorController _controller;

        /// <summary>
        /// Handlers are bound to the controller here, so a null controller makes construction
        /// throw.
        /// </summary>
        public ChargeMonitorFSM( IChargeMonitorController controller)
        {
            _state = ChargingState.None;
            _controller = controller;
 
            _stt = new System.Collections.Generic.List<ChargeMonitorTransition>();

            // Start transitions.
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.StartTest, ChargingState.None, ChargingState.Ready, 
                new VoidDelegate( _controller.handle_startTest)));
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.Charging, ChargingState.Ready, ChargingState.ChargingToMinimum, 
                new VoidDelegate( _controller.handle_charging )));
            // The minimum-charge timeout advances the phase with no handler call.
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.MinChargingTimeout, ChargingState.ChargingToMinimum, ChargingState.ChargingToNominal, null ));
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.ChargingComplete, ChargingState.ChargingToNominal, ChargingState.Ready, 
                new VoidDelegate( _controller.handle_chargingComplete )));

            // Stop transitions.
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.SystemAbort, ChargingState.Ready, ChargingState.Stopped, 
                new VoidDelegate( _controller.handle_systemAbort )));
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.SystemAbort, ChargingState.ChargingToMinimum, ChargingState.Stopped,   
                new VoidDelegate( _controller.handle_systemAbort )));
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.SystemAbort, ChargingState.ChargingToNominal, ChargingState.Stopped, 
                new VoidDelegate( _controller.handle_systemAbort )));

            _stt.Add( new ChargeMonitorTransition( ChargingEvent.MaxChargingTimeout, ChargingState.ChargingToNominal, ChargingState.Stopped, 
                new VoidDelegate( _controller.handle_maxTimeoutAbort )));

            // ChargingComplete while still in the minimum phase is treated as an abort and
            // reported through handle_minTimeoutAbort.
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.ChargingComplete, ChargingState.ChargingToMinimum, ChargingState.Stopped, 
                new VoidDelegate( _controller.handle_minTimeoutAbort )));

            // Only Ready can end through NoBreakdown; the charging phases ignore it.
            _stt.Add( new ChargeMonitorTransition( ChargingEvent.NoBreakdown, ChargingState.Ready, ChargingState.Stopped, 
                new VoidDelegate( _controller.handle_noBreakdownAbort )));
        }
	
    // Function event handler.
    public void Event( ChargingEvent trigger )
    {
        //
        // Cycle through STT to see if
        // the trigger that was supplied
        // is a valid transition event.
        //

        foreach( ChargeMonitorTransition tt in _stt )
        {
            // trigger event is valid so change in state to next
            // AND call the event handler.
            if( trigger == tt.Trigger && 
                this._state == tt.CurrentState )
            {
                // State changes before the handler runs, so an Event call made from inside a
                // handler is matched against the new state.
                this._state = tt.NextState;

                if (tt.Handler != null)
                {
                    tt.Handler();
                }
                // Stops at the first match, so for duplicate trigger and state pairs only the
                // earliest entry ever fires.
                break;  // Get out after updating system state.
            }
        }
    }
    
}
}
