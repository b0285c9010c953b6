/*
 * Lets the user switch one locate option on or off for one operator mode. The mode and option
 * arrive in a ScreenKeyValueMap under KEY_MODE and KEY_OPTION, and the caption is chosen from the
 * option. focus preselects Enabled when the stored configuration already allows the option as
 * SIMPLE. finishScreen writes and stores a permission only when the choice changed, then leaves
 * with the same mode and option under the same keys.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen {
    public class LocateOptionSettingsSetOptionTypeScreen : DefaultRotatingSelectableValueScreen {
        /// <summary>
        /// Shared keys: the option menu reads KEY_MODE from its persisted state, and this screen
        /// reads and writes both keys.
        /// </summary>
        public static string KEY_MODE = "LocateOptionSettingsSetOptionTypeScreen.mode";
        public static string KEY_OPTION = "LocateOptionSettingsSetOptionTypeScreen.option";

        /// <summary>
        /// Selector keys: when the screen finishes, None maps to permission NONE and AsSimpleOption
        /// maps to SIMPLE.
        /// </summary>
        public enum Field {
            None,
            AsSimpleOption
        }

        private Const.OperatorMode mode;
        private Const.Option option;
        /// <summary>
        /// Key selected when focus ran; finishScreen compares against it to skip unchanged writes.
        /// </summary>
        private int oldValue;
        public LocateOptionSettingsSetOptionTypeScreen (System.Drawing.Size size, EtrayScreen etrayScreen) : base(ScreenKey.LocateOptionSettingsSetOptionTypeScreen, size, etrayScreen) {
            // Default caption, kept for any option the switch below does not name.
            captionText = "Availability";
            specificationText = "";
            values = new List<KeyValuePair<int, string>>();
        }

        public override void initializeScreen(ScreenStatePersistenz sea) {
            // A direct cast, so sea must be a ScreenKeyValueMap; any other type throws
            // InvalidCastException.
            ScreenKeyValueMap skvm = (ScreenKeyValueMap)sea;
            mode = (Const.OperatorMode)skvm.Value(KEY_MODE);
            option = (Const.Option)skvm.Value(KEY_OPTION);

            switch(option) {
                // The rate-factor caption follows the current rate unit. With neither V2 nor NVP,
                // the default caption stays.
                case Const.Option.CHANGE_RATE_FACTOR:
                    if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.V2) {
                        captionText = Screen.getMessage("LocateFunction.RateFactor.V2");
                    } else if (SettingsSingleton.getInstance().RateUnit  == Settings.RateFactor.NVP) {
                        captionText  = Screen.getMessage("LocateFunction.RateFactor.NVP");
                    }
                    break;
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY:
                    captionText = Screen.getMessage("LocateFunction.TransformerSensibility");
                    break;
                case Const.Option.DELAYTIME:
                    captionText = Screen.getMessage("LocateFunction.DelayTime");
                    break;
                case Const.Option.DISABLE_LIVECAPTURING:
                    captionText = Screen.getMessage("LocateFunction.DisableLiveCaptering");
                    break;
                case Const.Option.ENABLE_LIVECAPTURING:
                    captionText = Screen.getMessage("LocateFunction.EnableLiveCaptering");
                    break;
                case Const.Option.FIND_OPTGAIN_ATPOINT:
                    captionText = "Opt Gain";
                    break;
                // Both full-trace variants share one fixed English caption.
                case Const.Option.STORE_FULLTRACE_TO_USB:
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
                    captionText = "Save Fulltrace to USB";
                    break;
                case Const.Option.FIND_TRANSFORMERS:
                    captionText = Screen.getMessage("LocateFunction.FindTransformers");
                    break;
                case Const.Option.GAIN:
                    captionText = Screen.getMessage("LocateFunction.Gain");
                    break;
                case Const.Option.HOLD_TRACE:
                    captionText = Screen.getMessage("LocateFunction.HoldTrace");
                    break;
                case Const.Option.MOVE_CABLE_END:
                    captionText = Screen.getMessage("LocateFunction.Cableend");
                    break;
                case Const.Option.MOVE_ZERO_POINT:
                    captionText = Screen.getMessage("LocateFunction.ZeroPoint");
                    break;
                case Const.Option.MOVE_TRACE_Y:
                    captionText = Screen.getMessage("LocateFunction.MoveTraceY");
                    break;
                case Const.Option.OPEN_TRACE_MEMORY:
                    captionText = Screen.getMessage("LocateFunction.TraceMemory");
                    break;
                case Const.Option.POSITION_CURSOR_ONE:
                    captionText = Screen.getMessage("LocateFunction.Cursor");
                    break;
                case Const.Option.POSITION_CURSOR_TWO:
                    captionText = Screen.getMessage("LocateFunction.Marker");
                    break;
                case Const.Option.PULSEWIDTH:
                    captionText = Screen.getMessage("LocateFunction.PulseWidth");
                    break;
                case Const.Option.STORE_CURRENT_TRACE:
                    captionText = Screen.getMessage("LocateFunction.StoreTrace");
                    break;
                case Const.Option.ZOOM:
                    captionText = Screen.getMessage("LocateFunction.Zoom");
                    break;

            }

            // Disabled is added first with key 0 and Enabled second with key 1, before the base
            // initialization runs.
            values.Add(new KeyValuePair<int, string>((int)Field.None, Screen.getMessage("General.Disabled")));
            values.Add(new KeyValuePair<int, string>((int)Field.AsSimpleOption, Screen.getMessage("General.Enabled")));
            base.initializeScreen(sea);

        }

        public override void focus() {

            // Keeps the description text in line with the current selection each time it changes.
            rl.DataSource.valueChanged += delegate(object sender, EventArgs ea) {
                KeyValuePair<int, string> item = rl.Current;
                if(item.Key == (int)Field.None) {
                    descriptionLabel.Text = Screen.getMessage("TdrMenu.Disabled");
                }
                if(rl.Current.Key == (int)Field.AsSimpleOption) {
                    descriptionLabel.Text = Screen.getMessage("TdrMenu.Enabled");
                }
            };

            // Preselects Enabled only when the stored configuration allows the option for this
            // mode as SIMPLE; otherwise Disabled is preselected.
            if(Screen.getSettings().LocateOptionConfig.isConfiguredOptionAllowed(mode, option, Const.OptionType.SIMPLE, null)){
                    if(rl.DataSource.containsKey((int)Field.AsSimpleOption)) {
                        rl.DataSource.setCurrentKey((int)Field.AsSimpleOption);
                    } else {
                        rl.DataSource.setCurrentKey((int)Field.None);
                    }
            } else {
                rl.DataSource.setCurrentKey((int)Field.None);
            }

            // Recorded after preselection, so it holds the stored state and not the list's
            // default.
            oldValue = rl.Current.Key;
            rl.focusOn();

        }

        public override void finishScreen() {
            // Example: the option was allowed, so oldValue is 1. Choosing Disabled gives 0, which
            // differs, so NONE is set and the configuration is stored. Leaving the choice at 1
            // writes nothing.
            if(oldValue != rl.Current.Key) {
                KeyValuePair<int,string> item = rl.Current;
                Field t = (Field) item.Key;
                if(t == Field.AsSimpleOption) {
                    Screen.getSettings().LocateOptionConfig.setPermission(mode, option, Const.OptionType.SIMPLE);
                } else {
                    Screen.getSettings().LocateOptionConfig.setPermission(mode, option, Const.OptionType.NONE);
                }
                Screen.getSettings().LocateOptionConfig.store();
            }
            // Mode and option are returned even when nothing changed, under the same keys this
            // screen reads.
            ScreenKeyValueMap skvm = new ScreenKeyValueMap();
            skvm.Add(KEY_MODE, mode);
            skvm.Add(KEY_OPTION, option);
            ScreenEventArgs e = new ScreenEventArgs();
            e.StatePersistenz = skvm;
            leaveScreenEvent(e);
        }

    }
}
