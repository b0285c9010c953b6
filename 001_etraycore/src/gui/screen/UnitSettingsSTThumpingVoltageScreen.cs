/*
 * Screen for choosing the unit's surge (thumping) voltage, with options drawn from
 * PossibleHardwareConfigurations for the current unit type and hipot voltage. focus preselects the
 * current ThVoltage. finishScreen writes a changed selection into the pending ChangedUnitSettings,
 * or into a new one started from the Clone of UnitSettings, and passes the result through
 * checkConfig in both cases. The dual-stage screen reads ThVoltage when it builds its option list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;



namespace etray_core.gui.screen {
    /// <summary>
    /// Screen for specifying the surge voltage of the UUT
    /// </summary>
    class UnitSettingsSTThumpingVoltageScreen : DefaultLinearSelectableValueScreen {


        /// <summary>
        /// ThVoltage captured in focus; finishScreen compares the selection with it.
        /// </summary>
        private short oldValue = 0;

        public UnitSettingsSTThumpingVoltageScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsSTThumpingVoltageScreen, size, etrayScreen) {

            this.captionText = "Surge voltage";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            Settings.UnitConfig unitConfig = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            // The list depends on HiVoltage as well as UnitType, so a hipot voltage chosen earlier
            // in the pending configuration narrows what is offered here.
            List<short> possibleValues = PossibleHardwareConfigurations.possibleThVoltageValues(unitConfig.UnitType, unitConfig.HiVoltage);

            for (int i = 0; i < possibleValues.Count; i++) {
                // The key is the voltage in the same units as ThVoltage, and the text adds the
                // "Format.kV" message.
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
                // The label combines the translated unit type name with the selected key, re-read
                // on every change.
                this.descriptionLabel.Text = String.Format("{0} with {1} kV Thumping",
                    Screen.getSettings().Translator.getTranslation("UnitTyp." + (Screen.getSettings().ChangedUnitSettings != null
                                                                                        ? Screen.getSettings().ChangedUnitSettings

                                                                                        : Screen.getSettings().UnitSettings).UnitType.ToString()),
                    this.rl.Current.Key);
            };
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.ThVoltage
                                : Screen.getSettings().UnitSettings.ThVoltage;
            this.rl.DataSource.setCurrentKey(this.oldValue);
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            // Keys came from short values, so the cast back is lossless.
            if (oldValue != (short)this.rl.Current.Key) {
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.ThVoltage = (short)this.rl.Current.Key;
                    // The pending configuration is edited and then replaced by the checkConfig
                    // result.
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(Screen.getSettings().ChangedUnitSettings);
                }
                else {
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.ThVoltage = (short)this.rl.Current.Key;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
