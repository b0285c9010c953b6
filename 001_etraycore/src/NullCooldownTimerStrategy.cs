/*
 * Cooldown strategy that ignores the given start time and starts no cooldown.
 */
using System;

namespace etray_core
{
    public class NullCooldownTimerStrategy : CooldownTimerStrategy
    {
        #region CooldownTimerStrategy Members

        public void startCooldown(DateTime dt)
        {
        }
        #endregion
    }
}
