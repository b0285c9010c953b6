using System;

namespace etray_core
{
    /// <summary>
    /// Burn ARM cooldown: records in the settings when the cooldown ends, so the wait survives a
    /// restart and the menu can block burn ARM until then.
    /// </summary>
    public class BurnARMCooldownTimerStrategy : CooldownTimerStrategy
    {
        #region CooldownTimerStrategy Members

        /// <summary>
        /// The cooldown runs the configured number of minutes from the given start time.
        /// </summary>
        public void startCooldown(DateTime dt)
        {
            Settings settings = SettingsSingleton.getInstance();
            settings.BurnARMCooldownCompleteTicks = dt.AddMinutes(settings.UnitSettings.BurnARMCooldownMinutes).Ticks;
            settings.store();
        }
        #endregion
    }
}
