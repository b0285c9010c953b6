/*
 * Supplies the manual measurement voltage in kV from the unit's MinBurnXfmrVoltageKV setting, read
 * on each call.
 */
namespace etray_core
{
    public class BurnTransformerVoltageManualStrategy : MeasurementVoltageManualStrategy
    {
        public double getMeasurementVoltageManualKV()
        {
            return SettingsSingleton.getInstance().UnitSettings.MinBurnXfmrVoltageKV;
        }
    }
}
