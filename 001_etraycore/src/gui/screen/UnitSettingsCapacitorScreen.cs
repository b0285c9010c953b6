/*
 * Lets the user pick a capacitor value from the list PossibleHardwareConfigurations gives for the
 * unit's type and its Voltage, HiVoltage and ThVoltage settings. Each capacitor value serves as
 * its own list key. The description line names the unit type together with the selected key.
 * Reading and writing go through the pending ChangedUnitSettings when one exists, otherwise
 * through UnitSettings. finishScreen records only a changed value.
 */
#region USINGS
using System.Collections.Generic;
using System.Drawing;
#endregion
namespace etray_core.gui.screen
{
    class UnitSettingsCapacitorScreen : DefaultLinearSelectableValueScreen
    {
        /// <summary>
        /// Capacitor value selected on entry, kept as short to match the casts used in
        /// finishScreen.
        /// </summary>
        short oldValue;

        public UnitSettingsCapacitorScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsCapacitorScreen, size, etrayScreen)
        {
            captionText = "Capacitor";
            specificationText = "Value:";
            values = new List<KeyValuePair<int, string>>();

            Settings.UnitConfig uc = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            foreach (short capacitorValue in PossibleHardwareConfigurations.possibleCapacitorValues(uc.UnitType, uc.Voltage, uc.HiVoltage, uc.ThVoltage))
            {
                // Key is the raw capacitor value. The label appends the "Format.Capacity" message
                // to it, so a value of 20 shows as 20 followed by that text.
                values.Add(new KeyValuePair<int, string>(capacitorValue, string.Format("{0}{1}",capacitorValue, Screen.getMessage("Format.Capacity"))));
            }
        }


        public override void focus()
        {
            rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea)
            {
                // The unit type is looked up again on each change, not captured once, so a pending
                // edit is used whenever one exists.
                Const.UnitType type = (Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings).UnitType;
                // With key 20 the description reads as the unit type name followed by "with 20 J".
                descriptionLabel.Text = string.Format("{0} with {1} J", type, rl.Current.Key);
            };
            oldValue = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings.Capacitor : Screen.getSettings().UnitSettings.Capacitor;
            rl.DataSource.setCurrentKey(oldValue);
            rl.focusOn();
        }


        public override void finishScreen()
        {
            // The keys came from short values, so casting back to short keeps the number
            // unchanged.
            if (oldValue != (short)rl.Current.Key)
            {
                if (Screen.getSettings().ChangedUnitSettings != null)
                {
                    Screen.getSettings().ChangedUnitSettings.Capacitor = (short)rl.Current.Key;
                }
                else
                {
                    // No pending edit yet: the clone of UnitSettings receives the new value, and
                    // the result of checkConfig becomes the pending config.
                    Settings.UnitConfig config = Screen.getSettings().UnitSettings.Clone;
                    config.Capacitor = (short)rl.Current.Key;
                    Screen.getSettings().ChangedUnitSettings = PossibleHardwareConfigurations.checkConfig(config);
                }
            }
            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
