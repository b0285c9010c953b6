/*
 * Lets the user switch Extended Range on or off. Unlike the sibling toggle screens, the choices
 * come from possibleExtendedRangeValues, which takes no unit type, so the list does not depend on
 * the unit. focus selects the value in effect on entry, either pending or stored, and shows
 * ENABLED or DISABLED for the selection. finishScreen records only a change, writing into
 * ChangedUnitSettings.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsExtendedRangeScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// ExtendedRange value captured in focus, so finishScreen can tell whether the user changed
        /// it.
        /// </summary>
        bool oldValue;
        public UnitSettingsExtendedRangeScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsExtendedRangeScreen, size, etrayScreen)
        {
            captionText = "Extended Range";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleExtendedRangeValues())
            {
                // True becomes key 1 and false key 0, the mapping that focus and finishScreen both
                // assume.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // Key 1 reads as enabled; any other key reads as disabled.
                descriptionLabel.Text = rl.Current.Key == 1 ? "Extended Range ENABLED" : "Extended Range DISABLED";
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.ExtendedRange : Screen.getSettings().UnitSettings.ExtendedRange;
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
                    Screen.getSettings().ChangedUnitSettings.ExtendedRange = newValue;
                }
                else
                {
                    // With nothing pending, the new flag is set on UnitSettings.Clone, and the
                    // config returned by checkConfig is kept as pending.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.ExtendedRange = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
