/*
 * Sheath voltage limits for TDR units, with minimum and maximum both fixed at zero.
 */
namespace etray_core.SheathVoltage
{
    public class TDRSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 0.0d;
        }
        public override double getMinSheathVoltage()
        {
            return 0.0d;
        }

    }
}
