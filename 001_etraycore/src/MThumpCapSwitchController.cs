/*
 * Drives capacitor switching by sending CanMessage commands through the connector and notifies
 * attached observers after a switch to parallel. Series switching does nothing. Burn sends the
 * bypass command without notifying anyone. Parallel sends its command and then calls Update on
 * every observer in attach order.
 */
using System.Collections.Generic;
using etray_core.gui.screen;

namespace etray_core
{
    public class MThumpCapSwitchController : ICapSwitchController, ICapSwitchSubject
    {
        protected BackendConnector _connector;
        /// <summary>
        /// Duplicates are allowed: attaching twice gives two Update calls per Notify, and Detach
        /// removes only the first occurrence.
        /// </summary>
        protected List<ICapSwitchObserver> _observers;
        
        public MThumpCapSwitchController(BackendConnector connector)
        {
            _connector = connector;
            _observers = new List<ICapSwitchObserver>();
        }
        
        public void handle_switchToSeries()
        {
        }
        
        public void handle_switchToBurn()
        {
            // M-thump only has 2 capacitor switching states, Parallel and Bypass (CM_SwitchToCapBypass)
            CanMessage canMessage = new CanMessage(Const.CAN_CMD.CM_SwitchToCapBypass);
            _connector.sendMessage(canMessage);
        }
        
        public void handle_switchToParallel()
        {
            // M-thump only has 2 capacitor switching states, Parallel and Bypass (CM_SwitchToCapBypass)
            CanMessage canMessage = new CanMessage(Const.CAN_CMD.CM_SwitchToParallel);
            _connector.sendMessage(canMessage);
            
            Notify(); // notify views of event
        }

        #region ICapSwitchSubject implementation

        public void Attach( ICapSwitchObserver obs )
        {
            _observers.Add( obs );
        }

        public void Detach( ICapSwitchObserver obs )
        {
            _observers.Remove( obs );
        }

        public void Notify()
        {
            if(_observers.Count > 0) {
                // Observers must not attach or detach inside Update, because changing the list
                // during this foreach throws InvalidOperationException.
                foreach (ICapSwitchObserver obs in _observers) {
                    obs.Update();
                }
            }        
        }

        #endregion
    }
}
