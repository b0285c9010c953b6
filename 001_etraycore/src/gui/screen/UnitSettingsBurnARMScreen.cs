/*
 * Lets the user turn the unit's BurnARM flag on or off from the values
 * PossibleHardwareConfigurations permits for the unit type. Both the caption and the description
 * prefix come from the Translator entry "BurnARM.Caption". Reading prefers a pending
 * ChangedUnitSettings over UnitSettings. A changed choice is written into the pending config, or,
 * if none exists yet, into a checked clone of UnitSettings, which then becomes pending.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    public class UnitSettingsBurnARMScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// BurnARM value in effect on entry. It is set in focus, and finishScreen compares the
        /// final selection against it.
        /// </summary>
        bool oldValue;
        public UnitSettingsBurnARMScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsBurnARMScreen, size, etrayScreen)
        {
            captionText = SettingsSingleton.getInstance().Translator.getTranslation("BurnARM.Caption");
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleBurnARMValues(uc.UnitType))
            {
                // Maps true to key 1 and false to key 0. The same convention is used when
                // selecting in focus and when reading back in finishScreen.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // The description is the translated caption followed by ENABLED or DISABLED,
                // rebuilt on every selection change.
                descriptionLabel.Text = Screen.getSettings().Translator.getTranslation("BurnARM.Caption") + (rl.Current.Key == 1 ? " ENABLED" : " DISABLED");
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.BurnARM : Screen.getSettings().UnitSettings.BurnARM;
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
                    Screen.getSettings().ChangedUnitSettings.BurnARM = newValue;
                }
                else
                {
                    // The first edit starts from UnitSettings.Clone, and the result of checkConfig
                    // is stored as ChangedUnitSettings.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.BurnARM = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
