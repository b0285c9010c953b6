namespace etray_core
{
    public class CooldownStrategyFactory
    {
        /// <summary>
        /// Only the burn ARM screens need a cooldown after burning; every other screen gets the
        /// null strategy.
        /// </summary>
        public static CooldownTimerStrategy createCooldownTimer(ScreenKey screenKey)
        {
            switch (screenKey)
            {
                case ScreenKey.BurnARMScreen:
                case ScreenKey.BurnARMChargingScreen:
                    return new BurnARMCooldownTimerStrategy();
            }
            return new NullCooldownTimerStrategy();
        }
    }
}
