namespace etray_core
{
    /// <summary>
    /// The current monitor is scaled like the voltage monitor: IMon equal to URef means the
    /// maximum current output of the unit.
    /// </summary>
    public class DefaultHVPSCurrentStrategy : HVPSCurrentStrategy
    {
        /// <summary>
        /// Without a reference reading (URef zero or below) no current can be derived, so zero is
        /// returned instead of an infinite or NaN value.
        /// </summary>
        public double calculateMilliamps(double URef, double IMon, double maxCurrentOutput_mA)
        {
            if (URef <= 0)
            {
                return 0;
            }
            return maxCurrentOutput_mA * IMon / URef;
        }
    }
}
