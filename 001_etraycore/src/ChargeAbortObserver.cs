/*
 * Watches a charging source for its three abort events and records the latest one: each handler
 * stores a short reason text and sets EventDetected. Nothing here clears the flag or the reason,
 * so a caller that reuses the observer resets them through the public setters.
 */
using System;

namespace etray_core
{
    public class ChargeAbortObserver
    {
        public ChargeAbortObserver(IChargingAborted chargeAbortSource)
        {
            ChargeAbortReason = String.Empty;
            EventDetected = false;

            // Through these handlers the source's events hold a reference to this observer;
            // nothing here unsubscribes them.
            chargeAbortSource.chargingTooFast += new EventHandler(chargeAbortSource_chargingTooFast);
            chargeAbortSource.chargingTooSlow += new EventHandler(chargeAbortSource_chargingTooSlow);
            chargeAbortSource.noBreakdown += new EventHandler(chargeAbortSource_noBreakdown);
        }

        public bool EventDetected { get; set; }
        public String ChargeAbortReason { get; set; }

        void chargeAbortSource_chargingTooSlow(object sender, EventArgs e)
        {
            ChargeAbortReason = "Cap charging too slow";
            EventDetected     = true;
        }

        void chargeAbortSource_chargingTooFast(object sender, EventArgs e)
        {
            ChargeAbortReason = "Cap charging too fast";
            EventDetected     = true;
        }

        void chargeAbortSource_noBreakdown(object sender, EventArgs e)
        {
            ChargeAbortReason = "No Breakdown";
            EventDetected = true;
        }
    }
}
