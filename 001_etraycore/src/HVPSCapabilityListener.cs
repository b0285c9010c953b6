/*
 * Turns CAN traffic into one-shot trigger events: a received frame with id 261 raises TriggerSet,
 * and a sent message with command 49 raises TriggerReset on the notifier given to the constructor.
 */
using etray_core.StateMachines;

namespace etray_core
{
    public class HVPSCapabilityListener
    {
        protected IOneShotTriggerable _notifier;

        public HVPSCapabilityListener(IOneShotTriggerable notifier)
        {
            _notifier = notifier;
        }

        public void CanMessageReceived(object sender, CanEventArgs cea)
        {
            if(cea.CanEvent.data.id == 261u)
            {
               _notifier.OneShotEventOccurred(StateMachines.OneShotFSM.OneShotFSMEvent.TriggerSet);
            }
        }

        public void CanMessageSent(object sender, CanMessageSendEventArgs cm)
        {
            if (cm.CanMessage.Cmd == 49)
            {
                _notifier.OneShotEventOccurred(StateMachines.OneShotFSM.OneShotFSMEvent.TriggerReset);
            }
        }
    }
}
