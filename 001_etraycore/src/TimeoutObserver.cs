/*
 * Forwards the charge timer's minimum and maximum charging timeouts to the charge monitor as the
 * matching ChargingEvent values.
 */
using System;

namespace etray_core
{
    public class TimeoutObserver
    {
        protected IChargeMonitorEvent _notifee;

        public TimeoutObserver(IChargeTimerExpired notifier, IChargeMonitorEvent notifee)
        {
            _notifee = notifee;
            // The subscriptions are made here and never removed, so the notifier keeps this
            // observer reachable for as long as the notifier lives.
            notifier.MaxChargingTimeout += new EventHandler(notifier_MaxChargingTimeout);
            notifier.MinChargingTimeout += new EventHandler(notifier_MinChargingTimeout);
        }

        private void notifier_MinChargingTimeout(object sender, EventArgs e)
        {
            _notifee.Event(ChargingEvent.MinChargingTimeout);
        }

        private void notifier_MaxChargingTimeout(object sender, EventArgs e)
        {
            _notifee.Event(ChargingEvent.MaxChargingTimeout);
        }
    }
}
