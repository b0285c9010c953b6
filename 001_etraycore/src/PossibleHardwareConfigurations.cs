/*
 * Answers, for each unit type and in some cases for each voltage choice, which configuration
 * options a unit has, which of them a user may change, and which values each may take. The
 * is...Needed, is...Editable and possible...Values methods form parallel tables over UnitType, and
 * many Editable methods first call their Needed partner, so an option that is not needed is never
 * editable. checkConfig uses the possible...Values lists to pull a UnitConfig's fields back onto
 * allowed values. It works in an order where later lists depend on fields corrected earlier.
 * dialogSteps walks the unit-settings screens one step at a time and stores settings through
 * SettingsSingleton when no further screen follows. A few answers also depend on the logged-in
 * user or on UnitDecoder queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using static etray_core.Const;
using static etray_core.Settings;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Holds only static methods and no fields, so every answer is computed on each call from its
    /// arguments, the SettingsSingleton instance or UnitDecoder. Each list result is a new object
    /// on each call, so a caller can change one without affecting later calls.
    /// </summary>
    public class PossibleHardwareConfigurations
    {

        /// <summary>
        /// True for UN_EZRestore, UN_EZThump, UN_EZThump_V2, UN_EZThump_V3 and UN_MThump, the same
        /// types for which possibleVoltageValues returns a list. Every other type, including both
        /// TDR types and both SmartThump types, gets false.
        /// </summary>
        public static bool isVoltageNeeded(UnitType unit)
        {            
            switch (unit)
            {   
                case UnitType.UN_EZRestore:
                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;                
                default:
                    return false;
            }
        }

        /**
            * This function tells the user whether the display size is adjustable or not.
            * 
            * @param displaySize
            *            The current display size
            * 
            * @return
            */
        public static bool isDisplayBacklightAdjustable(Size displaySize)
        {
            // Only an exact width of 800 turns adjustment off. The height is not read, so widths
            // of 800 give false whatever the height, while a width of 801 or 640 gives true.
            if (displaySize.Width == 800)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Three independent conditions are tried in turn, and the first match returns true. They
        /// are a UN_SmartThump whose ThVoltage is 25, any case where
        /// UnitDecoder.isSmartThump16_20V2() holds, or a single-stage UN_MThump at Voltage 5.
        /// </summary>
        public static bool isVRefStartupDelayRequired(UnitConfig uc)
        {
            // Through checkConfig, ThVoltage 25 arises only when HiVoltage is 30, since
            // possibleThVoltageValues maps 30 to the single value 25.
            if ((uc.UnitType == UnitType.UN_SmartThump) && (uc.ThVoltage == 25))
            {
                return true;
            }

            // This condition does not look at uc, so it can return true even when uc.UnitType is
            // not a SmartThump type.
            if (UnitDecoder.isSmartThump16_20V2())
            {
                return true;
            }

            // Example: a UN_MThump with Voltage 5 and DualStage false gives true, while the same
            // unit with DualStage true falls through to false.
            if ((uc.UnitType == UnitType.UN_MThump) && (uc.Voltage == 5) && (!uc.DualStage))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when any of UnitDecoder.isSmartThump16(), isSmartThump25() or
        /// isSmartThump16_20V2() holds. None of the three tests reads uc, so two different
        /// configurations get the same answer at the same moment.
        /// </summary>
        public static bool isMinBattLevelForHVPSNeeded(UnitConfig uc)
        {
            if (UnitDecoder.isSmartThump16() || UnitDecoder.isSmartThump25() || UnitDecoder.isSmartThump16_20V2())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only UN_EZRestore gives true, and isUpgradeNeeded below answers from the same one-entry
        /// table.
        /// </summary>
        public static bool isUpgrade(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:                                 
                    return true;

                default:                    
                    return false;
            }
        }
        /// <summary>
        /// True only for the two SmartThump types, which are also the only types with a
        /// possibleHiVoltageValues list.
        /// </summary>
        public static bool isHiVoltageNeeded(UnitType unit)
        {
            switch (unit)
            {   
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    return true;
                default:                   
                    return false;
            }
        }
        /// <summary>
        /// The TDR types are listed beside default, so they return false like UN_EZRestore and any
        /// unlisted type. The six thumping types return true.
        /// </summary>
        public static bool unitCanPinpoint(UnitType unit)
        {
            switch (unit)
            {   
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:  
                case UnitType.UN_MThump :
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                default:
                    return false;
            }
        }
        /// <summary>
        /// Only the three EZThump types let the user pick Voltage. UN_EZRestore and UN_MThump also
        /// need a voltage per isVoltageNeeded, but each has a one-value list in
        /// possibleVoltageValues, so there is nothing to choose.
        /// </summary>
        public static bool isVoltageEditable(UnitType unit)
        {   
            switch (unit)
            {                      
                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:                      
                case UnitType.UN_EZThump_V3:
                    return true;        
                default:
                    return false;
            }
        }
        /// <summary>
        /// Same set as isHiVoltageNeeded, so hi voltage is editable exactly where it is needed,
        /// even though UN_SmartThump_V2 has the single value 20 in possibleHiVoltageValues.
        /// </summary>
        public static bool isHiVoltageEditable(UnitType unit)
        {
            switch (unit)
            {             
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    return true;
                
                default:
                    return false;
            }
        }
        /// <summary>
        /// Five types qualify: the three EZThump types and both SmartThump types, with UN_MThump
        /// excluded. For the EZThump types possibleThVoltageValues returns null, so checkConfig
        /// leaves their ThVoltage as stored.
        /// </summary>
        public static bool isThVoltageEditable(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_EZThump_V3:                
                    return true;
                
                default:
                    return false;
            }            
        }

        /// <summary>
        /// The first entry of each list is what checkConfig writes when the current Voltage is not
        /// in the list, so a UN_EZThump with Voltage 5 becomes 3. Unlisted types get null, which
        /// checkConfig treats as leaving the field alone. The MThump list is built with Add rather
        /// than from an array, but its content is the same single value, 5.
        /// </summary>
        public static List<short> possibleVoltageValues(UnitType unit)
        {
            switch (unit)
            {              
                case UnitType.UN_EZRestore: 
                    return (new short[] { 12 }).ToList();

                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:   
                case UnitType.UN_EZThump_V3:
                    return (new short[] { 3, 4, 12 }).ToList();

                case UnitType.UN_MThump: 
                    List<short> MthumpVoltage = new List<short>();
                    MthumpVoltage.Add(5);
                    return MthumpVoltage;
                default:
                    return null;
            }            
        }
        /// <summary>
        /// Example: a UN_SmartThump at HiVoltage 25 is not in {5, 15, 16, 20, 30, 32}, so
        /// checkConfig resets it to 5. UN_SmartThump_V2 has only 20, so any other value becomes 20.
        /// </summary>
        public static List<short> possibleHiVoltageValues(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_SmartThump:
                    return (new short[] { 5, 15, 16, 20,30,32 }).ToList();
                case UnitType.UN_SmartThump_V2:
                    return (new short[] { 20 }).ToList();
                default:
                    return null;
            }
        }
        /// <summary>
        /// The allowed thump voltages depend on the hi voltage chosen first. For this reason
        /// checkConfig corrects HiVoltage before ThVoltage, and dialogSteps offers the hi voltage
        /// screen before the thumping voltage screen.
        /// </summary>
        public static List<short> possibleThVoltageValues(UnitType unit, short selectedHipotVoltage)
        {
            switch (unit)
            {                
                case UnitType.UN_SmartThump:

                    // For UN_SmartThump, 5 gives {4, 5}, 20 gives {16, 20} and 30 gives {25},
                    // while 15, 16 and 32 each give only themselves. A hi voltage outside these
                    // six returns null, leaving ThVoltage untouched in checkConfig. Only 5 and 20
                    // offer a real choice, which dialogSteps detects with Count > 1.
                    switch (selectedHipotVoltage)
                    {
                        case 5:
                            return (new short[] { 4, 5 }).ToList();
                        case 15:
                            return (new short[] { 15}).ToList();
                        case 16:
                            return (new short[] { 16 }).ToList();
                        case 20:
                            return (new short[] { 16, 20 }).ToList();
                        case 30:
                            return (new short[] { 25 }).ToList();
                        case 32:
                            return (new short[] { 32 }).ToList();
                        default:
                            return null;
                    }
                case UnitType.UN_SmartThump_V2:
                    // UN_SmartThump_V2 defines only hi voltage 20, mapped to 16, and any other hi
                    // voltage returns null.
                    switch (selectedHipotVoltage)
                    {                       
                        case 20:
                            return (new short[] { 16 }).ToList();
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }
        /// <summary>
        /// For the SmartThump types dual stage applies at every voltage except 32, and for the
        /// EZThump types only at 3. Example: a UN_EZThump with Voltage 12 gives false, so
        /// dialogSteps goes from the voltage screen straight to the cap overpressure screen.
        /// </summary>
        public static bool isDualStageNeeded(UnitType unit, short Voltage)
        {
            switch (unit)
            {
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    if (Voltage == 32)
                    {
                        return false;
                    }
                    return true;
                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    if (Voltage == 3)
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// The early return means an option that is not needed is never editable. After it, every
        /// listed type that can get past the gate returns true, so for every input this gives the
        /// same answer as isDualStageNeeded.
        /// </summary>
        public static bool isDualStageEditable(UnitType unit, short Voltage)
        {
            if (!isDualStageNeeded(unit, Voltage))
                return false;

            switch (unit)
            {
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:                    
                    if (Voltage == 32)
                    {
                        return false;
                    }
                    
                    return true;
                
                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return isDualStageNeeded(unit, Voltage);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Three gates apply in order. The caller's inhibit flag wins outright, then the
        /// configuration must be dual stage, and finally variants reported by
        /// UnitDecoder.isEZThumpV2_3KV_Dual, isEZThumpV3_3KV_Dual, isSmartThump25 or
        /// isSmartThump16_20V2 are excluded.
        /// </summary>
        public static bool isHipotBurningDualRangeEditable(UnitConfig config, bool isHipotBurnDualRangeInhibited)
        {
            if (isHipotBurnDualRangeInhibited)
            {
                return false;
            }

            if (config.DualStage)
            {
                // These decoder checks do not read config. A single-stage config never reaches
                // them, but every dual-stage config is tested against the same decoder answers.
                if (UnitDecoder.isEZThumpV2_3KV_Dual() || UnitDecoder.isEZThumpV3_3KV_Dual() || UnitDecoder.isSmartThump25() || UnitDecoder.isSmartThump16_20V2())
                {
                    return false;
                }
                
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// A flag set inside the switch carries the answer out. It is true for EZThump V2 and V3 at
        /// Voltage 3, for UN_SmartThump at Voltage 30 and for UN_MThump at Voltage 5. Plain
        /// UN_EZThump and UN_SmartThump_V2 always give false here, unlike isHVPSOvertempPossible,
        /// where UN_SmartThump_V2 depends on UnitDecoder.
        /// </summary>
        public static bool isOvertempDetectionAvailable(UnitConfig config)
        {
            bool isOvertempAvailable = false;

            switch (config.UnitType)
            {
                case UnitType.UN_EZThump_V2:
                    if (config.Voltage == 3)
                    {
                        isOvertempAvailable = true;
                    }
                    break;

                case UnitType.UN_EZThump_V3:
                    if (config.Voltage == 3)
                    {
                        isOvertempAvailable = true;
                    }
                    break;
                    
                case UnitType.UN_SmartThump:
                    // For UN_SmartThump this tests Voltage, not HiVoltage. possibleVoltageValues
                    // returns null for this type, so checkConfig never sets Voltage to 30 itself.
                    if (config.Voltage == 30)
                    {
                        isOvertempAvailable = true;
                    }
                    break;
                    
                case UnitType.UN_MThump:
                    if (config.Voltage == 5)
                    {
                        isOvertempAvailable = true;
                    }
                    break;
                    
                default:
                    isOvertempAvailable = false;
                    break;
            }

            return isOvertempAvailable;
        }

        /// <summary>
        /// Editability depends on who is logged in rather than on the unit. Only
        /// LoggedInUserType.TORTEDOR_SERVICE gets true, read from the shared SettingsSingleton
        /// instance at call time.
        /// </summary>
        public static bool isOvertempDetectionEditable()
        {
            if (global::etray_core.SettingsSingleton.getInstance().LoggedInUser == LoggedInUserType.TORTEDOR_SERVICE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first element is the fallback that checkConfig applies. A bool is always one of true
        /// and false, so a {true, false} list never forces a change, while a {false} list forces
        /// DualStage off.
        /// </summary>
        public static List<bool> possibleDualStageValues(UnitType unit, short hiVoltage, short thVoltage, short voltage)
        {
            switch (unit)
            {
               
                case UnitType.UN_SmartThump:
                    // Example: hi 5 with thump 4 gives {false}, but hi 5 with thump 5 gives {true,
                    // false}. Hi 32 gives {false}, in line with isDualStageNeeded returning false
                    // at 32.
                    if ((hiVoltage == 5) && (thVoltage == 4))
                    {
                        return (new[]  { false }).ToList();
                    }
                    else if (hiVoltage == 32)
                    {
                        return (new[] { false }).ToList();
                    }
                    else
                    {
                        return (new[] { true, false }).ToList();
                    }                
                   
                case UnitType.UN_SmartThump_V2:
                    // UN_SmartThump_V2 offers a choice only at hi 20 with thump 16, the one pair
                    // checkConfig can produce for it. Any other pair returns null and leaves
                    // DualStage as stored.
                    if ((hiVoltage == 20) && (thVoltage == 16))
                    {
                        return (new[] { true, false }).ToList();
                    }
                    else
                    {
                        return null;
                    }
                    
                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    // The EZThump types key on Voltage, not on HiVoltage or ThVoltage. At 3 the
                    // user chooses, while at 4 or 12 dual stage is forced off.
                    if (voltage == 3)
                    {
                        return (new[] { true, false }).ToList();
                    }
                    else
                    {
                        return (new[] { false }).ToList();
                    }
                // The TDR types return null, so checkConfig does not touch their DualStage. Every
                // unlisted type, such as UN_EZRestore or UN_MThump, falls to the default and is
                // forced to false.
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return null;
                default:

                    return (new[] { false }).ToList();
            }
        }

        /// <summary>
        /// True for every non-TDR type named in the switch, and false for both TDR types and any
        /// unlisted type.
        /// </summary>
        public static bool isCapacitorNeeded(UnitType unit)
        {
            switch (unit)
            {   
                case UnitType.UN_EZRestore:

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works like isOvertempDetectionAvailable, except that UN_SmartThump_V2 is answered by
        /// UnitDecoder.isSmartThump16_20V2() instead of always false.
        /// </summary>
        public static bool isHVPSOvertempPossible(UnitConfig uc)
        {
            switch (uc.UnitType)
            {             
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    if (uc.Voltage == 3)
                    {
                        return true;
                    }
                    else {
                        return false;
                    }

                case UnitType.UN_SmartThump:
                    if (uc.Voltage == 30)
                    {
                        return true;
                    }
                    else {
                        return false;
                    }

                case UnitType.UN_SmartThump_V2:
                    if (UnitDecoder.isSmartThump16_20V2())
                    {
                        return true;
                    }
                    else {
                        return false;
                    }

                case UnitType.UN_MThump:
                    if (uc.Voltage == 5)
                    {
                        return true;
                    }
                    else {
                        return false;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// After the isCapacitorNeeded gate, only UN_EZRestore returns true. This matches
        /// possibleCapacitorValues, which offers it 500 and 1100, while each other type gets a
        /// single value or null.
        /// </summary>
        public static bool isCapacitorEditable(UnitType unit)
        {
            if (!isCapacitorNeeded(unit))
            {
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;

                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return false;
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    return false;

                case UnitType.UN_MThump:
                    return false;
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same table as isUpgrade: only UN_EZRestore gives true.
        /// </summary>
        public static bool isUpgradeNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:                   
                    return true;                
                default:
                    return false;
            }
        }
        /// <summary>
        /// An EZRestore at capacitor 500 cannot change Upgrade, because possibleUpgradeValues then
        /// offers only true. At 1100, or any other value, the user may choose.
        /// </summary>
        public static bool isUpgradeEditable(UnitType unit, short capacitor)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    if (capacitor == 500)
                    {
                        return false;
                    }
                    return true;                
                default:
                    return false;
            }
        }

        /// <summary>
        /// The capacitor value depends on the type and, for some types, on a voltage chosen
        /// earlier, so checkConfig runs this after the voltage fields are corrected. Example: a
        /// UN_SmartThump at hi 15 gives {1150}.
        /// </summary>
        public static List<short> possibleCapacitorValues(UnitType unit,short voltage, short hiVoltage, short thVoltage)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return (new short[] { 500, 1100 }).ToList();

                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return (new short[] { 500 }).ToList();
               
                case UnitType.UN_SmartThump:

                    // Any unmatched hi voltage, including 16, 20 and 32, lands on 1500, so this
                    // branch never returns null.
                    switch (hiVoltage)
                    {
                        case 5:
                            return (new short[] { 1000 }).ToList();
                        case 15:
                            return (new short[] { 1150 }).ToList();
                        case 30:
                            return (new short[] { 1600 }).ToList();
                        default:
                            return (new short[] { 1500 }).ToList();
                    }                
                case UnitType.UN_SmartThump_V2:                       
                    // UN_SmartThump_V2 gets 1500 only at hi 20 and null otherwise. checkConfig has
                    // already moved its HiVoltage to 20 by this point, so from there it always
                    // gets {1500}.
                    switch (hiVoltage)
                    {
                        case 20:
                            List<short> thumpCapacitor = new List<short>();
                            thumpCapacitor.Add(1500);
                            return thumpCapacitor;
                        
                        default:
                            return null;
                    }                
                case UnitType.UN_MThump:
                    // UN_MThump keys on Voltage, which checkConfig has already forced to 5 through
                    // possibleVoltageValues, so from there it gets {1000}.
                    if (voltage == 5)
                    {
                        List<short> thumpCapacitor = new List<short>();
                        thumpCapacitor.Add(1000);
                        return thumpCapacitor;
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
            }  
        }
        /// <summary>
        /// At capacitor 500 only true is allowed. checkConfig corrects Capacitor before Upgrade, so
        /// this sees the final capacitor. Example: an EZRestore with capacitor 750 becomes 500, and
        /// then Upgrade false is not in {true}, so it becomes true.
        /// </summary>
        public static List<bool> possibleUpgradeValues(UnitType unit, short capacitor)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    if (capacitor == 500)
                    {
                        return (new[] { true }).ToList();
                    }
                    else
                    {
                        return (new[] { true, false }).ToList();
                    }                
                default:
                    return null;
            }   
        }

        /// <summary>
        /// Never returns null. The TDR types get five boards without MULTISHOT, UN_MThump and
        /// UN_EZThump_V3 get only MULTISHOT, and every other type, named or not, gets all six.
        /// </summary>
        public static List<CaptureBoardType> possibleCaptureBoardValues(UnitType unitType)
        {
            switch (unitType) 
            {
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return (new CaptureBoardType[] { CaptureBoardType.PB_R3, CaptureBoardType.PB_R3_Ext, CaptureBoardType.PB_R4_4P, CaptureBoardType.PB_R4_8P, CaptureBoardType.MP1 }).ToList();
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    List<CaptureBoardType> captureBoards = new List<CaptureBoardType>();
                    captureBoards.Add(CaptureBoardType.MULTISHOT);
                    return captureBoards;
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                default:
                    return new List<CaptureBoardType>( 
                        new CaptureBoardType[] { CaptureBoardType.PB_R3, CaptureBoardType.PB_R3_Ext, CaptureBoardType.PB_R4_4P, CaptureBoardType.PB_R4_8P, CaptureBoardType.MP1, CaptureBoardType.MULTISHOT });
            }
        }
        /// <summary>
        /// The extended-range choice is the same two values for every unit, so the method takes no
        /// argument.
        /// </summary>
        public static List<bool> possibleExtendedRangeValues()
        {
            return (new[] { true, false }).ToList();
        }

        /// <summary>
        /// Backfeed applies only to UN_EZRestore. The named false cases give the same answer as
        /// default.
        /// </summary>
        public static bool isBackfeedNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:                    
                    return true;                                    
                case UnitType.UN_EZThump:                    
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_EZThump_V3:
                    return false;
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }


        /// <summary>
        /// After the isBackfeedNeeded gate, only UN_EZRestore can reach a true branch.
        /// </summary>
        public static bool isBackfeedEditable(UnitType unit)
        {
            if (!isBackfeedNeeded(unit))
            {
                return false;
            }

            switch (unit)
            {                
                case UnitType.UN_EZRestore:
                    return true;
                
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_EZThump_V3:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// UN_EZRestore may pick either value. All other types get null, so checkConfig leaves
        /// their Backfeed field as stored.
        /// </summary>
        public static List<bool> possibleBackfeedValues(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_EZRestore:
                    return (new[] { true, false }).ToList();
                
                case UnitType.UN_EZThump:
                
                case UnitType.UN_SmartThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_EZThump_V3:
                
                    return null;
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// Hipot applies to every non-TDR type named here, but isHipotEditable lets only
        /// UN_EZRestore change it.
        /// </summary>
        public static bool isHipotNeeded(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_EZRestore:

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        public static bool isHipotEditable(UnitType unit)
        {
            if (!isHipotNeeded(unit)){
                return false;
            }

            switch (unit)
            {               
                case UnitType.UN_EZRestore:                
                    return true;
                
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return false;
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The thumping types get {true}, so checkConfig switches Hipot on for them if it was off.
        /// UN_EZRestore may choose, and the TDR and unlisted types get null and are left as they
        /// are.
        /// </summary>
        public static List<bool> possibleHipotValues(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return (new[] { true, false }).ToList();
                
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true }).ToList();

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return null;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same shape as possibleHipotValues. The thumping types are forced to Locate true,
        /// UN_EZRestore may choose, and the TDR and unlisted types get null.
        /// </summary>
        public static List<bool> possibleLocateValues(UnitType unit)
        {
            switch (unit)
            {

                case UnitType.UN_EZRestore:
                    return (new[] { true, false }).ToList();

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true }).ToList();

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return null;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Every named non-TDR type needs locate, but isLocateEditable lets only UN_EZRestore
        /// change it.
        /// </summary>
        public static bool isLocateNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// After the gate, UN_EZRestore is the only type that returns true.
        /// </summary>
        public static bool isLocateEditable(UnitType unit)
        {
            if (!isLocateNeeded(unit)){
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;                
                default:
                    return false;
            }
        }

        /// <summary>
        /// All nine named types need sectionalizing, including both TDR types, and
        /// isSectionalizingEditable returns true for the same nine.
        /// </summary>
        public static bool isSectionalizingNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;
                default:
                    return false;
            }
        }
        public static bool isSectionalizingEditable(UnitType unit)
        {
            if (!isSectionalizingNeeded(unit))
            {
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Allowed values depend on the logged-in user rather than on the unit. For every named
        /// type, a TORTEDOR_SERVICE user gets {0, 2} and any other user gets null. With null,
        /// checkConfig leaves Sectionalizing as stored, while with {0, 2} a stored 1 becomes 0.
        /// </summary>
        public static List<ushort> possibleSectionalizingValues(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                                        
                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:

                    Settings settings = SettingsSingleton.getInstance();
                    Settings.LoggedInUserType loggedInUser = settings.LoggedInUser;
                    bool sectConf = settings.UnitSettings.Sectionalizing > 0;

                    if (loggedInUser == LoggedInUserType.TORTEDOR_SERVICE)
                    {
                        ushort[] sectArr = { 0, 2 };
                        return sectArr.ToList();
                    }
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Thumping applies to the six thumping types; UN_EZRestore and the TDR types do not need
        /// it.
        /// </summary>
        public static bool isThumpingNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Editable exactly where needed, since every type that passes the gate returns true.
        /// </summary>
        public static bool isThumpingEditable(UnitType unit)
        {
            if (!isThumpingNeeded(unit))
            {
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The thumping types may choose on or off, and all other types get null.
        /// </summary>
        public static List<bool> possibleThumpingValues(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_EZRestore:
                    return null;

                case UnitType.UN_EZThump:
                
                case UnitType.UN_SmartThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();
               
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                default:
                    return null;
            }
        }
        /// <summary>
        /// Unlike thumping, burning also applies to both TDR types. Only UN_EZRestore and unlisted
        /// types are excluded.
        /// </summary>
        public static bool isBurningNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Every type that passes the isBurningNeeded gate returns true.
        /// </summary>
        public static bool isBurningEditable(UnitType unit)
        {
            if (!isBurningNeeded(unit))
            {
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every type that needs burning may choose on or off, while UN_EZRestore and unlisted
        /// types get null.
        /// </summary>
        public static List<bool> possibleBurningValues(UnitType unit)
        {
            switch (unit)
            {         
                case UnitType.UN_EZRestore:

                    return null;
                
                case UnitType.UN_EZThump:
                
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:                    
                    return (new[] { true, false }).ToList();

                default:
                     return null;
            }
        }
        /// <summary>
        /// The sheath test applies to every named non-TDR type, UN_EZRestore included.
        /// </summary>
        public static bool isSheathtestNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Every type that passes the gate returns true.
        /// </summary>
        public static bool isSheathtestEditable(UnitType unit)
        {
            if (!isSheathtestNeeded(unit)){
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Each named non-TDR type may choose, and the TDR and unlisted types get null.
        /// </summary>
        public static List<bool> possibleSheathtestValues(UnitType unit)
        {
            switch (unit)
            {
                
                case UnitType.UN_EZRestore:
                    return (new[] { true, false }).ToList();

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                default:
                    return null;
            }
        }

        /// <summary>
        /// ICE applies to the SmartThump types, UN_MThump and both TDR types, but not to
        /// UN_EZRestore or the EZThump types.
        /// </summary>
        public static bool isICENeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:              
                case UnitType.UN_EZThump_V3:
                    return false;

                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    return true;
                
                case UnitType.UN_MThump:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Editable exactly where needed, since every type past the gate returns true.
        /// </summary>
        public static bool isICEEditable(UnitType unit)
        {
            if (!isICENeeded(unit))
            {
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return false;
                case UnitType.UN_SmartThump:
                case UnitType.UN_SmartThump_V2:
                    return true;
                case UnitType.UN_MThump:
                    return true;
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The five types that need ICE may choose on or off, and the others get null.
        /// </summary>
        public static List<bool> possibleICEValues(UnitType unit)
        {
            switch (unit)
            {
                
                case UnitType.UN_EZRestore:
                    return null;
                
                case UnitType.UN_EZThump:                              
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return null;
                
                case UnitType.UN_SmartThump:
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                    return (new[] { true, false }).ToList();
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sheath fault applies to every named non-TDR type, UN_EZRestore included, yet
        /// isSheathfaultEditable excludes UN_EZRestore.
        /// </summary>
        public static bool isSheathfaultNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return true;

                case UnitType.UN_EZThump:                
                case UnitType.UN_SmartThump:
                    
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;
                
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// UN_EZRestore passes the gate but is grouped with the TDR types under false.
        /// </summary>
        public static bool isSheathfaultEditable(UnitType unit)
        {
            if (!isSheathfaultNeeded(unit)){
                return false;
            }

            switch (unit)
            {             
                case UnitType.UN_EZThump:                               
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;
                
                case UnitType.UN_EZRestore:    
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return false;
                default:
                    return false;
            }
        }


        /// <summary>
        /// UN_EZRestore is offered only false, which fits it being needed but not editable, so its
        /// only value is off.
        /// </summary>
        public static List<bool> possibleSheathfaultValues(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZThump:                
    
                case UnitType.UN_SmartThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();

                case UnitType.UN_EZRestore:                    
                    return (new[] {  false }).ToList();
                
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                default:
                    return null;
            }
        }

        /// <summary>
        /// TDR applies to the thumping types and both TDR types; only UN_EZRestore and unlisted
        /// types are excluded.
        /// </summary>
        public static bool isTDRNeeded(UnitType unit)
        {
            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:                                                                                        

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Editable exactly where needed, since every type past the gate returns true.
        /// </summary>
        public static bool isTDREditable(UnitType unit)
        {
            if (!isTDRNeeded(unit)){
                return false;
            }

            switch (unit)
            {
                case UnitType.UN_EZRestore:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:                                                

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return true;

                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Every type that needs TDR may choose, while UN_EZRestore falls to default and gets null.
        /// </summary>
        public static List<bool> possibleTDRValues(UnitType unit)
        {
            switch (unit)
            {
                
                case UnitType.UN_EZThump:                
                case UnitType.UN_SmartThump:                                    
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();
                
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                    return (new[] { true, false }).ToList();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Long discharge time applies to the EZThump and SmartThump types. UN_MThump is grouped
        /// with UN_EZRestore and the TDR types as not needed.
        /// </summary>
        public static bool isLongDischargeTimeNeeded(UnitType unit)
        {
            switch (unit)
            {                
                case UnitType.UN_EZRestore:
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                case UnitType.UN_MThump:
                    return false;

                case UnitType.UN_EZThump:
                case UnitType.UN_SmartThump:

                case UnitType.UN_EZThump_V2:
                case UnitType.UN_SmartThump_V2:
                    
                case UnitType.UN_EZThump_V3:
                    return true;

                default:
                    return false;
            }
        }
        /// <summary>
        /// Unlike most Editable methods, this one does not call its Needed partner. The EZThump
        /// types are editable at any voltage, UN_SmartThump only when voltage is 5, and
        /// UN_SmartThump_V2 is needed but not editable.
        /// </summary>
        public static bool isLongDischargeTimeEditable(UnitType unit, short voltage)
        {
            switch (unit)
            {                                
                case UnitType.UN_EZThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return true;
                
                case UnitType.UN_SmartThump:
                    // dialogSteps makes a similar test, HiVoltage == 5, before it shows the long
                    // discharge time screen for SmartThump types.
                    return ( voltage == 5 );
                
                case UnitType.UN_EZRestore:
                case UnitType.UN_TDR3050:
                case UnitType.UN_TDR3060:
                case UnitType.UN_SmartThump_V2:
                case UnitType.UN_MThump:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Never returns null, because every path without its own return ends in {false} after the
        /// switch. The EZThump types may choose, and UN_SmartThump may choose only at voltage 5.
        /// UN_SmartThump_V2 is forced to true, while UN_MThump and every unlisted type are forced
        /// to false.
        /// </summary>
        public static List<bool> possibleLongDischargeTimeValues(UnitType unit, short voltage)
        {
            switch (unit)
            {                
                case UnitType.UN_EZThump:
                
                case UnitType.UN_EZThump_V2:
                case UnitType.UN_EZThump_V3:
                    return (new[] { true, false }).ToList();
                
                case UnitType.UN_SmartThump:
                    if (voltage == 5)
                    {
                        return (new[] { true, false }).ToList();
                    }
                    
                    // A UN_SmartThump at any other voltage breaks out to the shared {false} below,
                    // so checkConfig switches its LongDischargeTime off.
                    break;
                case UnitType.UN_SmartThump_V2:
                    return (new[] { true }).ToList();
                
                case UnitType.UN_MThump:
                    List<bool> MthumpVoltage = new List<bool>();
                    MthumpVoltage.Add(false);
                    return MthumpVoltage;
                default:
                    break;
                    
            }
            return (new[] { false }).ToList();
        }

        /// <summary>
        /// Corrects fields one at a time, each against its possible...Values list, on the object
        /// obtained from uc.Clone, and returns that object. A field changes only when the list is
        /// non-null, non-empty and lacks the current value, and it is then set to the list's first
        /// element. Order matters: HiVoltage comes before ThVoltage, both before DualStage and
        /// Capacitor, and Capacitor before Upgrade, because each later list is computed from fields
        /// already corrected. Fields not handled below come back as they were.
        /// </summary>
        public static UnitConfig checkConfig(UnitConfig uc)
        {
            UnitConfig config = uc.Clone;

            // Each list method is called several times in a test. Each call builds a new list with
            // the same contents, so the test and the assignment see the same values. Example: a
            // UN_EZThump with Voltage 5 fails Contains on {3, 4, 12} and becomes 3.
            if (possibleVoltageValues(config.UnitType) != null && possibleVoltageValues(config.UnitType).Count > 0 && (!possibleVoltageValues(config.UnitType).Contains(config.Voltage)))
            {
                config.Voltage = possibleVoltageValues(config.UnitType)[0];
            }

            if (possibleHiVoltageValues(config.UnitType) != null && possibleHiVoltageValues(config.UnitType).Count > 0 && (!possibleHiVoltageValues(config.UnitType).Contains(config.HiVoltage)))
            {
                config.HiVoltage = possibleHiVoltageValues(config.UnitType)[0];
            }                                  

            // Uses the HiVoltage corrected just above. Example: a UN_SmartThump with HiVoltage 20
            // and ThVoltage 25 keeps 20, then 25 is not in {16, 20}, so ThVoltage becomes 16.
            if (possibleThVoltageValues(config.UnitType, config.HiVoltage) != null && possibleThVoltageValues(config.UnitType, config.HiVoltage).Count > 0 && (!possibleThVoltageValues(config.UnitType, config.HiVoltage).Contains(config.ThVoltage)))
            {
                config.ThVoltage = possibleThVoltageValues(config.UnitType, config.HiVoltage)[0];
            }

            // Continuing that example, hi 20 with thump 16 gives {true, false}, so DualStage keeps
            // its value, while hi 5 with thump 4 would force it to false.
            if (possibleDualStageValues(config.UnitType, config.HiVoltage, config.ThVoltage, config.Voltage) != null && possibleDualStageValues(config.UnitType, config.HiVoltage, config.ThVoltage, config.Voltage).Count > 0 && (!possibleDualStageValues(config.UnitType, config.HiVoltage, config.ThVoltage, config.Voltage).Contains(config.DualStage)))
            {
                config.DualStage = possibleDualStageValues(config.UnitType, config.HiVoltage, config.ThVoltage, config.Voltage)[0];
            }

            // Passes Voltage, not HiVoltage. Whatever was stored, this forces LongDischargeTime
            // true for UN_SmartThump_V2 and false for UN_MThump.
            if (possibleLongDischargeTimeValues(config.UnitType, config.Voltage) != null && possibleLongDischargeTimeValues(config.UnitType, config.Voltage).Count > 0 && (!possibleLongDischargeTimeValues(config.UnitType, config.Voltage).Contains(config.LongDischargeTime)))
            {
                config.LongDischargeTime = possibleLongDischargeTimeValues(config.UnitType, config.Voltage)[0];
            }                                                    

            // Continuing the example, a UN_SmartThump at hi 20 gets {1500}, so any other capacitor
            // becomes 1500.
            if (possibleCapacitorValues(config.UnitType, config.Voltage,config.HiVoltage,config.ThVoltage)!= null && possibleCapacitorValues(config.UnitType, config.Voltage, config.HiVoltage, config.ThVoltage).Count > 0 && (!possibleCapacitorValues(config.UnitType, config.Voltage, config.HiVoltage, config.ThVoltage).Contains(config.Capacitor)))
            {
                config.Capacitor = possibleCapacitorValues(config.UnitType, config.Voltage, config.HiVoltage, config.ThVoltage)[0];
            }
            
            // Reads the capacitor corrected just above, so an EZRestore whose capacitor became 500
            // has Upgrade forced to true.
            if (possibleUpgradeValues(config.UnitType,config.Capacitor) != null && possibleUpgradeValues(config.UnitType, config.Capacitor).Count > 0 && (!possibleUpgradeValues(config.UnitType, config.Capacitor).Contains(config.Upgrade)))
            {
                config.Upgrade = possibleUpgradeValues(config.UnitType, config.Capacitor)[0];
            }            
            
            // Only UN_EZRestore has a backfeed list, and it holds both bool values, so this step
            // never changes Backfeed.
            if (possibleBackfeedValues(config.UnitType) != null && possibleBackfeedValues(config.UnitType).Count > 0 && (!possibleBackfeedValues(config.UnitType).Contains(config.Backfeed)))
            {
                config.Backfeed = possibleBackfeedValues(config.UnitType)[0];
            }                        
            
            // The thumping types get {true}, so a false Hipot becomes true, while UN_EZRestore
            // keeps either value.
            if (possibleHipotValues(config.UnitType) != null && possibleHipotValues(config.UnitType).Count > 0 && (!possibleHipotValues(config.UnitType).Contains(config.Hipot)))
            {
                config.Hipot = possibleHipotValues(config.UnitType)[0];
            }                        

            if (possibleLocateValues(config.UnitType) != null && possibleLocateValues(config.UnitType).Count > 0 && (!possibleLocateValues(config.UnitType).Contains(config.Locate)))
            {
                config.Locate = possibleLocateValues(config.UnitType)[0];
            }
            
            // The list depends on the logged-in user, so the same config can come back with a
            // different Sectionalizing value for a service user than for anyone else.
            if (possibleSectionalizingValues(config.UnitType) != null && possibleSectionalizingValues(config.UnitType).Count > 0 && (!possibleSectionalizingValues(config.UnitType).Contains(config.Sectionalizing)))
            {
                config.Sectionalizing = possibleSectionalizingValues(config.UnitType)[0];
            }           
            
            return config;
        }


        /*
        * This function tells the dialog steps associated with a particular unit.
        */
        public static ScreenKey dialogSteps(UnitConfig srcUnit, UnitConfig destUnit, ScreenKey lastScreen)
        {
            // Given the screen just left, returns the next unit-settings screen for destUnit's
            // type, and calling it again with each result walks the whole sequence. Decisions read
            // destUnit's current fields, so the value chosen on the screen just left must already
            // be set. When no branch matches, the code falls through to the store at the bottom.
            // That happens after a type's last screen and for any type without a branch, such as
            // UN_MThump. The UN_EZRestore order is capacitor, upgrade, backfeed, capture board,
            // extended range, locate, sectionalizing, then hipot.
            if (destUnit.UnitType == UnitType.UN_EZRestore)
            {
                if (lastScreen == ScreenKey.UnitSettingsUnitChoiceScreen)
                {
                    return ScreenKey.UnitSettingsCapacitorScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCapacitorScreen)
                {
                    return ScreenKey.UnitSettingsUpgradeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsUpgradeScreen)
                {
                    return ScreenKey.UnitSettingsBackfeedScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsBackfeedScreen)
                {
                    return ScreenKey.UnitSettingsCaptureBoardScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCaptureBoardScreen)
                {
                    return ScreenKey.UnitSettingsExtendedRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsExtendedRangeScreen)
                {
                    return ScreenKey.UnitSettingsLocateScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsLocateScreen)
                {
                    return ScreenKey.UnitSettingsSectionalizingScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSectionalizingScreen)
                {
                    return ScreenKey.UnitSettingsHipotScreen;
                }
               
            }
            else if ((destUnit.UnitType == UnitType.UN_EZThump) || (destUnit.UnitType == UnitType.UN_EZThump_V2) || (destUnit.UnitType == UnitType.UN_EZThump_V3))
            {
                // For the EZThump types, the dual-stage screen appears only when isDualStageNeeded
                // holds for the chosen voltage, that is voltage 3. The hipot burning dual-range
                // screen follows only if DualStage was set to true.
                if (lastScreen == ScreenKey.UnitSettingsUnitChoiceScreen)
                {
                    return ScreenKey.UnitSettingsVoltageScreen;
                }                
                else if (lastScreen == ScreenKey.UnitSettingsVoltageScreen)
                    {
                    if (isDualStageNeeded(destUnit.UnitType, destUnit.Voltage))
                    {
                        return ScreenKey.UnitSettingsDualStageScreen;
                    }
                    else
                        {
                            return ScreenKey.UnitSettingsCapOverpressureScreen;
                    }
                }
                else if (lastScreen == ScreenKey.UnitSettingsDualStageScreen && destUnit.DualStage)
                {
                    // This test must come before the next one, which also matches the dual-stage
                    // screen, or the dual-range screen would be skipped. Example: voltage 3 with
                    // DualStage true goes voltage, dual stage, dual range, cap overpressure. With
                    // DualStage false it goes from dual stage straight to cap overpressure.
                    return ScreenKey.UnitSettingsHipotBurningDualRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsHipotBurningDualRangeScreen || lastScreen == ScreenKey.UnitSettingsDualStageScreen)
                {
                    return ScreenKey.UnitSettingsCapOverpressureScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCapOverpressureScreen)
                {
                    return ScreenKey.UnitSettingsCaptureBoardScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCaptureBoardScreen)
                {
                    return ScreenKey.UnitSettingsExtendedRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsExtendedRangeScreen)
                {
                    return ScreenKey.UnitSettingsSectionalizingScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSectionalizingScreen)
                {
                    return ScreenKey.UnitSettingsThumpingScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsThumpingScreen)
                {
                    return ScreenKey.UnitSettingsSheathtestScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSheathtestScreen)
                {
                    return ScreenKey.UnitSettingsSheathfaultScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSheathfaultScreen)
                {
                    return ScreenKey.UnitSettingsBrennenScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsBrennenScreen)
                {
                    return ScreenKey.UnitSettingsTDRScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsTDRScreen)
                {
                    // After the long discharge time screen no branch matches, so the next call
                    // ends in the store and return at the bottom.
                    return ScreenKey.UnitSettingsLongDischargeTimeScreen;
                }
            }
            else if ((destUnit.UnitType == UnitType.UN_SmartThump) || (destUnit.UnitType == UnitType.UN_SmartThump_V2))
            {
                // The thumping voltage screen is shown only when the chosen hi voltage offers more
                // than one thump voltage, which on UN_SmartThump means hi 5 ({4, 5}) or hi 20
                // ({16, 20}). Any other hi voltage, or a null list, goes directly to the
                // dual-stage screen.
                if (lastScreen == ScreenKey.UnitSettingsUnitChoiceScreen)
                {
                    return ScreenKey.UnitSettingsSTHipotVoltageScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSTHipotVoltageScreen)
                {
                    if ( ( possibleThVoltageValues( destUnit.UnitType, destUnit.HiVoltage ) != null ) && ( possibleThVoltageValues( destUnit.UnitType, destUnit.HiVoltage ).Count > 1))
                    {
                        return ScreenKey.UnitSettingsSTThumpingVoltageScreen;
                    }
                    else {
                        return ScreenKey.UnitSettingsDualStageScreen;
                    }
                }
                else if (lastScreen == ScreenKey.UnitSettingsSTThumpingVoltageScreen)
                {
                    // The dual-stage screen follows only when more than one dual-stage value is
                    // possible. Hi 5 with thump 4 gives {false}, so it goes straight to cap
                    // overpressure.
                    if ((possibleDualStageValues(destUnit.UnitType, destUnit.HiVoltage, destUnit.ThVoltage, destUnit.Voltage) != null) && (possibleDualStageValues(destUnit.UnitType, destUnit.HiVoltage, destUnit.ThVoltage, destUnit.Voltage).Count > 1))
                    {
                        return ScreenKey.UnitSettingsDualStageScreen;
                    }
                    else
                    {
                        return ScreenKey.UnitSettingsCapOverpressureScreen;
                    }
                }               
                else if (lastScreen == ScreenKey.UnitSettingsCapOverpressureScreen)
                {
                    // This order differs from the EZThump path. After cap overpressure come
                    // capture board, extended range, sectionalizing, ICE, the Brennen screen,
                    // sheath test, sheath fault and TDR.
                    return ScreenKey.UnitSettingsCaptureBoardScreen;
                }            
                else if (lastScreen == ScreenKey.UnitSettingsDualStageScreen && destUnit.DualStage)
                {
                    // Must stay ahead of the combined test below, which also matches the
                    // dual-stage screen.
                    return ScreenKey.UnitSettingsHipotBurningDualRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsHipotBurningDualRangeScreen || lastScreen == ScreenKey.UnitSettingsDualStageScreen)
                {
                    return ScreenKey.UnitSettingsCapOverpressureScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCaptureBoardScreen)
                {
                    return ScreenKey.UnitSettingsExtendedRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsExtendedRangeScreen)
                {
                    return ScreenKey.UnitSettingsSectionalizingScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSectionalizingScreen)
                {
                    return ScreenKey.UnitSettingsICEScreen;
                }                
                else if (lastScreen == ScreenKey.UnitSettingsICEScreen)
                {
                    return ScreenKey.UnitSettingsBrennenScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsBrennenScreen)
                {
                    return ScreenKey.UnitSettingsSheathtestScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSheathtestScreen)
                {
                    return ScreenKey.UnitSettingsSheathfaultScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSheathfaultScreen)
                {
                    return ScreenKey.UnitSettingsTDRScreen;
                }
                else if ((lastScreen == ScreenKey.UnitSettingsTDRScreen) && ( destUnit.HiVoltage == 5) )
                {
                    // Only hi voltage 5 continues to the long discharge time screen. With any
                    // other hi voltage the TDR screen is the last one, and the next call falls
                    // through to storing.
                    return ScreenKey.UnitSettingsLongDischargeTimeScreen;
                }
            }
            else if ((destUnit.UnitType == UnitType.UN_TDR3060) || (destUnit.UnitType == UnitType.UN_TDR3050))
            {                                      
                // TDR units see only capture board, extended range, TDR, sectionalizing and ICE,
                // in that order, with no voltage or dual-stage screens.
                if (lastScreen == ScreenKey.UnitSettingsUnitChoiceScreen)
                {
                    return ScreenKey.UnitSettingsCaptureBoardScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsCaptureBoardScreen)
                {
                    return ScreenKey.UnitSettingsExtendedRangeScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsExtendedRangeScreen)
                {
                    return ScreenKey.UnitSettingsTDRScreen;
                }                
                else if (lastScreen == ScreenKey.UnitSettingsTDRScreen)
                {
                    return ScreenKey.UnitSettingsSectionalizingScreen;
                }
                else if (lastScreen == ScreenKey.UnitSettingsSectionalizingScreen)
                {
                    return ScreenKey.UnitSettingsICEScreen;
                }
            }

            // Reached whenever no earlier return fired, so settings are stored before
            // UnitSettingsScreen is returned, once at the end of each walk. For a type without a
            // branch, this happens on the very first call.
            global::etray_core.SettingsSingleton.getInstance().store();

            return ScreenKey.UnitSettingsScreen;
        }

        /// <summary>
        /// UN_MThump is the only type that needs the burn ARM option.
        /// </summary>
        public static bool isBurnARMNeeded(UnitType unitType)
        {
            switch(unitType)
            {
                case UnitType.UN_MThump:
                    return true;
                default:
                        return false;
            }
        }

        /// <summary>
        /// UN_MThump may choose either value, and every other type gets null.
        /// </summary>
        public static List<bool> possibleBurnARMValues(UnitType unitType)
        {
            switch(unitType)
            {                
                case UnitType.UN_MThump:
                    List<bool> MthumpBurnARM = new List<bool>();
                    MthumpBurnARM.Add(true);
                    MthumpBurnARM.Add(false);
                    return MthumpBurnARM;
                default:
                    return null;

            }
        }

        /// <summary>
        /// After the isBurnARMNeeded gate only UN_MThump remains, and it returns true.
        /// </summary>
        public static bool isBurnARMEditable(UnitType unitType)
        {
            if(!isBurnARMNeeded(unitType))
            {
                return false;
            }

            switch(unitType)
            {
                case UnitType.UN_MThump:
                    return true;
                default:
                        return false;
            }
        }

    }
}
