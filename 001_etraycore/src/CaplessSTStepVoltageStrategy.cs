
/*
 * A step-voltage strategy that always returns a fixed increment of 1.0 kV.
 */
namespace etray_core
{
    public class CaplessSTStepVoltageStrategy : IStepVoltageStrategy
    {

        public double getStepVoltageIncrementKV(){
            return 1.0;
        }

    }
}
