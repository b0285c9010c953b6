namespace etray_core
{
    public class CurrentBoostArgFactory
    {
        /// <summary>
        /// Only the single-stage 5 kV M-thump can boost its burn current (1000 mA instead of
        /// 500 mA); every other unit sends a zero boost argument.
        /// </summary>
        public static ICurrentBoostArgStrategy create(Const.UnitType unitType)
        {
            Settings.UnitConfig unitSettings = SettingsSingleton.getInstance().UnitSettings;
            if (unitType == Const.UnitType.UN_MThump && unitSettings.Voltage == 5 && !unitSettings.DualStage)
            {
                return new CurrentBoostArgStrategy();
            }
            return new NullCurrentBoostArgStrategy();
        }
    }
}
