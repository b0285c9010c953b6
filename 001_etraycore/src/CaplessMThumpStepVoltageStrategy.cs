/*
 * Supplies a fixed step voltage increment of 0.2 kV.
 */
namespace etray_core
{
    public class CaplessMThumpStepVoltageStrategy : IStepVoltageStrategy
    {
        public double getStepVoltageIncrementKV()
        {
            return 0.2;
        }
    }
}
