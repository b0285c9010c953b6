/*
 * Bridges a duty-cycle timer to the duty-cycle state machine. It subscribes to the notifier's
 * on-time and off-time expiry events, records which phase expired last in two lock-guarded flags,
 * and forwards the matching FSM event to the notifee.
 */
using System;

namespace etray_core.Testing.DutyCycle
{
    public class DutyCycleTimeoutObserver
    {
        private IDutyCycleTimeout _notifier;
        private global::DutyCycle.IDutyCycleFSMEvent _notifee;
        private object _onTimeExpiredObject;
        private object _offTimeExpiredObject;
        private bool _onTimeExpired, _offTimeExpired;

        /// <summary>
        /// This constructor leaves the notifier, the notifee and both lock objects null, so the
        /// flag properties work only on instances built with the two-argument constructor.
        /// </summary>
        public DutyCycleTimeoutObserver()
        { }

        public DutyCycleTimeoutObserver(IDutyCycleTimeout notifier, global::DutyCycle.IDutyCycleFSMEvent notifee)
        {
            _notifier = notifier;
            _notifee = notifee;

            _notifier.OnTimeExpired += new EventHandler(_notifier_OnTimeExpired);
            _notifier.OffTimeExpired += new EventHandler(_notifier_OffTimeExpired);

            _onTimeExpiredObject = new object();
            _offTimeExpiredObject = new object();
        }

        public virtual bool OnTimeExpired
        {
            get
            {
                bool retVal;
                // Each flag has its own lock object, so access to one flag never waits on the
                // other.
                lock (_onTimeExpiredObject)
                {
                    retVal = _onTimeExpired;
                }
                return retVal;
            }
            set
            {
                lock (_onTimeExpiredObject)
                {
                    _onTimeExpired = value;
                }
            }
        }

        public bool OffTimeExpired
        {
            get
            {
                bool retVal;
                lock (_offTimeExpiredObject)
                {
                    retVal = _offTimeExpired;
                }
                return retVal;
            }
            set
            {
                lock (_offTimeExpiredObject)
                {
                    _offTimeExpired = value;
                }
            }
        }

        private void _notifier_OnTimeExpired(object sender, EventArgs e)
        {
            // The other flag is cleared before this one is set, and both are updated before the
            // notifee runs, so the state machine's handler sees only the phase that just expired.
            OffTimeExpired = false;
            OnTimeExpired = true;
            _notifee.Event(global::DutyCycle.DutyCycleFSMEvent.OnTimeExpired);
        }

        private void _notifier_OffTimeExpired(object sender, EventArgs e)
        {
            // Mirror of the on-time handler with the two flags swapped.
            OnTimeExpired = false;
            OffTimeExpired = true;
            _notifee.Event(global::DutyCycle.DutyCycleFSMEvent.OffTimeExpired);
        }
    }
}
