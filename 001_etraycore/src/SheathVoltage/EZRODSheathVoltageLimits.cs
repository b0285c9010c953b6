/*
 * Fixes the sheath voltage limits for this variant at a minimum of 0 and a maximum of 5.
 */
namespace etray_core.SheathVoltage
{
    public class EZRODSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 5;
        }
        public override double getMinSheathVoltage()
        {
            return 0;
        }
    }
}
