/*
 * Fixed sheath voltage limits: the minimum is 2.0 and the maximum is 5.0, both returned as
 * constants.
 */
namespace etray_core.SheathVoltage
{
    public class EZTSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
             return 5.0;
        }

        public override double getMinSheathVoltage()
        {
            return 2.0;
        }
    }
}
