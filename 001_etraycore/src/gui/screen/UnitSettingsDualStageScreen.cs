/*
 * Four yes/no screens for unit-configuration flags: dual stage, hipot/burning dual range, overtemp
 * detection and cap overpressure switch. Each offers options through the rotating selector rl,
 * with key 1 paired with "Yes" and key 0 with "No". The constructor builds the options, reading
 * the pending ChangedUnitSettings when one exists and otherwise the committed UnitSettings. focus
 * records the flag's current value in oldValue and preselects it. finishScreen compares the
 * selection with oldValue and writes it into the pending configuration only on a change, so focus
 * must run before finishScreen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;



namespace etray_core.gui.screen {
    /// <summary>
    /// Screen for specifying the detect dualstage attribute
    /// </summary>
    class UnitSettingsDualStageScreen : DefaultRotatingSelectableValueScreen {

        /// <summary>
        /// Flag value read in focus; finishScreen writes only when the selection differs from it.
        /// The false default matters only if finishScreen runs before focus.
        /// </summary>
        private bool oldValue = false;

        public UnitSettingsDualStageScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsDualStageScreen, size, etrayScreen) {

            this.captionText = "DualStage";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            // Pending changes take precedence: once any unit setting has been edited,
            // ChangedUnitSettings holds the configuration being built, so the offered options
            // follow it rather than the committed settings.
            Settings.UnitConfig unitConfig =
                Screen.getSettings().ChangedUnitSettings != null
                    ? Screen.getSettings().ChangedUnitSettings
                    : Screen.getSettings().UnitSettings;
            // Only the dual-stage values allowed for this unit type and these hipot, thumping and
            // output voltages are offered, so a change made on one of the voltage screens can
            // change what this screen lists.
            List<bool> possibleValues =
                PossibleHardwareConfigurations.possibleDualStageValues(unitConfig.UnitType,
                        unitConfig.HiVoltage,
                        unitConfig.ThVoltage,
                        unitConfig.Voltage);

            // Each allowed bool becomes key 1 with "Yes" or key 0 with "No"; these keys are what
            // focus preselects and finishScreen reads back.
            for (int i = 0; i < possibleValues.Count; i++) {
                values.Add(new KeyValuePair<int, string>(
                    possibleValues[i] ? 1 : 0,
                    possibleValues[i] ? "Yes" : "No"));
            }
        }

        /// <inheritdoc/>
        public override void focus() {
            // The description follows the current key whenever the data source reports a change;
            // it is attached before the key is preselected, so a change event raised by
            // setCurrentKey already updates the label.
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea) {
                this.descriptionLabel.Text = this.rl.Current.Key == 1 ?
                    "Dual Stage capacitor ENABLED" :
                    "Dual Stage capacitor DISABLED";
            };
            // Same precedence as in the constructor: the pending value if a change is in progress,
            // otherwise the committed one.
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.DualStage
                                : Screen.getSettings().UnitSettings.DualStage;
            // Preselects the stored flag; for example, DualStage true selects key 1 ("Yes").
            this.rl.DataSource.setCurrentKey(this.oldValue ? 1 : 0);
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            // Key 1 means the flag is set, and any other key counts as false.
            bool detect = this.rl.Current.Key == 1;
            if (oldValue != detect) {
                // With a pending configuration, the flag is set on that object in place, with no
                // further checkConfig pass.
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.DualStage = detect;
                }
                else {
                    // Without pending changes, a new configuration starts from the Clone of the
                    // committed settings and receives the flag. The result of checkConfig then
                    // becomes the pending configuration, and UnitSettings itself is not assigned
                    // here.
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.DualStage = detect;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            // Leaves the screen whether or not anything was written.
            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }

    /// <summary>
    /// Screen for specifying the hipot/burning dualrange attribute
    /// </summary>
    class UnitSettingsHipotBurningDualRangeScreen : DefaultRotatingSelectableValueScreen {

        /// <summary>
        /// As in the dual-stage screen, this is the value read in focus and compared in
        /// finishScreen.
        /// </summary>
        private bool oldValue = false;

        public UnitSettingsHipotBurningDualRangeScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsHipotBurningDualRangeScreen, size, etrayScreen) {

            this.captionText = "HipotBurningDualRange";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            Settings.UnitConfig unitConfig =
                Screen.getSettings().ChangedUnitSettings != null
                    ? Screen.getSettings().ChangedUnitSettings
                    : Screen.getSettings().UnitSettings;

            // Two fixed options, with the current value first. With HipotBurningDualRange true the
            // list is (1,"Yes"),(0,"No"); with false it is (0,"No"),(1,"Yes"). Key 1 is always
            // "Yes".
            values.Add(new KeyValuePair<int, string>(
                unitConfig.HipotBurningDualRange ? 1 : 0,
                unitConfig.HipotBurningDualRange ? "Yes" : "No"));
            values.Add(new KeyValuePair<int, string>(
                unitConfig.HipotBurningDualRange ? 0 : 1,
                !unitConfig.HipotBurningDualRange ? "Yes" : "No"));
        }

        /// <inheritdoc/>
        public override void focus() {
            // Same label refresh as the dual-stage screen, with key 1 shown as enabled.
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea) {
                this.descriptionLabel.Text = this.rl.Current.Key == 1 ?
                    "Dual range Hipot/Burning ENABLED" :
                    "Dual range Hipot/Burning DISABLED";
            };
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.HipotBurningDualRange
                                : Screen.getSettings().UnitSettings.HipotBurningDualRange;
            this.rl.DataSource.setCurrentKey(this.oldValue ? 1 : 0 );
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            bool detect = this.rl.Current.Key == 1;
            if (oldValue != detect) {
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    // Pending configuration edited in place, as in the dual-stage screen.
                    Screen.getSettings().ChangedUnitSettings.HipotBurningDualRange = detect;
                }
                else {
                    // No pending configuration yet, so one is started from the Clone of
                    // UnitSettings, given the new flag and passed through checkConfig.
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.HipotBurningDualRange = detect;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }


    /// <summary>
    /// Yes/no screen for overtemp detection, built, preselected and committed the same way as the
    /// hipot/burning dual-range screen.
    /// </summary>
    class UnitSettingsOvertempDetectionScreen : DefaultRotatingSelectableValueScreen {

        private bool oldValue = false;

        public UnitSettingsOvertempDetectionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsOvertempDetectionScreen, size, etrayScreen)
        {
            this.captionText = "Overtemp Detection";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            Settings.UnitConfig unitConfig =
                Screen.getSettings().ChangedUnitSettings != null
                    ? Screen.getSettings().ChangedUnitSettings
                    : Screen.getSettings().UnitSettings;

            // Current value first, same pairing as the dual-range list: key 1 is "Yes", key 0 is
            // "No".
            values.Add(new KeyValuePair<int, string>(
                unitConfig.OvertempDetection ? 1 : 0,
                unitConfig.OvertempDetection ? "Yes" : "No"));
            values.Add(new KeyValuePair<int, string>(
                unitConfig.OvertempDetection ? 0 : 1,
                !unitConfig.OvertempDetection ? "Yes" : "No"));
        }

        /// <inheritdoc/>
        public override void focus() {
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea) {
                // The label states whether HVPS overtemp detection is on for the selected key.
                this.descriptionLabel.Text = this.rl.Current.Key == 1 ? "HVPS Overtemp Detection ENABLED" : "HVPS Overtemp Detection  DISABLED";

            };
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.OvertempDetection
                                : Screen.getSettings().UnitSettings.OvertempDetection;
            this.rl.DataSource.setCurrentKey(this.oldValue ? 1 : 0);
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            // Selection read as a bool through key 1, then compared with the value captured in
            // focus.
            bool detect = this.rl.Current.Key == 1;
            if (oldValue != detect) {
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.OvertempDetection = detect;
                }
                else {
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.OvertempDetection = detect;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }

    /// <summary>
    /// Screen for specifying the use of the Capacitor overpressure switch
    /// </summary>
    class UnitSettingsCapOverpressureScreen : DefaultRotatingSelectableValueScreen {

        /// <summary>
        /// Switch-present flag captured in focus, compared in finishScreen.
        /// </summary>
        private bool oldValue = false;

        public UnitSettingsCapOverpressureScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.UnitSettingsCapOverpressureScreen, size, etrayScreen) {
            this.captionText = "Is Cap Overpressure Switch Present?";
            this.specificationText = "Value:";

            this.values = new List<KeyValuePair<int, string>>();
            Settings.UnitConfig unitConfig =
                Screen.getSettings().ChangedUnitSettings != null
                    ? Screen.getSettings().ChangedUnitSettings
                    : Screen.getSettings().UnitSettings;

                // Options are ordered by the committed CapOverpressureSwitch value: when true,
                // (1,"Yes") comes first; otherwise (0,"No") comes first. Key 1 stays paired with
                // "Yes" in both orders.
                values.Add(new KeyValuePair<int, string>(
                    Screen.getSettings().UnitSettings.CapOverpressureSwitch ? 1 : 0,
                    Screen.getSettings().UnitSettings.CapOverpressureSwitch ? "Yes" : "No"));
                values.Add(new KeyValuePair<int, string>(
                    Screen.getSettings().UnitSettings.CapOverpressureSwitch ? 0 : 1,
                    !Screen.getSettings().UnitSettings.CapOverpressureSwitch ? "Yes" : "No"));

        }

        /// <inheritdoc/>
        public override void focus() {
            this.rl.DataSource.valueChanged += delegate(object sender, System.EventArgs ea) {
                this.descriptionLabel.Text = this.rl.Current.Key == 1 ? "Capacitor overpressure switch PRESENT" : "Capacitor overpressure switch NOT PRESENT";
            };
            // The preselected value follows the pending configuration when one exists.
            this.oldValue = Screen.getSettings().ChangedUnitSettings != null
                                ? Screen.getSettings().ChangedUnitSettings.CapOverpressureSwitch
                                : Screen.getSettings().UnitSettings.CapOverpressureSwitch;
            this.rl.DataSource.setCurrentKey(this.oldValue ? 1 : 0);
            this.rl.focusOn();

        }

        /// <inheritdoc/>
        public override void finishScreen() {
            bool detect = this.rl.Current.Key == 1;
            if (oldValue != detect) {
                // Only a changed value reaches this point; it goes into the existing pending
                // configuration or, below, into a new one built from the Clone of UnitSettings.
                if (Screen.getSettings().ChangedUnitSettings != null) {
                    Screen.getSettings().ChangedUnitSettings.CapOverpressureSwitch = detect;
                }
                else {
                    Settings.UnitConfig newSettings = Screen.getSettings().UnitSettings.Clone;
                    newSettings.CapOverpressureSwitch = detect;
                    Screen.getSettings().ChangedUnitSettings =
                        PossibleHardwareConfigurations.checkConfig(newSettings);
                }
            }

            this.leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
