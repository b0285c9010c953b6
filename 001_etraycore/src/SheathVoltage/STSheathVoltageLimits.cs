/*
 * Fixed sheath voltage limits: a minimum of 2 and a maximum of 5.
 */
namespace etray_core.SheathVoltage
{
    public class STSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 5;
        }

        public override double getMinSheathVoltage()
        {
            return 2;
        }
    }
}
