/*
 * Sends capacitor switching commands as CAN messages through the backend connector and keeps a
 * list of observers. Only the switch to series calls Notify(), after its message is sent; the
 * parallel and bypass commands notify no one.
 */
using System.Collections.Generic;

namespace etray_core
{
    public class STV2CapSwitchController : gui.screen.ICapSwitchController,
                                           ICapSwitchSubject
    {
        protected List<ICapSwitchObserver> _observerList;
        protected BackendConnector _connector;
        public STV2CapSwitchController(BackendConnector connector)
        {
            _connector = connector;
            _observerList = new List<ICapSwitchObserver>();
        }
        public void handle_switchToParallel()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
        }
        public void handle_switchToBurn()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToCapBypass));
        }
        public void handle_switchToSeries()
        {
            _connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
            Notify();
        }

        /// <summary>
        /// List.Add accepts duplicates, so an observer attached twice gets Update() twice; Detach
        /// removes one occurrence.
        /// </summary>
        public void Attach(ICapSwitchObserver observer)
        {
            _observerList.Add(observer);
        }
        public void Detach(ICapSwitchObserver observer)
        {
            _observerList.Remove(observer);
        }
        /// <summary>
        /// Calls Update() in attach order and skips null entries. An observer that attaches or
        /// detaches during Update() changes the list mid-foreach, which throws
        /// InvalidOperationException.
        /// </summary>
        public void Notify()
        {
            foreach(ICapSwitchObserver o in _observerList)
            {
                if (o == null)
                    continue;
                o.Update();
            }
        }
    }
}
