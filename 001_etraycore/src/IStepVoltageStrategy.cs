/*
 * Supplies the step voltage increment in kilovolts.
 */
namespace etray_core
{
    public interface IStepVoltageStrategy
    {
        double getStepVoltageIncrementKV();
    }
}
