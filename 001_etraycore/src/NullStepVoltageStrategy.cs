namespace etray_core
{
    /// <summary>
    /// For units that do not ramp in steps: the increment is zero, so the set voltage is the
    /// reference voltage itself.
    /// </summary>
    public class NullStepVoltageStrategy : IStepVoltageStrategy
    {
        public double getStepVoltageIncrementKV()
        {
            return 0.0;
        }
    }
}
