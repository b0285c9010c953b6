using System;

namespace etray_core
{
    /// <summary>
    /// Starts the cooldown period that follows a burn; units without one use the null strategy.
    /// </summary>
    public interface CooldownTimerStrategy
    {
        void startCooldown(DateTime dt);
    }
}
