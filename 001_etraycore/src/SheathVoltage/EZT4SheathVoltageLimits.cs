namespace etray_core.SheathVoltage
{
    /// <summary>
    /// Sheath voltage range for the 4 kV EZThump units is 2.0 to 4.0, so the inherited default
    /// is lowered to 4.0.
    /// </summary>
    public class EZT4SheathVoltageLimits : SheathVoltageLimits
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
