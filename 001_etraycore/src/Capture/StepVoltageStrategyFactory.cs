/*
 * Picks the step-voltage strategy for a unit. Only units with a cap-bypass position qualify, and
 * among them only the listed unit-type and voltage pairs get a capless strategy.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public class StepVoltageStrategyFactory
    {
        public static IStepVoltageStrategy createStepVoltageStrategy(bool hasCapBypassPosition, Const.UnitType unitType, short voltage)
        {
            if(hasCapBypassPosition)
            {
                if (unitType == Const.UnitType.UN_SmartThump && voltage == 30)
                {
                    return new CaplessSTStepVoltageStrategy();
                }
                else if (unitType == Const.UnitType.UN_SmartThump_V2 && voltage == 20)
                {
                    return new CaplessSTStepVoltageStrategy();
                }
                else if (unitType == Const.UnitType.UN_MThump && voltage == 5)
                {
                    return new CaplessMThumpStepVoltageStrategy();
                }
            }
            // Every other combination, including a matching type at another voltage, gets the null
            // strategy rather than a null reference.
            return new NullStepVoltageStrategy();
        }
    }
}
