/*
 * Builds the menu of options offered from a measuring screen. initializeScreen(ssp) takes the
 * parameter map from the passed state and reads the measuring state and chosen option type from
 * it. It packs them into an OptionContext and adds one item for each option the access config
 * allows, in a fixed order, then a service-only filtering entry and a return entry last. The
 * config comes from the map under KEY_OPTION_CONFIG when present, otherwise from getOptionConfig,
 * which subclasses override. On leaving, the saved menu state is rewrapped in a subclass that adds
 * a CalledFrom property.
 */
using System;
using System.Drawing;
using etray_core.gui.screen;

namespace etray_core.MeasuringMethods
{
    public class MeasuringMethodSelectOptionScreen : DefaultScrollingMenuScreen
    {
        public MeasuringMethodSelectOptionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasuringMethodSelectOptionScreen, size, etrayScreen)
        {

        }

        /// <summary>
        /// Lets subclasses register under their own screen key, as the ICE variant does with
        /// ScreenKey.ICESelectOptionScreen.
        /// </summary>
        public MeasuringMethodSelectOptionScreen(ScreenKey screenKey,Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
            
        } 

        public static String KEY_CALLED_FROM_MEASURMENT_METHOD = "MeasuringMethodSelectOptionScreen.calledFrom";
        /// <summary>
        /// Map entry read as a Const.OptionType; initializeScreen(ssp) falls back to SIMPLE when it
        /// cannot be read.
        /// </summary>
        public static String KEY_SELECTED_OPTIONTYPE = "MeasuringMethodSelectOptionScreen.selectedOptionType";
        /// <summary>
        /// Optional map entry holding an OptionAccessConfig that takes precedence over
        /// getOptionConfig for this screen instance.
        /// </summary>
        public static String KEY_OPTION_CONFIG = "MeasuringMethodSelectOptionScreen.optionConfig";
        /// <summary>
        /// Saved menu state extended with a CalledFrom screen key; leaveScreenEvent swaps it in for
        /// the base state.
        /// </summary>
        public class MeasuringMethodScreenStatePersitienz : DefaultScrollingMenuScreen.StatePersistenz
        {
            /// <summary>
            /// Copies each base property so nothing saved by the base class is lost when
            /// leaveScreenEvent replaces the state object.
            /// </summary>
            public MeasuringMethodScreenStatePersitienz(DefaultScrollingMenuScreen.StatePersistenz sp)
            {
                ChosenItem = sp.ChosenItem;
                ScreenKey = sp.ScreenKey;
                Values = sp.Values;
                ViewIndex = sp.ViewIndex;
                
            }

            /// <summary>
            /// Not set by the copy constructor or by leaveScreenEvent, so it keeps its default
            /// until other code assigns it.
            /// </summary>
            public ScreenKey CalledFrom { get; set; }
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            // A saved menu state contributes its Values map; any other ssp is cast straight to
            // ScreenKeyValueMap, which throws InvalidCastException for other types and leaves
            // values null for a null ssp, so the first lookup fails.
            ScreenKeyValueMap values = (ssp is StatePersistenz)?((StatePersistenz)ssp).Values:(ScreenKeyValueMap)ssp;
            // The map is kept in the inherited extParams before any lookup, so it is stored even
            // if a later lookup throws.
            extParams = values;

            // Unlike the option type below, this entry has no fallback: its fields are read
            // unguarded when filling the context, so it must be a LocateScreenState.
            MeasuringMethodScreen.LocateScreenState locateScreenState = (MeasuringMethodScreen.LocateScreenState)values.Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS);

            OptionAccessConfig.OptionContext context = new OptionAccessConfig.OptionContext();

            // Any exception while reading or unboxing this entry, such as a null or non-OptionType
            // value, selects the SIMPLE option type.
            try
            {
                context.LocateOptionTyp = (Const.OptionType)values.Value(KEY_SELECTED_OPTIONTYPE);
            }
            catch (Exception)
            {
                context.LocateOptionTyp = Const.OptionType.SIMPLE;
            }

