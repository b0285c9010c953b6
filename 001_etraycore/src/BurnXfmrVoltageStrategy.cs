/*
 * Supplies the minimum burn voltage in kV straight from the unit settings' MinBurnXfmrVoltageKV.
 */
namespace etray_core
{
    public class BurnXfmrVoltageStrategy : BurnVoltageStrategy
    {
		public double getMinimumBurnVoltageKV()
		{
			return SettingsSingleton.getInstance().UnitSettings.MinBurnXfmrVoltageKV;
		}
    }
}
