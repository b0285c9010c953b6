/*
 * Picks a capacitor-switch controller from the unit type and its high-voltage value. A few fixed
 * type and voltage pairs map to one of three controller classes, and each controller is built
 * around the given connector.
 */
using etray_core.gui.screen;

namespace etray_core
{
    public class CapSwitchControllerFactory
    {
        public static ICapSwitchController create(Const.UnitType unit, short hiVoltage, BackendConnector connector) {
            
            if ( (Const.UnitType.UN_SmartThump == unit && 30 == hiVoltage) || (Const.UnitType.UN_SmartThump_V2 == unit && 20 == hiVoltage) ) {
                return new STV2CapSwitchController(connector);
            }
            
            if (Const.UnitType.UN_MThump == unit && 5 == hiVoltage) {
                return new MThumpCapSwitchController(connector);
            }
            
            if ( (Const.UnitType.UN_EZThump_V2 == unit && 3 == hiVoltage) 
                || (Const.UnitType.UN_EZThump_V3 == unit && 3 == hiVoltage) 
                || (Const.UnitType.UN_SmartThump == unit && 16 == hiVoltage) ) {
                    return new DualStageCapSwitchController(connector);
            }
            
            // Any other pair, such as UN_MThump at 20, falls through to null, so callers must
            // check for null.
            return null;
        }
    }
}
