/*
 * Screen for choosing the unit's output voltage from the values PossibleHardwareConfigurations
 * lists for the current unit type. focus preselects the current Voltage. finishScreen writes a
 * changed selection into the pending ChangedUnitSettings, or into a new one started from the Clone
 * of UnitSettings, and passes the result through checkConfig in both cases. The dual-stage screen
 * reads Voltage when it builds its options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;



namespace etray_core.gui.screen {
    /// <summary>
    /// Screen for specifying the output voltage of the UUT.
    /// </summary>
    class UnitSettingsVoltageScreen : DefaultLinearSelectableValueScreen {

        /// <summary>
        /// Voltage captured in focus; finishScreen compares the selection with it.
        /// </summary>
        private short oldValue = 0;

        public UnitSettingsVoltageScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsVoltageScreen, size, etrayScreen)
        {
            this.captionText = "Voltage";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            Settings.UnitConfig unitConfig = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            // Only the unit type decides this list, unlike the thumping list, which also depends
            // on HiVoltage.
            List<short> possibleValues = PossibleHardwareConfigurations.possibleVoltageValues(unitConfig.UnitType);

            for (int i = 0; i < possibleValues.Count; i++) {
                // The key is the voltage itself, so setCurrentKey in focus can select the stored
                // Voltage directly.
                values.Add(new KeyValuePair<int, string>(
                    possibleValues[i],
                    String.Format("{0}{1}",
                    possibleValues[i],
                    Screen.getMessage("Format.kV"))));
            }
        }

        /// <inheritdoc/>
        public override void focus() {
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea) {
                // Unit type taken from the pending configuration when there is one; the name comes
                // from Util.Format.formatUnitTypeName rather than the translator used by the hipot
                // and thumping screens.
                Const.UnitType displayUnitType =
                    (Screen.getSettings().ChangedUnitSettings != null
                            ? Screen.getSettings().ChangedUnitSettings
                            : Screen.getSettings().UnitSettings).UnitType;
                this.descriptionLabel.Text = String.Format("{0} with {1} kV",
                        Util.Format.formatUnitTypeName(displayUnitType),
                        this.rl.Current.Key);
            };
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.Voltage
                                : Screen.getSettings().UnitSettings.Voltage;
            this.rl.DataSource.setCurrentKey(this.oldValue);
            this.rl.focusOn();
        }

        /// <inheritdoc/>
        public override void finishScreen() {
            // Keys came from short values, so the cast back is lossless.
            if (oldValue != (short)this.rl.Current.Key) {
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.Voltage = (short)this.rl.Current.Key;
                    // The edited pending configuration is replaced by the result of checkConfig.
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(Screen.getSettings().ChangedUnitSettings);
                }
                else {
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.Voltage = (short)this.rl.Current.Key;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
