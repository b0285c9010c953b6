namespace etray_core
{
	public class ManualVoltageStrategyFactory
	{
		/// <summary>
		/// Only M-thump burn voltage screens get the limited transformer strategy; all else uses
		/// the default.
		/// </summary>
		public static MeasurementVoltageManualStrategy create(Const.UnitType unitType, ScreenKey screenKey)
		{
			switch(unitType)
			{
				case Const.UnitType.UN_MThump:
					switch (screenKey) {
						case ScreenKey.BurningSelectVoltageScreen:
						case ScreenKey.BurnARMSelectVoltageScreen:
							return new BurnTransformerVoltageManualStrategy(); // M-thump fire special case for "burn" related screens that have limited voltage manual control
						default:
							return new DefaultVoltageManualStrategy();
					}
				default:
					return new DefaultVoltageManualStrategy();
			}
		}
	}
}
