/*
 * Reports the manual measurement voltage in kV as the fixed MIN_HVPS_VOLTAGE constant.
 */
namespace etray_core
{
    public class DefaultVoltageManualStrategy : MeasurementVoltageManualStrategy
    {
        public double getMeasurementVoltageManualKV()
        {
            return Const.MIN_HVPS_VOLTAGE;
        }
    }
}
