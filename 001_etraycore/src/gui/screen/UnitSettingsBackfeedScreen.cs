/*
 * Lets the user choose yes or no for the unit's Backfeed flag, offering only the choices
 * PossibleHardwareConfigurations returns for the unit type. The constructor builds the choice
 * list, focus selects the value in effect on entry, and finishScreen writes a changed choice into
 * the pending ChangedUnitSettings. A pending config takes precedence over UnitSettings both for
 * reading and for writing.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsBackfeedScreen : DefaultRotatingSelectableValueScreen
    {
        /// <summary>
        /// Holds the Backfeed value in effect when focus ran. finishScreen compares the selection
        /// with it, so leaving without a change writes nothing.
        /// </summary>
        bool oldValue;
        public UnitSettingsBackfeedScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsBackfeedScreen, size, etrayScreen)
        {
            captionText = "Backfeed";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            // A pending edit wins over the stored settings, so the offered choices follow the unit
            // type currently being edited.
            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (bool b in PossibleHardwareConfigurations.possibleBackfeedValues(uc.UnitType))
            {
                // Key 1 stands for true and 0 for false. focus and finishScreen convert with the
                // same mapping.
                values.Add(new KeyValuePair<int, string>(b ? 1 : 0, b ? "Yes" : "No"));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                descriptionLabel.Text = rl.Current.Key == 1 ? "Backfeed detection ENABLED" : "Backfeed detection DISABLED";
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Backfeed : Screen.getSettings().UnitSettings.Backfeed;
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
                    Screen.getSettings().ChangedUnitSettings.Backfeed = newValue;
                }
                else
                {
                    // With no pending edit yet, the change is made on UnitSettings.Clone, and
                    // whatever checkConfig returns becomes the pending config.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Backfeed = newValue;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
