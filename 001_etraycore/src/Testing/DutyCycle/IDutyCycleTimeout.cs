/*
 * Exposes separate events for the on-time and off-time expiring in a duty cycle.
 */
using System;

namespace etray_core.Testing.DutyCycle
{
    public interface IDutyCycleTimeout
    {
        event EventHandler OnTimeExpired;

        event EventHandler OffTimeExpired;
    }
}
