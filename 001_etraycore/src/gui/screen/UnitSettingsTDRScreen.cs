/*
 * Lets the user switch the TDR flag on or off from the values PossibleHardwareConfigurations
 * allows for the unit type. Yes and No map to keys 1 and 0. focus selects the value in effect,
 * with a pending edit preferred over stored settings. finishScreen records only a changed choice,
 * either on the existing ChangedUnitSettings or on a checked clone of UnitSettings, which then
 * becomes pending.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsTDRScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// TDR value when focus ran, used by finishScreen to detect a change.
        /// </summary>
        bool oldValue;
        public UnitSettingsTDRScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsTDRScreen, size, etrayScreen)
        {
            captionText = "TDR";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleTDRValues(uc.UnitType))
            {
                // True maps to key 1 and false to key 0, matching the conversions in focus and
                // finishScreen.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Shows "TDR ENABLED" for key 1 and "TDR DISABLED" otherwise.
                descriptionLabel.Text = "TDR" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.TDR : Screen.getSettings().UnitSettings.TDR;
            rl.DataSource.setCurrentKey(oldValue ? 1 : 0);
            rl.focusOn();
        }


        public override void finishScreen()
        {
            bool newValue = rl.Current.Key == 1;
            if (oldValue != newValue)
            {
                if (Screen.getSettings().ChangedUnitSettings != null)
                {
                    Screen.getSettings().ChangedUnitSettings.TDR = newValue;
                }
                else
                {
                    // No pending edit exists yet, so the change starts from UnitSettings.Clone and
                    // is passed through checkConfig.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.TDR = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
