/*
 * Chooses the MThump burn-current label strategy by comparing the metered current with the unit's
 * MaxCurrentOutputMilliamps setting.
 */
using static etray_core.Util;

namespace etray_core
{
    public class MThumpBurnCurrentLabelFactory
    {
        public static BurningCurrentLabelStrategy create(double meteredCurrent_mA)
        {
            // default to normal
            if (meteredCurrent_mA <= SettingsSingleton.getInstance().UnitSettings.MaxCurrentOutputMilliamps)
            {
                // A current exactly at the limit still counts as nominal; only values above the
                // limit get the high label.
                return new MThumpNominalBurnCurrentLabelStrategy(meteredCurrent_mA);
            }
            else
            {
                return new MThumpHighBurnCurrentLabelStrategy(meteredCurrent_mA);
            }
        }
    }
}
