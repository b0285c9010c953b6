using System.Collections.Generic;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// Dual-stage units switch their capacitor bank between series and parallel only; they have
    /// no bypass position, so burning uses the series position.
    /// </summary>
    public class DualStageCapSwitchController : ICapSwitchController, ICapSwitchSubject
    {
        protected BackendConnector _connector;
        protected List<ICapSwitchObserver> _observers;

        public DualStageCapSwitchController(BackendConnector connector)
        {
            _connector = connector;
            _observers = new List<ICapSwitchObserver>();
        }

        /// <summary>
        /// A cycle runs series then parallel, so observers are told once per cycle, when the
        /// series command is sent.
        /// </summary>
        public void handle_switchToSeries()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
            Notify();
        }

        public void handle_switchToParallel()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
        }

        /// <summary>
        /// Without a bypass switch these units burn with the capacitors in series, so the burn
        /// position is the series position; observers are not told, as the cycle is counted on
        /// the series switch only.
        /// </summary>
        public void handle_switchToBurn()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
        }

        #region ICapSwitchSubject implementation

        public void Attach(ICapSwitchObserver observer)
        {
            _observers.Add(observer);
        }

        public void Detach(ICapSwitchObserver observer)
        {
            _observers.Remove(observer);
        }

        public void Notify()
        {
            foreach (ICapSwitchObserver observer in _observers)
            {
                if (observer == null)
                    continue;
                observer.Update();
            }
        }

        #endregion
    }
}
