/*
 * Holds one charging transition: the trigger and current state that select it, the state to move
 * to, and an optional handler that ChargeMonitorFSM skips when null.
 */
using Microsoft.Win32.SafeHandles;
namespace etray_core 
{
    public class ChargeMonitorTransition
	    {
        public ChargeMonitorTransition(ChargingEvent trigger, ChargingState currentState, 
            ChargingState nextState, VoidDelegate handler)
        {
            this.Trigger = trigger;
            this.CurrentState = currentState;
            this.NextState = nextState;
            this.Handler = handler;
        }

        public ChargingEvent Trigger{get;set;}
        public ChargingState CurrentState{get;set;}
        public ChargingState NextState{get;set;}
        public VoidDelegate Handler{get;set;}
    }
}
