namespace etray_core
{
    public class BurnVoltageStrategyFactory
    {
        /// <summary>
        /// Units that burn through the burn transformer (those that need burn ARM) use its
        /// configured minimum on the burn voltage screens; everything else uses the HVPS minimum.
        /// </summary>
        public static BurnVoltageStrategy create(Const.UnitType unitType, ScreenKey screenKey)
        {
            if (PossibleHardwareConfigurations.isBurnARMNeeded(unitType))
            {
                if (screenKey == ScreenKey.BurningSelectVoltageScreen || screenKey == ScreenKey.BurnARMSelectVoltageScreen)
                {
                    return new BurnXfmrVoltageStrategy();
                }
            }
            return new DefaultBurnVoltageStrategy();
        }
    }
}
