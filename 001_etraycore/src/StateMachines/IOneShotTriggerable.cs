/*
 * Contract for receiving OneShotFSM events through a single callback.
 */
namespace etray_core.StateMachines
{
    public interface IOneShotTriggerable
    {
        void OneShotEventOccurred(OneShotFSM.OneShotFSMEvent e);
    }
}
