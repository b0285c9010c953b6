/*
 * Holds the unit's persistent configuration. General device, display, user and calibration values
 * live on Settings, and the hardware description lives in the nested UnitConfig, whose feature
 * getters consult PossibleHardwareConfigurations and whose current limits depend on unit type and
 * voltages. load() reads etray-settings.xml from the config path into a map keyed by ConfigKeys,
 * then checks each entry in a fixed order, falls back to defaults and stores the file again when a
 * one-time step ran. store() rewrites the same file, mostly from the process-wide instance, and
 * writes a pending UnitConfig set through ChangedUnitSettings in place of the active one, which
 * that pending one replaces once writing succeeds. Fonts, translator, OS and locate options are
 * built lazily on first access.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Threading;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;

using etray_core.SheathVoltage;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// Set values reach etray-settings.xml only when store() runs, directly or through NextTraceId
    /// or load()'s one-time steps; until then they live only in this object.
    /// </summary>
    public class Settings : ISettings
    {
        /// <summary>
        /// Hardware description of one unit. Most feature flags are stored exactly as set but read
        /// back as false, or 0, when PossibleHardwareConfigurations reports that the feature does
        /// not apply to UnitType, so changing UnitType can hide or reveal stored flags. Settings
        /// keeps the active instance in unitConfig and an optional pending one in
        /// changedUnitConfig.
        /// </summary>
        public class UnitConfig
        {
            /// <summary>
            /// Backing field of UnitType; the gated feature getters, the current limit and the
            /// switch queries all branch on it.
            /// </summary>
            private Const.UnitType type;
            /**
             * @Since Hipot Capable with 45kV
             * 
             * @Note
             * This value is the given Voltage 30V for the EZT, EZ3 and EZ4
             * and is not the safety Voltage.
             * 
             * The safety voltages for each device:
             *  EZT: 30/45V ( Switch, switch and without Switch )
             *  	- Voltage  = 30V
             * 
             *  EZ3: 24/30/45 
             *  	- Voltage = 30V 
             *  
             *  EZ4: 24/30/45 V Capable, External hipotdevice
             *  	- Voltage = 45V
             */
            private short voltage;
            /// <summary>
            /// Voltage read from the hipot element under unitconfig/voltage; for SmartThump types
            /// Voltage returns it and MaxCurrentOutputMilliamps picks the SmartThump limit from it.
            /// </summary>
            private short hiVoltage;
            /// <summary>
            /// Voltage read from the thumping element under unitconfig/voltage; it goes into
            /// getSheathVoltageLimits and HasSwitchSerialParallel, and load() uses it when Voltage
            /// reads 0.
            /// </summary>
            private short thVoltage;
            /// <summary>
            /// Switches the dual-stage branches: it turns off the high MThump current and drives
            /// HasSwitchSerialParallel and the sheath voltage limits.
            /// </summary>
            private bool dualstage;
            
            /// <summary>
            /// Unlike most flags here, load() sets this to true when the file has no entry.
            /// </summary>
            private bool hipotBurningDualRange;
            
            /// <summary>
            /// Seconds; load() keeps it within Const.VRefIgnoreSeconds_Min..Max and otherwise uses
            /// Const.VrefIgnoreSeconds_Default.
            /// </summary>
            private int vrefStartupIgnoreSec;
            
            /// <summary>
            /// load() sets this to false when the file has no entry.
            /// </summary>
            private bool overtempDetection;
            
            /// <summary>
            /// load() reads this to skip the one-time EZRestore delay time default on upgraded
            /// units.
            /// </summary>
            private bool upgrade;
            
            // Special for EZThump3 triggercap value
            private short capacitor;
            /// <summary>
            /// Integer divisor for the EZThump and SmartThump current limits in
            /// MaxCurrentOutputMilliamps; it starts at 1, which leaves those limits as written, and
            /// Clone does not copy it.
            /// </summary>
            private short scalingFactor = 1;
            // Special entry to set backfeed occurance on EZT Upgrade machines
            private bool backfeed;
            
            /// <summary>
            /// hipot through tdr back the gated feature properties below; load() sets them from
            /// unitconfig booleans, and their getters hide them for unit types that do not need the
            /// feature.
            /// </summary>
            private bool hipot;
            /// <summary>
            /// 0 means off and 2 (EnumSectionalizing.HIGH) on; load() maps the texts "true", "1"
            /// and "2" to 2 and every other text to 0.
            /// </summary>
            private ushort sectionalizing;
            /// <summary>
            /// Backing field of Burning, read and written under the element name brennen.
            /// </summary>
            private bool brennen;
            private bool ice;
            private bool thumping;
            private bool locate;
            private bool sheathtest;
            private bool sheathfault;
            private bool tdr;
            /// <summary>
            /// Stays PB_R3 when the file has no tdrboard entry; it selects the range object behind
            /// TdrRangeSize and MAX_TRACE_TIME_USEC and decides isExtendedModePossible.
            /// </summary>
            private Const.CaptureBoardType captureBoardType = Const.CaptureBoardType.PB_R3;
            /// <summary>
            /// Passed with the board type to RangeFactory; on a PC the constructor sets it false
            /// before any load().
            /// </summary>
            private bool extendedRange;
            /// <summary>
            /// Without a file entry load() sets it from the unit decoder, true for EZThump4 and
            /// SmartThump5, and then stores the file.
            /// </summary>
            private bool longDischargeTime;
            private bool capOverpressureSwitch;
            /// <summary>
            /// The setter keeps it rounded to one decimal; load() limits it to
            /// Const.BattLevelMinHVPSOff..BattLevelMaxHVPSOff with
            /// Const.BattThresholdDefaultHVPSOff as fallback.
            /// </summary>
            private double minBattLevelForHV;
            /// <summary>
            /// Backing field of BurnARM; load() sets false when the file has no burnarm entry.
            /// </summary>
            private bool burnArm;
            /// <summary>
            /// An absent filter element keeps the initializer value, except the low-pass cutoff,
            /// which load() sets to High explicitly; an unparsable element takes the fallback named
            /// in load().
            /// </summary>
            private FilterCutoffFrequency lowPassFilteringCutoffFrequency = FilterCutoffFrequency.High;
            private FilteringMethod lowPassFilteringMethod = FilteringMethod.Bidirectional;
            private CoefficientCalculationMethod lowPassFilteringCoefficientCalculation;
            private FilterCutoffFrequency highPassFilteringAttenuation;
            private CoefficientCalculationMethod highPassFilteringCoefficientCalculation = CoefficientCalculationMethod.Dynamic;
            /// <summary>
            /// Both K values start at Const.TDR_KVALUE_MAX, the upper end of the range load()
            /// accepts for them.
            /// </summary>
            private double lowPassFilteringKValue = Const.TDR_KVALUE_MAX;
            private double highPassFilteringKValue = Const.TDR_KVALUE_MAX;
            
            /// <summary>
            /// Reads false unless PossibleHardwareConfigurations.isBurnARMNeeded accepts the unit
            /// type; the setter stores the value regardless, so it shows again once UnitType
            /// changes to one that needs BurnARM.
            /// </summary>
            public bool BurnARM
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isBurnARMNeeded(UnitType))
                        return false;
                    return burnArm;
                }
                set 
                {
                    burnArm = value;
                }
            }
            
            /// <summary>
            /// Number of minutes that the BurnARM circuit must be idle, after leaving the BurnARM
            /// screen, before the BURN button can be activated.
            /// </summary>
            public int BurnARMCooldownMinutes { get; set; }
            
            /// <summary>
            /// Number of minutes that the BurnARM circuit may remain active while not on the BurnARM
            /// screen before the BurnARM Process is terminated by the Unit Software.
            /// </summary>
            public int BurnARMTimeoutMinutes { get; set; }
            
            /// <summary>
            /// Minimum KV level that the burn transformer is expected to supply
            /// </summary>
            public double MinBurnXfmrVoltageKV { get; set; }
            
            /// <summary>
            /// off time in minutes specified by user
            /// </summary>
            public int DutyCycleOffTimeMins { get; set; }
            
            /// <summary>
            /// on time in minutes as per duty cycle in minutes
            /// </summary>
            public int DutyCycleOnTimeMins { get; set; }
            
            /// <summary>
            /// FULL and LIMITED are aliases with the same values as Full and Low, so either
            /// spelling compares equal.
            /// </summary>
            public enum HVPSRange
            {
                Full = 0,
                Low = 1,

                FULL = Full,
                LIMITED = Low
            }

            /// <summary>
            /// Sectionalizing levels of the Sectionalizing value: 0 is off, 2 is the high level
            /// that load() sets for an enabled sectionalizing.
            /// </summary>
            public enum EnumSectionalizing
            {
                HIGH = 2
            }

            /// <summary>
            /// The current limit of the unit in mA, as a double for comparisons with measured
            /// currents.
            /// </summary>
            public double Current
            {
                // Widens the short limit to double; like MaxCurrentOutputMilliamps it throws for a
                // SmartThump whose hipot voltage matches no rule.
                get { return this.MaxCurrentOutputMilliamps; }
            }
            
            /// <summary>
            /// Only a single-stage MThump5, as UnitDecoder reports it, gets real values: Low yields
            /// key 500 and value 1, any other range key 70 and value 5. Every other unit gets the
            /// default pair with both parts 0, so (0, 0) marks a unit without range data.
            /// </summary>
            public KeyValuePair<short, short> HVPSCurrentAndVoltageForRange(HVPSRange hvpsRange)
            {
                // Right now, this only matters for and applies to the MPack
                if (Util.UnitDecoder.isMThump5_SingleStage())
                {
                    if (hvpsRange== HVPSRange.Low)
                    {
                        return new KeyValuePair<short, short>(500, 1);
                    }
                    else
                    {
                        return new KeyValuePair<short, short>(70, 5);
                    }
                }

                return new KeyValuePair<short, short>();
            }

            public bool CapOverpressureSwitch 
            { 
                get
                {
                    return this.capOverpressureSwitch;
                }
                
                set
                {
                    this.capOverpressureSwitch = value;
                }
            }
            
            /// <summary>
            /// Changing the type leaves stored flags untouched; the gated getters and the limit
            /// properties judge them against the new type on their next read.
            /// </summary>
            public Const.UnitType UnitType
            {
                get { return this.type; }
                set { this.type = value; }
            }
            
            public Const.CaptureBoardType CaptureBoardType
            {
                get { return captureBoardType; }
                set { captureBoardType = value; }
            }
            
            public bool ExtendedRange
            {
                get { return extendedRange; }
                set { extendedRange = value; }
            }
            
            public bool LongDischargeTime
            {
                get { return longDischargeTime; }
                set { longDischargeTime = value; }
            }
            
            /**
             * This method combines the both voltage properties togehter to a generic one.
             * Remark: For Developper: The use of this new method is at the moment for supporting the 
             *                         old writing of the Overridden-Const.UNIT_CONFIG used by 
             *                         a very old version of the worklap tool for development perpose 
             *                         only for EZT V3
             */
            public short Voltage
            {
                // For both SmartThump types the hipot voltage is returned and the voltage field is
                // ignored, so a value set here on such a unit only shows again if UnitType
                // changes.
                get 
                {
                    if (UnitType == Const.UnitType.UN_SmartThump || UnitType == Const.UnitType.UN_SmartThump_V2)
                        return HiVoltage;
                    return voltage;
                }
                set { voltage = value; }
            }

            public short HiVoltage
            {
                get { return hiVoltage; }
                set { this.hiVoltage = value; }
            }
            public short ThVoltage
            {
                get { return thVoltage; }
                set { this.thVoltage = value; }
            }
            public bool DualStage
            {
                get { return dualstage; }
                set { dualstage = value; }
            }
            
            public bool HipotBurningDualRange
            {
                get { return hipotBurningDualRange; }
                set { hipotBurningDualRange = value; }
            }
            
            public int VRefStartIgnoreSeconds
            {
                get { return this.vrefStartupIgnoreSec; }
                set { this.vrefStartupIgnoreSec = value; }
            }
            
            public bool OvertempDetection
            {
                get { return this.overtempDetection; }
                set { this.overtempDetection = value; }
            }

            // See TDR_ScreenMaintenance.XmlSchemaTypes.surgeRate for a more detailed description
            public double MinimumSurgeRate { get; set; }
            public double MaximumSurgeRate { get; set; }
            
            /// <summary>
            /// load() accepts 0..7000 and otherwise keeps the previous value.
            /// </summary>
            public short Capacitor
            {
                get { return capacitor; }
                set { capacitor = value; }
            }
            
            public bool Upgrade
            {
                get { return upgrade; }
                set { upgrade = value; }
            }

            /// <summary>
            /// Gated like BurnARM, through isBackfeedNeeded.
            /// </summary>
            public bool Backfeed
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isBackfeedNeeded(UnitType))
                        return false;
                    return backfeed;
                }
                set { backfeed = value; }
            }

            /// <summary>
            /// Gated by isHipotNeeded; this flag is stored under unitconfig/hipot while the hipot
            /// voltage lives under unitconfig/voltage/hipot, so the two load keys are
            /// unitconfig_hipot and unitconfig_voltage_hipot.
            /// </summary>
            public bool Hipot
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isHipotNeeded(UnitType))
                        return false;
                    return hipot;
                }
                set { hipot = value; }
            }

            public double MinBattLevelForHV
            {
                get
                {
                    return minBattLevelForHV;
                }
                set
                {
                    // Math.Round rounds midpoints to even: 11.76 becomes 11.8 and 11.25 becomes
                    // 11.2.
                    minBattLevelForHV = Math.Round(value, 1);
                }
            }
            /// <summary>
            /// Returns 0 rather than false when isSectionalizingNeeded rejects the type, in line
            /// with the 0 = off encoding.
            /// </summary>
            public ushort Sectionalizing
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isSectionalizingNeeded(UnitType))
                        return 0;
                    return sectionalizing;
                }
                set { sectionalizing = value; }
            }

            /// <summary>
            /// Hidden for types that isTDRNeeded rejects; TdrRangeSize and MAX_TRACE_TIME_USEC do
            /// not read this flag.
            /// </summary>
            public bool TDR
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isTDRNeeded(UnitType))
                        return false;
                    return tdr;
                }
                set { tdr = value; }
            }

            /// <summary>
            /// Gated by isSheathtestNeeded; load()'s one-time sheath step clears it for EZRestore.
            /// </summary>
            public bool Sheathtest
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isSheathtestNeeded(UnitType))
                        return false;
                    return sheathtest;
                }
                set { sheathtest = value; }
            }
            
            /// <summary>
            /// Gated by isSheathfaultNeeded; load() also forces it off for EZRestore whenever the
            /// file has the entry.
            /// </summary>
            public bool Sheathfault
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isSheathfaultNeeded(UnitType))
                        return false;
                    return sheathfault;
                }
                set { sheathfault = value; }
            }

            /// <summary>
            /// Gated by isBurningNeeded; the stored element name is brennen.
            /// </summary>
            public bool Burning
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isBurningNeeded(UnitType))
                        return false;
                    return brennen;
                }
                set { brennen = value; }
            }

            /// <summary>
            /// Gated by isICENeeded; the range properties take ICE mode from Memory, not from this
            /// flag.
            /// </summary>
            public bool ICE
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isICENeeded(UnitType))
                        return false;
                    return ice;
                }
                set { ice = value; }
            }

            /// <summary>
            /// Gated by isThumpingNeeded; load()'s one-time step sets it on for every type except
            /// EZRestore.
            /// </summary>
            public bool Thumping
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isThumpingNeeded(UnitType))
                        return false;
                    return thumping;
                }
                set { thumping = value; }
            }

            /// <summary>
            /// Gated by isLocateNeeded; load()'s one-time step sets it off for EZRestore and on for
            /// every other type.
            /// </summary>
            public bool Locate
            {
                get
                {
                    if (!PossibleHardwareConfigurations.isLocateNeeded(UnitType))
                        return false;
                    return locate;
                }
                set { locate = value; }
            }

            /// <summary>
            /// Looks up the current limit in mA from the unit type and its voltages; the EZThump
            /// and SmartThump values are divided by scalingFactor with integer division, which at 1
            /// leaves them as written.
            /// </summary>
            public short MaxCurrentOutputMilliamps
            {
                get
                {
                    // EZRestore, and any type without a case of its own, gets 5.
                    switch (UnitType)
                    {
                        case Const.UnitType.UN_EZRestore:
                            return 5;

                        case Const.UnitType.UN_EZThump:
                        case Const.UnitType.UN_EZThump_V2:
                        case Const.UnitType.UN_EZThump_V3: 
                            // The EZThump limits follow the Voltage of the process-wide
                            // UnitSettings, not of this instance: 3 gives 18, other values up to 4
                            // give 36, and anything above 4 gives 12.
                            if ( SettingsSingleton.getInstance().UnitSettings.Voltage == 3 )
                                return (short)(18 / this.scalingFactor);
                            else if ( SettingsSingleton.getInstance().UnitSettings.Voltage <= 4 )
                                return (short)(36 / this.scalingFactor);
                            else
                                return (short)(12 / this.scalingFactor);

                        // SmartThump_V2 has a single limit of 60 whatever its voltages.
                        case Const.UnitType.UN_SmartThump_V2: return (short)( 60 / scalingFactor);

                        case Const.UnitType.UN_SmartThump:
                            // SmartThump limits are chosen by hipot voltage: 4 or 5 give 70, 32
                            // gives 40, 15 gives 46, 16 gives 60 and 30 gives 40. Any other hipot
                            // voltage reaches the throw, so a new SmartThump voltage needs its own
                            // rule here before Current or this property is read.
                            if ( HiVoltage == 4 )
                            {
                                return (short)(70 / this.scalingFactor);
                            }
                            else if ( HiVoltage == 5 )
                            {
                                return (short)(70 / this.scalingFactor);
                            } else if ( HiVoltage == 32 )
                            {
                                return (short)( 40 /scalingFactor);
                            }
                            
                            int shwflags = HardwareControllerSingleton.getInstance().Flags;
                            if ( hiVoltage == 15 /** 15kV */) 
                            {
                                return (short)(46 / scalingFactor);
                            }
                            else if ( hiVoltage == 16 /** 16kV */)
                            {
                                return (short)(60 / scalingFactor);
                            }
                            else if ( hiVoltage == 30 /** 30Kv, verified */)
                            {
                                return (short)(40 / scalingFactor);
                            }
                            else if ( hiVoltage == 32 )
                            {
                                return (short)(30 / scalingFactor);
                            }
                            throw new System.Exception("No rule for smartthump matched!");

                        case Const.UnitType.UN_MThump:
                            
                            // Only a single-stage MThump at voltage 5 gets the high limit, 1000
                            // while IsBurn is set and 500 otherwise; dual-stage units and other
                            // voltages stay at 5.
                            if (Voltage == 5 && !DualStage)
                            {
                                if(IsBurn) //I need to be sure that i am in the Burn Screen
                                    return 1000;
                                return 500;
                            } 
                            return 5;                            

                        default: return 5;
                    }
                }
            }

            /// <summary>
            /// Read only by the MThump branch of MaxCurrentOutputMilliamps; Clone leaves it false
            /// in the copy.
            /// </summary>
            public bool IsBurn { get; set; }
            
            /// <summary>
            /// True only for the PB_R3_Ext, PB_R4_4P, PB_R4_8P and MP1 boards; it depends on
            /// CaptureBoardType alone, not on ExtendedRange.
            /// </summary>
            public bool isExtendedModePossible
            {
                get 
                {
                    switch(this.CaptureBoardType)
                    {
                        case Const.CaptureBoardType.PB_R3_Ext:                        
                        case Const.CaptureBoardType.PB_R4_4P:
                        case Const.CaptureBoardType.PB_R4_8P:
                        case Const.CaptureBoardType.MP1:
                            return true;
                        default:
                            return false;
                    }
                }
            }

           

            /// <summary>
            /// This method defines, if the scewswitch/minisvitch button hardware is mounted at the device
            /// In the case yes, there could be different settings of that, further sub questions 
            /// are made at the provider.
            /// </summary>
            public bool UserSelectVoltageForSectionalizingBySelf
            {
                // False only for EZRestore and the EZThump types while the process-wide settings
                // are in QuickStep mode; every other type, and those types in Expert mode, give
                // true.
                get
                {
                    switch (this.UnitType)
                    {
                        case Const.UnitType.UN_EZRestore:
                        case Const.UnitType.UN_EZThump:
                        case Const.UnitType.UN_EZThump_V2:
                        case Const.UnitType.UN_EZThump_V3:
                            if (SettingsSingleton.getInstance().CurrentUnitMode == Settings.UnitMode.QuickStep)
                                return false;
                            else
                                return true;
                    }
                    return true;
                }
            }
            
            /**
             * This method creates and returns the voltage limits for the sheath fault for 
             * every safety voltage and development voltage, which exists.
             */
            public SheathVoltageLimits getSheathVoltageLimits()
            {
                // Builds new capabilities and a new limits object on every call, so the
                // SheathVoltage getter, which calls this up to four times, recomputes them each
                // time.
                VoltageCapabilities vc = new VoltageCapabilities(Voltage, ThVoltage, HiVoltage);
                return SheathVoltageLimitsFactory.create(UnitType, DualStage, vc);
            }
            
            /// <summary>
            /// True for the EZThump and SmartThump types and for a single-stage MThump5 as
            /// UnitDecoder reports it; false for EZRestore, the TDR types and any type not listed.
            /// </summary>
            public bool HasSwitchArmDirect
            {
                get
                {
                    switch (UnitType)
                    {
                        case Const.UnitType.UN_EZRestore:
                            return false;   

                        case Const.UnitType.UN_EZThump:
                        case Const.UnitType.UN_EZThump_V2:
                        case Const.UnitType.UN_EZThump_V3:
                            return true;

                        case Const.UnitType.UN_SmartThump:
                        case Const.UnitType.UN_SmartThump_V2:
                            return true;

                        case Const.UnitType.UN_TDR3050:
                        case Const.UnitType.UN_TDR3060:
                            return false;

                        case Const.UnitType.UN_MThump:
                            if(Util.UnitDecoder.isMThump5_SingleStage())
                                return true;
                            return false;

                        default:
                            return false;
                    }
                }
            }
            
            /**
             * Minimum allowed value for surge rate  
             */
            public int MinSurgeRate
            {
                // Fixed at 2 for every unit type; MinimumSurgeRate, which load() reads from the
                // file, is a separate value.
                get
                {
                    return (int)(2);
                }
            }
            
            /**
             * Default value for surge rate
             */
            public int DefaultSurgeRate
            {
                // Equals MinSurgeRate, so the default surge rate is 2.
                get
                {
                    return MinSurgeRate;                    
                }
            }

            /**
             * Maximum allowed value for surge rate
             */
            public int MaxSurgeRate
            {
                // Fixed at 15; unlike MaximumSurgeRate it does not come from the file.
                get
                {
                    // We don't want to limit the upper surge rate for ez3 machines, ever
                    return 15;
                }
            }
            
            /// <summary>
            /// For EZThump types and SmartThump_V2 the answer equals DualStage; SmartThump also
            /// reports true when single-stage with hipot 5 and thumping 4; EZRestore, the TDR types
            /// and any type not listed report false.
            /// </summary>
            public bool HasSwitchSerialParallel
            {
                get
                {
                    switch (UnitType)
                    {
                        case Const.UnitType.UN_EZRestore:
                            return false;   

                        case Const.UnitType.UN_EZThump:
                        case Const.UnitType.UN_EZThump_V2:
                        case Const.UnitType.UN_EZThump_V3:
                            if (!DualStage)
                                return false;
                            else
                                return true;

                        case Const.UnitType.UN_SmartThump:
                            if (UnitType == Const.UnitType.UN_SmartThump && !DualStage
                                && hiVoltage == 5 && thVoltage == 4)
                                return true;
                            else if (!DualStage)
                                return false;
                            else
                                return true;

                        case Const.UnitType.UN_SmartThump_V2:
                            return DualStage;

                        case Const.UnitType.UN_TDR3050:
                        case Const.UnitType.UN_TDR3060:
                            return false;

                        default:
                            return false;
                    }
                }
            }
            
            /// <summary>
            /// Reads none of this instance's fields; the answer comes from the UnitDecoder checks
            /// alone, so a copy with another UnitType gives the same result.
            /// </summary>
            public bool HasCapBypassSwitch
            {
                get
                {
                    if (Util.UnitDecoder.isSmartThump25() || Util.UnitDecoder.isSmartThump16_20V2())
                        return true;
                    if(Util.UnitDecoder.isMThump5_SingleStage()) // Mpack 
                        return true;
                    return false;
                }
            }
            
            
            public FilterCutoffFrequency LowPassFilteringCutoffFrequency 
            {
                get
                {
                    return this.lowPassFilteringCutoffFrequency;
                }
                
                set
                {
                    this.lowPassFilteringCutoffFrequency = value;
                }
            }

            public FilteringMethod LowPassFilteringMethod
            {
                get
                {
                    return this.lowPassFilteringMethod;
                }
                
                set
                {
                    this.lowPassFilteringMethod = value;
                }
            }
            
            public CoefficientCalculationMethod LowPassFilteringCoefficientCalculation
            {
                get
                {
                    return this.lowPassFilteringCoefficientCalculation;
                }
                
                set
                {
                    this.lowPassFilteringCoefficientCalculation = value;
                }
            }
            
            public FilterCutoffFrequency HighPassFilteringAttenuation
            {
                get
                {
                    return this.highPassFilteringAttenuation;
                }
                
                set
                {
                    this.highPassFilteringAttenuation = value;
                }
            }

            public CoefficientCalculationMethod HighPassFilteringCoefficientCalculation
            {
                get
                {
                    return this.highPassFilteringCoefficientCalculation;
                }
                
                set
                {
                    this.highPassFilteringCoefficientCalculation = value;
                }
            }
            
            public double LowPassFilteringKValue
            {
                get
                {
                    return this.lowPassFilteringKValue;
                }
                
                set
                {
                    this.lowPassFilteringKValue = value;
                }
            }
            
            public double HighPassFilteringKValue
            {
                get
                {
                    return this.highPassFilteringKValue;
                }
                
                set
                {
                    this.highPassFilteringKValue = value;
                }
            }

            /// <summary>
            /// Builds a new config through the public getters, so gated flags the type cannot use
            /// are copied as false and, for SmartThump types, the voltage field receives HiVoltage;
            /// the filter values are copied field by field. IsBurn and scalingFactor are not copied
            /// and start at false and 1.
            /// </summary>
            public UnitConfig Clone
            {
                get
                {
                    return new UnitConfig()
                                    {
                                        UnitType = this.UnitType,
                                        Voltage = this.Voltage,
                                        HiVoltage = this.HiVoltage,
                                        ThVoltage = this.ThVoltage,
                                        DualStage = this.DualStage,
                                        Capacitor = this.Capacitor,
                                        Backfeed = this.Backfeed,
                                        Upgrade = this.Upgrade,
                                        Hipot = this.Hipot,
                                        Thumping = this.Thumping,
                                        Locate = this.Locate,
                                        Sectionalizing = this.Sectionalizing,
                                        ICE = this.ICE,
                                        Burning = this.Burning,
                                        Sheathfault = this.Sheathfault,
                                        Sheathtest = this.Sheathtest,
                                        CaptureBoardType = this.CaptureBoardType,
                                        ExtendedRange = this.ExtendedRange,
                                        TDR = this.TDR,
                                        LongDischargeTime = this.LongDischargeTime,
                                        CapOverpressureSwitch = this.CapOverpressureSwitch,
                                        HipotBurningDualRange = this.HipotBurningDualRange,
                                        MinBattLevelForHV = this.MinBattLevelForHV,
                                        OvertempDetection = this.OvertempDetection,
                                        lowPassFilteringCutoffFrequency = this.lowPassFilteringCutoffFrequency,
                                        lowPassFilteringMethod = this.lowPassFilteringMethod,
                                        lowPassFilteringCoefficientCalculation = this.lowPassFilteringCoefficientCalculation,
                                        highPassFilteringAttenuation = this.highPassFilteringAttenuation,
                                        highPassFilteringCoefficientCalculation = this.highPassFilteringCoefficientCalculation,
                                        lowPassFilteringKValue = this.lowPassFilteringKValue,
                                        highPassFilteringKValue = this.highPassFilteringKValue,
                                        VRefStartIgnoreSeconds = this.VRefStartIgnoreSeconds,
                                        MinimumSurgeRate = this.MinimumSurgeRate,
                                        MaximumSurgeRate = this.MaximumSurgeRate,
                                        BurnARMCooldownMinutes = this.BurnARMCooldownMinutes,
                                        BurnARMTimeoutMinutes = this.BurnARMTimeoutMinutes,
                                        MinBurnXfmrVoltageKV = this.MinBurnXfmrVoltageKV,
                                        DutyCycleOffTimeMins = this.DutyCycleOffTimeMins,
                                        DutyCycleOnTimeMins = this.DutyCycleOnTimeMins,

                                        BurnARM = this.BurnARM
                                    };
                }
            }
        }

        /// <summary>
        /// Character codes set in the constructor and written by store() as decimal numbers under
        /// the specialcharacters element.
        /// </summary>
        public class SpecialCharacterCode
        {
            public SpecialCharacterCode()
            {
                this.Ohm = 0x2126;  // 8486 dec
                this.Micro = 0xB5;  // 181 dec
            }

            public int Ohm { get; set; }
            public int Micro { get; set; }
        }

        /// <summary>
        /// Each name is the underscore-joined path of element names below the root, without the
        /// prefix, and load() matches that path case-insensitively: unitconfig/voltage/hipot
        /// becomes unitconfig_voltage_hipot. Renaming a member stops load() from reading files that
        /// use the old path.
        /// </summary>
        public enum ConfigKeys
        {
            /* BEGIN runtime values */
            burnARMCooldownCompleteTicks,
            /* END runtime values */
            multishotTDRMode,
            manualTDRRangeFeet,
            runmode,
            simulateBackend,
            display_width,
            display_height,
            measuringunit_length,
            measuringunit_rate,
            measuringunit_defaultrate,
            measuringunit_delaytime,
            backlightsettings_timeout,
            backlightsettings_contrast,
            shutdown_timeout,
            unitmode_LoggedInUser,
            unitmode_CurrentUnitMode,
            unitmode_DefaultUserMode,
            specialcharacters_ohm,
            specialcharacters_micro,
            locale,
            navigationEnabled,
            touchscreen,
            unitconfig_type,
            unitconfig_voltage,
            unitconfig_voltage_hipot,
            unitconfig_voltage_thumping,
            unitconfig_voltage_sheathvoltage,
            unitconfig_sheathvoltage,
            unitconfig_dualstage,
            unitconfig_capacitor,
            unitconfig_upgrade,
            unitconfig_backfeed,
            unitconfig_tdrboard,
            unitconfig_extendedRange,
            unitconfig_capOverpressureSwitch,
            unitconfig_minBattLevelForHVPS,
            unitconfig_hipot,
            unitconfig_hipotBurningDualRange,
            unitconfig_vrefStartupIgnoreSec,
            unitconfig_minBurnXfmrVoltageKV,
            unitconfig_burnARMTimeoutMinutes,
            unitconfig_burnARMCooldownMinutes,
            unitconfig_overtempDetection,
            unitconfig_sectionalizing,
            unitconfig_ice,
            unitconfig_thumping,
            unitconfig_locate,
            unitconfig_brennen,
            unitconfig_sheathtest,
            unitconfig_sheathfault,
            unitconfig_tdr,
            unitconfig_burnarm,
            unitconfig_lowpassfilteringcutofffrequency,
            unitconfig_highpassfilteringattenuation,
            unitconfig_lowpassfilteringmethod,
            unitconfig_lowpassfilteringcoefficientcalculation,
            unitconfig_highpassfilteringcoefficientcalculation,
            unitconfig_lowpassfilteringkvalue,
            unitconfig_highpassfilteringkvalue,
            unitconfig_offtimedutycyclemins,
            unitconfig_ontimedutycyclemins,
            unit_sn,
            cp,
            logoEnabled,
            locateoptions_traceview,
            tdrtrace_zeroPoint,
            tdrtrace_traceId,
            usersettings_measurementStartAutomatic,
            usersettings_measurementVoltageAutomatic,
            usersettings_jogdialReverse,
            usersettings_tdrusedonunit,
            usersettings_cablelistfile,
            usersettings_continuoustesting,
            hvcalibration_onekV,
            hvcalibration_maxkV,
            hvcalibration_fullVoltageMon,
            hvcalibration_meteringOffset,
            ADCcalibration_automatic,
            ADCcalibration_gain,
            ADCcalibration_offset,
            DoOnce_EzrStDefaultThumping,
            // Key: DoOnce_OvdResetSheathTest
            // Description: reset sheath test values from older versions, errors in Database
            DoOnce_OvdResetSheathTest,
            // Key: DoOnce_OvdResetLocate
            // Description: reset locate values from older versions, could be unknown
            DoOnce_OvdResetLocate,
            /// <summary>
            /// Marks that load() has applied the EZRestore delay time default once.
            /// </summary>
            DoOnce_OvdDefaultDelayTime,
            unitconfig_LongDischargeTime,
            unitconfig_minimumSurgeRate,
            unitconfig_maximumSurgeRate,
            faultDelaySamples
        }

        /// <summary>
        /// Static, so NextTraceId increments are serialized across every Settings instance, not
        /// only this one.
        /// </summary>
        private static readonly object nextTraceId_Lock = new object();
        /// <summary>
        /// store() writes every element in this namespace with PREFIX; load() ignores the namespace
        /// and strips the first six characters of each element name, the length of PREFIX plus the
        /// colon.
        /// </summary>
        private const string NAMESPACE = "http://etray.settings.example/settings/v1.0";
        private const string PREFIX = "etray";

        /// <summary>
        /// Written by store() as a long tick count and read back by load(), which uses 0 when the
        /// entry is absent or unparsable.
        /// </summary>
        public long BurnARMCooldownCompleteTicks { get; set; }
        /// <summary>
        /// Only values from Const.AvailableManualRangeListInFeet get in through ManualTDRRangeFeet.
        /// </summary>
        protected int _manualModeRangeFeet;

        /**
         * This method sets the manual mode Rangewidth, only if it is in the possible options.
         */
        public int ManualTDRRangeFeet
        {
            get
            {
                return _manualModeRangeFeet;
            }
            set
            {
                // A value outside the list is dropped without notice and the previous value stays;
                // load() checks only the list's minimum and maximum first, so a value between two
                // entries also leaves the field unchanged.
                if (Const.AvailableManualRangeListInFeet.Contains(value))
                {
                    _manualModeRangeFeet = value;
                }
            }
        }
        
        /**
         * When in Manual mode, all Access to each Screen and control is allowed.
         */
        public bool AllAccessEnabled
        {
            get
            {
                // Util.reinterpretTDRMode maps the unit mode to a TDRMode; only a Manual result
                // opens all access.
                if (TDRMode.Manual == Util.reinterpretTDRMode(this.CurrentUnitMode))
                    return true;
                return false;
            }
        }
        
        /**
         * This method is only valid for the multishot function of the URTDR.
         */
        public TDRMode MultishotTdrMode { get; set; }
        
        /// <summary>
        /// settingsChanged is raised at the end of every store(); the start and end events fire
        /// when ChangedUnitSettings goes from null to a value and back.
        /// </summary>
        public event EventHandler<EventArgs> settingsChanged;
        public event EventHandler<EventArgs> unitSettingsChangeStart;
        public event EventHandler<EventArgs> unitSettingsChangeEnd;
        
        /// <summary>
        /// Replaces the strategy built in the constructor; TracePath and MaxTraces use the new one
        /// on their next read.
        /// </summary>
        public void setTracePathStrategy(ITracePathStrategy tps)
        {
            _tracePathStrategy = tps;
        }

        /// <summary>
        /// Family for all five lazily built fonts.
        /// </summary>
        private static string FONT_FAMILY = "Arial Unicode MS";
        /// <summary>
        /// UNKNOWN until OS is first read, which then detects and caches the system.
        /// </summary>
        private OperatingSystem os = OperatingSystem.UNKNOWN;
        private PicoComType pct = PicoComType.UNKNOWN;
        private Size displaySize;
        /// <summary>
        /// Multiplies every font size; it starts at 1 by 1 and the DisplaySize setter resets it to
        /// 1 by 1, so the fonts use their base sizes.
        /// </summary>
        private SizeF graphicScale = new SizeF(1, 1);
        /// <summary>
        /// load() replaces this initial minimum with Const.FaultDelaySamples_Default when the entry
        /// is absent or out of range.
        /// </summary>
        private int faultDelaySamples = Const.FaultDelaySamples_Min;
        private bool touchscreen;
        private bool simulateBackend;
        private bool logCANMessages;
        /// <summary>
        /// Stays true unless the file holds a parsable navigationEnabled entry.
        /// </summary>
        private bool navigationEnabled = true;
        private bool logoEnabled;

        private RunMode _defaultRunMode;
        private MeasuringUnit measuringunit = MeasuringUnit.Feet;
        private RateFactor rateunit = RateFactor.V2;
        private DefaultMode defaultUserMode = DefaultMode.Last;
        /// <summary>
        /// Half the span between Const.V2_Min and Const.V2_Max, rounded; load() replaces it once a
        /// rate unit or a stored default rate is read, and sets NaN for time measurement.
        /// </summary>
        private double defaultRate = Math.Round((Const.V2_Max - Const.V2_Min) / 2);
        /// <summary>
        /// ADC calibration values; load() reads them as thousandths and store() writes them back
        /// multiplied by 1000 and truncated.
        /// </summary>
        private double adcoffset = 0;
        private double adcgain = 1;
        private bool adcautomatic = true;
        /// <summary>
        /// Both default file names also serve as the starting selection set in the constructor.
        /// </summary>
        private string defaultCableListFile = "DefaultCableList.xml";
        private string defaultInstructionFile = "None.xml";
        private Font bigFont;
        private Font defaultFont;
        private Font infoFont;
        private Font smallFont;
        private Font miniFont;

        // Default values
        private string locale = "en";
        /// <summary>
        /// The third entry of each selectable list is the default backlight and shutdown timeout.
        /// </summary>
        private int backlightTimeout = Const.SelectableBacklightTimeouts[2];
        private int shutdownAfterMinute = Const.SelectableShutdownTimeouts[2];
        /// <summary>
        /// Replaced when the file has a unit/sn element.
        /// </summary>
        private string serialNumber = "AAAAAAAAAA";
        /// <summary>
        /// 255 marks an unset delay time: the Delaytime getter then fetches
        /// Util.getDelayTimeDefault() and keeps it.
        /// </summary>
        private byte delaytime = (byte)255;

        /// <summary>
        /// Directory paths are set once by the constructor; on a device they end with a backslash,
        /// while on a PC configPath has no trailing separator, and load() and store() join it with
        /// Path.Combine.
        /// </summary>
        private string languagePath;
        private string configPath;
        private string instructionsPath;
        private string cableListPath;
        private string resourcePath;
        private string applicationPath;
        private string fontPath;
        private string firmwarePath;
        private string selectedInstructionFile;
        private string selectedCableListFile;

        /// <summary>
        /// Last trace id handed out; NextTraceId increments and persists it, and load() restores it
        /// from tdrtrace/traceId.
        /// </summary>
        protected int traceId;
        
        /*
         * In the case of STM we need to decide here which translator shall be used.
         */
        private LanguageTranslator translator;

        protected ITracePathStrategy _tracePathStrategy;
        
        /// <summary>
        /// Raw sheath voltage, 5 until loaded; the SheathVoltage getter clamps it to the unit's
        /// limits and writes the clamped value back here.
        /// </summary>
        protected double _sheathVoltage = 5d;
        private string customerPassword = Const.defaultCustomerPassword;
        /// <summary>
        /// Index into Const.SelectableBacklightContrast, kept inside its bounds by the setter.
        /// </summary>
        private int backlightContrast;
        /// <summary>
        /// store() writes it with WriteValue in XML number format, and load() accepts any double.
        /// </summary>
        private double zeroPoint;
        private bool continuousTest;

        /// <summary>
        /// Created on first read of LocateOptionConfig.
        /// </summary>
        private OptionAccessConfig loc = null;

        /// <summary>
        /// The active hardware configuration; after a successful write store() replaces this
        /// reference with the pending one, so code that kept the old reference goes on seeing the
        /// previous object.
        /// </summary>
        private UnitConfig unitConfig = new UnitConfig();
        /// <summary>
        /// Pending configuration; while it is set, store() writes it instead of unitConfig.
        /// </summary>
        private UnitConfig changedUnitConfig = null;

        private SpecialCharacterCode scc = new SpecialCharacterCode();

        /// <summary>
        /// Created last in the constructor, after all paths are set, and given this instance.
        /// </summary>
        private readonly SettingsSingleton _settingsSingleton;
        
        /// <summary>
        /// Chooses the directory layout for the platform, builds the trace path strategy, and on a
        /// PC sets development defaults before load() can override them.
        /// </summary>
        public Settings()
        {
            // Compares the platform name with "WinCE" to pick the device paths; every other
            // platform takes the PC branch.
            bool iswin = "WinCE".Equals(Environment.OSVersion.Platform.ToString());

            // The trace path strategy is built from the same platform decision, before any path
            // below is set.
            TracePathDirectory tpd = TracePathFactory.createTracePathDirectory(iswin);
            this._tracePathStrategy = new TracePathStrategy(tpd);

            /* BEGIN application config, runtime is relative to this path */
            if (iswin)
            {
                // uses absolute paths on windows ce device
                languagePath = @"\FFSDISK\Program Files\etray\Language\";
                // applicationPath and firmwarePath point at the smartdevice directory, while the
                // data paths share the etray directory.
                configPath = @"\FFSDISK\Program Files\etray\";
                resourcePath = @"\FFSDISK\Program Files\etray\Resources\";
                applicationPath = @"\FFSDISK\Program Files\etray_smartdevice\";
                fontPath = @"\FFSDISK\Program Files\etray\Font\";
                instructionsPath = @"\FFSDISK\Program Files\etray\Instructions\";
                cableListPath = @"\FFSDISK\Program Files\etray\CableLists\";
                firmwarePath = @"\FFSDISK\Program Files\etray_smartdevice\";
            }
            else
            {
                // uses relative paths on windows pc
                string path = null;
                // The directory of the assembly's CodeBase URI. If anything throws, the working
                // directory "." is used.
                try
                {
                    // normally this works:
                    path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

                    // system TestDriver generally doesn't work (b.c. it's statically built) so we handle the exception here:
                }
                catch (Exception)
                {
                    // With "." every PC path becomes relative to the working directory.
                    path = ".";
                }

                // The platform separator, as the image loader (the language flags) maps no backslashes.
                languagePath = Path.Combine(path, "Language") + Path.DirectorySeparatorChar;
                // configPath gets no trailing separator, unlike the other paths.
                configPath = path;
                resourcePath = Path.Combine(path, "Resources") + Path.DirectorySeparatorChar;
                // These paths are joined with a literal backslash rather than the platform
                // separator.
                applicationPath = path + @"\";
                fontPath = path + @"\";
                instructionsPath = path + @"\Instructions\";
                cableListPath = path + @"\CableLists\";
                firmwarePath = path + @"\";
                // PC only: calibration offsets start at 0 and extended range off; load() overrides
                // each of them, and the voltage flag below, when the file has a parsable entry.
                this.HvOffset1kV = 0;
                this.HvOffsetMaxkV = 0;
                this.unitConfig.ExtendedRange = false;

                // Force the enabling of "Set Meas. Voltage Automatically" for development mode by default.
                // (Ref to bug N11278 Sheath Fault test fails because of max voltage limitation).
                this.MeasurementVoltageAutomatic = true;
            }

            // The selected files start as the defaults until load() reads usersettings.
            selectedCableListFile = defaultCableListFile;
            selectedInstructionFile = defaultInstructionFile;
            /* END */

            this._settingsSingleton = new SettingsSingleton(this);
        }

        /// <summary>
        /// Detected once through Util.isWinCEDevice, separately from the platform test in the
        /// constructor, and cached.
        /// </summary>
        public OperatingSystem OS
        {
            get
            {
                if (this.os == OperatingSystem.UNKNOWN)
                {
                    this.os = Util.isWinCEDevice() ? OperatingSystem.WINCE : OperatingSystem.WIN;
                }

                return this.os;
            }
        }

        public PicoComType PicoComModuleType
        {
            get { return this.pct; }
            set { this.pct = value; }
        }

        public RunMode DefaultRunMode
        {
            get { return _defaultRunMode; }
            set { _defaultRunMode = value; }
        }
        
        /// <summary>
        /// Setting a size resets the scale to 1 by 1 and drops the small and default fonts so their
        /// next read rebuilds them; the big, info and mini fonts keep their objects.
        /// </summary>
        public Size DisplaySize
        {
            get { return this.displaySize; }
            set 
            { 
                this.displaySize = value;

                this.graphicScale.Width = (float)1;
                this.graphicScale.Height = (float)1;

                if (this.smallFont != null)
                {
                    // Disposing before dropping the reference releases the font's GDI handle at
                    // once.
                    this.smallFont.Dispose();
                    this.smallFont = null;
                }

                if (this.defaultFont != null)
                {
                    this.defaultFont.Dispose();
                    this.defaultFont = null;
                }
            }
        }

        /// <summary>
        /// Creates a fresh range object from board type, extended range and the ICE mode of Memory
        /// on each read, so the size follows changes to any of the three.
        /// </summary>
        public int TdrRangeSize
        {
            get
            {
                AbstractRange ar = RangeFactory.createRange(this.UnitSettings.CaptureBoardType, this.UnitSettings.ExtendedRange, Memory.getInstance().IsIceMode);
                return ar.SamplesPerTrace;
            }
        }

        /// <summary>
        /// Built the same way as TdrRangeSize, a new range object on every read.
        /// </summary>
        public double MAX_TRACE_TIME_USEC
        {
            get
            {
                AbstractRange ar = RangeFactory.createRange(this.UnitSettings.CaptureBoardType, this.UnitSettings.ExtendedRange, Memory.getInstance().IsIceMode);
                return ar.MAX_TRACE_TIME_USEC;
            }
        }

        public SizeF GraphicScale
        {
            get { return this.graphicScale; }
        }

        public string LanguagePath
        {
            get { return this.languagePath; }
        }

        public string InstructionsPath
        {
            get 
            {
                return this.instructionsPath;
            }
        }
        
        public string CableListPath
        {
            get
            {
                return this.cableListPath;
            }
        }

        public string SelectedInstructionFile
        {
            get
            {
                return this.selectedInstructionFile;
            }

            set
            {
                this.selectedInstructionFile = value;                
            }
        }

        public string SelectedCableListFile
        {
            get
            {
                return this.selectedCableListFile;
            }

            set
            {
                this.selectedCableListFile = value;                
            }
        }

        public string DefaultInstructionFile
        {
            get
            {
                return this.defaultInstructionFile;
            }
        }

        public string DefaultCableListFile
        {
            get
            {
                return this.defaultCableListFile;
            }
        }
        public string ApplicationPath
        {
            get { return this.applicationPath; }
        }

        public string FirmwarePath
        {
            get { return this.firmwarePath; }
        }

        public string FontPath
        {
            get { return this.fontPath; }
        }

        public string ConfigPath
        {
            get { return this.configPath;  }
        }

        public string ResourcePath
        {
            get { return this.resourcePath; }
        }

        /// <summary>
        /// Creates the active trace directory on every read if it is missing, asking the strategy
        /// for the path three times; callers get an existing directory unless creation throws.
        /// </summary>
        public string TracePath
        {
            get 
            {
                if (!Directory.Exists(_tracePathStrategy.getActiveTracePath()))
                    Directory.CreateDirectory(_tracePathStrategy.getActiveTracePath());            
                return _tracePathStrategy.getActiveTracePath(); 
            }
        }

        /// <summary>
        /// Goes through TracePath, so reading it can also create the trace directory.
        /// </summary>
        public int MaxTraces
        {
            get
            {
                TraceStorageStrategy tss = new TraceStorageStrategy(this.TracePath);
                return tss.getMaxTraces();
            }
        }

        /// <summary>
        /// Every read increments the id and writes the whole settings file through store() before
        /// returning, so an id is not handed out twice across restarts: with traceId at 41 the
        /// caller gets 42 and the file holds 42. Each read also raises settingsChanged.
        /// </summary>
        public int NextTraceId
        {
            get 
            {
                int newId;
                // The increment, the write and the read of the new id all happen under the lock,
                // so two threads cannot get the same id.
                lock (nextTraceId_Lock)
                {
                    this.traceId++;
                    this.store();
                    newId = this.traceId;
                }
                return newId;
            }
        }
        
        /// <summary>
        /// Every set builds a new LanguageTranslator, even for the same locale; load() goes through
        /// this setter when the file has a locale.
        /// </summary>
        public string Locale
        {
            get { return this.locale; }
            set 
            { 
                this.locale = value; 
                // Refresh Translator
                this.translator = new LanguageTranslator(this.locale);
            }
        }

        public int BacklightTimeout
        {
            get { return this.backlightTimeout; }
            set { this.backlightTimeout = value; }
        }

        /// <summary>
        /// Clamps to the valid indexes of Const.SelectableBacklightContrast: negative values become
        /// 0 and values past the last index become that index, so with 8 entries a 12 is stored as
        /// 7.
        /// </summary>
        public int BacklightContrast
        {
            get { return this.backlightContrast; }
            set 
            {
                if (value < 0)
                {
                    this.backlightContrast = 0;
                    return;
                }
                if (value > Const.SelectableBacklightContrast.Length - 1)
                {
                    this.backlightContrast = Const.SelectableBacklightContrast.Length - 1;
                    return;
                }                
                this.backlightContrast = value; 
            }
        }

        public Loglevel LogLevel
        {
            get;
            set;
        }

        public bool MeasurementStartAutomatic
        {
            get;
            set;
        }
        
        /// <summary>
        /// On a PC the constructor sets it true, and load() sets it true when the file has no
        /// entry.
        /// </summary>
        public bool MeasurementVoltageAutomatic
        {
            get;
            set;
        }

        public bool JogdialReverse
        {
            get;
            set;
        }

        public int HvOffset1kV
        {
            get;
            set;
        }

        /// <summary>
        /// Each DoOnce flag records that a one-time step in load() has run; load() sets the flag
        /// and stores the file, so the step runs again only on a load where the flag reads false or
        /// is absent.
        /// </summary>
        public bool DoOnce_OvdResetSheathTest
        {
            get;
            set;
        }

        public bool DoOnce_OvdDefaultDelayTime
        {
            get;
            set;
        }

        public bool DoOnce_OvdResetLocate
        {
            get;
            set;
        }

        public bool DoOnce_EzrStDefaultThumping
        {
            get;
            set;
        }

        public int HvOffsetMaxkV
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a double but persisted as whole thousandths: 1.2345 is written as 1234 and read
        /// back as 1.234.
        /// </summary>
        public double FullVoltageMon
        {
            get;
            set;
        }

        public double MeteringOffset
        {
            get;
            set;
        }

        public double ADCOffset
        {
            get { return 0; }
            set { this.adcoffset = value; }
        }

        public double ADCGain
        {
            get { return 1; }
            set { this.adcgain = value; }
        }

        public bool ADCAutomatic
        {
            get { return this.adcautomatic; }
            set { this.adcautomatic = value; }
        }

        public bool SimulateTDRTrace
        {
            get;
            set;
        }

        public int ShutdownAfterMinute
        {
            get { return this.shutdownAfterMinute; }
            set { this.shutdownAfterMinute = value; }
        }

        public bool TouchScreen
        {
            get { return this.touchscreen; }
            set { this.touchscreen = value; }
        }

        /// <summary>
        /// The setter takes any value; only load() enforces Const.FaultDelaySamples_Min..Max.
        /// </summary>
        public int FaultDelaySamples
        {
        	get { return this.faultDelaySamples; }
        	set { this.faultDelaySamples = value; }
        }

        public string SerialNumber
        {
            get { return this.serialNumber; }
            set { this.serialNumber = value; }
        }

        public double ZeroPoint
        {
            get { return this.zeroPoint; }
            set { this.zeroPoint = value; }
        }
        
        /// <summary>
        /// Get the default traveling wave rate from the settings.
        /// </summary>
        public double DefaultRate
        {
            get { return this.defaultRate; }
            set { this.defaultRate = value; }
        }

        /// <summary>
        /// load() sets the field directly after a byte cast, so 300 in the file becomes 44, and -1
        /// becomes 255, the unset marker that makes this getter fall back to the default.
        /// </summary>
        public byte Delaytime
        {
            get { 
                if (this.delaytime == 255) {
                    this.delaytime = Util.getDelayTimeDefault();
                }
                return this.delaytime; 
            }
            set { this.delaytime = value; }
        }

        /// <summary>
        /// Clamps against the limits of the active unit configuration and keeps the clamped value:
        /// if the limits were 1 to 3 and the field held 5, the getter stores and returns 3, and a
        /// later change to a unit with wider limits does not bring back 5.
        /// </summary>
        public double SheathVoltage
        {
            get 
            {
                /* The max value needs to be checked and 
                 * #if this value is less than the given
                 * in the settings then this given value will be set to the new value!
                 */
                if (this._sheathVoltage > this.UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage())
                    this._sheathVoltage = this.UnitSettings.getSheathVoltageLimits().getMaxSheathVoltage();
                if (this._sheathVoltage < this.UnitSettings.getSheathVoltageLimits().getMinSheathVoltage())
                    this._sheathVoltage = this.UnitSettings.getSheathVoltageLimits().getMinSheathVoltage();
                return this._sheathVoltage; 
            }
            // Stores the value unclamped; clamping waits for the next read.
            set 
            { 
                this._sheathVoltage = value;
            }
        }

        public bool ContinuousTest
        {
            get { return this.continuousTest; }
            set { this.continuousTest = value; }
        }

        public bool SimulateBackend
        {
            get { return this.simulateBackend; }
            set { this.simulateBackend = value; }
        }
        
        public bool LogCANMessages
        {
            get { return this.logCANMessages; }
            set { this.logCANMessages = value; }
        }

        public MeasuringUnit MeasuringUnitLength
        {
            get { return this.measuringunit; }
            set { this.measuringunit = value; }
        }
        
        public DefaultMode DefaultUserMode
        {
            get { return this.defaultUserMode; }
            set { this.defaultUserMode = value; }
        }

        public RateFactor RateUnit
        {
            get { return this.rateunit; }
            set { this.rateunit = value; }
        }
        
        public bool LogoEnabled
        {
            get { return this.logoEnabled; }
            set { this.logoEnabled = value; }
        }

        public bool NavigationEnabled
        {
            get { return this.navigationEnabled; }
            set { this.navigationEnabled = value; }
        }
        
        public LoggedInUserType LoggedInUser
        { 
            get;
            set;
        }
        
        public UnitMode CurrentUnitMode
        {
            get;
            set;
        }

        public string CustomerPassword
        {
        	get { return this.customerPassword; }
        	set { this.customerPassword = value; }
        }

        #region O D M
        /// <summary>
        /// Built on first read at 48 points bold times GraphicScale.Height and then cached; a
        /// caller that disposed it would leave a disposed font in the cache.
        /// </summary>
        public Font getBigFont
        {
            get
            {
                if (bigFont == null)
                {
                    bigFont = new Font(FONT_FAMILY, 48.0f * this.GraphicScale.Height, FontStyle.Bold);
                }
                return bigFont;
            }
        }

        /// <summary>
        /// Built on first read at 35 points bold; the DisplaySize setter disposes it so the next
        /// read rebuilds it.
        /// </summary>
        public Font getDefaultFont
        {
            get
            {
                if (defaultFont == null)
                {
                    defaultFont = new Font(FONT_FAMILY, 35.0f * this.GraphicScale.Height, FontStyle.Bold);
                }
                return defaultFont;
            }
        }

        /// <summary>
        /// Built on first read at 25 points bold and kept for the lifetime of this object.
        /// </summary>
        public Font getInfoFont
        {
            get 
            {
                if (infoFont == null)
                {
                    infoFont = new Font(FONT_FAMILY, 25.0f * this.GraphicScale.Height, FontStyle.Bold);
                }
                return infoFont;
            }
        }

        /// <summary>
        /// Built on first read at 18 points bold; the DisplaySize setter disposes it so the next
        /// read rebuilds it.
        /// </summary>
        public Font getSmallFont
        {
            get
            {
                if (smallFont == null)
                {
                    smallFont = new Font(FONT_FAMILY, 18.0f * this.GraphicScale.Height, FontStyle.Bold);
                }
                return smallFont;
            }
        }

        /// <summary>
        /// The only regular-weight font, built on first read at 14 points.
        /// </summary>
        public Font getMiniFont
        {
            get
            {
                if (miniFont == null)
                {
                    miniFont = new Font(FONT_FAMILY, 14.0f * this.GraphicScale.Height, FontStyle.Regular);
                }
                return miniFont;
            }
        }
        #endregion

        /// <summary>
        /// Chooses what load() applies: QuickStep and Expert force the unit mode and the user,
        /// while Last keeps both and caps the user at CUSTOMER; the upper-case names are aliases.
        /// </summary>
        public enum DefaultMode
        {
            QuickStep   = 0,
            Expert      = 1,
            Last        = 2,

            QUICK_MODE  = QuickStep,
            EXPERT_MODE = Expert,
            LAST        = Last
        }

        /*
         *  Which user management should be used?
         *  Allows seperation according usage and rights.
         */
        public enum LoggedInUserType
        {
            /// <summary>
            /// store() writes any value above CUSTOMER as CUSTOMER, so the file holds at most
            /// CUSTOMER whatever role was logged in.
            /// </summary>
            NONE = 0,
            CUSTOMER = 1,
            TORTEDOR_SALE = 2,
            TORTEDOR_SERVICE = 3,
            DEVELOPMENT = 4,

            /*
             *  Role names used by single features. Each is one of the levels above, so the
             *  ordering comparisons keep working: the operator has no login, the customer expert
             *  is the customer, retailer and quality assurance are the sales level, the
             *  laboratory and the developer are the development level.
             */
            OPERATOR = NONE,
            CUSTOMER_EXPERT = CUSTOMER,
            RETAILER = TORTEDOR_SALE,
            QualityAssurance = TORTEDOR_SALE,
            UT_LABORATORY = DEVELOPMENT,
            DEVELOPER = DEVELOPMENT
        }

        public enum Loglevel
        {
            ERROR   = 0,
            DEBUG   = 5,

            Debug   = DEBUG
        }
        
        /// <summary>
        /// MeasuringUnitFactor mirrors this numbering; Time makes load() set the default rate to
        /// NaN.
        /// </summary>
        public enum MeasuringUnit
        {
            Time    = 0,
            Feet    = 1,
            Meter   = 2
        }

        /// <summary>
        /// UNKNOWN is only the not-yet-detected state of the OS property, never what it returns.
        /// </summary>
        public enum OperatingSystem
        {
            UNKNOWN = 0,
            WINCE   = 1,
            WIN     = 2
        }

        /// <summary>
        /// UNKNOWN until PicoComModuleType is set; nothing here detects it.
        /// </summary>
        public enum PicoComType
        {
            UNKNOWN     = 0,
            PicoCom2    = 1,
            PicoCom3    = 2,
            PicoCom4    = 3,
            PicoCom5    = 4
        }

        public enum RateFactor
        {
            /// <summary>
            /// store() writes the name and load() parses it case-insensitively; VF and None share
            /// value 0 with V2, so whichever name ToString picks for 0 parses back to the same
            /// value.
            /// </summary>
            V2  = 0,
            NVP = 1,

            /// <summary>
            /// The velocity factor V/2 in length per microsecond, the same as V2; None is the rate
            /// unit when no NVP is chosen, which again is V2.
            /// </summary>
            VF   = V2,
            None = V2
        }

        /// <summary>
        /// The length unit seen as a factor on the rate: Auto is time, where no rate factor
        /// applies. The values match MeasuringUnit, so a MeasuringUnit can be cast to it.
        /// </summary>
        public enum MeasuringUnitFactor
        {
            Auto    = MeasuringUnit.Time,
            Feet    = MeasuringUnit.Feet,
            Meter   = MeasuringUnit.Meter
        }

        /// <summary>
        /// Rate units of RateFactor under the names the callers use.
        /// </summary>
        public static class RateUnits
        {
            public const RateFactor NVP = RateFactor.NVP;
        }

        /// <summary>
        /// User levels, as LoggedInUserType values, that single features compare with.
        /// </summary>
        public static class UserLevel
        {
            public const LoggedInUserType Customer = LoggedInUserType.CUSTOMER;
        }

        /// <summary>
        /// User roles, as LoggedInUserType values, that single features compare with.
        /// </summary>
        public static class UserRole
        {
            /// <summary>
            /// The inspection role: service users and above see internal values such as the gain
            /// index.
            /// </summary>
            public const LoggedInUserType TUV = LoggedInUserType.TORTEDOR_SERVICE;
        }

        /// <summary>
        /// load() accepts only 0 and 1 for runmode and falls back to Production; User is an alias
        /// of Production.
        /// </summary>
        public enum RunMode
        {
            Production = 0,
            Development = 1,

            /// <summary>
            /// The field user's mode, which is the production mode.
            /// </summary>
            User = Production
        }

        /// <summary>
        /// Provides specific values for the multishot test mode.
        /// </summary>
        public enum TDRMode
        {
            /// <summary>
            /// Guides the measurement automatically and sets all required values using well know calculations.
            /// </summary>
            Automatic = 0,

            /// <summary>
            /// Enables the full access to all settings as the temp range. (This is needed as an upcoming feature.)
            /// </summary>
            Manual = 1,

            Auto = Automatic
        }

        /// <summary>
        /// Used for CurrentUnitMode; QuickStep makes UserSelectVoltageForSectionalizingBySelf false
        /// for the EZ types.
        /// </summary>
        public enum UnitMode
        {
            QuickStep   = 0,
            Expert      = 1
        }

        /// <summary>
        /// This method loads the etray Settings from the external xml file.
        /// Any error which could occur will be written to the TraceMonitor.
        /// </summary>
        public void load()
        {
            // xml path for CF etray/etray-settings.xml

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            // With whitespace skipped by the reader, Text nodes carry only values.
            xmlReaderSettings.IgnoreWhitespace = true;

            XmlReader r = null;

            // Path of element names below the root, each without its first six characters; its
            // joined form is the ConfigKeys name.
            var keysStack = new List<string>();
            // The first non-empty element is the document root and is not pushed, so paths start
            // at its children.
            bool root = true;
            ConfigKeys ck;
            // Raw text per key; when a key appears twice, the later text wins.
            var configMap = new Dictionary<ConfigKeys, string>();

            try
            {
                // A missing or unreadable file throws here; the catch logs it and the code below
                // runs on an empty map, which applies defaults and, since every DoOnce flag then
                // reads false, stores a new file.
                r = XmlReader.Create(System.IO.Path.Combine(this.configPath, "etray-settings.xml"), xmlReaderSettings);

                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Empty elements are not pushed because the reader reports no
                            // EndElement for them, which keeps pushes and pops balanced.
                            if (!r.IsEmptyElement)
                            {
                                if (!root)
                                    keysStack.Add(r.Name.Remove(0, 6));
                                else
                                    root = false;
                            }
                            break;

                        case XmlNodeType.EndElement:
                            // The root's EndElement arrives with an empty stack, hence the count
                            // check.
                            if (keysStack.Count > 0)
                                keysStack.RemoveAt(keysStack.Count - 1);
                            break;
                            
                        case XmlNodeType.Text:
                            try
                            {
                                // Text inside unitconfig, voltage and hipot elements gives the
                                // path unitconfig_voltage_hipot, which parses case-insensitively
                                // to ConfigKeys.unitconfig_voltage_hipot.
                                ck = (ConfigKeys)Enum.Parse(typeof(ConfigKeys), String.Join("_", keysStack.ToArray()), true);
                                configMap[ck] = r.Value;                                
                            }
                            catch(Exception)
                            {
                                // An unknown path is logged and skipped, and reading goes on.
                                TraceMonitor.Write(String.Format("{0} not found,", String.Join("_", keysStack.ToArray())));
                            }
                            break;

                        // CDATA content is ignored, so values count only as plain text.
                        case XmlNodeType.CDATA: break;
                        case XmlNodeType.ProcessingInstruction: break;
                        case XmlNodeType.Comment: break;
                        case XmlNodeType.DocumentType: break;
                        case XmlNodeType.Whitespace: break;
                        case XmlNodeType.SignificantWhitespace: break;
                        case XmlNodeType.EntityReference: break;
                        case XmlNodeType.XmlDeclaration: break;
                    }
                }
            }
            catch (Exception e)
            {
                // A read error ends parsing early; entries gathered before the error are still
                // applied below.
                TraceMonitor.Write(e.StackTrace);
            }
            finally
            {
                try
                {
                    // r is null when Create threw; the resulting exception is swallowed here.
                    r.Close();
                }
                catch (Exception) { }
            }

            int intvalue;
            double dvalue;
            object value;
            bool truefalse;
            
            // BEGIN display
            int width, height;
            // The size is applied only when both dimensions are present and 0 or greater; setting
            // it also drops two cached fonts.
            if ( configMap.ContainsKey(ConfigKeys.display_height) &&
                configMap.ContainsKey(ConfigKeys.display_width) &&
                this.tryParse(configMap[ConfigKeys.display_height], out height, 0, int.MaxValue) &&
                this.tryParse(configMap[ConfigKeys.display_width], out width, 0, int.MaxValue) )
            {
                this.DisplaySize = new Size(width, height);
            }
            // END display

            if (configMap.ContainsKey(ConfigKeys.simulateBackend) && this.tryParse(configMap[ConfigKeys.simulateBackend], out truefalse))
                this.SimulateBackend = truefalse;

            // BEGIN run mode
            if (configMap.ContainsKey(ConfigKeys.runmode))
            {
                // Only 0 and 1 pass; any other text falls back to Production.
                if (this.tryParse(configMap[ConfigKeys.runmode], out intvalue, Convert.ToInt32(RunMode.Production), Convert.ToInt32(RunMode.Development)))
                {
                    this.DefaultRunMode = (RunMode)intvalue;
                }
                else
                {
                    this.DefaultRunMode = RunMode.Production;
                }
            }
            else
            {
                this.DefaultRunMode = RunMode.Production;
            }
            // END

            // BEGIN System cool time for electricity shut off
            long burnARMCooldownCompleteTicks = 0;
            // An unparsable tick count resets the cooldown to 0, as an absent one does.
            if (configMap.ContainsKey(ConfigKeys.burnARMCooldownCompleteTicks))
            {
                if (this.tryParse(configMap[ConfigKeys.burnARMCooldownCompleteTicks], out burnARMCooldownCompleteTicks))
                {
                    this.BurnARMCooldownCompleteTicks = burnARMCooldownCompleteTicks;
                }
                else
                {
                    this.BurnARMCooldownCompleteTicks = 0;
                }
            }
            else
            {
                this.BurnARMCooldownCompleteTicks = 0;
            }

            // END

            // BEGIN multishot TDR mode
            if (configMap.ContainsKey(ConfigKeys.multishotTDRMode))
            {
                // Only 0 and 1 pass; anything else, or no entry, means Automatic.
                if (this.tryParse(configMap[ConfigKeys.multishotTDRMode], out intvalue, Convert.ToInt32(TDRMode.Automatic), Convert.ToInt32(TDRMode.Manual)))
                {
                    this.MultishotTdrMode = (TDRMode)intvalue;
                }
                else
                {
                    this.MultishotTdrMode = TDRMode.Automatic;
                }
            }
            else
            {
                this.MultishotTdrMode = TDRMode.Automatic;
            }
            // END

            // BEGIN Manual TDR mode meter range
            int rangeFeet;
            if (configMap.ContainsKey(ConfigKeys.manualTDRRangeFeet))
            {
                rangeFeet=0;
                // The value has to lie between the list's minimum and maximum; the setter then
                // accepts it only if the list contains it.
                if (this.tryParse(configMap[ConfigKeys.manualTDRRangeFeet], out rangeFeet, Const.AvailableManualRangeListInFeet.Min(), Const.AvailableManualRangeListInFeet.Max()))
                {
                    this.ManualTDRRangeFeet = rangeFeet;
                }
                else
                {
                    // The default distance also goes through the setter, which accepts it only if
                    // the list contains it.
                    this.ManualTDRRangeFeet = Const.MANUAL_TDR_MODE_DEFAULT_DISPLAY_DISTANCE_IN_FEET;
                }
            }
            else
            {
                this.ManualTDRRangeFeet = Const.MANUAL_TDR_MODE_DEFAULT_DISPLAY_DISTANCE_IN_FEET;
            }
            // END Manual TDR mode meter range

            // BEGIN Measuring unit
            if (configMap.ContainsKey(ConfigKeys.measuringunit_length) && this.tryParse(configMap[ConfigKeys.measuringunit_length], typeof(MeasuringUnit), out value))
            {
                this.MeasuringUnitLength = (MeasuringUnit)value;
                // The NaN lasts only if no rate unit is parsed next; a parsed rate unit replaces
                // it with that unit's default.
                if ((MeasuringUnit)value == MeasuringUnit.Time)  //if time we put the NAN as default
                    defaultRate = double.NaN;
            }
            if (configMap.ContainsKey(ConfigKeys.measuringunit_rate) && this.tryParse(configMap[ConfigKeys.measuringunit_rate], typeof(RateFactor), out value))
            {
                this.RateUnit = (RateFactor)value;
                // Choosing a rate unit resets the default rate to that unit's default before any
                // stored default rate is looked at.
                switch ((RateFactor)value)
                {
                    case RateFactor.V2:
                        this.defaultRate = Const.V2_Default;
                        break;
                    case RateFactor.NVP:
                        this.defaultRate = Const.NVP_Default;
                        break;
                }
            }
            // A stored default rate is used only for length units and only within the range of the
            // chosen rate unit; with NVP, a value outside Const.NVP_Min..NVP_Max leaves
            // Const.NVP_Default in place.
            if (configMap.ContainsKey(ConfigKeys.measuringunit_defaultrate) && this.MeasuringUnitLength != MeasuringUnit.Time) // avoid to overwrite 
            {
                switch (this.RateUnit)
                {
                    case RateFactor.V2: if (this.tryParse(configMap[ConfigKeys.measuringunit_defaultrate], out dvalue, Const.V2_Min, Const.V2_Max)) { this.defaultRate = dvalue; } break;
                    case RateFactor.NVP: if (this.tryParse(configMap[ConfigKeys.measuringunit_defaultrate], out dvalue, Const.NVP_Min, Const.NVP_Max)) { this.defaultRate = dvalue; } break;
                }
            }
            // Any int passes and the byte cast wraps it, as described at Delaytime.
            if (configMap.ContainsKey(ConfigKeys.measuringunit_delaytime) && this.tryParse(configMap[ConfigKeys.measuringunit_delaytime], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                this.delaytime = (byte)intvalue;
            }
            // END Measuring unit

            // BEGIN Backlight settings
            if (configMap.ContainsKey(ConfigKeys.backlightsettings_contrast) && this.tryParse(configMap[ConfigKeys.backlightsettings_contrast], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // The full int range is accepted because the setter clamps to the contrast list.
                this.BacklightContrast = intvalue;
            }
            // The timeout is taken as stored, without a check against the selectable list.
            if (configMap.ContainsKey(ConfigKeys.backlightsettings_timeout) && this.tryParse(configMap[ConfigKeys.backlightsettings_timeout], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                this.BacklightTimeout = intvalue;
            }
            // END Backlight settings

            // BEGIN Shutdown
            if (configMap.ContainsKey(ConfigKeys.shutdown_timeout) && this.tryParse(configMap[ConfigKeys.shutdown_timeout], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // The shutdown minutes are taken as stored, without a check against
                // Const.SelectableShutdownTimeouts.
                this.ShutdownAfterMinute = intvalue;
            }
            // END shutdown

            // BEGIN unit mode    
            
            if (configMap.ContainsKey(ConfigKeys.unitmode_LoggedInUser) && this.tryParse(configMap[ConfigKeys.unitmode_LoggedInUser], typeof(LoggedInUserType), out value))
            {
                // Enum parsing also accepts numeric text, so "4" yields DEVELOPMENT; the default
                // user mode handled next can still replace it.
                this.LoggedInUser = (LoggedInUserType)value;
            }
            if (configMap.ContainsKey(ConfigKeys.unitmode_CurrentUnitMode) && this.tryParse(configMap[ConfigKeys.unitmode_CurrentUnitMode], typeof(UnitMode), out value))
            {
                this.CurrentUnitMode = (UnitMode)value;
            }
            if (configMap.ContainsKey(ConfigKeys.unitmode_DefaultUserMode) && this.tryParse(configMap[ConfigKeys.unitmode_DefaultUserMode], typeof(DefaultMode), out value))
            {
                this.DefaultUserMode = (DefaultMode)value;
                // A fixed default user mode overrides the loaded unit mode and user: QuickStep
                // logs out to NONE, Expert logs in as CUSTOMER.
                if (this.DefaultUserMode == DefaultMode.QuickStep)
                {
                    this.CurrentUnitMode = UnitMode.QuickStep;
                    this.LoggedInUser = LoggedInUserType.NONE;
                }
                else if (this.DefaultUserMode == DefaultMode.Expert)
                {
                    this.CurrentUnitMode = UnitMode.Expert;
                    this.LoggedInUser = LoggedInUserType.CUSTOMER;
                }
                else if (this.DefaultUserMode == DefaultMode.Last)
                {
                    // Last keeps the loaded mode but caps the user, so a service or development
                    // login in the file comes back as CUSTOMER.
                    if(this.LoggedInUser > LoggedInUserType.CUSTOMER)
                        this.LoggedInUser = LoggedInUserType.CUSTOMER;
                }

            }

            // BEGIN Locale for language file
            if (configMap.ContainsKey(ConfigKeys.locale))
            {
                // Goes through the Locale setter, which builds a translator for the new locale.
                this.Locale = configMap[ConfigKeys.locale];
            }
            // END Locale

            // BEGIN Navigation
            if (configMap.ContainsKey(ConfigKeys.navigationEnabled) && this.tryParse(configMap[ConfigKeys.navigationEnabled], out truefalse))
            {
                this.NavigationEnabled = truefalse;
            }
            // END Navigation

            // BEGIN Touchscreen
            if (configMap.ContainsKey(ConfigKeys.touchscreen) && this.tryParse(configMap[ConfigKeys.touchscreen], out truefalse))
            {
                this.TouchScreen = truefalse;
            }
            // END Touchscreen

            // Fault Delay Time
            if (configMap.ContainsKey(ConfigKeys.faultDelaySamples))
            {
            	// Out-of-range and absent values use Const.FaultDelaySamples_Default, not the
            	// field's initial minimum.
            	if (tryParse(configMap[ConfigKeys.faultDelaySamples], out intvalue, Const.FaultDelaySamples_Min, Const.FaultDelaySamples_Max)) {
            		this.faultDelaySamples = intvalue;
            	} else {
            		this.faultDelaySamples = Const.FaultDelaySamples_Default;
            	}
            } else {
            	this.faultDelaySamples = Const.FaultDelaySamples_Default;
            }

            // BEGIN Unit-Configuration
            if (configMap.ContainsKey(ConfigKeys.unitconfig_type) && this.tryParse(configMap[ConfigKeys.unitconfig_type], typeof(Const.UnitType), out value))
            {
                // The unit type and voltages are read before the sheath voltage below, whose
                // getter clamps against limits that depend on them.
                this.unitConfig.UnitType = (Const.UnitType)value;
            }
            // Voltages are accepted from 0 to 120; anything else keeps the previous value.
            if (configMap.ContainsKey(ConfigKeys.unitconfig_voltage) && this.tryParse(configMap[ConfigKeys.unitconfig_voltage], out intvalue, 0, 120)) // Max: Only 120kV for HUT400
            {
                this.unitConfig.Voltage = (short)intvalue;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_voltage_hipot) && this.tryParse(configMap[ConfigKeys.unitconfig_voltage_hipot], out intvalue, 0, 120)) // Max: Only 120kV for HUT400
            {
                this.unitConfig.HiVoltage = (short)intvalue;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_voltage_thumping) && this.tryParse(configMap[ConfigKeys.unitconfig_voltage_thumping], out intvalue, 0, 120)) // Max: Only 120kV for HUT400
            {
                this.unitConfig.ThVoltage = (short)intvalue;
            }

            // fix hipot/thumping null voltages
            if ( this.unitConfig.Voltage == 0 )
            {
                // Voltage reads 0 when no plain voltage was parsed, or for SmartThump types when
                // the hipot voltage is 0; it then takes the larger of thumping and hipot voltage,
                // so thumping 4 and hipot 5 give 5.
                this.unitConfig.Voltage = Math.Max(this.unitConfig.ThVoltage, this.unitConfig.HiVoltage);
            }
            
            if (configMap.ContainsKey(ConfigKeys.unitconfig_dualstage) && this.tryParse(configMap[ConfigKeys.unitconfig_dualstage], out truefalse))
            {
                this.unitConfig.DualStage = truefalse;
            }
            // <hipotBurningDualRange>true</hipotBurningDualRange>
            if(configMap.ContainsKey(ConfigKeys.unitconfig_hipotBurningDualRange))
            {
                if(this.tryParse(configMap[ConfigKeys.unitconfig_hipotBurningDualRange], out truefalse))
                {
                    this.unitConfig.HipotBurningDualRange = truefalse;
                }
                
            }else {
                // An absent entry means true; an unparsable one keeps the current value.
                this.unitConfig.HipotBurningDualRange = true;
            } // <hipotBurningDualRange>false</hipotBurningDualRange>
            
            // <overtempDetection>true</overtempDetection>
            if(configMap.ContainsKey(ConfigKeys.unitconfig_overtempDetection))
            {
                if(this.tryParse(configMap[ConfigKeys.unitconfig_overtempDetection], out truefalse))
                {
                    this.unitConfig.OvertempDetection = truefalse;
                }
                
            }else {
                this.unitConfig.OvertempDetection = false;
            } // <overtempDetection>false</overtempDetection>
            
            // <vrefStartupIgnoreSec>600</vrefStartupIgnoreSec>
            if(configMap.ContainsKey(ConfigKeys.unitconfig_vrefStartupIgnoreSec))
            {
                // Values outside Const.VRefIgnoreSeconds_Min..Max fall back to the default, as an
                // absent entry does.
                if(this.tryParse(configMap[ConfigKeys.unitconfig_vrefStartupIgnoreSec], out intvalue, Const.VRefIgnoreSeconds_Min, Const.VRefIgnoreSeconds_Max))
                {
                    this.unitConfig.VRefStartIgnoreSeconds = intvalue;
                }
                else
                {
                    this.unitConfig.VRefStartIgnoreSeconds = Const.VrefIgnoreSeconds_Default;
                }
            }else {
                this.unitConfig.VRefStartIgnoreSeconds = Const.VrefIgnoreSeconds_Default;
            }
            
            // <minBurnXfmrVoltageKV>0.5<minBurnXfmrVoltageKV>
            if(configMap.ContainsKey(ConfigKeys.unitconfig_minBurnXfmrVoltageKV))
            {
                // Parsed by the double overload, so a decimal comma is accepted.
                if(this.tryParse(configMap[ConfigKeys.unitconfig_minBurnXfmrVoltageKV], out dvalue, Const.MINIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV, Const.MAXIMUM_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV))
                {
                    this.unitConfig.MinBurnXfmrVoltageKV = dvalue;
                }
                else
                {
                    this.unitConfig.MinBurnXfmrVoltageKV = Const.DEFAULT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV;
                }
            } else {
                this.unitConfig.MinBurnXfmrVoltageKV = Const.DEFAULT_LOWER_LIMIT_BURN_XFMR_VOLTAGE_KV;        
            }
            
            //BurnARM Timeout:
            if(configMap.ContainsKey(ConfigKeys.unitconfig_burnARMTimeoutMinutes))
            {
                if(this.tryParse(configMap[ConfigKeys.unitconfig_burnARMTimeoutMinutes], out intvalue,
                    Const.MINIMUM_BURNARM_TIMEOUT_MINUTES, Const.MAXIMUM_BURNARM_TIMEOUT_MINUTES))
                {
                    this.unitConfig.BurnARMTimeoutMinutes = intvalue;
                }
                else
                {
                    this.unitConfig.BurnARMTimeoutMinutes = Const.DEFAULT_BURNARM_TIMEOUT_MINUTES;
                }
            } else {
                this.unitConfig.BurnARMTimeoutMinutes = Const.DEFAULT_BURNARM_TIMEOUT_MINUTES;        
            }
            
            //BurnARM Cooldown:
            if(configMap.ContainsKey(ConfigKeys.unitconfig_burnARMCooldownMinutes))
            {
                if(this.tryParse(configMap[ConfigKeys.unitconfig_burnARMCooldownMinutes], out intvalue, 
                    Const.MINIMUM_BURNARM_COOLDOWN_MINUTES,
                    Const.MAXIMUM_BURNARM_COOLDOWN_MINUTES))
                {
                    this.unitConfig.BurnARMCooldownMinutes = intvalue;
                }
                else
                {
                    this.unitConfig.BurnARMCooldownMinutes = Const.DEFAULT_BURNARM_COOLDOWN_MINUTES;
                }
            }

            // <minimumSurgeRate>6</minimumSurgeRate>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_minimumSurgeRate))
            {
                // Each of the two surge rates is checked on its own against
                // Const.SurgeRate_Min..Max; a bad minimum falls back to SurgeRate_Min and a bad
                // maximum to SurgeRate_Max.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_minimumSurgeRate], out dvalue, Const.SurgeRate_Min, Const.SurgeRate_Max))
                {
                    this.unitConfig.MinimumSurgeRate = dvalue;
                }
                else
                {
                    this.unitConfig.MinimumSurgeRate = Const.SurgeRate_Min;
                }
            }
            else
            {
                this.unitConfig.MinimumSurgeRate = Const.SurgeRate_Min;
            }
            // <maximumSurgeRate>15</maximumSurgeRate>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_maximumSurgeRate))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_maximumSurgeRate], out dvalue, Const.SurgeRate_Min, Const.SurgeRate_Max))
                {
                    this.unitConfig.MaximumSurgeRate = dvalue;
                }
                else
                {
                    this.unitConfig.MaximumSurgeRate = Const.SurgeRate_Max;
                }
            }
            else
            {
                this.unitConfig.MaximumSurgeRate = Const.SurgeRate_Max;
            }

            // Capacitor            
            if (configMap.ContainsKey(ConfigKeys.unitconfig_capacitor) && this.tryParse(configMap[ConfigKeys.unitconfig_capacitor], out intvalue, 0, 7000)) // Max: 7000mF
            {
                // Outside 0..7000 the previous capacitor value stays.
                this.unitConfig.Capacitor = (short)intvalue;
            }
            // Units other than SmartThump store the sheath voltage directly under unitconfig.
            if (configMap.ContainsKey(ConfigKeys.unitconfig_sheathvoltage))
                configMap[ConfigKeys.unitconfig_voltage_sheathvoltage] = configMap[ConfigKeys.unitconfig_sheathvoltage];
            // The flat unitconfig/sheathvoltage entry, written for types other than SmartThump, is
            // copied to the nested key just before, so both file layouts go through this one
            // branch.
            if (configMap.ContainsKey(ConfigKeys.unitconfig_voltage_sheathvoltage))
            {
                // Goes through the SheathVoltage property, whose getter clamps to the limits of
                // the unit type and voltages loaded above.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_voltage_sheathvoltage], out dvalue, 0, 5))
                {    
                    /*
                     * 
                     * On the old devices it ( stored value ) could be 0, which was the default setting for 
                     * a value of 5V to handle this properly
                     */
                    this.SheathVoltage = dvalue;
                }
                // Compares the clamped value; anything below 0.5 is replaced by 5, which the next
                // read clamps to the unit's maximum if that is lower.
                if (this.SheathVoltage < 0.5)
                    this.SheathVoltage = 5;
            }
            // Upgrade is read before the one-time delay time step further down, which skips
            // upgraded EZRestore units.
            if (configMap.ContainsKey(ConfigKeys.unitconfig_upgrade) && this.tryParse(configMap[ConfigKeys.unitconfig_upgrade], out truefalse))
            {
                this.unitConfig.Upgrade = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_backfeed) && this.tryParse(configMap[ConfigKeys.unitconfig_backfeed], out truefalse))
            {
                this.unitConfig.Backfeed = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_tdrboard) && this.tryParse(configMap[ConfigKeys.unitconfig_tdrboard], typeof(Const.CaptureBoardType), out value))
            {
                // Board names parse case-insensitively; an unknown name keeps the current board,
                // PB_R3 at first.
                this.unitConfig.CaptureBoardType = (Const.CaptureBoardType)value;
            }
            if(configMap.ContainsKey(ConfigKeys.unitconfig_extendedRange) && this.tryParse(configMap[ConfigKeys.unitconfig_extendedRange], out truefalse))
            {
                
                    this.unitConfig.ExtendedRange = truefalse;
            }
            //unitconfig_capOverpressureSwitch
            if(configMap.ContainsKey(ConfigKeys.unitconfig_capOverpressureSwitch) && this.tryParse(configMap[ConfigKeys.unitconfig_capOverpressureSwitch], out truefalse))
            {
                
                    this.unitConfig.CapOverpressureSwitch = truefalse;
            }
            // <lowPassFilteringCutoffFrequency>High</lowPassFilteringCutoffFrequency>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_lowpassfilteringcutofffrequency))
            {
                // Filter enums parse in any case, which matters because store() writes most of
                // them in lower case.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_lowpassfilteringcutofffrequency],
                    typeof(FilterCutoffFrequency), out value))
                {
                    FilterCutoffFrequency a = (FilterCutoffFrequency)value;
                    this.unitConfig.LowPassFilteringCutoffFrequency = a;
                }
                else
                {
                    this.unitConfig.LowPassFilteringCutoffFrequency = FilterCutoffFrequency.High;
                }
            }
            else
            {
                this.unitConfig.LowPassFilteringCutoffFrequency = FilterCutoffFrequency.High;
            }

            // <highPassFilteringAttenuation>None</highPassFilteringAttenuation>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_highpassfilteringattenuation))
            {
                // A present but unparsable attenuation falls back to None; an absent one keeps the
                // current value.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_highpassfilteringattenuation],
                    typeof(FilterCutoffFrequency), out value))
                {
                    FilterCutoffFrequency a = (FilterCutoffFrequency)value;
                    this.unitConfig.HighPassFilteringAttenuation = a;
                }
                else
                {
                    this.unitConfig.HighPassFilteringAttenuation = FilterCutoffFrequency.None;
                }
            }

            // <lowPassFilteringMethod>Bidirectional</lowPassFilteringMethod>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_lowpassfilteringmethod))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_lowpassfilteringmethod],
                    typeof(FilteringMethod), out value))
                {
                    FilteringMethod a = (FilteringMethod)value;
                    this.unitConfig.LowPassFilteringMethod = a;
                }
                else
                {
                    this.unitConfig.LowPassFilteringMethod = FilteringMethod.Bidirectional;
                }
            }

            // <lowPassFilteringCoefficientCalculation>Static</lowPassFilteringCoefficientCalculation>
            if (configMap.ContainsKey(ConfigKeys.unitconfig_lowpassfilteringcoefficientcalculation))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_lowpassfilteringcoefficientcalculation],
                    typeof(CoefficientCalculationMethod), out value))
                {
                    CoefficientCalculationMethod a = (CoefficientCalculationMethod)value;
                    this.unitConfig.LowPassFilteringCoefficientCalculation = a;
                }
                else
                {
                    this.unitConfig.LowPassFilteringCoefficientCalculation = CoefficientCalculationMethod.Static;
                }
            }

            // unitconfig_highpassfilteringcoefficientcalculation
            if (configMap.ContainsKey(ConfigKeys.unitconfig_highpassfilteringcoefficientcalculation))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_highpassfilteringcoefficientcalculation],
                    typeof(CoefficientCalculationMethod), out value))
                {
                    CoefficientCalculationMethod a = (CoefficientCalculationMethod)value;
                    this.unitConfig.HighPassFilteringCoefficientCalculation = a;
                }
                else
                {
                    this.unitConfig.HighPassFilteringCoefficientCalculation = CoefficientCalculationMethod.Dynamic;
                }
            }

            
            // unitconfig_lowpassfilteringkvalue
            if (configMap.ContainsKey(ConfigKeys.unitconfig_lowpassfilteringkvalue))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_lowpassfilteringkvalue], out dvalue,
                    Const.TDR_KVALUE_MIN, Const.TDR_KVALUE_MAX))
                {
                    this.unitConfig.LowPassFilteringKValue = dvalue;
                }
                else
                {
                    this.unitConfig.LowPassFilteringKValue = Const.TDR_KVALUE_MAX;
                }
            }
            
            // highpassfiltering kvalue
            if (configMap.ContainsKey(ConfigKeys.unitconfig_highpassfilteringkvalue))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_highpassfilteringkvalue], out dvalue,
                    Const.TDR_KVALUE_MIN, Const.TDR_KVALUE_MAX))
                {
                    this.unitConfig.HighPassFilteringKValue = dvalue;
                }
                else
                {
                    this.unitConfig.HighPassFilteringKValue = Const.TDR_KVALUE_MAX;
                }
            }
            
            // duty cycle
            if (configMap.ContainsKey(ConfigKeys.unitconfig_offtimedutycyclemins))
            {
                // Duty cycle times fall back to Const.DutyCycleMinutes_Min when out of range, and
                // keep their current value when absent.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_offtimedutycyclemins], out intvalue,
                    Const.DutyCycleMinutes_Min, Const.DutyCycleMinutes_Max))
                {
                    this.unitConfig.DutyCycleOffTimeMins = intvalue;
                }
                else
                {
                    this.unitConfig.DutyCycleOffTimeMins = Const.DutyCycleMinutes_Min;
                }
            }
            
            if (configMap.ContainsKey(ConfigKeys.unitconfig_ontimedutycyclemins))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_ontimedutycyclemins], out intvalue,
                    Const.DutyCycleMinutes_Min, Const.DutyCycleMinutes_Max))
                {
                    this.unitConfig.DutyCycleOnTimeMins = intvalue;
                }
                else
                {
                    this.unitConfig.DutyCycleOnTimeMins = Const.DutyCycleMinutes_Min;
                }
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_hipot) && this.tryParse(configMap[ConfigKeys.unitconfig_hipot], out truefalse))
            {
                this.unitConfig.Hipot = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_minBattLevelForHVPS))
            {
                if (this.tryParse(configMap[ConfigKeys.unitconfig_minBattLevelForHVPS], out dvalue, 
                    Const.BattLevelMinHVPSOff, Const.BattLevelMaxHVPSOff))
                {
                    // Rounded here and again by the setter; out-of-range and absent entries use
                    // the rounded default.
                    this.unitConfig.MinBattLevelForHV = Math.Round(dvalue, 1);
                }
                else
                {
                    this.unitConfig.MinBattLevelForHV = Math.Round(Const.BattThresholdDefaultHVPSOff, 1);
                }
            }
            else
            {
                this.unitConfig.MinBattLevelForHV = Math.Round(Const.BattThresholdDefaultHVPSOff, 1);
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_sectionalizing))
            {
                // ToLower lets "TRUE" and "True" match; unrecognised text, including "3", turns
                // sectionalizing off.
                switch (configMap[ConfigKeys.unitconfig_sectionalizing].ToLower())
                {
                    case "false":
                    case "0":
                    default:
                        this.unitConfig.Sectionalizing = 0;
                        break;
                    case "true":
                    case "1":
                    case "2":
                        this.unitConfig.Sectionalizing = 2;
                        break;
                }
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_ice) && this.tryParse(configMap[ConfigKeys.unitconfig_ice], out truefalse))
            {
                this.unitConfig.ICE = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_thumping) && this.tryParse(configMap[ConfigKeys.unitconfig_thumping], out truefalse))
            {
                this.unitConfig.Thumping = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_locate) && this.tryParse(configMap[ConfigKeys.unitconfig_locate], out truefalse))
            {
                this.unitConfig.Locate = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_brennen) && this.tryParse(configMap[ConfigKeys.unitconfig_brennen], out truefalse))
            {
                this.unitConfig.Burning = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_sheathtest) && this.tryParse(configMap[ConfigKeys.unitconfig_sheathtest], out truefalse))
            {
                this.unitConfig.Sheathtest = truefalse;
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_sheathfault)) {
                // For EZRestore the sheath fault flag is forced off whenever the entry exists,
                // whatever its text.
                if(Util.UnitDecoder.isEZRestore()) {
                    this.unitConfig.Sheathfault = false;
                }
                else if (this.tryParse(configMap[ConfigKeys.unitconfig_sheathfault], out truefalse))
                {
                    this.unitConfig.Sheathfault = truefalse;
                }
            }
            if (configMap.ContainsKey(ConfigKeys.unitconfig_tdr) && this.tryParse(configMap[ConfigKeys.unitconfig_tdr], out truefalse))
            {
                this.unitConfig.TDR = truefalse;
            }
            if(configMap.ContainsKey(ConfigKeys.unitconfig_burnarm))
            {
                // A present but unparsable burnarm entry keeps the current value; only an absent
                // entry forces false.
                if(this.tryParse(configMap[ConfigKeys.unitconfig_burnarm], out truefalse))
                {
                    this.unitConfig.BurnARM = truefalse;
                }
            } else {
                this.unitConfig.BurnARM = false;
            }
            // END hardware-configuration            

            // BEGIN Unit-ID
            if (configMap.ContainsKey(ConfigKeys.unit_sn))
            {
                // The serial number is taken as raw text.
                this.serialNumber = configMap[ConfigKeys.unit_sn];
            }
            if (configMap.ContainsKey(ConfigKeys.cp))
            {
                this.customerPassword = configMap[ConfigKeys.cp];
            }
            if (configMap.ContainsKey(ConfigKeys.logoEnabled) && this.tryParse(configMap[ConfigKeys.logoEnabled], out truefalse))
            {
                this.logoEnabled = truefalse;
            }
            // A trace view outside the known views keeps the graphic default.
            if (configMap.ContainsKey(ConfigKeys.locateoptions_traceview) && this.tryParse(configMap[ConfigKeys.locateoptions_traceview], out intvalue, (int)Const.TraceView.Graphic, (int)Const.TraceView.Text))
            {
                // Accepts integers from Graphic to Text, the form in which store() writes the
                // view.
                this.locateConfig.TraceView = (Const.TraceView)intvalue;
            }
            
            // END Unit-ID

            // BEGIN TDR-Trace
            if (configMap.ContainsKey(ConfigKeys.tdrtrace_zeroPoint) && this.tryParse(configMap[ConfigKeys.tdrtrace_zeroPoint], out dvalue, Double.MinValue, Double.MaxValue))
            {
                // Any double is accepted, including the XML number format WriteValue produces in
                // store().
                this.zeroPoint = dvalue;
            }

            if (configMap.ContainsKey(ConfigKeys.tdrtrace_traceId) && this.tryParse(configMap[ConfigKeys.tdrtrace_traceId], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // Restores the last handed-out trace id so NextTraceId continues from it.
                this.traceId = intvalue;
            }
            // END

            // BEGIN User settings
            if (configMap.ContainsKey(ConfigKeys.usersettings_measurementStartAutomatic) && this.tryParse(configMap[ConfigKeys.usersettings_measurementStartAutomatic], out truefalse))
            {
                this.MeasurementStartAutomatic = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.usersettings_measurementVoltageAutomatic))
            {
                if(this.tryParse(configMap[ConfigKeys.usersettings_measurementVoltageAutomatic], out truefalse))
                {
                    this.MeasurementVoltageAutomatic = truefalse;
                }                
            }
            else
            {
                // Force the enabling of "Set Meas. Voltage Automatically" for development mode by default.
                // (Ref to bug N11278 Sheath Fault test fails because of max voltage limitation).
                this.MeasurementVoltageAutomatic = true;
            }

            if (configMap.ContainsKey(ConfigKeys.usersettings_continuoustesting) && this.tryParse(configMap[ConfigKeys.usersettings_continuoustesting], out truefalse))
            {
                this.ContinuousTest = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.usersettings_tdrusedonunit))
            {
                // tdrusedonunit holds the selected instruction file name.
                this.selectedInstructionFile = configMap[ConfigKeys.usersettings_tdrusedonunit];
            }
            if (configMap.ContainsKey(ConfigKeys.usersettings_cablelistfile))
            {
                this.selectedCableListFile = configMap[ConfigKeys.usersettings_cablelistfile];
            }

            // END User settings

            // BEGIN High voltage calibration
            if (configMap.ContainsKey(ConfigKeys.hvcalibration_onekV) && this.tryParse(configMap[ConfigKeys.hvcalibration_onekV], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // High-voltage offsets are raw integers with no range check.
                this.HvOffset1kV = intvalue;
            }

            if (configMap.ContainsKey(ConfigKeys.hvcalibration_maxkV) && this.tryParse(configMap[ConfigKeys.hvcalibration_maxkV], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                this.HvOffsetMaxkV = intvalue;
            }
            if (configMap.ContainsKey(ConfigKeys.hvcalibration_fullVoltageMon) && this.tryParse(configMap[ConfigKeys.hvcalibration_fullVoltageMon], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // Stored as thousandths: 1234 in the file becomes 1.234.
                this.FullVoltageMon = (double)intvalue;
                this.FullVoltageMon /= 1000;
            }
            if (configMap.ContainsKey(ConfigKeys.hvcalibration_meteringOffset) && this.tryParse(configMap[ConfigKeys.hvcalibration_meteringOffset], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                this.MeteringOffset = (double)intvalue;
                this.MeteringOffset /= 1000;
            }
            // END High voltage calibration

            // BEGIN ADC calibration
            if (configMap.ContainsKey(ConfigKeys.ADCcalibration_automatic) && this.tryParse(configMap[ConfigKeys.ADCcalibration_automatic], out truefalse))
            {
                this.adcautomatic = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.ADCcalibration_gain) && this.tryParse(configMap[ConfigKeys.ADCcalibration_gain], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                // Gain and offset are thousandths as well; a gain of 1000 in the file means 1.0.
                this.adcgain = (double)intvalue;
                this.adcgain /= 1000;
            }

            if (configMap.ContainsKey(ConfigKeys.ADCcalibration_offset) && this.tryParse(configMap[ConfigKeys.ADCcalibration_offset], out intvalue, Int32.MinValue, Int32.MaxValue))
            {
                this.adcoffset = (double)intvalue;
                this.adcoffset /= 1000;
            }

            if (configMap.ContainsKey(ConfigKeys.DoOnce_OvdDefaultDelayTime) && this.tryParse(configMap[ConfigKeys.DoOnce_OvdDefaultDelayTime], out truefalse))
            {
                DoOnce_OvdDefaultDelayTime = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.DoOnce_OvdResetSheathTest) && this.tryParse(configMap[ConfigKeys.DoOnce_OvdResetSheathTest], out truefalse))
            {
                this.DoOnce_OvdResetSheathTest = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.DoOnce_OvdResetLocate) && this.tryParse(configMap[ConfigKeys.DoOnce_OvdResetLocate], out truefalse))
            {
                this.DoOnce_OvdResetLocate = truefalse;
            }

            if (configMap.ContainsKey(ConfigKeys.DoOnce_EzrStDefaultThumping) && this.tryParse(configMap[ConfigKeys.DoOnce_EzrStDefaultThumping], out truefalse))
            {
                this.DoOnce_EzrStDefaultThumping = truefalse;
            }

            // Set by any one-time step below or by an absent long discharge entry; the single
            // store() at the end writes all of them.
            bool needstoupdate = false;
            if (!this.DoOnce_OvdDefaultDelayTime)
            {
                // The one-time delay default of 7 applies only to EZRestore units without upgrade,
                // through the Delaytime setter.
                if (Util.UnitDecoder.isEZRestore() && !this.unitConfig.Upgrade)
                {
                    this.Delaytime = 7;
                }
                // The flag is set for every unit type, so once stored the step is skipped on later
                // loads.
                this.DoOnce_OvdDefaultDelayTime = true;
                needstoupdate = true;
            }

            // Reset Sheath Test if value is invalid (saved unintended true values for old SW version 5.0.00-5.0.03)
            if (!this.DoOnce_OvdResetSheathTest)
            {
                // enable/disable for EZR only, to avoid breaking other units again
                if (Util.UnitDecoder.isEZRestore())
                {
                    // For EZRestore the one-time step clears both sheath flags; other types keep
                    // what was loaded.
                    this.unitConfig.Sheathfault = false;
                    this.unitConfig.Sheathtest = false;
                }
                this.DoOnce_OvdResetSheathTest = true;
                needstoupdate = true;
            }

            // Reset Locate if value is invalid (saved unintended true values for old SW version 5.0.00-5.0.03)
            if (!this.DoOnce_OvdResetLocate)
            {
                // enable/disable for EZR only, to avoid breaking other units again
                if (Util.UnitDecoder.isEZRestore())
                {
                    // The one-time step overrides the loaded Locate for every type: off for
                    // EZRestore, on otherwise.
                    this.unitConfig.Locate = false;
                }
                else
                {
                    this.unitConfig.Locate = true;
                }
                this.DoOnce_OvdResetLocate = true;
                needstoupdate = true;
            }

            // Same pattern for Thumping: once, off for EZRestore and on for every other type,
            // whatever the file held.
            if (!this.DoOnce_EzrStDefaultThumping)
            {
                // enable/disable for EZR only, to avoid breaking other units again
                if (Util.UnitDecoder.isEZRestore())
                {
                    this.unitConfig.Thumping = false;
                }
                else
                {
                    this.unitConfig.Thumping = true;
                }
                this.DoOnce_EzrStDefaultThumping = true;
                needstoupdate = true;
            }

            // BEGIN Long discharge time
            if (configMap.ContainsKey(ConfigKeys.unitconfig_LongDischargeTime))
            {
                // An unparsable entry keeps the current value and does not cause a store.
                if (this.tryParse(configMap[ConfigKeys.unitconfig_LongDischargeTime], out truefalse))
                {
                    this.unitConfig.LongDischargeTime = truefalse;
                }
            }
            else
            {
                // Without an entry the default comes from the unit decoder, and the file is
                // rewritten so the entry exists next time.
                if (Util.UnitDecoder.isEZThump4() || Util.UnitDecoder.isSmartThump5())
                {
                    this.unitConfig.LongDischargeTime = true;
                }
                else
                {
                    this.unitConfig.LongDischargeTime = false;
                }
                needstoupdate = true;
            }
            
            if (needstoupdate)
            {
                // One write covers every one-time change; it also raises settingsChanged.
                this.store();
            }
            //END
        }

        /// <summary>
        /// Built lazily for the current locale; the Locale setter replaces it right away.
        /// </summary>
        public LanguageTranslator Translator
        {
            get 
            {
                if (this.translator == null)
                {
                    this.translator = new LanguageTranslator(this.locale);                    
                }
                return this.translator;
            }
        }

        /* BEGIN Helper functions */
        private void settingsChangedEvent()
        {
            // Handlers run synchronously on the calling thread, inside store().
            if (this.settingsChanged != null)
            {
                this.settingsChanged(this, new EventArgs());
            }
        }
        private void unitSettingsChangeStartEvent()
        {
            if (this.unitSettingsChangeStart != null)
            {
                this.unitSettingsChangeStart(this, new EventArgs());
            }
        }
        private void unitSettingsChangeEndEvent()
        {
            if (this.unitSettingsChangeEnd != null)
            {                
                this.unitSettingsChangeEnd(this, new EventArgs());
            }
        }

        /// <summary>
        /// Created on first read; after a null is set, the next read creates a fresh default
        /// object.
        /// </summary>
        public OptionAccessConfig LocateOptionConfig
        {
            get {
                if (this.loc == null) {
                    this.loc = new OptionAccessConfig();
                }
                return this.loc;
            }
            set { this.loc = value; }
        }

        /// <summary>
        /// Returns the active config object itself, so callers who change it do so in place,
        /// without events or a store().
        /// </summary>
        public UnitConfig UnitSettings
        {
            get { return this.unitConfig; }
        }

        public UnitConfig ChangedUnitSettings
        {
            get { return this.changedUnitConfig; }
            // Events fire only on transitions: null to a value raises unitSettingsChangeStart, a
            // value to null raises unitSettingsChangeEnd, and swapping one pending config for
            // another raises neither. Handlers run before the field changes, so they still see the
            // old value.
            set 
            { 
                if (this.changedUnitConfig == null && value != null)
                {
                    this.unitSettingsChangeStartEvent();
                }
                if (this.changedUnitConfig != null && value == null )
                {
                    this.unitSettingsChangeEndEvent();
                }
                this.changedUnitConfig = value;
            }
        }

        public SpecialCharacterCode SpecialCharacterCodes
        {
            get { return this.scc; }
        }

        public SettingsSingleton SettingsSingleton
        {
            get { return _settingsSingleton; }
        }

        /// <summary>
        /// The process-wide settings, the same instance as SettingsSingleton.getInstance().
        /// </summary>
        public static Settings getInstance()
        {
            // store() reads most values through this same accessor rather than through its own
            // instance.
            return SettingsSingleton.getInstance();
        }

        /// <summary>
        /// Time in microseconds that the whole trace buffer (TdrRangeSize samples) covers.
        /// </summary>
        public double MAX_TIME_FOR_BUF
        {
            // Delegates to MAX_TRACE_TIME_USEC, so it too builds a new range object on each read.
            get { return this.MAX_TRACE_TIME_USEC; }
        }

        /// <summary>
        /// Settings of the locate screens that are not part of the option access configuration.
        /// </summary>
        public class LocateConfig
        {
            /// <summary>
            /// Graphic stays the view until load() reads locateoptions/traceview.
            /// </summary>
            public LocateConfig()
            {
                this.TraceView = Const.TraceView.Graphic;
            }

            /// <summary>
            /// Graphic or text view of the trace; stored with the other settings by store().
            /// </summary>
            public Const.TraceView TraceView { get; set; }
        }

        /// <summary>
        /// Created with the object, unlike the lazily created LocateOptionConfig.
        /// </summary>
        private LocateConfig locateConfig = new LocateConfig();

        public LocateConfig LocateSettings
        {
            get { return this.locateConfig; }
        }

        /// <summary>
        /// Message source for code that has no screen at hand: it looks texts up in the current
        /// language, as Screen.getMessage does.
        /// </summary>
        public class ScreenMessages
        {
            private readonly Settings settings;

            public ScreenMessages(Settings settings)
            {
                this.settings = settings;
            }

            /// <summary>
            /// Each call goes through Translator, so a locale change takes effect on the next
            /// message.
            /// </summary>
            public string getMessage(string key)
            {
                return this.settings.Translator.getTranslation(key);
            }
        }

        private ScreenMessages screenMessages;

        /// <summary>
        /// Created once and reused; it holds this Settings, so it follows later locale changes.
        /// </summary>
        public ScreenMessages defaultScreen
        {
            get
            {
                if (this.screenMessages == null)
                {
                    this.screenMessages = new ScreenMessages(this);
                }
                return this.screenMessages;
            }
        }

        /// <summary>
        /// Rewrites the whole settings file in one pass, reading most values from
        /// SettingsSingleton.getInstance() and the rest from this instance, and writing the pending
        /// unit config if one is set. After a successful write the pending config becomes the
        /// active one; on any exception the stack trace is logged and the pending config stays
        /// pending. settingsChanged is raised either way.
        /// </summary>
        public void store()
        {
            // xml path for CF etray/etray-settings.xml
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.Encoding = System.Text.Encoding.UTF8;
            XmlWriter w = null;

            try
            {
                // Creating the writer replaces the earlier file, so the file holds exactly what
                // this method writes.
                w = XmlWriter.Create(System.IO.Path.Combine(this.configPath, "etray-settings.xml"), xmlWriterSettings);

                #region the rest
                // The element nesting here defines the ConfigKeys paths load() reads back:
                // display/width becomes display_width.
                w.WriteStartElement(Settings.PREFIX, "etray-settings", Settings.NAMESPACE);

                w.WriteStartElement(Settings.PREFIX, "display", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "width", Settings.NAMESPACE, SettingsSingleton.getInstance().DisplaySize.Width.ToString());
                w.WriteElementString(Settings.PREFIX, "height", Settings.NAMESPACE, SettingsSingleton.getInstance().DisplaySize.Height.ToString());
                w.WriteEndElement();

                w.WriteElementString(Settings.PREFIX, "burnARMCooldownCompleteTicks", Settings.NAMESPACE,
                    this.BurnARMCooldownCompleteTicks.ToString());
                    
                // Run mode and TDR mode are written as numbers because load() checks them as
                // integer ranges; other enums below are written as names for the enum parser.
                w.WriteElementString(Settings.PREFIX, "runmode", Settings.NAMESPACE, Convert.ToInt32(SettingsSingleton.getInstance().DefaultRunMode).ToString());
                w.WriteElementString(Settings.PREFIX, "simulateBackend", Settings.NAMESPACE, this.simulateBackend.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "multishotTDRMode", Settings.NAMESPACE, Convert.ToInt32(SettingsSingleton.getInstance().MultishotTdrMode).ToString());
                
                //Bug fixed: during switch between m/ft, the manual range value will be converted, if we have forgotten it, it grows endless up
                //streem by store&load routines.
                w.WriteElementString(Settings.PREFIX, "manualTDRRangeFeet", Settings.NAMESPACE, this.ManualTDRRangeFeet.ToString());
                w.WriteStartElement(Settings.PREFIX, "measuringunit", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "length", Settings.NAMESPACE, SettingsSingleton.getInstance().MeasuringUnitLength.ToString());
                w.WriteElementString(Settings.PREFIX, "rate", Settings.NAMESPACE, SettingsSingleton.getInstance().RateUnit.ToString());
                // String.Format uses the current culture; load() would accept a comma as well,
                // since its double parser turns commas into dots.
                w.WriteElementString(Settings.PREFIX, "defaultrate", Settings.NAMESPACE, String.Format("{0}", SettingsSingleton.getInstance().DefaultRate).Replace(',', '.'));//fixed, comma separators instead of dot
                // Reading Delaytime here turns the 255 marker into the default, so the default is
                // what gets stored.
                w.WriteElementString(Settings.PREFIX, "delaytime", Settings.NAMESPACE, SettingsSingleton.getInstance().Delaytime.ToString());
                w.WriteEndElement();
                
                w.WriteStartElement(Settings.PREFIX, "backlightsettings", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "contrast", Settings.NAMESPACE, SettingsSingleton.getInstance().BacklightContrast.ToString());
                w.WriteEndElement();

                w.WriteStartElement(Settings.PREFIX, "shutdown", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "timeout", Settings.NAMESPACE, SettingsSingleton.getInstance().ShutdownAfterMinute.ToString());
                w.WriteEndElement();

                w.WriteStartElement(Settings.PREFIX, "unitmode", Settings.NAMESPACE);
                // Logins above CUSTOMER are written as CUSTOMER, so the file holds at most
                // CUSTOMER.
                w.WriteElementString(Settings.PREFIX, "LoggedInUser", Settings.NAMESPACE, ((int)SettingsSingleton.getInstance().LoggedInUser) > (int)LoggedInUserType.CUSTOMER ? LoggedInUserType.CUSTOMER.ToString() : SettingsSingleton.getInstance().LoggedInUser.ToString());
                w.WriteElementString(Settings.PREFIX, "CurrentUnitMode", Settings.NAMESPACE, SettingsSingleton.getInstance().CurrentUnitMode.ToString());
                w.WriteElementString(Settings.PREFIX, "DefaultUserMode", Settings.NAMESPACE, SettingsSingleton.getInstance().DefaultUserMode.ToString());
                w.WriteEndElement();

                w.WriteStartElement(Settings.PREFIX, "specialcharacters", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "ohm", Settings.NAMESPACE, SettingsSingleton.getInstance().SpecialCharacterCodes.Ohm.ToString());
                w.WriteElementString(Settings.PREFIX, "micro", Settings.NAMESPACE, SettingsSingleton.getInstance().SpecialCharacterCodes.Micro.ToString());
                w.WriteEndElement();
                
                w.WriteElementString(Settings.PREFIX, "locale", Settings.NAMESPACE, SettingsSingleton.getInstance().Locale);
                w.WriteElementString(Settings.PREFIX, "navigationEnabled", Settings.NAMESPACE, SettingsSingleton.getInstance().NavigationEnabled.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "touchscreen", Settings.NAMESPACE, SettingsSingleton.getInstance().TouchScreen.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "faultDelaySamples", Settings.NAMESPACE, SettingsSingleton.getInstance().FaultDelaySamples.ToString().ToLower());

                // BEGIN settings
                UnitConfig uc = SettingsSingleton.getInstance().ChangedUnitSettings != null ? SettingsSingleton.getInstance().ChangedUnitSettings : SettingsSingleton.getInstance().UnitSettings;

                // uc is the pending config when one is set, so edits made through
                // ChangedUnitSettings are what goes into the unitconfig element.
                w.WriteStartElement(Settings.PREFIX, "unitconfig", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "type", Settings.NAMESPACE, uc.UnitType.ToString());
                
                // SmartThump types get a nested voltage element with hipot, thumping and
                // sheathvoltage; other types get flat voltage and sheathvoltage, which load() maps
                // onto the same keys.
                if (uc.UnitType == Const.UnitType.UN_SmartThump || uc.UnitType == Const.UnitType.UN_SmartThump_V2)
                {
                    w.WriteStartElement(Settings.PREFIX, "voltage", Settings.NAMESPACE);
                    w.WriteElementString(Settings.PREFIX, "hipot", Settings.NAMESPACE, uc.HiVoltage.ToString());
                    w.WriteElementString(Settings.PREFIX, "thumping", Settings.NAMESPACE, uc.ThVoltage.ToString());
                    // The sheath voltage comes from this.SheathVoltage, whose getter clamps
                    // against the active config, not against uc.
                    w.WriteElementString(Settings.PREFIX, "sheathvoltage", Settings.NAMESPACE, this.SheathVoltage.ToString());
                    w.WriteEndElement();
                } else {
                    w.WriteElementString(Settings.PREFIX, "voltage", Settings.NAMESPACE, uc.Voltage.ToString());
                    w.WriteElementString(Settings.PREFIX, "sheathvoltage", Settings.NAMESPACE, this.SheathVoltage.ToString());
                }
                w.WriteElementString(Settings.PREFIX, "dualstage", Settings.NAMESPACE, uc.DualStage.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "hipotBurningDualRange", Settings.NAMESPACE, uc.HipotBurningDualRange.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "overtempDetection", Settings.NAMESPACE, uc.OvertempDetection.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "vrefStartupIgnoreSec", Settings.NAMESPACE, uc.VRefStartIgnoreSeconds.ToString());
                w.WriteElementString(Settings.PREFIX, "burnARMCooldownMinutes", Settings.NAMESPACE, uc.BurnARMCooldownMinutes.ToString());
                w.WriteElementString(Settings.PREFIX, "burnARMTimeoutMinutes", Settings.NAMESPACE, uc.BurnARMTimeoutMinutes.ToString());
                w.WriteElementString(Settings.PREFIX, "minBurnXfmrVoltageKV", Settings.NAMESPACE, uc.MinBurnXfmrVoltageKV.ToString());
                w.WriteElementString(Settings.PREFIX, "capacitor", Settings.NAMESPACE, uc.Capacitor.ToString());
                w.WriteElementString(Settings.PREFIX, "upgrade", Settings.NAMESPACE, uc.Upgrade.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "backfeed", Settings.NAMESPACE, uc.Backfeed.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "tdrboard", Settings.NAMESPACE, uc.CaptureBoardType.ToString());
                w.WriteElementString(Settings.PREFIX, "extendedRange", Settings.NAMESPACE, uc.ExtendedRange.ToString().ToLower());
                // This boolean hipot is a different key from the hipot voltage written above for
                // SmartThump types.
                w.WriteElementString(Settings.PREFIX, "hipot", Settings.NAMESPACE, uc.Hipot.ToString().ToLower());
                // Locate keeps the capitalised True/False of bool.ToString, as logoEnabled below
                // does; load()'s boolean parser ignores case.
                w.WriteElementString(Settings.PREFIX, "locate", Settings.NAMESPACE, uc.Locate.ToString());
                // Sectionalizing is written as its number, 0 or 2, which load() maps back.
                w.WriteElementString(Settings.PREFIX, "sectionalizing", Settings.NAMESPACE, uc.Sectionalizing.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "ice", Settings.NAMESPACE, uc.ICE.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "thumping", Settings.NAMESPACE, uc.Thumping.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "brennen", Settings.NAMESPACE, uc.Burning.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "sheathtest", Settings.NAMESPACE, uc.Sheathtest.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "sheathfault", Settings.NAMESPACE, uc.Sheathfault.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "tdr", Settings.NAMESPACE, uc.TDR.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "burnarm", Settings.NAMESPACE, uc.BurnARM.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "longDischargeTime", Settings.NAMESPACE, uc.LongDischargeTime.ToString().ToLower());     
                w.WriteElementString(Settings.PREFIX, "capOverpressureSwitch", Settings.NAMESPACE, uc.CapOverpressureSwitch.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "minBattLevelForHVPS", Settings.NAMESPACE, uc.MinBattLevelForHV.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "minimumSurgeRate", Settings.NAMESPACE, uc.MinimumSurgeRate.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "maximumSurgeRate", Settings.NAMESPACE, uc.MaximumSurgeRate.ToString().ToLower());

                // <lowPassFilteringCutoffFrequency>High</lowPassFilteringCutoffFrequency>
                w.WriteElementString(Settings.PREFIX, "lowPassFilteringCutoffFrequency", Settings.NAMESPACE,
                    uc.LowPassFilteringCutoffFrequency.ToString().ToLower());


                // <lowPassFilteringMethod> Bidirectional  </lowPassFilteringMethod>
                w.WriteElementString(Settings.PREFIX, "lowPassFilteringMethod", Settings.NAMESPACE,
                    uc.LowPassFilteringMethod.ToString().ToLower());
                // <lowPassFilteringCoefficientCalculation> Static </lowPassFilteringCoefficientCalculation>
                w.WriteElementString(Settings.PREFIX, "lowPassFilteringCoefficientCalculation", Settings.NAMESPACE,
                    uc.LowPassFilteringCoefficientCalculation.ToString().ToLower());
                // <highPassFilteringAttenuation>None</highPassFilteringAttenuation>
                w.WriteElementString(Settings.PREFIX, "highPassFilteringAttenuation", Settings.NAMESPACE,
                    uc.HighPassFilteringAttenuation.ToString().ToLower());
                // <highPassFilteringCoefficientCalculation>Dynamic</highPassFilteringCoefficientCalculation>
                w.WriteElementString(Settings.PREFIX, "highPassFilteringCoefficientCalculation", Settings.NAMESPACE,
                    uc.HighPassFilteringCoefficientCalculation.ToString());

                // K values, surge rates and the other doubles here use the current culture's
                // format; load() accepts a decimal comma.
                w.WriteElementString(Settings.PREFIX, "lowPassFilteringKValue", Settings.NAMESPACE,
                    uc.LowPassFilteringKValue.ToString());
                w.WriteElementString(Settings.PREFIX, "highPassFilteringKValue", Settings.NAMESPACE,
                   uc.HighPassFilteringKValue.ToString());
                
                // The element names ontimedutycyclemins and offtimedutycyclemins match the
                // ConfigKeys members.
                w.WriteElementString(Settings.PREFIX, "ontimedutycyclemins", Settings.NAMESPACE,
                   uc.DutyCycleOnTimeMins.ToString());
                
                w.WriteElementString(Settings.PREFIX, "offtimedutycyclemins", Settings.NAMESPACE,
                   uc.DutyCycleOffTimeMins.ToString());

                w.WriteEndElement();
                // END settings

                w.WriteStartElement(Settings.PREFIX, "unit", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "sn", Settings.NAMESPACE, this.serialNumber);
                w.WriteEndElement();

                w.WriteElementString(Settings.PREFIX, "cp", Settings.NAMESPACE, customerPassword);
                w.WriteElementString(Settings.PREFIX, "logoEnabled", Settings.NAMESPACE, logoEnabled.ToString());

                w.WriteStartElement(Settings.PREFIX, "locateoptions", Settings.NAMESPACE);
                // The trace view goes out as its integer value because load() parses it as an int
                // range.
                w.WriteElementString(Settings.PREFIX, "traceview", Settings.NAMESPACE, ((int)this.locateConfig.TraceView).ToString());
                w.WriteEndElement();
                
                w.WriteStartElement(Settings.PREFIX, "tdrtrace", Settings.NAMESPACE);
                w.WriteStartElement(Settings.PREFIX, "zeroPoint", Settings.NAMESPACE);
                // WriteValue formats the double in XML number format, independent of the current
                // culture.
                w.WriteValue(zeroPoint);
                w.WriteEndElement();
                w.WriteElementString(Settings.PREFIX, "traceId", Settings.NAMESPACE, this.traceId.ToString());
                w.WriteEndElement();
                
                w.WriteStartElement(Settings.PREFIX, "usersettings", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "measurementStartAutomatic", Settings.NAMESPACE, this.MeasurementStartAutomatic.ToString().ToLower());    
                w.WriteElementString(Settings.PREFIX, "measurementVoltageAutomatic", Settings.NAMESPACE, this.MeasurementVoltageAutomatic.ToString().ToLower());                

                w.WriteElementString(Settings.PREFIX, "jogdialReverse", Settings.NAMESPACE, this.JogdialReverse.ToString().ToLower());  
                
                w.WriteElementString(Settings.PREFIX, "tdrusedonunit", Settings.NAMESPACE, this.selectedInstructionFile);
                w.WriteElementString(Settings.PREFIX, "cablelistfile", Settings.NAMESPACE, this.selectedCableListFile);
                w.WriteElementString(Settings.PREFIX, "continuoustesting", Settings.NAMESPACE, this.ContinuousTest.ToString().ToLower());    

                w.WriteEndElement();

                w.WriteStartElement(Settings.PREFIX, "hvcalibration", Settings.NAMESPACE);
                this.HvOffset1kV.ToString();
                w.WriteElementString(Settings.PREFIX, "onekV", Settings.NAMESPACE, this.HvOffset1kV.ToString());
                w.WriteElementString(Settings.PREFIX, "maxkV", Settings.NAMESPACE, this.HvOffsetMaxkV.ToString());
                // Scaled back to thousandths and truncated toward zero: 1.2345 is written as 1234.
                w.WriteElementString(Settings.PREFIX, "fullVoltageMon", Settings.NAMESPACE, ((int)(this.FullVoltageMon*1000)).ToString());
                w.WriteElementString(Settings.PREFIX, "meteringOffset", Settings.NAMESPACE, ((int)(this.MeteringOffset*1000)).ToString());
                w.WriteEndElement();

                w.WriteStartElement(Settings.PREFIX, "ADCcalibration", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "automatic", Settings.NAMESPACE, this.adcautomatic.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "gain", Settings.NAMESPACE, ((int)(this.adcgain * 1000)).ToString());
                w.WriteElementString(Settings.PREFIX, "offset", Settings.NAMESPACE, ((int)(this.adcoffset * 1000)).ToString());
                w.WriteEndElement();

                // The DoOnce flags are written so the one-time steps in load() do not run again.
                w.WriteStartElement(Settings.PREFIX, "DoOnce", Settings.NAMESPACE);
                w.WriteElementString(Settings.PREFIX, "OvdResetSheathTest", Settings.NAMESPACE, this.DoOnce_OvdResetSheathTest.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "OvdResetLocate", Settings.NAMESPACE, this.DoOnce_OvdResetLocate.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "OvdDefaultDelayTime", Settings.NAMESPACE, this.DoOnce_OvdDefaultDelayTime.ToString().ToLower());
                w.WriteElementString(Settings.PREFIX, "EzrStDefaultThumping", Settings.NAMESPACE, this.DoOnce_EzrStDefaultThumping.ToString().ToLower());
                w.WriteEndElement();

                // END User settings
                w.WriteEndElement();
                #endregion

                // Reached only when every write above succeeded; swaps the pending config in as
                // the active one on the process-wide instance.
                if (SettingsSingleton.getInstance().ChangedUnitSettings != null)
                {
                    // Accepting changes from now               
                    SettingsSingleton.getInstance().unitConfig = SettingsSingleton.getInstance().ChangedUnitSettings;                    
                }
                
                // Clearing through the property raises unitSettingsChangeEnd when a pending config
                // existed.
                SettingsSingleton.getInstance().ChangedUnitSettings = null;
            }
            catch (Exception e)
            {
                // The exception is only logged; callers of store() get no sign that the write
                // failed.
                TraceMonitor.Write(e.StackTrace);
            }
            finally
            {
                try
                {
                    // w is null if Create threw; that exception is swallowed too.
                    w.Close();
                }
                catch (Exception) { }
            }
            // Raised after success and failure alike, outside the try.
            this.settingsChangedEvent();            
        }
        /* END Settings object functions */

        /* BEGIN xml deserialization functions */
        private bool tryParse(string str, out int value, int min, int max)
        {
            // Parses with Convert.ToInt32 and accepts the value only inside min..max, both ends
            // included; surrounding whitespace is allowed but "5.0" fails. A parsed value outside
            // the range is left in value with false returned, and the callers here use value only
            // on true.
            value = 0;

            try
            {
                value = Convert.ToInt32(str);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            if (value <= max && value >= min)
                return true;

            return false;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false" in any case, with surrounding
        /// whitespace; "1", "yes" or an empty text give false with value false.
        /// </summary>
        private bool tryParse(string str, out bool value)
        {
            value = false;

            try
            {
                value = Convert.ToBoolean(str);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses any long with no range check; the burnARM cooldown ticks go through it.
        /// </summary>
        private bool tryParse(string str, out long value)
        {
            value = 0;

            try
            {
                value = Convert.ToInt64(str);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns every comma into a dot and parses with the invariant culture, so "1,5" and "1.5"
        /// both give 1.5, while "1,000.5" becomes "1.000.5" and fails; the range check includes
        /// both ends.
        /// </summary>
        private bool tryParse(string str, out double value, double min, double max)
        {            
            value = 0;

            try
            {
                str = str.Replace(",", ".");
                value = Convert.ToDouble(str, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return false;
            }

            if (value <= max && value >= min)
                return true;

            return false;
        }

        /// <summary>
        /// Enum.Parse ignores case, so "high" matches High; numeric text is accepted as well, even
        /// a number that names no member, and the caller's cast then holds that raw value.
        /// </summary>
        private bool tryParse(string str, Type enumType, out object value)
        {
            value = null;
            try
            {
                value = Enum.Parse(enumType, str, true);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /* END */
    }
}
