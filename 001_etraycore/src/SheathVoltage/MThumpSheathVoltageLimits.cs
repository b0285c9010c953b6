/*
 * Fixes the MThump sheath voltage range at 0.5 to 5.0, so the base default of 5.0 passes through
 * without capping.
 */
namespace etray_core.SheathVoltage
{
    public class MThumpSheathVoltageLimits : SheathVoltageLimits
    {
        public override double getMaxSheathVoltage()
        {
            return 5.0;
        }

        public override double getMinSheathVoltage()
        {
            return 0.5;
        }
    }
}
