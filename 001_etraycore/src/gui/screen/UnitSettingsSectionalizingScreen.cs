/*
 * Lets the user choose among up to three sectionalizing modes, stored as a ushort, from the values
 * PossibleHardwareConfigurations allows for the unit type. Keys 0, 1 and 2 get fixed labels in the
 * list, and a lookup array gives each key its description. The starting value is read from the
 * pending ChangedUnitSettings when present, otherwise from UnitSettings, and a change is written
 * back the same way.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    /// <summary>
    /// Three-state setting: keys 0, 1 and 2 are shown as No, Yes and IxbeVel.
    /// </summary>
    public class UnitSettingsSectionalizingScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Sectionalizing value on entry, compared with the selection in finishScreen.
        /// </summary>
        ushort oldValue;
        public UnitSettingsSectionalizingScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsSectionalizingScreen, size, etrayScreen)
        {
            captionText = "Sectionalizing";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (ushort b in PossibleHardwareConfigurations.possibleSectionalizingValues(uc.UnitType))
            {
                // Only 0, 1 and 2 have a case. Any other value returned for the unit type is left
                // out of the list, so every key offered has an entry in the lookup used in focus.
                switch (b)
                {

                    case 0:
                        values.Add(new KeyValuePair<int, string>(b, "No"));
                        break;
                    case 1:
                        values.Add(new KeyValuePair<int, string>(b, "Yes"));
                        break;
                    case 2:
                        values.Add(new KeyValuePair<int, string>(b, "IxbeVel"));
                        break;
                }
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Indexed by key: 0, 1 and 2 select the first, second and third text.
                string[] lookup = { " Sectionianalizing DISABLED", "Sectionalizing first", "Shooting first" };
                descriptionLabel.Text = lookup[rl.Current.Key];
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Sectionalizing : Screen.getSettings().UnitSettings.Sectionalizing;
            // The ushort widens to int implicitly when it is passed as the key.
            rl.DataSource.setCurrentKey(oldValue);
            rl.focusOn();
        }


        public override void finishScreen()
        {
            // Keys are 0 to 2, so the narrowing cast to ushort keeps the value.
            ushort newValue = (ushort)rl.Current.Key;
            if (oldValue != newValue)
            {
                if (Screen.getSettings().ChangedUnitSettings != null)
                {
                    Screen.getSettings().ChangedUnitSettings.Sectionalizing = newValue;
                }
                else
                {
                    // The first change is applied to UnitSettings.Clone, and the result of
                    // checkConfig becomes the pending config.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Sectionalizing = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
