/*
 * Builds the menu of locate functions whose availability can be set for one operator mode. The
 * mode arrives in the persisted state under the key owned by
 * LocateOptionSettingsSetOptionTypeScreen. The list is filtered by the rate unit, sectionalizing
 * support, capture board type, logged-in user level and the mode. Each entry is keyed by its
 * Const.Option, except the final Return entry, which uses this screen's own Field value so it can
 * be told apart from any option.
 */
using System.Drawing;

namespace etray_core.gui.screen {
    public class LocateOptionSettingsSelectOptionScreen : DefaultScrollingMenuScreen {

        /// <summary>
        /// Key type for entries that are not locate options; Return is its only member.
        /// </summary>
        public enum Field {
            Return
        }

        /// <summary>
        /// Operator mode, restored from the persisted state on each initializeScreen(ssp) call.
        /// </summary>
        protected Const.OperatorMode _mode;

        public LocateOptionSettingsSelectOptionScreen (Size size, EtrayScreen etrayScreen) : base(etray_core.ScreenKey.LocateOptionSettingsSelectOptionScreen, size, etrayScreen) {
        }


        /// <summary>
        /// Adds no menu items itself; items are built only in the overload that receives persisted
        /// state.
        /// </summary>
        public override void initializeScreen() {
            base.initializeScreen();
            // The list opens at its first entry, so only the down indicator is enabled.
            etrayScreen.turnNavigationLabelOn();
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

        public override void initializeScreen(ScreenStatePersistenz ssp) {
            // ssp must be a DefaultScrollingMenuScreen.StatePersistenz whose values hold the mode.
            // Any other type makes sp null, and the next line then throws.
            DefaultScrollingMenuScreen.StatePersistenz sp =
                ssp as DefaultScrollingMenuScreen.StatePersistenz;
            ScreenKeyValueMap skvm = sp.Values;
            // The mode is read before the items are built because the TORTEDORService entry depends on
            // it.
            _mode = (Const.OperatorMode)skvm.Value(LocateOptionSettingsSetOptionTypeScreen.KEY_MODE);
            initializeMenuItems();
            base.initializeScreen(ssp);
        }

        /// <summary>
        /// Appends the entries in a fixed order. Conditional entries are simply left out, so
        /// positions shift between units, users and modes.
        /// </summary>
        protected void initializeMenuItems() {

            // Both rate-factor variants share one option key and differ only in their texts. With
            // any other rate unit, no rate-factor entry appears.
            if (SettingsSingleton.getInstance().RateUnit  == Settings.RateFactor.NVP) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.CHANGE_RATE_FACTOR,
                        value = Screen.getMessage("LocateFunction.RateFactor.NVP"),
                        text = Screen.getMessage("LocateFunction.RateFactor.NVP.Description")
                    });
            } else if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.V2) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.CHANGE_RATE_FACTOR,
                        value = Screen.getMessage("LocateFunction.RateFactor.V2"),
                        text = Screen.getMessage("LocateFunction.RateFactor.V2.Description")
                    });
            }

            // Transformer sensitivity, and Find Transformers further down, both need a
            // sectionalizing value above zero; at zero or below, neither is listed.
            if(SettingsSingleton.getInstance().UnitSettings.Sectionalizing > 0) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.CHANGE_TRANSFORMER_SENSITIVITY,
                        value = Screen.getMessage("LocateFunction.TransformerSensibility"),
                        text = Screen.getMessage("LocateFunction.TransformerSensibility.Description")
                    });
            }

            // Delay time is offered for every capture board type except MULTISHOT.
            if(Const.CaptureBoardType.MULTISHOT != SettingsSingleton.getInstance().UnitSettings.CaptureBoardType) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.DELAYTIME,
                        value = Screen.getMessage("LocateFunction.DelayTime"),
                        text = Screen.getMessage("LocateFunction.DelayTime.Description")
                    });
            }

            // The live-capture disable and enable entries are separate options, and both are
            // always listed.
            menuItems.Add(new MenuItem {
                    key = Const.Option.DISABLE_LIVECAPTURING,
                    value = Screen.getMessage("LocateFunction.DisableLiveCaptering"),
                    text = Screen.getMessage("LocateFunction.DisableLiveCaptering.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.ENABLE_LIVECAPTURING,
                    value = Screen.getMessage("LocateFunction.EnableLiveCaptering"),
                    text = Screen.getMessage("LocateFunction.EnableLiveCaptering.Description")
                });

            // Shown to users at electrician level or higher. Its texts are fixed English strings,
            // not message lookups.
            if(Screen.getSettings().LoggedInUser >= Const.Users.USER_LEVEL_ELECTRICIAN) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH,
                        value = "Save Fulltrace to USB",
                        text = "Set-up save Fulltrace to USB (complete gain/pulse)"
                    });
            }

            // Same condition as the transformer-sensitivity entry, checked again here so the entry
            // sits at this position in the list.
            if(SettingsSingleton.getInstance().UnitSettings.Sectionalizing > 0) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.FIND_TRANSFORMERS,
                        value = Screen.getMessage("LocateFunction.FindTransformers"),
                        text = Screen.getMessage("LocateFunction.FindTransformers.Description")
                    });
            }

            // From here to Zoom, every entry is unconditional apart from the TORTEDORService entry
            // below.
            menuItems.Add(new MenuItem {
                    key = Const.Option.GAIN,
                    value = Screen.getMessage("LocateFunction.Gain"),
                    text = Screen.getMessage("LocateFunction.Gain.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.HOLD_TRACE,
                    value = Screen.getMessage("LocateFunction.HoldTrace"),
                    text = Screen.getMessage("LocateFunction.HoldTrace.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.MOVE_CABLE_END,
                    value = Screen.getMessage("LocateFunction.Cableend"),
                    text = Screen.getMessage("LocateFunction.Cableend.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.MOVE_ZERO_POINT,
                    value = Screen.getMessage("LocateFunction.ZeroPoint"),
                    text = Screen.getMessage("LocateFunction.ZeroPoint.Description")
                });

            // Uses the same option key as the electrician entry, so an electrician in TORTEDORService
            // mode sees two entries that edit one permission.
            if(_mode == Const.OperatorMode.TORTEDORService) {
                menuItems.Add(new MenuItem {
                        key = Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH,
                        value = "Fulltrace2USB",
                        text = "Store Fulltrace to USB"
                    });
            }

            menuItems.Add(new MenuItem {
                    key = Const.Option.MOVE_TRACE_Y,
                    value = Screen.getMessage("LocateFunction.MoveTraceY"),
                    text = Screen.getMessage("LocateFunction.MoveTraceY.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.OPEN_TRACE_MEMORY,
                    value = Screen.getMessage("LocateFunction.TraceMemory"),
                    text = Screen.getMessage("LocateFunction.TraceMemory.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.POSITION_CURSOR_ONE,
                    value = Screen.getMessage("LocateFunction.Cursor"),
                    text = Screen.getMessage("LocateFunction.Cursor.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.POSITION_CURSOR_TWO,
                    value = Screen.getMessage("LocateFunction.Marker"),
                    text = Screen.getMessage("LocateFunction.Marker.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.PULSEWIDTH,
                    value = Screen.getMessage("LocateFunction.PulseWidth"),
                    text = Screen.getMessage("LocateFunction.PulseWidth.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.STORE_CURRENT_TRACE,
                    value = Screen.getMessage("LocateFunction.StoreTrace"),
                    text = Screen.getMessage("LocateFunction.StoreTrace.Description")
                });

            menuItems.Add(new MenuItem {
                    key = Const.Option.ZOOM,
                    value = Screen.getMessage("LocateFunction.Zoom"),
                    text = Screen.getMessage("LocateFunction.Zoom.Description")
                });

            // Always appended last, so Return stays at the bottom whatever was filtered out above.
            menuItems.Add(new MenuItem {
                    key = Field.Return,
                    value = Screen.getMessage("General.Return"),
                    text = Screen.getMessage("General.Return.Description")
                });

        }

    }
}
