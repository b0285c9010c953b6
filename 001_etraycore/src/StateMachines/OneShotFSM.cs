/*
 * Two-state machine that switches between Reset and Set on matching trigger events and calls the
 * controller's matching handler on each change.
 */
namespace etray_core.StateMachines
{
	public class OneShotFSM : IOneShotTriggerable
	{
		protected OneShotFSMState _state;
		protected IOneShotController _controller;
		
		public OneShotFSM(OneShotFSMState initialState, IOneShotController controller)
		{
			_state = initialState;
			_controller = controller;
		}
		
		public void OneShotEventOccurred(OneShotFSMEvent e)
		{
			// An event that does not match the current state is ignored, so repeated triggers call
			// no handler again.
			switch(_state)
			{
				case OneShotFSMState.Reset:
					if(e == OneShotFSMEvent.TriggerSet)
					{
						_state = OneShotFSMState.Set;
						_controller.setHandler();
					}
					break;
				case OneShotFSMState.Set:
					if(e == OneShotFSMEvent.TriggerReset)
					{
						_state = OneShotFSMState.Reset;
						_controller.resetHandler();
					}
					break;
			}
		}
		
		public enum OneShotFSMState { Reset, Set };
		public enum OneShotFSMEvent { TriggerReset, TriggerSet };
	}	
}
