/*
 * Maps a unit type, voltage and stage setting to a current strategy for the high-voltage supply,
 * falling back to the default strategy for every combination not matched below.
 */
namespace etray_core
{
    public class HVPSStrategyFactory
    {
        public static HVPSCurrentStrategy createCurrentStrategy(Const.UnitType unit, short voltage, short hiVoltage, bool isDualStage)
        {
            switch (unit)
            {
                // For either EZThump version, only voltage 3 with dual stage gets the special
                // strategy; any other combination, such as voltage 3 with a single stage, breaks
                // out to the default.
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_EZThump_V3:
                    if (voltage == 3)
                    {
                        if (isDualStage == true)
                        {
                            return new EZT3KVDCurrentStrategy();
                        }
                    }
                    break;
                case Const.UnitType.UN_MThump:
                    if ((voltage == 5) && (isDualStage == false))
                    {
                        return new MThump5CurrentStrategy();
                    }
                    else
                    {
                        return new DefaultHVPSCurrentStrategy();
                    }
            }
            return new DefaultHVPSCurrentStrategy();
        }
    }
}
