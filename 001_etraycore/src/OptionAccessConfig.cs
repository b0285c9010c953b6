/*
 * Decides which menu options a user may see, using a 64-bit mask per operator mode in which bit n
 * stands for the option whose enum value is n. The constructor seeds the masks by unit type, adds
 * the service mode mask, and then overlays any masks saved in the settings XML; store writes them
 * back. isAllowed takes the mode from the logged-in user. It sends all-access users to a fixed
 * table, sends configurable options to isConfiguredOptionAllowed (mask plus per-option checks
 * against the OptionContext and settings), and applies hard-coded rules to the rest.
 * getAllowedOptions runs isAllowed over oList to build a menu, with fixed lists for reopened
 * traces and the cable-end confirmation step.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml; 
using System.IO;
using System.Globalization;
namespace etray_core
{
    /// <summary>
    /// Central control to defin what options are accesible in what OperatorMode. 
    /// Further context can be supplied by providing a OptionContext-object
    /// 
    /// Direct accessing this object is discouraged, use only MenuControllerFactory.CONFIG as accessor
    /// to make stubbing and mocking easier, for creating UnitType specialized Implementations
    /// extend this class and override isAllowed(OperatorMode, Option, OptionType, OptionContext)
    /// </summary>
    public class OptionAccessConfig
    {
        public class ImportException : Exception
        {
            public ImportException()
                : base()
            {
            }
        }
        /// <summary>
        /// Thrown by load when checkUnitType is set and the file's unit type differs from the
        /// configured one; it is the only exception load lets escape.
        /// </summary>
        public class InvalidUnitTypeException : ImportException
        {
            public InvalidUnitTypeException()
                : base()
            {
            }
        }

        /// <summary>
        /// load only accepts a root and unittype element in this namespace, so changing it makes
        /// earlier stored files load as if they were missing.
        /// </summary>
        private const string NAMESPACE = "http://etray.example/optionsettings/v1.0";
        private const string PREFIX = "etray";
        /// <summary>
        /// Snapshot of the locate state read by the rules below; several isAllowed branches
        /// dereference it without a null check, so pass a context except where the code tests for
        /// null.
        /// </summary>
        public class OptionContext
        {
            public Const.OptionType LocateOptionTyp { get; set; }
            public Const.LocateMode LocateMode { get; set; }
            public bool InICEMode { get; set; }
            public bool TextMode { get; set; }
            public bool WorkingOnReopendTrace { get; set; }
            public bool ReopenedTraceWasMultishot { get; set; }
            public bool IsZoomPossible { get; set; }
            public bool TransformerSearchRealized { get; set; }
            public bool LiveCapteringEnabled { get; set; }
            public bool AfterShoot { get; set; }
            public bool SearchTransformersWithChangedSetup { get; set; }
            public bool TriggerReceived { get; set; }
            public bool InConfirmCableEndStep { get; set; }
            public bool CableEndFoundAutomatically { get; set; }
            public bool CableEndMoved { get; set; }
            /// <summary>
            /// Derived rather than stored, so it needs no entry in clone.
            /// </summary>
            public bool CableEndHasBeenSet { get { return CableEndMoved || CableEndFoundAutomatically; } }
            public OptionAccessConfig OptionConfig { get; set; }
            /// <summary>
            /// Copies each property by hand, so a new settable property must be added here or
            /// clones lose it; OptionConfig is copied as a reference, so the clone shares the same
            /// config object.
            /// </summary>
            public OptionContext clone()
            {
                return new OptionContext()
                {
                    AfterShoot = AfterShoot,
                    IsZoomPossible = IsZoomPossible,
                    LiveCapteringEnabled = LiveCapteringEnabled,
                    LocateMode = LocateMode,
                    TextMode = TextMode,
                    LocateOptionTyp = LocateOptionTyp,
                    TransformerSearchRealized = TransformerSearchRealized,
                    WorkingOnReopendTrace = WorkingOnReopendTrace,
                    SearchTransformersWithChangedSetup = SearchTransformersWithChangedSetup,
                    TriggerReceived = TriggerReceived,
                    OptionConfig = OptionConfig,
                    InConfirmCableEndStep = InConfirmCableEndStep,
                    ReopenedTraceWasMultishot = ReopenedTraceWasMultishot,
                    InICEMode = InICEMode,
                    CableEndFoundAutomatically = CableEndFoundAutomatically,
                    CableEndMoved = CableEndMoved
                };
            }
        }
        /// <summary>
        /// Per-mode bit masks: option value n is enabled when bit n is set, as tested by shifting 1
        /// left by (int)option. When the current mode is not AllAccess and a mode has no entry,
        /// every option is refused for it.
        /// </summary>
        protected Dictionary<Const.OperatorMode, ulong> configMap = new Dictionary<Const.OperatorMode, ulong>();
        /// <summary>
        /// List of all available Options to be searched in configMap
        /// to create a list of allowed options for accessing option-lists
        /// based on configMap configuration
        /// </summary>
        protected Const.Option[] oList = new Const.Option[] {
                Const.Option.FAULT_TRACE_SELECTION,
                Const.Option.ZOOM,
                Const.Option.POSITION_CURSOR_ONE,
                Const.Option.POSITION_CURSOR_TWO,
                Const.Option.MOVE_CABLE_END,
                Const.Option.CHANGE_RATE_FACTOR,
                Const.Option.GAIN,
                Const.Option.PULSEWIDTH,
                Const.Option.DELAYTIME,
                Const.Option.ENABLE_LIVECAPTURING,
                Const.Option.DISABLE_LIVECAPTURING,
                Const.Option.FIND_TRANSFORMERS,
                Const.Option.CHANGE_TRANSFORMER_SENSITIVITY,
                Const.Option.HOLD_TRACE,
                Const.Option.MOVE_TRACE,
                Const.Option.MOVE_TRACE_Y,
                Const.Option.MOVE_ZERO_POINT,
                Const.Option.OPEN_TRACE_MEMORY,
                Const.Option.STORE_CURRENT_TRACE,
                Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH,
                Const.Option.STORE_FULLTRACE_TO_USB
            };

        /// <summary>
        /// When we are working on a project and slice 
        /// the trace then only these options are allowed.
        /// FaultTraceSelection is not allowed because it needs a backup of all trace 
        /// data. The backup is automatically created during autosearch.
        /// </summary>
        protected List<Const.Option> REOPENED_TRACE_OPTIONS = new List<Const.Option>() { 
            Const.Option.ZOOM
            , Const.Option.POSITION_CURSOR_ONE
            , Const.Option.POSITION_CURSOR_TWO
            , Const.Option.MOVE_CABLE_END
            , Const.Option.CHANGE_RATE_FACTOR
            , Const.Option.MOVE_ZERO_POINT }; 

        /// <summary>
        /// Returned as-is during the cable-end confirmation step, without any isAllowed checks.
        /// </summary>
        public List<Const.Option> PRE_CONFIRM_CABLE_END_OPTIONS = new List<Const.Option>() { 
            Const.Option.ZOOM
            , Const.Option.MOVE_CABLE_END
            , Const.Option.CHANGE_RATE_FACTOR
            , Const.Option.GAIN };
        /// <summary>
        /// Constructor for OptionAccessConfig, sets up basic option availability
        /// configuration as bit-fields
        /// 
        /// EZRestore, EZThump and SmartThump setups use <see cref="Const.Option"/> and a key from
        /// <see cref="Const.OperatorMode"/>. Derivate Implementations of this Class can override
        /// these behaviours.
        /// </summary>
        public OptionAccessConfig()
        {
            // Unit types without a case get only the service mode mask, plus whatever load adds
            // from the file.
            switch (SettingsSingleton.getInstance().UnitSettings.UnitType)
            {
                case Const.UnitType.UN_EZRestore:
                    configMap.Add(Const.OperatorMode.QuickStep, str2ulong("3203DF7E"));
                    configMap.Add(Const.OperatorMode.Expert, str2ulong("3203DF7E"));
                    break;
                case Const.UnitType.UN_EZThump:
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_EZThump_V3:
                    configMap.Add(Const.OperatorMode.QuickStep, str2ulong("3203DF7E"));
                    configMap.Add(Const.OperatorMode.Expert, str2ulong("3203DF7E"));
                    break;
                case Const.UnitType.UN_SmartThump:
                case Const.UnitType.UN_SmartThump_V2:
                    configMap.Add(Const.OperatorMode.QuickStep, str2ulong("3203DF7E"));
                    configMap.Add(Const.OperatorMode.StepByStep, str2ulong("0000195C"));
                    configMap.Add(Const.OperatorMode.Expert, str2ulong("3203DF7E"));
                    break;
                case Const.UnitType.UN_TDR3050:
                case Const.UnitType.UN_TDR3060:
                    configMap.Add(Const.OperatorMode.QuickStep, str2ulong("3203DF7E"));
                    configMap.Add(Const.OperatorMode.StepByStep, str2ulong("3203DF7E"));
                    configMap.Add(Const.OperatorMode.Expert, str2ulong("3203DF7E"));
                    break;
            }
            // Added after the switch for every unit type, so a unit type case must never add
            // TORTEDORService or Dictionary.Add will throw.
            configMap.Add(Const.OperatorMode.TORTEDORService, str2ulong("33C3DFFE"));
            // Runs after the defaults so saved masks override them; checkUnitType is false, so a
            // file written for another unit type is still applied, and a missing or damaged file
            // leaves the defaults.
            load();
        }
        public Const.OperatorMode CurrentMode
        {
            get
            {
                // EZRestore units are always in QuickStep, whoever is logged in.
                if (Const.UnitType.UN_EZRestore == SettingsSingleton.getInstance().UnitSettings.UnitType)
                {
                    return Const.OperatorMode.QuickStep;
                }
                switch (SettingsSingleton.getInstance().LoggedInUser)
                {
                    case Settings.LoggedInUserType.OPERATOR:
                        return Const.OperatorMode.QuickStep;
                    case Settings.LoggedInUserType.CUSTOMER:
                        // AllAccess gets no configMap entry from the constructor; its answers come
                        // from isAllowedWithAllAccess.
                        if (SettingsSingleton.getInstance().AllAccessEnabled)
                        {
                            return Const.OperatorMode.AllAccess;
                        }
                        return Const.OperatorMode.Expert;
                    case Settings.LoggedInUserType.TORTEDOR_SERVICE:
                        return Const.OperatorMode.TORTEDORService;
                    default:
                        return Const.OperatorMode.QuickStep;
                }
            }
        }
        /// <summary>
        /// Wrapper-method to hide parsing of hex-values into integers from
        /// Constructor and deserialize method
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private ulong str2ulong(string value)
        {
            // Parses hex without a "0x" prefix; non-hex text or more than 16 digits throws, which
            // escapes from the constructor's defaults but is swallowed inside load.
            return ulong.Parse(value, NumberStyles.AllowHexSpecifier);
        }
        /// <summary>
        /// Those options that are always displayed inside settings menu are not 
        /// configurable over option-matrix
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual bool isOptionConfigurable(Const.Option option)
        {
            // A true result sends isAllowed through the mask-based isConfiguredOptionAllowed;
            // every other option is decided by the hard-coded rules in isAllowed.
            switch (option)
            {
                case Const.Option.ZOOM:
                case Const.Option.POSITION_CURSOR_ONE:
                case Const.Option.POSITION_CURSOR_TWO:
                case Const.Option.HOLD_TRACE:
                case Const.Option.MOVE_CABLE_END:
                case Const.Option.CHANGE_RATE_FACTOR:
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY:
                case Const.Option.GAIN:
                case Const.Option.PULSEWIDTH:
                case Const.Option.DELAYTIME:
                case Const.Option.OPEN_TRACE_MEMORY:
                case Const.Option.STORE_CURRENT_TRACE:
                case Const.Option.MOVE_ZERO_POINT:
                case Const.Option.MOVE_TRACE_Y:
                case Const.Option.ENABLE_LIVECAPTURING:
                case Const.Option.DISABLE_LIVECAPTURING:
                case Const.Option.FIND_TRANSFORMERS:
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// @see find_transformers-Row in OptionAccessMatrix
        /// </summary>
        /// <param name="optionConfigured"></param>
        /// <param name="sectionalizingEnabled"></param>
        /// <param name="optionCtx"></param>
        /// <returns></returns>
        public virtual bool isFindTransformersAllowed(bool optionConfigured, bool sectionalizingEnabled, OptionContext optionCtx)
        {
            // Without a context only the mask and sectionalizing matter; with one, the cable end
            // must also have been found automatically or moved.
            if (null == optionCtx)
            {
                return optionConfigured ? sectionalizingEnabled : false;
            }
            return (optionConfigured
                && sectionalizingEnabled
                && (optionCtx.CableEndFoundAutomatically || optionCtx.CableEndMoved));
        }

        /// <summary>
        /// @see change_transformers_sensitivity-Row in OptionAccessMatrix
        /// </summary>
        /// <param name="optionConfigured"></param>
        /// <param name="findTransformersAllowed"></param>
        /// <param name="optionCtx"></param>
        /// <returns></returns>
        public virtual bool isChangeTransformerSensitivityAllowed(bool optionConfigured, bool findTransformersAllowed, OptionContext optionCtx)
        {
            // With a context, transformer sensitivity also needs a finished transformer search.
            if (null == optionCtx)
            {
                return optionConfigured ? findTransformersAllowed : false;
            }
            return (optionConfigured
                && findTransformersAllowed
                && optionCtx.TransformerSearchRealized);
        }

        /// <summary>
        /// test if given option can be provided to User in current operatorMode
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual bool isConfiguredOptionAllowed(Const.OperatorMode mode, Const.Option option, Const.OptionType optionType, OptionContext optionCtx)
        {
            if (!configMap.ContainsKey(mode)) return false;
            // For example, an option with value 5 gives mask 0x20, and the option counts as
            // configured only if that bit is set in the mode's matrix.
            ulong mask = (((ulong)1) << (int)option);
            ulong matrix = configMap[mode];
            ulong result = matrix & mask;
            bool optionConfigured = result == mask;
            // A sectionalizing setting above 0 enables the transformer options; this value feeds
            // only those two cases.
            bool sectionalizingEnabled = SettingsSingleton.getInstance().UnitSettings.Sectionalizing > 0;
            switch (option)
            {
                case Const.Option.FIND_TRANSFORMERS:
                    return isFindTransformersAllowed(optionConfigured, sectionalizingEnabled, optionCtx);
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY:
                    {
                        // Sensitivity depends on the find-transformers result, so it is never
                        // offered while finding transformers is not.
                        bool findTransformerAllowed = isFindTransformersAllowed(optionConfigured, sectionalizingEnabled, optionCtx);
                        return isChangeTransformerSensitivityAllowed(optionConfigured, findTransformerAllowed, optionCtx);
                    }
                case Const.Option.CHANGE_RATE_FACTOR:
                    // Rate factor is hidden whenever lengths are shown in feet, whatever the mask
                    // says; otherwise the break falls through to the plain mask test.
                    if (Settings.MeasuringUnit.Feet == SettingsSingleton.getInstance().MeasuringUnitLength)
                    {
                        return false;
                    }
                    break;
                case Const.Option.DELAYTIME:
                    return isDelayTimeAllowed(optionConfigured);
                case Const.Option.ENABLE_LIVECAPTURING:
                    return isEnableLiveCapturingAllowed(optionCtx, optionConfigured);
                case Const.Option.DISABLE_LIVECAPTURING:
                    return isDisableLiveCapturingAllowed(optionCtx, optionConfigured);
                case Const.Option.FIND_OPTGAIN_ATPOINT:
                    return false;
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
                    return isFulltraceToUSBAllowed(mode, optionConfigured);
            }
            // Options without a special case are decided by their mask bit alone.
            if (optionConfigured)
            {
                return true;
            }
            return false;
        }

        private static bool isFulltraceToUSBAllowed(Const.OperatorMode mode, bool optionConfigured)
        {
            // The full-trace USB export with gain and pulse width needs both its bit and the
            // service mode.
            if (optionConfigured && Const.OperatorMode.TORTEDORService == mode)
            {
                return true;
            }
            return false;
        }

        private static bool isDelayTimeAllowed(bool optionConfigured)
        {
            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            // Delay time is never offered on multishot capture boards.
            if (!(Const.CaptureBoardType.MULTISHOT == captureBoardType))
            {
                if (optionConfigured)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When user has enabled live-capture disabling live capture must be possible
        /// </summary>
        private static bool isDisableLiveCapturingAllowed(OptionContext optionCtx, bool optionConfigured)
        {
            // Without a context the mask alone decides; with one, this and
            // isEnableLiveCapturingAllowed are mutually exclusive, so the menu shows only the
            // toggle that changes the current state.
            if (null == optionCtx)
            {
                return optionConfigured ? true : false;
            }
            if (optionCtx.LiveCapteringEnabled)
            {
                if (optionConfigured)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When user has disabled live-capture enabling live capture must be possible
        /// </summary>
        protected static bool isEnableLiveCapturingAllowed(OptionContext optionCtx, bool optionConfigured)
        {
            if (null == optionCtx)
            {
                return optionConfigured ? true : false;
            }
            if (!optionCtx.LiveCapteringEnabled)
            {
                if (optionConfigured)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Test that in current OperatorMode given option is allowed
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual bool isAllowed(Const.Option option, Const.OptionType optionTyp, OptionContext lc)
        {
            // Evaluates against the mode derived from the logged-in user.
            bool result = isAllowed(CurrentMode, option, optionTyp, lc);
            return result;
        }
        public virtual bool isAllowed(Const.OperatorMode mode, Const.Option option, Const.OptionType optionTyp, OptionContext lc)
        {
            // Tests CurrentMode rather than the mode argument, so an all-access user gets the
            // all-access table even when another mode is passed in.
            if (CurrentMode == Const.OperatorMode.AllAccess)
            {
                return isAllowedWithAllAccess(option, optionTyp, lc);
            }
            // Configurable options return here; everything below handles only the non-configurable
            // ones.
            if (isOptionConfigurable(option))
            {
                return isConfiguredOptionAllowed(mode, option, optionTyp, lc);
            }
            if (!configMap.ContainsKey(mode))
                return false;
            // A NONE option type is refused for every non-configurable option.
            if (optionTyp == Const.OptionType.NONE)
                return false;
            if (option == Const.Option.CALIBRATE_ADC_GAIN || option == Const.Option.CALIBRATE_ADC_OFFSET)
                return false;
            if (option == Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH)
            {
                if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE) { return true; }
                return false;
            }
            // an multishot fault-trace-selection menu is only allowed after the current fault 
            // location hass been calculated. this implicates that the menu is visible in after-shot state.
            if (option == Const.Option.FAULT_TRACE_SELECTION)
            {
                // Fault trace selection ignores the mask: on a multishot board after a shot it is
                // offered only as SIMPLE, and on a reopened multishot trace it is offered for any
                // type other than NONE.
                if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT
                    && lc.AfterShoot)
                {
                    if (optionTyp == Const.OptionType.SIMPLE)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (lc.ReopenedTraceWasMultishot)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            // The key is known to exist here because of the ContainsKey check above.
            ulong matrix = configMap[mode];
            ulong mask = (((ulong)1) << (int)option);

            // Move trace depends only on ICE mode and is decided before the mask test, so its bit
            // has no effect.
            if (option == Const.Option.MOVE_TRACE)
            {
                if (lc.InICEMode)
                    return true;
                else
                    return false;
            }
            // Reset zero point is offered when moving the zero point is allowed and the settings
            // zero point differs from the one in memory; otherwise it falls through to its own
            // mask bit.
            if (option == Const.Option.RESET_ZERO_POINT && isAllowed(mode, Const.Option.MOVE_ZERO_POINT, optionTyp, lc)
                && SettingsSingleton.getInstance().ZeroPoint != Memory.getInstance().ZeroPoint)
            {
                return true;
            }
            if ((matrix & mask) == 0)
                return false;
            // Without a context the mask bit alone decides the remaining options.
            if (lc == null) return true;
            // On a reopened trace only the two cursors stay available.
            if (lc.WorkingOnReopendTrace && option != Const.Option.POSITION_CURSOR_ONE && option != Const.Option.POSITION_CURSOR_TWO)
                return false;
            if (option == Const.Option.ENABLE_LIVECAPTURING)
            {
                if (!lc.LiveCapteringEnabled)
                    return true;
                else
                    return false;
            }
            if (option == Const.Option.DISABLE_LIVECAPTURING)
            {
                if (lc.LiveCapteringEnabled)
                    return true;
                else
                    return false;
            }
            if (lc.WorkingOnReopendTrace)
            {
                if (option == Const.Option.POSITION_CURSOR_ONE)
                    return true;
                else if (option == Const.Option.POSITION_CURSOR_TWO)
                    return true;
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// all access allows only options that are not configurable over access-matrix
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public virtual bool isAllowedWithAllAccess(Const.Option option, Const.OptionType optionType, OptionContext locateContext)
        {
            // With no context, nothing is allowed in all-access mode.
            if (null == locateContext)
            {
                return false;
            }
            // configMap is not consulted here; the answer comes from this table, the context and
            // the capture board type alone.
            switch (option)
            {
                // available all the time
                case Const.Option.ZOOM:
                case Const.Option.POSITION_CURSOR_ONE:
                case Const.Option.POSITION_CURSOR_TWO:
                case Const.Option.HOLD_TRACE:
                case Const.Option.MOVE_CABLE_END:
                case Const.Option.GAIN:
                case Const.Option.PULSEWIDTH:
                case Const.Option.OPEN_TRACE_MEMORY:
                case Const.Option.STORE_CURRENT_TRACE:
                case Const.Option.MOVE_ZERO_POINT:
                case Const.Option.MOVE_TRACE_Y:
                case Const.Option.MOVE_TRACE:
                case Const.Option.RESET_ZERO_POINT:
                    // Blocked on a reopened trace, and move trace additionally needs ICE mode.
                    if (locateContext.WorkingOnReopendTrace) return false;
                    else if ((Const.Option.MOVE_TRACE == option) && !locateContext.InICEMode) { return false; }
                    else return true;
                case Const.Option.DELAYTIME:
                    if (Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType)
                    {
                        return false;
                    }
                    return true;
                case Const.Option.CHANGE_RATE_FACTOR: return true;
                case Const.Option.ENABLE_LIVECAPTURING:
                    if (locateContext.WorkingOnReopendTrace) return false;
                    else if (locateContext.LiveCapteringEnabled) return false;
                    else return true;
                case Const.Option.DISABLE_LIVECAPTURING:
                    if (locateContext.WorkingOnReopendTrace) return false;
                    else if (locateContext.LiveCapteringEnabled) return true;
                    else return false;
                case Const.Option.ENABLE_TEXT_TRACEVIEW: return false;
                case Const.Option.STORE_FULLTRACE_TO_USB:
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
                    return false;
                case Const.Option.FIND_OPTGAIN_ATPOINT: return false;
                case Const.Option.CALIBRATE_ADC_GAIN: return false;
                case Const.Option.CALIBRATE_ADC_OFFSET: return false;
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY:
                    if (locateContext.TransformerSearchRealized) return true; else return false;
                case Const.Option.FIND_TRANSFORMERS: return false;
                // Loading a trace from memory stays allowed even on a reopened trace.
                case Const.Option.LOAD_TRACE_FROM_MEMORY: return true;
                case Const.Option.TDR_FILTER_SELECT: return false;
                case Const.Option.FAULT_TRACE_SELECTION:
                    // Unlike isAllowed, a reopened multishot trace does not enable this here; only
                    // a multishot board after a shot with the SIMPLE type does.
                    if (Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType)
                    {
                        if (locateContext.AfterShoot)
                        {
                            if (optionType == Const.OptionType.SIMPLE) { return true; }
                            else { return false; }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    return false;
            }

            // Any option not listed in the switch is refused.
            return false;
        }

        /// <summary>
        /// Changes the mask in memory only; call store to persist it. For example, option 3 gives
        /// mask 0x8 and eFlag 0x800000000; both bits are cleared, and bit 3 is set again only for
        /// SIMPLE. A mode without an entry starts from 0 and gets a new entry.
        /// </summary>
        public void setPermission(Const.OperatorMode mode, Const.Option option, Const.OptionType optionTyp)
        {
            ulong matrix = (ulong)(configMap.ContainsKey(mode) ? configMap[mode] : 0);
            ulong mask = (((ulong)1) << (int)option);
            //reset bit 
            matrix &= ~mask;
            //reset enhanced flag
            ulong eFlag = mask << 32;
            matrix &= ~eFlag;

            if (optionTyp == Const.OptionType.SIMPLE) matrix |= mask;

            configMap[mode] = matrix;
            GenericLogging log = new GenericLogging();
            log.AddTextToLog("TDR " + option.ToString() + ((optionTyp == Const.OptionType.NONE) ? " Disabled" : " Enabled") + " in " + mode.ToString() + " mode");
        }

        /// <summary>
        /// Create a list of allowed options for the given context.
        /// </summary>
        /// <param name="optionType"></param>
        /// <returns></returns>
        public Const.Option[] getAllowedOptions(Const.OptionType optionType, OptionContext lc)
        {
            // The branches run in order: a reopened trace wins even for all-access users, then
            // all-access, then the cable-end step. lc is read straight away, so it must not be
            // null.
            List<Const.Option> options = new List<Const.Option>();
            if (lc.WorkingOnReopendTrace)
            {
                if (lc.ReopenedTraceWasMultishot)
                {
                    // Copies the shared list before inserting, so REOPENED_TRACE_OPTIONS itself
                    // stays unchanged.
                    List<Const.Option> oopts = new List<Const.Option>(REOPENED_TRACE_OPTIONS);
                    oopts.Insert(0, Const.Option.FAULT_TRACE_SELECTION);
                    return oopts.ToArray();
                }
                else
                {
                    return REOPENED_TRACE_OPTIONS.ToArray();
                }
            }
            if (CurrentMode == Const.OperatorMode.AllAccess)
            {
                // All-access users skip the cable-end step list and get every oList option that
                // passes the all-access table.
                foreach (Const.Option o in oList)
                {
                    if (isAllowed(o, optionType, lc))
                    {
                        options.Add(o);
                    }
                }
                return options.ToArray();
            }
            if (lc.InConfirmCableEndStep)
            {
                return PRE_CONFIRM_CABLE_END_OPTIONS.ToArray();
            }
            foreach (Const.Option o in oList)
            {
                if (isAllowed(o, optionType, lc))
                {
                    options.Add(o);
                }
            }
            return options.ToArray();
        }

        public void store()
        {
            // On Windows CE the file lives under a fixed program folder on the device; elsewhere
            // it is written to the current directory.
            string fallbackPath = @"WinCE".Equals(Environment.OSVersion.Platform.ToString()) ? @"\FFSDISK\Program Files\etray\" : ".";
            store(fallbackPath + "/etray-option-settings.xml");
        }
        public void store(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            XmlWriter writer = null;

            try
            {
                writer = XmlWriter.Create(filename, settings);
                // Layout: a root element, then unittype, then one option element per mode with the
                // mode name and the mask as hex; {0:X8} pads to at least 8 digits, and longer
                // masks are written in full and parse back through str2ulong.
                writer.WriteStartElement(PREFIX, "etray-option-settings", NAMESPACE);

                writer.WriteElementString(PREFIX, "unittype", NAMESPACE, SettingsSingleton.getInstance().UnitSettings.UnitType.ToString());
                foreach (Const.OperatorMode mode in configMap.Keys)
                {
                    writer.WriteStartElement(PREFIX, "option", NAMESPACE);
                    writer.WriteStartAttribute("mode"); writer.WriteString(mode.ToString()); writer.WriteEndAttribute();
                    writer.WriteStartAttribute("value"); writer.WriteString(String.Format("{0:X8}", configMap[mode]));
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.Close(); // closes the stream
            }
            catch (Exception ex)
            {
                // Failures are only logged to the trace monitor, so callers get no sign that the
                // file was not written.
                TraceMonitor.Write("Error while save option config occured! " + ex.Message);
            }
        }

        public void load()
        {
            string fallbackPath = @"WinCE".Equals(Environment.OSVersion.Platform.ToString()) ? @"\FFSDISK\Program Files\etray\" : ".";
            string filename = fallbackPath + "/etray-option-settings.xml";
            load(filename, false);
        }

        /// <summary>
        /// Overwrites or adds a mask for each mode found in the file and leaves modes absent from
        /// it untouched. An error part-way keeps the masks already applied, because updates go
        /// straight into configMap.
        /// </summary>
        public void load(string filename, bool checkUnitType)
        {
            XmlReaderSettings settings = new XmlReaderSettings()
                                            {
                IgnoreWhitespace = true
                                            };
            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(filename, settings);
                reader.ReadStartElement("etray-option-settings", NAMESPACE);
                // Enum.Parse is case-sensitive here, so the unit type name must match the enum
                // member exactly.
                Const.UnitType unitType = (Const.UnitType)Enum.Parse(typeof(Const.UnitType),
                    reader.ReadElementContentAsString("unittype", NAMESPACE), false);
                if (checkUnitType && unitType != SettingsSingleton.getInstance().UnitSettings.UnitType)
                {
                    throw new InvalidUnitTypeException();
                }
                reader.ReadToDescendant("option");
                do
                {
                    reader.MoveToAttribute("mode");
                    string strMode = reader.ReadContentAsString();
                    reader.MoveToAttribute("value");
                    string strValue = reader.ReadContentAsString();
                    Const.OperatorMode mode = (Const.OperatorMode)Enum.Parse(typeof(Const.OperatorMode), strMode, false);
                    if (configMap.ContainsKey(mode))
                    {
                        configMap[mode] = str2ulong(strValue);
                    }
                    else
                    {
                        configMap.Add(mode, str2ulong(strValue));
                    }
                } while (reader.ReadToNextSibling("option", NAMESPACE));

            }
            catch (InvalidUnitTypeException ex)
            {
                // Rethrown so the caller learns about the mismatch; every other exception is
                // swallowed by the next handler.
                throw ex;
            }
            catch (Exception)
            {
                // file not exists or is damaged, ignore it 
                return;
            }
            finally
            {
                try
                {
                    // reader is still null when XmlReader.Create threw; the inner catch absorbs
                    // the exception this raises.
                    reader.Close();
                }
                catch (Exception) { }
            }
        }
    }
}
