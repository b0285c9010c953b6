/*
 * Builds the milliamp label for a voltage: it picks the full or limited HVPS range for that
 * voltage and appends "mA" to that range's current key.
 */
namespace etray_core
{
    public class MThumpDualAmperageLabelUpdater : AmperageLabelUpdater
    {
        public string amperageCapabilityForVoltage(double voltage)
        {
            Settings.UnitConfig.HVPSRange rng = Util.HVPS.isConsideredFullRange(voltage) ?
                Settings.UnitConfig.HVPSRange.FULL : Settings.UnitConfig.HVPSRange.LIMITED;
            return @SettingsSingleton.getInstance().UnitSettings.HVPSCurrentAndVoltageForRange(rng).Key + "mA";
        }
    }
}
