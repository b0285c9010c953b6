using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// Sends the Direct/ARM switching commands over the backend connector and tells observers
    /// about each completed cycle.
    /// </summary>
    public class DefaultModeSwitchController : IModeSwitchController, IModeSwitchSubject
    {
        protected BackendConnector _connector;
        protected List<IModeSwitchObserver> _observers;

        public DefaultModeSwitchController(BackendConnector connector)
        {
            _connector = connector;
            _observers = new List<IModeSwitchObserver>();
        }

        public void handle_switchToARM()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToARM));
        }

        /// <summary>
        /// A cycle runs ARM then Direct, so observers are told once per cycle, when the switch
        /// back to Direct is sent.
        /// </summary>
        public void handle_switchToDirect()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
            Notify();
        }

        #region IModeSwitchSubject implementation

        public void Attach(IModeSwitchObserver observer)
        {
            _observers.Add(observer);
        }

        public void Detach(IModeSwitchObserver observer)
        {
            _observers.Remove(observer);
        }

        public void Notify()
        {
            // Null entries are skipped; an observer attached twice is told twice.
            foreach (IModeSwitchObserver observer in _observers)
            {
                if (observer == null)
                    continue;
                observer.UpdateModeSwitchObserver();
            }
        }

        #endregion
    }
}
