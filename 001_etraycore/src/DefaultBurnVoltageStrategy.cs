/*
 * Reports the minimum burn voltage in kV as the fixed MIN_HVPS_VOLTAGE constant.
 */
namespace etray_core
{
    public class DefaultBurnVoltageStrategy : BurnVoltageStrategy
    {
        public double getMinimumBurnVoltageKV()
        {
            return Const.MIN_HVPS_VOLTAGE;
        }
    }
}
