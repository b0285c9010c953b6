/*
 * Fixed sheath voltage limits with no settings involved: a minimum of 2.0 and a maximum of 4.0.
 */
using static etray_core.Util;

namespace etray_core.SheathVoltage
{
    public class ST5SheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 4.0;
        }

        public override double getMinSheathVoltage()
        {
            return 2.0;
        }
    }
}
