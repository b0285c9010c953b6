/*
 * Lets the user set the Upgrade flag. The choices come from PossibleHardwareConfigurations for the
 * unit type and its current Capacitor value, so a pending capacitor change affects what is
 * offered. The description line shows a different fixed text for Yes and for No. Like the other
 * toggle screens, a change is saved into ChangedUnitSettings, which is created from a checked
 * clone of UnitSettings when absent.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsUpgradeScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Upgrade value in effect on entry, set in focus.
        /// </summary>
        bool oldValue;
        public UnitSettingsUpgradeScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsUpgradeScreen, size, etrayScreen)
        {
            captionText = "Upgrade";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            // Reading the pending config first means the capacitor chosen in an unsaved edit
            // shapes the choices.
            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleUpgradeValues(uc.UnitType, uc.Capacitor))
            {
                // Key 1 means true and key 0 false.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Key 1 gives the first text and any other key gives the second.
                descriptionLabel.Text = rl.Current.Key == 1 ? "Old EZR with new ETRAY" : "New Overdrive unit";
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Upgrade : Screen.getSettings().UnitSettings.Upgrade;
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
                    Screen.getSettings().ChangedUnitSettings.Upgrade = newValue;
                }
                else
                {
                    // The first edit clones UnitSettings, sets Upgrade and keeps checkConfig's
                    // result as ChangedUnitSettings.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Upgrade = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