            // Sectionalizing mode maps to SECTION; every other state maps to STANDARD.
            context.LocateMode = (locateScreenState.InSectionalizingMode) ? Const.LocateMode.SECTION : Const.LocateMode.STANDARD;
            // The remaining flags are copied one to one so isAllowed can judge each option against
            // the reopened-trace, zoom, transformer-search, live-capture and shot state.
            context.WorkingOnReopendTrace = locateScreenState.WorkingOnReopendTrace;
            context.ReopenedTraceWasMultishot = locateScreenState.ReopenedTraceWasMultishot;
            context.IsZoomPossible = locateScreenState.isZoomPossible;
            context.TransformerSearchRealized = locateScreenState.TransformerSearchRealized;
            context.LiveCapteringEnabled = locateScreenState.LiveCapteringEnabled;
            context.AfterShoot = locateScreenState.ShootReleased;

            // A config passed in the map wins; for example, the ICE subclass's own config is used
            // only when the map has no KEY_OPTION_CONFIG entry.
            OptionAccessConfig optionAccessConfig = (values.ContainsKey(KEY_OPTION_CONFIG)) ? ((OptionAccessConfig)values.Value(KEY_OPTION_CONFIG)) : (getOptionConfig());

            // Every option is tested with the same option type and context, and the order of these
            // tests is the order of the menu: if only ZOOM and GAIN pass, the menu shows ZOOM,
            // GAIN, then the return entry.
            if (optionAccessConfig.isAllowed(Const.Option.FAULT_TRACE_SELECTION, context.LocateOptionTyp,context))
            {
                // Value and text both use the description message here and for MOVE_TRACE, while
                // the later options take their label and long text from separate keys built by
                // Util.
                menuItems.Add(new MenuItem() { key = Const.Option.FAULT_TRACE_SELECTION, value = Screen.getMessage("Locate.ExtendedOption.ChooseFaultTrace.Description"), text = Screen.getMessage("Locate.ExtendedOption.ChooseFaultTrace.Description") });
            }
            if (optionAccessConfig.isAllowed(Const.Option.MOVE_TRACE, context.LocateOptionTyp,context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.MOVE_TRACE, value = 
                    Screen.getMessage("ICE.Function.MoveTrace.Description"), text = Screen.getMessage("ICE.Function.MoveTrace.Description")
                    });
            }
            if (optionAccessConfig.isAllowed(Const.Option.ZOOM, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.ZOOM, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.ZOOM)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.ZOOM)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.POSITION_CURSOR_ONE, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.POSITION_CURSOR_ONE, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.POSITION_CURSOR_ONE)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.POSITION_CURSOR_ONE)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.POSITION_CURSOR_TWO, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.POSITION_CURSOR_TWO, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.POSITION_CURSOR_TWO)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.POSITION_CURSOR_TWO)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.MOVE_CABLE_END, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.MOVE_CABLE_END, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.MOVE_CABLE_END)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.MOVE_CABLE_END)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.CHANGE_RATE_FACTOR, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.CHANGE_RATE_FACTOR, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.CHANGE_RATE_FACTOR)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.CHANGE_RATE_FACTOR)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.CHANGE_TRANSFORMER_SENSITIVITY, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.CHANGE_TRANSFORMER_SENSITIVITY, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.CHANGE_TRANSFORMER_SENSITIVITY)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.CHANGE_TRANSFORMER_SENSITIVITY)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.FIND_TRANSFORMERS, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.FIND_TRANSFORMERS, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.FIND_TRANSFORMERS)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.FIND_TRANSFORMERS)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.GAIN, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.GAIN, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.GAIN)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.GAIN)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.PULSEWIDTH, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.PULSEWIDTH, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.PULSEWIDTH)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.PULSEWIDTH)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.DELAYTIME, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.DELAYTIME, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.DELAYTIME)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.DELAYTIME)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.HOLD_TRACE, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.HOLD_TRACE, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.HOLD_TRACE)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.HOLD_TRACE)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.OPEN_TRACE_MEMORY, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.OPEN_TRACE_MEMORY, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.OPEN_TRACE_MEMORY)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.OPEN_TRACE_MEMORY)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.STORE_CURRENT_TRACE, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.STORE_CURRENT_TRACE, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.STORE_CURRENT_TRACE)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.STORE_CURRENT_TRACE)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.MOVE_ZERO_POINT, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.MOVE_ZERO_POINT, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.MOVE_ZERO_POINT)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.MOVE_ZERO_POINT)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.RESET_ZERO_POINT, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.RESET_ZERO_POINT, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.RESET_ZERO_POINT)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.RESET_ZERO_POINT)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.MOVE_TRACE_Y, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.MOVE_TRACE_Y, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.MOVE_TRACE_Y)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.MOVE_TRACE_Y)) });
            }
            // Enabling and disabling live capture are separate options; isAllowed, given
            // context.LiveCapteringEnabled, decides which of them, if any, is listed.
            if (optionAccessConfig.isAllowed(Const.Option.ENABLE_LIVECAPTURING, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.ENABLE_LIVECAPTURING, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.ENABLE_LIVECAPTURING)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.ENABLE_LIVECAPTURING)) });
            }
            if (optionAccessConfig.isAllowed(Const.Option.DISABLE_LIVECAPTURING, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.DISABLE_LIVECAPTURING, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.DISABLE_LIVECAPTURING)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.DISABLE_LIVECAPTURING)) });
            }

            
            // Tested after the live-capture pair, so when allowed it appears just before any
            // filtering and return entries.
            if (optionAccessConfig.isAllowed(Const.Option.STORE_FULLTRACE_TO_USB, context.LocateOptionTyp, context))
            {
                menuItems.Add(new MenuItem() { key = Const.Option.STORE_FULLTRACE_TO_USB, value = Screen.getMessage(Util.getKeyForMenuItem(Const.Option.STORE_FULLTRACE_TO_USB)), text = Screen.getMessage(Util.getKeyForMenuItemDescription(Const.Option.STORE_FULLTRACE_TO_USB)) });
            }
            
            
            // Not filtered through the option config: only the logged-in user type decides, and
            // its label and description are fixed English text rather than translated messages.
            if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
            {
                menuItems.Add(new MenuItem() { key = Const.Option.TDR_FILTER_SELECT, value = "Filtering", text = "Select raw trace filtering type"});
            }      
          
            // Added unconditionally and last, with key NONE, so the menu always offers a way back
            // even when no option is allowed.
            menuItems.Add(new MenuItem() { key = Const.Option.NONE, value = Screen.getSettings().Translator.getTranslation("General.Return"), text = Screen.getSettings().Translator.getTranslation("General.Return.Description") });

            // This calls the base parameterless setup directly, not this class's override, so the
            // navigation-label settings in initializeScreen() are not applied on this path.
            base.initializeScreen();
        }

        /// <summary>
        /// The default source of option rules is the shared settings singleton; subclasses such as
        /// the ICE screen return their own config.
        /// </summary>
        public virtual OptionAccessConfig getOptionConfig()
        {
            return SettingsSingleton.getInstance().LocateOptionConfig;
        }

        public override void leaveScreenEvent(ScreenEventArgs ea)
        {
            // The cast requires the base class to have stored a
            // DefaultScrollingMenuScreen.StatePersistenz, otherwise it throws
            // InvalidCastException; the wrapped copy replaces it in the event args before the base
            // handler runs.
            MeasuringMethodScreenStatePersitienz sp = new MeasuringMethodScreenStatePersitienz((DefaultScrollingMenuScreen.StatePersistenz)ea.StatePersistenz);
            ea.StatePersistenz = sp;
            
            base.leaveScreenEvent(ea);
        }

    }
}
