/*
 * Screen for choosing the unit's hipot (DC) voltage from the values PossibleHardwareConfigurations
 * allows for the current unit type, using a linear selector rl. focus preselects the current
 * HiVoltage. finishScreen writes a changed value into the pending ChangedUnitSettings, starting
 * one from the Clone of UnitSettings if none exists, and passes the result through checkConfig in
 * both cases. The thumping-voltage and dual-stage screens read HiVoltage when they build their
 * option lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;



namespace etray_core.gui.screen {
    /// <summary>
    /// Screen for specifying the hipot voltage of the UUT
    /// </summary>
    class UnitSettingsSTHipotVoltageScreen : DefaultLinearSelectableValueScreen {

        /// <summary>
        /// HiVoltage captured in focus; finishScreen compares the selection with it.
        /// </summary>
        private short oldValue = 0;

        public UnitSettingsSTHipotVoltageScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsSTHipotVoltageScreen, size, etrayScreen)
        {

            this.captionText = "DC voltage";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            // The pending configuration comes first, so an edited but not yet applied unit type
            // decides the list.
            Settings.UnitConfig unitConfig = Screen.getSettings().ChangedUnitSettings != null ? Screen.getSettings().ChangedUnitSettings : Screen.getSettings().UnitSettings;
            List<short> possibleValues = PossibleHardwareConfigurations.possibleHiVoltageValues(unitConfig.UnitType);

            for (int i = 0; i < possibleValues.Count; i++)
            {
                // The key is the voltage itself and the text is the voltage plus the "Format.kV"
                // message; a value of 10 gives key 10.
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
                // The unit type is looked up again on each change, so the label names the type
                // from the configuration in effect at that moment.
                this.descriptionLabel.Text = String.Format("{0} with {1} kV Hipot",
                    Screen.getSettings().Translator.getTranslation("UnitTyp." + (Screen.getSettings().ChangedUnitSettings != null
                                                                                        ? Screen.getSettings().ChangedUnitSettings

                                                                                        : Screen.getSettings().UnitSettings).UnitType.ToString()),
                    this.rl.Current.Key);
            };
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.HiVoltage
                                : Screen.getSettings().UnitSettings.HiVoltage;
            this.rl.DataSource.setCurrentKey(this.oldValue);
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            // Keys were built from short values, so casting back to short loses nothing.
            if (oldValue != (short)this.rl.Current.Key) {
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.HiVoltage = (short)this.rl.Current.Key;
                    // Unlike the yes/no screens, the edited pending configuration is also run
                    // through checkConfig and replaced by its result.
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(Screen.getSettings().ChangedUnitSettings);
                }
                else {
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.HiVoltage = (short)this.rl.Current.Key;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
