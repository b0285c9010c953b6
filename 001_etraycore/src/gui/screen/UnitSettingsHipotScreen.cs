/*
 * Lets the user switch the Hipot flag on or off from the choices PossibleHardwareConfigurations
 * allows for the unit type. Selection keys are 1 for true and 0 for false. The description line
 * shows "Hipot" with ENABLED or DISABLED. A pending ChangedUnitSettings takes precedence over
 * UnitSettings when the starting value is read and when a change is saved.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsHipotScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Hipot value on entry, set in focus and compared in finishScreen.
        /// </summary>
        bool oldValue;
        public UnitSettingsHipotScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsHipotScreen, size, etrayScreen)
        {
            captionText = "Hipot";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleHipotValues(uc.UnitType))
            {
                // True is stored as key 1 and false as key 0.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                descriptionLabel.Text = "Hipot" + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
            };
            // The pending config is read if one exists, so the screen reopens on an unsaved
            // earlier choice.
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Hipot : Screen.getSettings().UnitSettings.Hipot;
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
                    Screen.getSettings().ChangedUnitSettings.Hipot = newValue;
                }
                else
                {
                    // The first edit clones UnitSettings, sets Hipot and stores the result of
                    // checkConfig as ChangedUnitSettings.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Hipot = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
