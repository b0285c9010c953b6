/*
 * Sets up the burn-voltage selection step on top of the hipot voltage selector. It swaps in burn
 * captions and starts at the burn maximum, or at the unit type's manual value when measurement
 * voltage is set to manual. It stops the voltage from being lowered below the burn minimum. On
 * units the decoder reports as single-stage MThump5, it also adds an amperage label, which gets
 * the selected voltage once when shown and again on each value change.
 */
using System;
using System.Drawing;

namespace etray_core.gui.screen {
    public class BurningSelectVoltageScreen : HipotSelectVoltageScreen {

        protected AmperageLabel _amperageLabel;
        protected AmperageLabelUpdater _amperageUpdater;

        public BurningSelectVoltageScreen (Size size, EtrayScreen etrayScreen) : base(ScreenKey.BurningSelectVoltageScreen, size, etrayScreen) {
            constructorInit();
        }

        public BurningSelectVoltageScreen (ScreenKey screenKey, System.Drawing.Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen) {
            constructorInit();
        }

        /// <summary>
        /// Both constructors call this, so either screen key gets the same setup. The selector is
        /// built last, once maxVoltage is known.
        /// </summary>
        public void constructorInit() {
            captionText = Screen.getMessage("Burning.SelectVoltage.Caption");
            specificationText = string.Format("{0}:", Screen.getMessage("Burning.SelectVoltage.Identifier"));
            descriptionText = Screen.getMessage("Burning.SelectVoltage.Description");
            hw = HardwareControllerSingleton.getInstance();
            maxVoltage = Util.Burning.MaxVoltage;
            // The maximum is only the default; manual measurement voltage replaces it.
            selectedVoltage = maxVoltage;
            if (!(SettingsSingleton.getInstance().MeasurementVoltageAutomatic)){
                MeasurementVoltageManualStrategy measMVMS = ManualVoltageStrategyFactory.create(Screen.getSettings().UnitSettings.UnitType, screenKey);
                selectedVoltage = measMVMS.getMeasurementVoltageManualKV();
                }
            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);

        }

        public override void initializeScreen() {
            base.initializeScreen();
            addAmperageLabel();
        }

        protected void addAmperageLabel() {
            // Other unit types get no label and no value-change subscription.
            if(!Util.UnitDecoder.isMThump5_SingleStage()) {
                return;
            }

            _amperageUpdater = new MThumpAmperageLabelDecorator();

            _amperageLabel = new AmperageLabel(_amperageUpdater);
            _amperageLabel.Size = new Size(100, 100);
            _amperageLabel.Font = SettingsSingleton.getInstance().getSmallFont;
            _amperageLabel.Location = new Point(SettingsSingleton.getInstance().DisplaySize.Width - 110, 396);
            etrayScreen.Controls.Add(_amperageLabel);
            _amperageLabel.BringToFront();
            _amperageLabel.Visible = true;
            _amperageLabel.OnVoltageChanged(selectedVoltage);
            // The handler is subscribed only after the label exists, so it never sees a null
            // label.
            valueChangedEvent += BurningSelectVoltageScreen_valueChangedEvent;
        }

        private void BurningSelectVoltageScreen_valueChangedEvent(object sender, EventArgs e) {
            _amperageLabel.OnVoltageChanged(selectedVoltage);
        }

        public override bool hasPrev() {
            BurnVoltageStrategy burnVS = BurnVoltageStrategyFactory.create(Screen.getSettings().UnitSettings.UnitType, screenKey);
            // Lowering is offered only if one more 0.1 kV step stays at or above the minimum. With
            // a 2.0 kV minimum, 2.1 allows it (2.0 >= 2.0), but 2.05 does not (1.95).
            return selectedVoltage - 0.1 >= burnVS.getMinimumBurnVoltageKV();
        }
    }
}
