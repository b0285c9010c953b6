/*
 * Both limits are 0.0, so the minimum and maximum are equal for this type.
 */
namespace etray_core.SheathVoltage
{
	public class UnknownSheathVoltageLimits : SheathVoltageLimits
	{
        public override double getMaxSheathVoltage()
        {
            return 0.0;
        }

        public override double getMinSheathVoltage()
        {
            return 0.0;
        }
	}
}
