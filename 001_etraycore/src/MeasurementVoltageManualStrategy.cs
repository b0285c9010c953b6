/*
 * Supplies a manually set measurement voltage in kilovolts.
 */
namespace etray_core
{
    public interface MeasurementVoltageManualStrategy
    {
        double getMeasurementVoltageManualKV();
    }
}
