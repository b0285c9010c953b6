/*
 * Voltage selection screen for sheath pinpointing with high-voltage support. The main constructor
 * sets the texts and takes the maximum from Util.Sheathfault. It defaults the selection to that
 * maximum but caps it at 2 when the measurement voltage is not automatic, and it reads whether HV
 * is on. On focus it may ask the hardware to switch to parallel. After base initialization it adds
 * an amperage label on single-stage MThump5 units, and the label follows the selected voltage
 * through valueChangedEvent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core.gui.screen
{
    internal class SheathPinpointingSelectVoltageScreen : SelectVoltageScreenWithHVSupport
    {
        /// <summary>
        /// Bit mask tested against hwCon.Flags in focus; while this bit is set, no switch command
        /// is sent.
        /// </summary>
        private const int CanMessageArrivedFlag = 16;

        protected AmperageLabelUpdater _amperageUpdater;
        protected AmperageLabel _amperageLabel;

        public SheathPinpointingSelectVoltageScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SheathPinpointingSelectVoltageScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("SheathPinpointing.SelectVoltage.Caption");
            specificationText = String.Format("{0}:", getMessage("SheathPinpointing.SelectVoltage.Identifier"));
            descriptionText = getMessage("SheathPinpointing.SelectVoltage.Description");

            maxVoltage = Util.Sheathfault.MaxVoltage;
            selectedVoltage = maxVoltage;

            // With a maximum of 5, the default is 2.0 in manual mode and 5 in automatic mode.
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic 
                && selectedVoltage > 2)
            {
                selectedVoltage = 2.0;
            }

            hw = HardwareControllerSingleton.getInstance();
            hvon = hw.isHVON();
            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
        }

        /// <summary>
        /// Sets no texts, limits or hardware fields, leaving them to the base class.
        /// </summary>
        public SheathPinpointingSelectVoltageScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
        {}

        public override void focus()
        {
            rl.focusOn();
            lastEvent = DateTime.Now.Ticks;
            HardwareController hwCon;

            if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel || Util.UnitDecoder.isSmartThump5())
            {
                hwCon = HardwareControllerSingleton.getInstance();
                // Sends the parallel switch only if the flag bit is clear and the unit is idle or
                // waiting for nominal voltage.
                if ((hwCon.Flags & CanMessageArrivedFlag) != CanMessageArrivedFlag)
                {
                    if (hwCon.State.Action == Const.Action.AC_Idle ||
                        hwCon.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        hwCon.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                    }
                }
            }

        }

        protected void addAmperageLabel()
        {
            // On other units no label is created, so _amperageLabel stays null and the change
            // handler is not attached.
            if (!Util.UnitDecoder.isMThump5_SingleStage())
                return;

            _amperageUpdater = new MThumpDualAmperageLabelUpdater();
            _amperageLabel = new AmperageLabel(_amperageUpdater);
            _amperageLabel.Size = new Size(100, 100);
            _amperageLabel.Font = SettingsSingleton.getInstance().getSmallFont;
            _amperageLabel.Location = new Point(SettingsSingleton.getInstance().DisplaySize.Width - 110, 396);
            etrayScreen.Controls.Add(_amperageLabel);
            _amperageLabel.BringToFront();
            _amperageLabel.Visible = true;
            // Seeds the label with the current selection before any change event arrives.
            _amperageLabel.OnVoltageChanged(selectedVoltage);
            // Each call adds another label and another handler subscription.
            valueChangedEvent += new EventHandler<EventArgs>(SheathPinpointingSelectVoltageScreen_valueChangedEvent);
        }

        void SheathPinpointingSelectVoltageScreen_valueChangedEvent(object sender, EventArgs e)
        {
            _amperageLabel.OnVoltageChanged(selectedVoltage);
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            addAmperageLabel();
        }
    }
}
