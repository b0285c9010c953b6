/*
 * Lets the user switch the Locate flag on or off, limited to the values
 * PossibleHardwareConfigurations permits for the unit type. focus selects the current Locate
 * value, taken from the pending edit when there is one, and keeps the description in step with the
 * selection. finishScreen saves a changed value into ChangedUnitSettings, creating that pending
 * config from a checked clone of UnitSettings if needed.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsLocateScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Locate value on entry, captured in focus. An unchanged selection leaves the settings
        /// untouched.
        /// </summary>
        bool oldValue;
        public UnitSettingsLocateScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsLocateScreen, size, etrayScreen)
        {
            captionText = "Locate";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleLocateValues(uc.UnitType))
            {
                // Booleans become keys 1 and 0, which focus and finishScreen convert back the same
                // way.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Key 1 yields "Locate ENABLED"; every other key yields "Locate DISABLED".
                descriptionLabel.Text = "Locate" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Locate : Screen.getSettings().UnitSettings.Locate;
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
                    Screen.getSettings().ChangedUnitSettings.Locate = newValue;
                }
                else
                {
                    // Without a pending edit, the change goes onto UnitSettings.Clone, and
                    // checkConfig's returned config is kept as pending.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Locate = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
