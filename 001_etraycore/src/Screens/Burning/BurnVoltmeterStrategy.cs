namespace etray_core.Screens.Burning
{
    public class BurnVoltmeterStrategy
    {
        /// <summary>
        /// Selects the voltmeter for the burn screens; the burn ARM screen has none. Any other
        /// screen key returns null, so callers must handle a null meter.
        /// </summary>
        public VoltageMeter Create(ScreenKey screenKey, double referenceVoltage)
        {
            IBurnVoltmeterStrategy voltmeter = null;
            switch (screenKey)
            {
                case ScreenKey.BurningTestScreen:
                    voltmeter = new BurnVoltmeter();
                    break;
                case ScreenKey.BurnARMChargingScreen:
                    voltmeter = new BurnArmVoltmeter();
                    break;
            }
            if (voltmeter == null)
            {
                return null;
            }
            return voltmeter.Create(referenceVoltage);
        }
    }
}
