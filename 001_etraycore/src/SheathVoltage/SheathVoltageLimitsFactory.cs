/*
 * Picks the sheath voltage limits object for a unit type, stage setup and voltage capabilities.
 * The special-case checks run in order, and the first match returns. Anything left falls to the
 * switch on unit type, whose default gives UnknownSheathVoltageLimits, so a new object is always
 * returned.
 */
using etray_core.SheathVoltage;

namespace etray_core.SheathVoltage
{
    public class SheathVoltageLimitsFactory
    {
        public static SheathVoltageLimits create(Const.UnitType unitType, bool isDualStage, VoltageCapabilities voltageCapabilities)
        {
            // An EZThump V2 or V3 with Voltage 3 that is not dual stage matches none of the checks
            // before the switch and ends up with EZTSheathVoltageLimits.
            if (unitType == Const.UnitType.UN_EZThump_V2 && voltageCapabilities.Voltage == 3)
            {
                if (isDualStage)
                {
                    return new EZT3KVDSheathVoltageLimits();
                }
            }

            if (unitType == Const.UnitType.UN_EZThump_V3 && voltageCapabilities.Voltage == 3)
            {
                if (isDualStage)
                {
                    return new EZT3KVDSheathVoltageLimits();
                }
            }

            // Needs single stage and both ThumpVoltage 4 and HiVoltage 5; a SmartThump that misses
            // any of these gets STSheathVoltageLimits from the switch.
            if (unitType == Const.UnitType.UN_SmartThump && !isDualStage && voltageCapabilities.ThumpVoltage == 4 && voltageCapabilities.HiVoltage == 5)
            {
                return new ST5SheathVoltageLimits();
            }

            if (unitType == Const.UnitType.UN_EZThump && voltageCapabilities.Voltage == 4)
            {
                return new EZT4SheathVoltageLimits();
            }
            if (unitType == Const.UnitType.UN_EZThump_V2 && voltageCapabilities.Voltage == 4)
            {
                return new EZT4SheathVoltageLimits();
            }
            if (unitType == Const.UnitType.UN_EZThump_V3 && voltageCapabilities.Voltage == 4)
            {
                return new EZT4SheathVoltageLimits();
            }

            // MThump has no case in the switch, so an MThump that is not single stage with Voltage
            // 5 gets UnknownSheathVoltageLimits.
            if (unitType == Const.UnitType.UN_MThump && voltageCapabilities.Voltage == 5 && !isDualStage)
            {
                return new MThumpSheathVoltageLimits();
            }
            switch (unitType)
            {
                case Const.UnitType.UN_EZThump:
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_EZThump_V3:
                    return new EZTSheathVoltageLimits();
                case Const.UnitType.UN_SmartThump:
                case Const.UnitType.UN_SmartThump_V2:
                    return new STSheathVoltageLimits();
                case Const.UnitType.UN_EZRestore:
                    return new EZRODSheathVoltageLimits();
                case Const.UnitType.UN_TDR3050:
                case Const.UnitType.UN_TDR3060:
                    return new TDRSheathVoltageLimits();
                default:
                    return new UnknownSheathVoltageLimits();
            }
        }
    }
}
