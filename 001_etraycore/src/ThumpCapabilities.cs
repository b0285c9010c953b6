/*
 * Gives the highest thump voltage allowed. Both methods read the unit maximum and a half computed
 * with Math.Round to one decimal; with a maximum of 25 the half is 12.5. Single-stage units always
 * get the full maximum. Dual-stage units get the half when the set voltage is at or below it, or
 * when full range is not requested.
 */
using System;

namespace etray_core
{
    public class ThumpCapabilities
    {

        public double getMaxThumpVoltageForSetVoltage(Double setVoltageKV)
        {
            Settings settings = SettingsSingleton.getInstance();
            double maxThumpVoltage = Util.Unit.MaxThumpVoltage;
            double halfMaxThumpVoltage = Math.Round(maxThumpVoltage / 2, 1);
            if (settings.UnitSettings.DualStage)
            {
                // A set voltage equal to the half still counts as the lower stage. With a maximum
                // of 25, a set voltage of 12.5 returns 12.5 and 12.6 returns 25.
                if (setVoltageKV <= halfMaxThumpVoltage)
                {
                    return halfMaxThumpVoltage;
                }
                return maxThumpVoltage;
            }
            return maxThumpVoltage;
        }

        public double getMaxThumpVoltageForHVPSMode(Boolean fullRange)
        {
            Settings settings = SettingsSingleton.getInstance();
            double maxThumpVoltage = Util.Unit.MaxThumpVoltage;
            double halfMaxThumpVoltage = Math.Round(maxThumpVoltage / 2, 1);
            if (settings.UnitSettings.DualStage)
            {
                // Here the caller chooses the stage directly instead of passing a set voltage.
                if (fullRange)
                {
                    return maxThumpVoltage;
                }
                return halfMaxThumpVoltage;
            }
            return maxThumpVoltage;
        }
    }
}
