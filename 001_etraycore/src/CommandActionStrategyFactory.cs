namespace etray_core
{
    public class CommandActionStrategyFactory
    {
        /// <summary>
        /// The burn ARM screens burn through the ARM position; plain burning switches to direct.
        /// </summary>
        public static CommandActionStrategy createBurnModeSwitchStrategy(ScreenKey screenKey)
        {
            switch (screenKey)
            {
                case ScreenKey.BurnARMScreen:
                case ScreenKey.BurnARMChargingScreen:
                    return new BurnARMModeSwitchStrategy();
            }
            return new BurningModeSwitchStrategy();
        }

        /// <summary>
        /// The M-thump pulses the sheath without capacitors, through its cap bypass; the other
        /// units thump the sheath with the capacitors in parallel.
        /// </summary>
        public static CommandActionStrategy createSheathFaultCapStrategy(Const.UnitType unitType)
        {
            if (unitType == Const.UnitType.UN_MThump)
            {
                return new PulsedSheathFaultCapStrategy();
            }
            return new ParallelSheathFaultCapStrategy();
        }
    }
}
