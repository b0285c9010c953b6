/*
 * Drives a high-voltage charging sequence as a polled state machine on a screen. update() runs
 * process() when a change has been flagged, while in CHARGING_UP or CHARGING_UP_PRE, or when the
 * last run is older than 2000 by Util.lastEventOlderThan. process() walks the State enum: it sets
 * the ARM/direct switch, the serial/parallel capacitor switch and the HVPS range, enables HV,
 * checks the reference-voltage monitor, sends the target voltage and watches LocateMeasurement
 * events until the target is reached or an abort state is entered. initializeScreen(sea) reads the
 * selected voltage and picks the entry state, and it skips to automatic charging when HV is
 * already on. Keys move within per-context ring buffers of buttons, okReleaseEvent acts on the
 * current button for the state, and the screen is left through leaveScreenEvent with one of the
 * nested event-arg types.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using static etray_core.Util;
using RequiredSwitchPosition = etray_core.Util.Pinpointing.RequiredSwitchPosition;

namespace etray_core.gui.screen
{
    public abstract class ChargingScreen : Screen
    {
        /// <summary>
        /// Passed to Util.lastEventOlderThan together with tick timestamps. It is the minimum time
        /// in CHARGING_UP before REFVALUE_REACHED may end charging, and also the extra wait after
        /// the expected thump time has run out.
        /// </summary>
        protected const long CHARGE_TIMEOUT_MESSAGE_DURATION_MS = 3000;
        /// <summary>
        /// Bit value tested against hw.Flags to see whether the ARM/direct switch is in place; a
        /// value of 2 makes process() send CM_SwitchToDirect, any other value CM_SwitchToARM.
        /// </summary>
        public abstract int getArmDirectPos();
        /// <summary>
        /// CAN command sent once the safety circuit is OK and again before charging starts after
        /// the switches were moved; the subclass decides which command it is.
        /// </summary>
        public abstract Const.CAN_CMD getMeasurmentCmd();

        /// <summary>
        /// Steps of the charging state machine. The declaration order is relied on: okReleaseEvent
        /// compares states with &lt;=, and statesHVON lists states by their integer values, so
        /// inserting or moving a member shifts those checks.
        /// </summary>
        public enum State
        {
            NONE,
            INIT_CHARGING_SCREEN,
            INIT_ARMPOS_PRE,
            INIT_ARMPOS,
            INIT_ARMPOS_POST,
            INIT_CAPPOS_PRE,
            INIT_CAPPOS,
            INIT_SER_POST,
            INIT_HVPS_MODE_PRE,
            INIT_HVPS_LR,
            INIT_HVPS_FR,
            INIT_HVPS_MODE_POST,
            INIT_HVENABLE_PRE,
            INIT_HVENABLED,
            INIT_HVENABLED_POST,
            SAFETY_CIRCUIT_OK,
            CHOOSE_MEASUREMENT_METHOD,
            CHARGING_UP_READY_FOR_START,
            CHARGING_UP_START_BY_USER,
            CHARGING_UP_START_BY_AUTOMATIC_WITH_DISCHARGING,
            CHARGING_UP_ARMPOS_SERPAR_PRE,
            CHARGING_UP_ARMPOS_SERPAR,
            CHARGING_UP_ARMPOS_SERPAR_POS,
            CHARGING_UP_HVPS_MODE_PRE,
            CHARGING_UP_HVPS_LR,
            CHARGING_UP_HVPS_FR,
            CHARGING_UP_HVPS_MODE_POST,
            CHARGING_UP_START_BY_AUTOMATIC,
            CHARGING_UP_PRE,
            CHARGING_UP,
            CHARGING_UP_POST,
            CHARGING_UP_LOW_BATTERY,
            CHARGING_UP_TIMEOUT,
            CHARGING_UP_TIMEOUT_USER,
            CHARGING_UP_BREAKDOWN,
            CHARGING_UP_HVPS_OVERTEMP,
            CHARGING_UP_HVPS_FAILURE,
            CHARGING_UP_ABORTED,
            CHARGING_UP_HV_CAP_OVERPRESSURE,
            USER_LIKE_ADJUST_VALUE,
            FINISH_CHARGING_SCREEN,
        }

        /// <summary>
        /// Buttons the navigation ring buffers can hold; each one matches one of the image labels.
        /// </summary>
        public enum Button
        {
            START,
            SMALL_ADJUST,
            SMALL_CANCEL,
            CANCEL,
            OK
        }

        /// <summary>
        /// Button sets the screen shows at once: cancel alone, cancel plus optional adjust while HV
        /// is being enabled or charging, and start flanked by small cancel and small adjust while
        /// waiting for the user to start.
        /// </summary>
        public enum Navigation
        {
            CANCEL,
            CANCEL_SMALLADJUST,
            START_SMALL_CANCEL_SMAL_ADJUST
        }

        private SelectableImageLabel startLabel;
        private SelectableImageLabel cancelLabel;
        private SelectableImageLabel okLabel;
        private SelectableImageLabel smallCancelLabel;
        private SelectableImageLabel smallAdjustedLabel;
        /// <summary>
        /// Integer values of State members in which HV may be on. 28-30 are CHARGING_UP_PRE,
        /// CHARGING_UP and CHARGING_UP_POST, and 19-22 are
        /// CHARGING_UP_START_BY_AUTOMATIC_WITH_DISCHARGING through CHARGING_UP_ARMPOS_SERPAR_POS. A
        /// safety-circuit signal in one of these states aborts charging, and okReleaseEvent handles
        /// cancel/adjust for them.
        /// </summary>
        public int[] statesHVON = { 28, 29, 30, 19, 20, 21, 22 };

        protected State state;
        /// <summary>
        /// State held just before the latest changeState; at FINISH_CHARGING_SCREEN it tells
        /// okReleaseEvent which abort led there.
        /// </summary>
        private State lastProcessedState;
        /// <summary>
        /// Target voltage in kV, read from SELECTEDVOLTAGE. It sizes the meter, picks the capacitor
        /// switch position and the HVPS range, and is converted into the value sent to the
        /// hardware.
        /// </summary>
        protected double referenceVoltage;
        /// <summary>
        /// Minimum thump time derived from referenceVoltage; compared with the time since
        /// dtStartChargingTimestamp while charging.
        /// </summary>
        protected int expectedSecondsUntilShot;


        private VoltageMeter vm;
        /// <summary>
        /// Set by focus, by every CAN signal and by changeState so that the next update() runs
        /// process() even outside the continuously polled states.
        /// </summary>
        private bool stateChanged = false;
        /// <summary>
        /// Tick timestamp of the last changeState. The timeouts in process() measure from it, so a
        /// state set without changeState keeps the older value.
        /// </summary>
        private long lastStageChange = 0;
        /// <summary>
        /// Ticks at which the reference voltage was sent in CHARGING_UP_PRE.
        /// </summary>
        protected long dtStartChargingTimestamp;
        /// <summary>
        /// This flag and msLongChargeMessageTimeBeforeShot form a second wait after the expected
        /// thump time: the flag marks that the time ran out and the timestamp records when.
        /// </summary>
        protected bool lastChargeNoShot;
        protected long msLongChargeMessageTimeBeforeShot;
        protected TextLabel tlEnergy = new TextLabel();
        /// <summary>
        /// Whether the adjust button is offered; it also decides which buttons the ring buffers
        /// contain.
        /// </summary>
        protected bool adjustPossible = true;
        /// <summary>
        /// HV state seen on the previous process() pass, so the URef monitor is started only when
        /// ST_HVON_DISCHARGED is first seen.
        /// </summary>
        private Const.HVState lastProcessedHVState;
        private TextLabel tlActualVoltage;
        private TextLabel tlCurrent;
        private TextLabel tlVMInformation;
        /// <summary>
        /// SC_RESERVE4 marks that no reason has been stored: wherever it is still set, the abort
        /// reason is taken from hw.MeasurmentAbortedBy. SC_CAPOVP here routes chargingAborted to
        /// the overpressure state.
        /// </summary>
        private Const.Security chargingAbortedBy = Const.Security.SC_RESERVE4;
        /// <summary>
        /// Which ring buffer the up/down keys move in; set by process() whenever the visible
        /// buttons change.
        /// </summary>
        private Navigation selectedNavigation;
        /// <summary>
        /// One ring buffer of buttons per Navigation value; the valueChanged handlers keep label
        /// highlighting and the description text in step with Current.
        /// </summary>
        protected Dictionary<Navigation, RingBuffer<Button>> navigation;
        protected HardwareController hw;
        /// <summary>
        /// Collects LVHVInfo samples during charging and judges them in checkChargingUp; it is
        /// recreated on each entry to charging and handed on in ChargedUpEventArgs.
        /// </summary>
        private LocateMeasurement lm;
        /// <summary>
        /// Read only by isAdjustPossible for EZRestore units; it stays false unless a subclass sets
        /// it.
        /// </summary>
        protected bool executeSectionalizing = false;
        /// <summary>
        /// Monitor for the HVPS reference voltage, made for the configured unit type and voltages
        /// and stepped while HV is on but discharged in INIT_HVENABLED.
        /// </summary>
        private HVPS.AbstractURefMonitor _urefMon;

        public ChargingScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {

        }

        /// <summary>
        /// Drops the hardware reference, then removes the voltage meter from the host's controls
        /// and disposes it; the null check skips the meter when it was never created or is already
        /// gone.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            this.hw = null;

            if (this.vm != null)
            {
                this.etrayScreen.Controls.Remove(vm);
                this.vm.Dispose();
                this.vm = null;
            }

            base.Dispose(disposeAll);
        }

        /// <summary>
        /// Getting focus only flags a change, so the next update() re-runs process() for the
        /// current state.
        /// </summary>
        public override void focus()
        {
            this.stateChanged = true;
        }

        /// <summary>
        /// Builds the five image labels, the three navigation ring buffers and their layout, and
        /// adds the labels hidden to the host; process() later decides which are shown.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOff();

            this.lastChargeNoShot = false;
            this.DisableHVTests = false;
            // Adjusting is offered to expert users or when the measurement voltage is not chosen
            // automatically.
            this.adjustPossible = Screen.getSettings().CurrentUnitMode == Settings.UnitMode.Expert
                               || ! Screen.getSettings().MeasurementVoltageAutomatic;

            this.cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            this.startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            this.okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            this.smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            this.smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            this.navigation = new Dictionary<Navigation, RingBuffer<Button>>();

            RingBuffer<Button> rb = new RingBuffer<Button>(new Button[] { Button.OK });
            rb = new RingBuffer<Button>(new Button[] { Button.CANCEL });
            rb.Current = Button.CANCEL;
            // Keeps the cancel highlight and the description in step with the buffer's current
            // button.
            rb.valueChanged += delegate(object sender, EventArgs ea)
            {
 
                this.cancelLabel.Selected = navigation[Navigation.CANCEL].Current == Button.CANCEL;
                if (navigation[Navigation.CANCEL].Current == Button.CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                }
            };
            this.navigation.Add(Navigation.CANCEL, rb);

            // Without adjust the buffer holds only CANCEL, so up/down leave the selection on
            // cancel.
            RingBuffer<Button> rb2 = adjustPossible ? new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.SMALL_ADJUST })
                                               : new RingBuffer<Button>(new Button[] { Button.CANCEL });
            rb2.Current = Button.CANCEL;
            rb2.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.cancelLabel.Selected = navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.CANCEL;
                this.smallAdjustedLabel.Selected = navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.SMALL_ADJUST;

                if (navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                }

                if (navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.SMALL_ADJUST)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                }
            };
            this.navigation.Add(Navigation.CANCEL_SMALLADJUST, rb2);

            // Start sits between small cancel and small adjust; START is preselected so a single
            // OK press begins charging.
            RingBuffer<Button> rb3
                    = adjustPossible == false ? new RingBuffer<Button>(new Button[] { Button.SMALL_CANCEL, Button.START })
                                             : new RingBuffer<Button>(new Button[] { Button.SMALL_CANCEL, Button.START, Button.SMALL_ADJUST });
            rb3.Current = Button.START;
            rb3.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.smallCancelLabel.Selected = navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.SMALL_CANCEL;
                this.startLabel.Selected = navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.START;
                this.smallAdjustedLabel.Selected = navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.SMALL_ADJUST;
                if (navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.SMALL_CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                }
                if (navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.START)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.start.description");
                }

                if (navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current == Button.SMALL_ADJUST)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                }
            };
            this.navigation.Add(Navigation.START_SMALL_CANCEL_SMAL_ADJUST, rb3);

            this.smallCancelLabel.Visible = false;
            // All labels share one baseline, their bottom edges a scaled 50 above the display
            // bottom. Small cancel sits left of the centred start label with a scaled 10 gap, and
            // small adjust sits to its right. Example: display width 480 and start width 100 put
            // start at x 190 and small adjust at 290 plus the scaled gap.
            this.smallCancelLabel.Location = new Point(
                        getSettings().DisplaySize.Width/2 - this.startLabel.Size.Width/2 - Util.scaledWidth(10)- this.smallCancelLabel.Size.Width,
                        getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallCancelLabel.Size.Height);

            this.smallAdjustedLabel.Visible = false;
            this.smallAdjustedLabel.Location = new Point(
                getSettings().DisplaySize.Width/2 + this.startLabel.Size.Width/2 +  Util.scaledWidth(10), 
                getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallAdjustedLabel.Size.Height);

            this.startLabel.Visible = false;
            this.startLabel.Location = new Point(
                getSettings().DisplaySize.Width / 2 - startLabel.Size.Width/2,
                getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.startLabel.Size.Height);
            
            this.startLabel.Visible = false;

            // Cancel and OK reuse the start position, so they appear centred in the same place
            // when start is hidden.
            this.cancelLabel.Location = this.startLabel.Location;
            this.cancelLabel.Visible = false;

            this.okLabel.Location = this.startLabel.Location;
            this.okLabel.Visible = false;

            this.etrayScreen.Controls.Add(this.startLabel);
            this.etrayScreen.Controls.Add(this.cancelLabel);
            this.etrayScreen.Controls.Add(this.okLabel);
            this.etrayScreen.Controls.Add(this.smallAdjustedLabel);
            this.etrayScreen.Controls.Add(this.smallCancelLabel);
            this.etrayScreen.Controls.Add(this.okLabel);

            Settings.UnitConfig unitConfig = SettingsSingleton.getInstance().UnitSettings;
            // The URef monitor is chosen by unit type, nominal voltage and ThVoltage from the unit
            // settings.
            this._urefMon = HVPS.URefMonitorFactory.createURefMonitor(unitConfig.UnitType, unitConfig.Voltage, unitConfig.ThVoltage);
        }


        /// <summary>
        /// Decides per unit type whether adjust is offered. EZRestore allows it only when
        /// sectionalizing is executed and the user is expert or the voltage is automatic. The
        /// EZThump and SmartThump variants always allow it, and other units fall back to the
        /// adjustPossible field.
        /// </summary>
        public virtual bool isAdjustPossible()
        {
            switch (Screen.getSettings().UnitSettings.UnitType)
            {
                case Const.UnitType.UN_EZRestore:
                    return this.executeSectionalizing
                                && (Screen.getSettings().CurrentUnitMode == Settings.UnitMode.Expert
                                        || Screen.getSettings().MeasurementVoltageAutomatic);
                case Const.UnitType.UN_EZThump:
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_EZThump_V3:
                    return true;
                case Const.UnitType.UN_SmartThump:
case Const.UnitType.UN_SmartThump_V2:
                    return true;
                default:
                    return this.adjustPossible;
            }
        }

        /// <summary>
        /// Entry with values from the previous screen. It resets the flags, reads the selected
        /// voltage, builds the meter and text labels, and picks the first state. The checks run in
        /// a fixed priority: user timeout, then safety-circuit abort, then a request to go straight
        /// to adjusting, then HV already on; otherwise the full initialization starts at
        /// INIT_CHARGING_SCREEN.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            this.lastChargeNoShot = false;
            ScreenKeyValueMap values = (ScreenKeyValueMap)sea;
            this.adjustPossible = false;
            this.DisableHVTests = false;
            this.adjustPossible = this.isAdjustPossible(); 

            base.initializeScreen(sea);

            // The cast needs SELECTEDVOLTAGE to hold a boxed double; unboxing any other type
            // throws InvalidCastException.
            referenceVoltage = (double)values.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);
            expectedSecondsUntilShot = Util.getMinimumThumpTime(referenceVoltage);

            // The meter spans up to the target voltage and is forced to 0 so it starts empty.
            this.vm = new VoltageMeter();
            this.vm.MaxKv = referenceVoltage;
            this.vm.VoltageValueForce = 0;
            this.vm.Size = new Size(getSettings().DisplaySize.Width, 160);
            this.vm.Location = new Point(0, 100);
            this.vm.Visible = false;

            this.tlActualVoltage = new TextLabel();
            this.tlActualVoltage.Font = getSettings().getDefaultFont;
            // The width is measured from a two-digit sample such as 10.0 plus the kV unit, so
            // typical readings fit.
            this.tlActualVoltage.Size = this.tlActualVoltage.GetPreferedSize(String.Format("{0:00.0}{1}", 10, Screen.getMessage("Format.kV")));
            this.tlActualVoltage.Alignment = StringAlignment.Center;
            this.tlActualVoltage.Location = new Point(getSettings().DisplaySize.Width / 2 - this.tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));
            this.tlActualVoltage.Visible = false;
            this.tlActualVoltage.Text = String.Format("{0:0.0}{1}", 0, Screen.getMessage("Format.kV"));

            this.tlCurrent = new TextLabel();
            this.tlCurrent.Font = getSettings().getSmallFont;
            this.tlCurrent.Size = this.tlActualVoltage.GetPreferedSize(String.Format("{0:0.00}{1}", 0, Screen.getMessage("Format.mA")));
            this.tlCurrent.Alignment = StringAlignment.Near;
            this.tlCurrent.Text = String.Format("{0:0.00}{1}", 0, Screen.getMessage("Format.mA"));
            this.tlCurrent.Visible = false;
            this.tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

            this.tlEnergy = new TextLabel();
            this.tlEnergy.Font = getSettings().getSmallFont;
            this.tlEnergy.Size = this.tlActualVoltage.GetPreferedSize("########");
            this.tlEnergy.Alignment = StringAlignment.Far;
            this.tlEnergy.Visible = false;
            this.tlEnergy.Location = new Point(getSettings().DisplaySize.Width - tlEnergy.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

            // Red flashing message line in the meter area; switching and discharging messages
            // appear here in place of voltage and current.
            this.tlVMInformation = new FlashingLabel();
            this.tlVMInformation.Font = getSettings().getSmallFont;
            this.tlVMInformation.SolidBrush = new SolidBrush(Color.Red);
            this.tlVMInformation.Alignment = StringAlignment.Center;
            this.tlVMInformation.Size = new Size(getSettings().DisplaySize.Width, this.tlVMInformation.GetPreferedSize().Height);
            this.tlVMInformation.Location = new Point(0, Util.scaledHeight(260));
            this.tlVMInformation.Visible = false;

            this.etrayScreen.Controls.Add(this.vm);
            this.etrayScreen.Controls.Add(this.tlCurrent);
            this.etrayScreen.Controls.Add(this.tlEnergy);
            this.etrayScreen.Controls.Add(this.tlActualVoltage);
            this.etrayScreen.Controls.Add(this.tlVMInformation);

            this.tlActualVoltage.BringToFront();
            this.tlActualVoltage.Visible = false;

            // init Hardware_controller
            if (this.hw == null)
            {
                this.hw = HardwareControllerSingleton.getInstance();
            }

            this.hw.resetMeasurementAborted();

            // Throws when the hardware backend is not at INIT_OK; by then the meter and labels
            // have already been added to the host.
            if (this.hw.HardwareState != HardwareState.INIT_OK)
            {
                throw new Exception("HardwareBackend not in state INIT");
            }

            // A true TIMEOUT from the previous screen shows the no-user-action abort at once;
            // chargingUserTimeout also runs process() once.
            if (values.ContainsKey(SelectVoltageScreenWithHVSupport.TIMEOUT)
                    && (bool)values.Value(SelectVoltageScreenWithHVSupport.TIMEOUT))
            {
                this.chargingUserTimeout();
            }
            else if (values.ContainsKey(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT))
            {
                // The safety-circuit reason passed in is kept, so chargingAborted can pick the
                // overpressure state for SC_CAPOVP and the finish text can name the reason.
                this.chargingAbortedBy = (Const.Security)values.Value(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT);
                this.chargingAborted();
            }
            else if (values.ContainsKey(SelectVoltageScreenWithHVSupport.START_WITH_SELECT_VOLTAGE))
            {
                // The flag is consumed, so coming back here later does not jump straight to
                // adjusting again.
                values.Remove(SelectVoltageScreenWithHVSupport.START_WITH_SELECT_VOLTAGE);
                this.changeState(State.USER_LIKE_ADJUST_VALUE);
            }
            else if (this.hw.State != null && this.hw.State.HVState == Const.HVState.ST_HVON)
            {
                // With HV already on, the charging UI is shown at once and the meter is forced to
                // the present hardware reading before the code decides whether to discharge first.
                prepareForAutomaticCharging();
                updateChargingValueForce();

                double measuredKV = this.hw.HVInfo != null ? this.hw.HVInfo.kV : 0;

                // Discharge first when the capacitor holds more than the new target, or when the
                // unit's serial/parallel switch is not in the position the target needs. Example:
                // target 8 kV and measured 12 kV send the message from CreatePinpointingMessage
                // and enter CHARGING_UP_START_BY_AUTOMATIC_WITH_DISCHARGING; measured 5 kV with
                // the switch already right goes straight to automatic charging.
                if (measuredKV > this.referenceVoltage || Screen.getSettings().UnitSettings.HasSwitchSerialParallel)
                {
                    int requiredCapSwitch = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);

                    if (measuredKV > this.referenceVoltage || requiredCapSwitch != (this.hw.Flags & requiredCapSwitch))
                    {
                        this.showVMInformation(Screen.getMessage("Locate.Message.Discharging"));
                        this.hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());
                        changeState(State.CHARGING_UP_START_BY_AUTOMATIC_WITH_DISCHARGING);
                    }
                    else
                    {
                        changeState(State.CHARGING_UP_START_BY_AUTOMATIC);
                    }
                }
                else
                {
                    changeState(State.CHARGING_UP_START_BY_AUTOMATIC);
                }
            }
            else
            {
                changeState(State.INIT_CHARGING_SCREEN);
            }

            Settings.UnitConfig unitConfig = SettingsSingleton.getInstance().UnitSettings;
            // A fresh URef monitor is created on every entry, after the entry state has been
            // chosen.
            this._urefMon = HVPS.URefMonitorFactory.createURefMonitor(unitConfig.UnitType, unitConfig.Voltage, unitConfig.ThVoltage);
        }


   


        /// <summary>
        /// Every CAN signal flags a change so process() runs on the next update. During CHARGING_UP
        /// an HV info signal adds a sample, paired with the latest LV info, to lm and refreshes the
        /// display. A state signal with the HVPS UREF overtemp flag stops charging in any state. A
        /// safety-circuit reason other than SC_NONE aborts charging only in the statesHVON states.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            this.stateChanged = true;

            if (this.state == State.CHARGING_UP && signal.SignalTyp == Const.Signal.SI_HVINFO)
            {
                this.lm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, this.hw.LVInfo));
                this.updateChargingValue();
            }

            if (signal.SignalTyp == Const.Signal.SI_STATE && (HardwareControllerSingleton.getInstance().Flags & Const.STATE_HVPS_UREF_OVERTEMP) == Const.STATE_HVPS_UREF_OVERTEMP)
            {
                stopCharging(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), State.CHARGING_UP_HVPS_OVERTEMP);
            }
            
            if (Util.contains(this.statesHVON, (int)state) && signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT
                        && ((IOBoard.SafetyCircit)signal).Safety != Const.Security.SC_NONE)
            {
                this.chargingAbortedBy = ((IOBoard.SafetyCircit)signal).Safety;
                this.chargingAborted();
            }

        }

        /// <summary>
        /// Down steps back and up steps forward within the ring buffer of the navigation that
        /// process() last selected.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            navigation[this.selectedNavigation].prev();
        }

        public override void upPressEvent(object sender, EventArgs ea)
        {
            navigation[this.selectedNavigation].next();
        }


        /// <summary>
        /// Acts on OK by state band, relying on the enum's declaration order. Up to INIT_SER_POST
        /// the press is ignored. From INIT_HVPS_MODE_PRE to INIT_HVENABLED_POST, adjust or cancel
        /// leave the screen with HV switched off. READY_FOR_START uses the three-button bar, and
        /// statesHVON handles cancel/adjust within the screen. Discharging or busy hardware ignore
        /// the press, and FINISH_CHARGING_SCREEN leaves with args chosen by the abort cause.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (this.state <= State.INIT_SER_POST)
            {
            }
            else if (this.state <= State.INIT_HVENABLED_POST)
            {
                if (navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.SMALL_ADJUST)
                {
                    this.hw.HVOff();
                    this.leaveScreenEvent(new ChargingScreen.AdjustVoltageEventArgs());
                }
                else if (navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.CANCEL)
                {
                    if (this.hw.isHVON())
                    {
                        this.hw.HVOff();
                    }
                    this.leaveScreenEvent(new ChargingScreen.CancelChargingEventArgs());
                }
            }
            else if (this.state == State.CHARGING_UP_READY_FOR_START)
            {
                switch (this.navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current)
                {
                    case Button.START:
                        {
                            this.changeState(State.CHARGING_UP_START_BY_USER);
                            break;
                        }
                    case Button.SMALL_CANCEL:
                        {
                            this.chargingAborted();
                            break;
                        }
                    case Button.SMALL_ADJUST:
                        {
                            this.hw.HVOff();
                            this.leaveScreenEvent(new ChargingScreen.AdjustVoltageEventArgs());
                            break;
                        }
                    default: { break; }
                }
            }
            else if (Util.contains(statesHVON, (int)state))
            {
                switch (this.navigation[Navigation.CANCEL_SMALLADJUST].Current)
                {
                    case Button.SMALL_ADJUST:
                        // Reference voltage 0 is sent before moving to the adjust state, and that
                        // state leaves the screen on the next process() pass.
                        this.hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));
                        this.changeState(State.USER_LIKE_ADJUST_VALUE);
                        break;
                    case Button.CANCEL:
                        // SC_NONE records a user cancel, which also keeps chargingAborted off the
                        // overpressure path.
                        this.chargingAbortedBy = Const.Security.SC_NONE;
                        this.chargingAborted();
                        break;
                    default: break;
                }
            }
            else if (this.state == State.CHARGING_UP_ABORTED && this.hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {

            }
            else if (this.hw.State.Action != Const.Action.AC_Waiting && this.hw.State.Action != Const.Action.AC_WaitingForNominal)
            {

            }
            else if (this.state == State.FINISH_CHARGING_SCREEN)
            {
                // lastProcessedState is the abort state held before FINISH_CHARGING_SCREEN, since
                // that transition goes through changeState.
                if (lastProcessedState == State.CHARGING_UP_HV_CAP_OVERPRESSURE || lastProcessedState == State.CHARGING_UP_HVPS_OVERTEMP || lastProcessedState == State.CHARGING_UP_HVPS_FAILURE)
                {
                    ChargedUpAbortedEventArgs ea1 = new ChargedUpAbortedEventArgs();
                    ea1.AbortedBy = this.hw.SafetyCircit.Safety;
                    ea1.LastProcessedState = this.lastProcessedState;
                    this.leaveScreenEvent(ea1);
                }
                else
                {
                    // In this class DisableHVTests is set true only by
                    // handleDisableHVTestsLowBattery, so these args report LowBattery.
                    if (DisableHVTests)
                    {
                        ChargedUpAbortedEventArgs ea2 = new ChargedUpAbortedEventArgs();
                        ea2.AbortedBy = this.hw.SafetyCircit != null ? this.hw.SafetyCircit.Safety : Const.Security.SC_NONE;
                        ea2.LowBattery = true;
                        this.leaveScreenEvent(ea2);
                    }
                    else
                    {
                        this.leaveScreenEvent(new ChargingScreen.CancelChargingEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// True after a low-battery capability event; the finish path then hides the reason and
        /// energy labels, and OK at the finish reports LowBattery.
        /// </summary>
        protected bool DisableHVTests
        {
            get;
            set;
        }

        /// <summary>
        /// Reports BatteryLow to the capability state machine when the battery voltage is below the
        /// unit's minimum for HV and the unit decodes as one of the listed SmartThump variants.
        /// Every other case reports OK, including low battery on other units.
        /// </summary>
        public override void updateHVCapabilities()
        {
            Settings settings = SettingsSingleton.getInstance();

            if (this.hw.LVInfo.BattVoltage < SettingsSingleton.getInstance().UnitSettings.MinBattLevelForHV)
            {
                
               if(Util.UnitDecoder.isSmartThump16() || Util.UnitDecoder.isSmartThump25() || Util.UnitDecoder.isSmartThump16_20V2())
               {
                   _sm.EventOccurred(HVCapabilityEvent.BatteryLow);
                   return;
               }
            }

            _sm.EventOccurred(HVCapabilityEvent.OK);
        }
        
        // Handle HVCapabilityEvent.BatteryLow event
        protected override void handleDisableHVTestsLowBattery()  
        {
            // HV tests are marked disabled before stopping, so the finish path and okReleaseEvent
            // can tell this abort from the others.
            this.DisableHVTests = true;
            this.stopCharging(Screen.getMessage("Battery.TooLowForHVPS"), State.CHARGING_UP_ABORTED);
        }
        
        /// <summary>
        /// One pass of the state machine. Each branch checks the hardware for the current state and
        /// calls changeState to move on, so most passes advance at most one state, and waiting
        /// states re-check on later passes. Exceptions, including the Backend Timeout from
        /// handleTimeout, are logged and rethrown to the caller of update().
        /// </summary>
        private void process()
        {
            try
            {
                // A null hardware state counts as ST_NONE, which no branch treats as HV on.
                Const.HVState actState = this.hw.State == null ? Const.HVState.ST_NONE : this.hw.State.HVState;

                if (this.state == State.INIT_CHARGING_SCREEN)
                {
                    // Units without an ARM/direct switch skip the switching steps; a move toward
                    // ARM already under way is awaited rather than commanded again.
                    if (getSettings().UnitSettings.HasSwitchArmDirect == false)
                    {
                        this.changeState(State.INIT_ARMPOS_POST);
                    }
                    else
                    {
                        this.changeState(this.hw.State.Action == Const.Action.AC_SwitchingToARM ? State.INIT_ARMPOS : State.INIT_ARMPOS_PRE);
                    }
                }
                else if (this.state == State.INIT_ARMPOS_PRE)
                {
                    // Commands go out only while the hardware idles in Waiting or
                    // WaitingForNominal; otherwise the label shows the current action and the
                    // check repeats on the next pass.
                    if (this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        // The switch is right when all bits of getArmDirectPos() are set in
                        // hw.Flags, and then no command is sent.
                        if ((this.hw.Flags & this.getArmDirectPos()) != this.getArmDirectPos())
                        {
                            Const.CAN_CMD cmd = this.getArmDirectPos() == 2 ? Const.CAN_CMD.CM_SwitchToDirect : Const.CAN_CMD.CM_SwitchToARM;
                            Const.Action act = cmd == Const.CAN_CMD.CM_SwitchToARM ? Const.Action.AC_SwitchingToARM : Const.Action.AC_SwitchingToDirect;

                            hw.Connector.sendMessage(new CanMessage(cmd));
                            this.InformationLabel.Text = Util.getSwitchingToMsg(act);
                            this.changeState(State.INIT_ARMPOS);
                        }
                        else
                        {
                            this.changeState(State.INIT_ARMPOS_POST);
                        }
                    }
                    else
                    {
                        this.InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
                    }
                }
                else if (this.state == State.INIT_ARMPOS)
                {
                    // Waits with no timeout until the position bits are set and the hardware is
                    // idle again.
                    Const.CAN_CMD cmd = this.getArmDirectPos() == 2 ? Const.CAN_CMD.CM_SwitchToDirect : Const.CAN_CMD.CM_SwitchToARM;
                    Const.Action act = cmd == Const.CAN_CMD.CM_SwitchToARM ? Const.Action.AC_SwitchingToARM : Const.Action.AC_SwitchingToDirect;

                    this.InformationLabel.Text = Util.getSwitchingToMsg(act);

                    if ((this.hw.Flags & this.getArmDirectPos()) == this.getArmDirectPos()
                        && (this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.INIT_ARMPOS_POST);
                    }
                }
                else if (this.state == State.INIT_ARMPOS_POST)
                {
                    // Serial/parallel control applies to units with the switch and to single-stage
                    // MThump5 units. The switch step is entered only when the required bits are
                    // missing and the hardware is ready; otherwise this pass moves on to
                    // INIT_SER_POST.
                    bool controlSerial = getSettings().UnitSettings.HasSwitchSerialParallel
                                        || Util.UnitDecoder.isMThump5_SingleStage();  
                    int reqSwitchStatus = RequiredSwitchPosition.CapSwitch(referenceVoltage);
                    if (controlSerial && Util.HW.flagsNotSet(reqSwitchStatus)
                        && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                    {
                        this.changeState(State.INIT_CAPPOS_PRE);
                    }
                    else
                    {
                        this.changeState(State.INIT_SER_POST);
                    }
                }
                else if (this.state == State.INIT_CAPPOS_PRE)
                {
                    if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal() )
                    {
                        // CapSwitch gives the flag for the needed position; if it equals neither
                        // FLAG_HAS_SERIAL nor FLAG_HAS_PARALLEL, no command is sent and the state
                        // stays as it is.
                        int requiredCapSwitch = RequiredSwitchPosition.CapSwitch(referenceVoltage);

                        if (Const.FLAG_HAS_SERIAL == requiredCapSwitch)
                        {
                            hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                            this.InformationLabel.Text = Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial);
                            this.changeState(State.INIT_CAPPOS);
                        }
                        else if (Const.FLAG_HAS_PARALLEL == requiredCapSwitch)
                        {
                            this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                            this.InformationLabel.Text = Util.getSwitchingToMsg(Const.Action.AC_SwitchingToPar);
                            this.changeState(State.INIT_CAPPOS);
                        }
                    }
                    else
                    {
                        this.InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
                    }
                }
                else if (this.state == State.INIT_CAPPOS)
                {
                    this.InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
                    int requiredCapSwitch = RequiredSwitchPosition.CapSwitch(referenceVoltage);

                    // Goes on once the required bits are set and the hardware is ready again.
                    if (Util.HW.flagsAreSet(requiredCapSwitch)
                                && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()) )
                    {
                        this.changeState(State.INIT_SER_POST);
                    }
                }
                else if (this.state == State.INIT_SER_POST)
                {
                    this.changeState(State.INIT_HVPS_MODE_PRE);
                }
                else if (this.state == State.INIT_HVPS_MODE_PRE)
                {
                    
                    // Dual-stage units set the HVPS to low or full range to match the target. A
                    // range is commanded only when its display flag is not yet set and the
                    // hardware is ready; otherwise this pass goes to INIT_HVPS_MODE_POST.
                    // CreateHpdMessage(true) leads to the low-range wait and false to the
                    // full-range wait.
                    if(SettingsSingleton.getInstance().UnitSettings.DualStage)
                    {
                        if (HVPS.isConsideredLowRange(referenceVoltage) && Util.HW.flagsNotSet(Const.FLAG_DISPLAY_LOW_RANGE)
                            && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()) )
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                            this.changeState(State.INIT_HVPS_LR);
                        }
                        else if (HVPS.isConsideredFullRange(referenceVoltage) && Util.HW.flagsNotSet(Const.FLAG_DISPLAY_FULL_RANGE)
                             && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()) )
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                            this.changeState(State.INIT_HVPS_FR);
                        }
                        else
                        {
                            this.changeState(State.INIT_HVPS_MODE_POST);
                        }
                    }
                    else if (Util.UnitDecoder.isMThump5_SingleStage())
                    {
                        if (Util.HW.flagsNotSet(Const.FLAG_DISPLAY_FULL_RANGE))
                        {
                            if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                                this.changeState(State.INIT_HVPS_FR);
                            }
                        }
                        else
                        {
                            this.changeState(State.INIT_HVPS_MODE_POST);
                        }
                    }
                    else
                    {
                        this.changeState(State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.INIT_HVPS_LR)
                {
                    // Both range waits need the hardware idle and the matching range flag set;
                    // neither has a timeout.
                    if ((this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal )
                        && (this.hw.Flags & Const.FLAG_DISPLAY_LOW_RANGE) == Const.FLAG_DISPLAY_LOW_RANGE)
                    {
                        this.changeState(State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.INIT_HVPS_FR)
                {
                    if ((this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal )
                        && (this.hw.Flags & Const.FLAG_DISPLAY_FULL_RANGE) == Const.FLAG_DISPLAY_FULL_RANGE)
                    {
                        this.changeState(State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.INIT_HVPS_MODE_POST)
                {
                    // HV is enabled here and the cancel/adjust bar appears with cancel
                    // preselected, so the user can back out while the enable completes.
                    this.hw.EnableHV();
                    this.cancelLabel.Visible = true;
                    this.smallAdjustedLabel.Visible = this.adjustPossible;
                    this.selectedNavigation = Navigation.CANCEL_SMALLADJUST;
                    this.navigation[Navigation.CANCEL_SMALLADJUST].Current = Button.CANCEL;
                    this.changeState(State.INIT_HVENABLE_PRE);
                }
                else if (this.state == State.INIT_HVENABLE_PRE)
                {
                    // Once HV reports enabled or ready, the safety-circuit wait begins. Otherwise
                    // handleTimeout throws when more than 2000 has passed by
                    // Util.lastEventOlderThan since this state was entered.
                    switch (actState)
                    {
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            changeState(State.INIT_HVENABLED);
                            break;
                        default:
                            if (Util.lastEventOlderThan(this.lastStageChange, 2000))
                                handleTimeout();

                            break;
                    }
                }
                else if (this.state == State.INIT_HVENABLED)
                {
                    switch (actState)
                    {
                        case Const.HVState.ST_HVOFF:
                            // HV falling back off aborts. Only an SC_CAPOVP reason from the
                            // hardware replaces the stored reason, which steers chargingAborted to
                            // the overpressure state.
                            this.chargingAbortedBy = this.hw.MeasurmentAbortedBy == Const.Security.SC_CAPOVP ? this.hw.MeasurmentAbortedBy : this.chargingAbortedBy;
                            this.chargingAborted();
                            break;
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            // HV enabled but not on means the safety circuit is not closed; the
                            // label names the open contact and the state waits.
                            this.safetyCircitNotReached();
                            break;
                        case Const.HVState.ST_HVON_DISCHARGED:
                            // The monitor starts only on the pass where ST_HVON_DISCHARGED is
                            // first seen, since lastProcessedHVState holds the previous pass's
                            // value. Later passes step it with processFSM until it reports
                            // URefComplete.
                            if (lastProcessedHVState != actState)
                            {
                                _urefMon.Start();
                            }

                            HVPS.URefMonitorState Ret = _urefMon.processFSM();
                            if (Ret != HVPS.URefMonitorState.URefComplete)
                            {
                                InformationLabel.Text = "Initializing HVPS";
                                break;
                            }

                            _urefMon.Stop();

                            // A valid reference lets the sequence continue, and overtemp or
                            // Verstimmt stop charging with their own states; any other status
                            // leaves the state unchanged.
                            if (_urefMon.checkURef() == HVPS.URefStatus.Valid)
                            {
                                changeState(State.SAFETY_CIRCUIT_OK);
                            }
                            else if (_urefMon.checkURef() == HVPS.URefStatus.Overtemp)
                            {
                                stopCharging(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), State.CHARGING_UP_HVPS_OVERTEMP);
                            }
                            else if (_urefMon.checkURef() == HVPS.URefStatus.Verstimmt)
                            {
                                stopCharging(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), State.CHARGING_UP_HVPS_FAILURE);
                            }
                            break;
                    }
                }
                else if (this.state == State.SAFETY_CIRCUIT_OK)
                {
                    // The subclass's measurement command is sent once HV is confirmed on.
                    this.hw.Connector.sendMessage(MessageUtil.CreateMessage(getMeasurmentCmd()));
                    this.changeState(State.CHOOSE_MEASUREMENT_METHOD);
                }
                else if (state == State.CHOOSE_MEASUREMENT_METHOD)
                {
                    // Waits for HV on but discharged, with the hardware waiting for a nominal
                    // value. Then the meter is shown, a fresh LocateMeasurement is made, and
                    // charging starts either automatically or after the user presses start.
                    if (actState == Const.HVState.ST_HVON_DISCHARGED && this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        this.hw.resetMeasurementAborted();
                        this.InformationLabel.Visible = false;
                        this.vm.Visible = true;
                        this.tlActualVoltage.Visible = true;
                        this.tlCurrent.Visible = true;

                        this.lm = new LocateMeasurement(referenceVoltage);

                        if (Screen.getSettings().MeasurementStartAutomatic)
                        {
                            this.changeState(State.CHARGING_UP_START_BY_AUTOMATIC);
                        }
                        else
                        {
                            this.startLabel.Visible = true;
                            this.smallAdjustedLabel.Visible = this.adjustPossible;
                            this.smallCancelLabel.Visible = true;
                            this.selectedNavigation = Navigation.START_SMALL_CANCEL_SMAL_ADJUST;
                            this.navigation[Navigation.START_SMALL_CANCEL_SMAL_ADJUST].Current = Button.START;
                            this.changeState(State.CHARGING_UP_READY_FOR_START);
                        }
                    }

                    // This check also runs right after a transition in the same pass, but
                    // changeState has just renewed lastStageChange, so it fires only when the wait
                    // itself overruns.
                    if (Util.lastEventOlderThan(this.lastStageChange, 2000))
                        handleTimeout();

                    // Logged-in user types above RETAILER see the raw HV info in the description
                    // line.
                    if (this.hw.HVInfo != null && Screen.getSettings().LoggedInUser > Settings.LoggedInUserType.RETAILER)
                        this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                }
                else if (this.state == State.CHARGING_UP_READY_FOR_START)
                {
                    // Losing HV while waiting for the start press aborts.
                    if (actState == Const.HVState.ST_HVOFF)
                    {
                        this.chargingAborted();
                    }

                    if (this.cancelLabel.Visible)
                    {
                        this.cancelLabel.Visible = false;
                    }

                    if (!this.startLabel.Visible)
                    {
                        this.startLabel.Visible = true;
                    }
                }
                else if (this.state == State.CHARGING_UP_START_BY_AUTOMATIC_WITH_DISCHARGING)
                {
                    // Only cancel is offered while the capacitor discharges and the switches move.
                    this.selectedNavigation = Navigation.CANCEL;
                    this.navigation[this.selectedNavigation].Current = Button.CANCEL;

                    // Once HV is discharged, the display is refreshed and a default-constructed
                    // HVInfo with the current LV info is added to lm before the switch check.
                    if (this.hw.State.HVState == Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.updateChargingValue();
                        this.lm.Add(new Measurement.LVHVInfo(new IOBoard.HVInfo(), this.hw.LVInfo));
                        this.changeState(State.CHARGING_UP_ARMPOS_SERPAR_PRE);
                    }
                }
                else if (this.state == State.CHARGING_UP_ARMPOS_SERPAR_PRE)
                {
                    // Only units with the serial/parallel switch can need a move here; with the
                    // required bits already set it goes straight on.
                    if (getSettings().UnitSettings.HasSwitchSerialParallel
                                && (this.hw.Flags & RequiredSwitchPosition.CapSwitch(referenceVoltage)) !=
                                RequiredSwitchPosition.CapSwitch(referenceVoltage))
                    {
                        Const.CAN_CMD cmd = RequiredSwitchPosition.CapSwitch(referenceVoltage) == Const.FLAG_HAS_SERIAL ? Const.CAN_CMD.CM_SwitchToSerial : Const.CAN_CMD.CM_SwitchToParallel;
                        Const.Action act = cmd == Const.CAN_CMD.CM_SwitchToSerial ? Const.Action.AC_SwitchingToSerial : Const.Action.AC_SwitchingToPar;

                        this.hw.Connector.sendMessage(new CanMessage(cmd));
                        this.showVMInformation(Util.getSwitchingToMsg(act));
                        this.changeState(State.CHARGING_UP_ARMPOS_SERPAR);
                    }
                    else
                    {
                        this.changeState(State.CHARGING_UP_ARMPOS_SERPAR_POS);
                    }
                }
                else if (this.state == State.CHARGING_UP_ARMPOS_SERPAR)
                {
                    Const.CAN_CMD cmd = RequiredSwitchPosition.CapSwitch(referenceVoltage) == Const.FLAG_HAS_SERIAL ? Const.CAN_CMD.CM_SwitchToSerial : Const.CAN_CMD.CM_SwitchToParallel;
                    Const.Action act = cmd == Const.CAN_CMD.CM_SwitchToSerial ? Const.Action.AC_SwitchingToSerial : Const.Action.AC_SwitchingToPar;
                    // The meter keeps updating while the switch moves; the state ends when the
                    // required bits are set and the hardware idles.
                    this.updateChargingValue();

                    this.showVMInformation(Util.getSwitchingToMsg(act));


                    if ((this.hw.Flags & RequiredSwitchPosition.CapSwitch(referenceVoltage)) == RequiredSwitchPosition.CapSwitch(referenceVoltage)
                       && (this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.CHARGING_UP_ARMPOS_SERPAR_POS);
                    }


                }
                else if (this.state == State.CHARGING_UP_ARMPOS_SERPAR_POS)
                {
                    this.changeState(State.CHARGING_UP_HVPS_MODE_PRE);
                }
                else if (this.state == State.CHARGING_UP_HVPS_MODE_PRE)
                {
                    // Same range choice as INIT_HVPS_MODE_PRE, but with no readiness check and no
                    // single-stage MThump5 case.
                    if(SettingsSingleton.getInstance().UnitSettings.DualStage)
                    {
                        // Only one of the branches below sets the next state in a pass.
                        if (Util.HW.flagsNotSet(Const.FLAG_DISPLAY_LOW_RANGE) && HVPS.isConsideredLowRange(referenceVoltage))
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                            this.changeState(State.CHARGING_UP_HVPS_LR);
                        }
                        else if (Util.HW.flagsNotSet(Const.FLAG_DISPLAY_FULL_RANGE) && HVPS.isConsideredFullRange(referenceVoltage))
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                            this.changeState(State.CHARGING_UP_HVPS_FR);
                        }
                        else
                        {
                            this.changeState(State.CHARGING_UP_HVPS_MODE_POST);
                        }
                    }
                    else
                    {
                        this.changeState(State.CHARGING_UP_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.CHARGING_UP_HVPS_FR)
                {
                    // Waits for the hardware to idle with the full-range flag set.
                    if ((this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        && (this.hw.Flags & Const.FLAG_DISPLAY_FULL_RANGE) == Const.FLAG_DISPLAY_FULL_RANGE)
                    {
                        this.changeState(State.CHARGING_UP_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.CHARGING_UP_HVPS_LR)
                {
                    // Waits for the hardware to idle with the low-range flag set.
                    if ((this.hw.State.Action == Const.Action.AC_Waiting || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        && (this.hw.Flags & Const.FLAG_DISPLAY_LOW_RANGE) == Const.FLAG_DISPLAY_LOW_RANGE)
                    {
                        this.changeState(State.CHARGING_UP_HVPS_MODE_POST);
                    }
                }
                else if (this.state == State.CHARGING_UP_HVPS_MODE_POST)
                {
                    // The measurement command is sent again after the switches settle, then
                    // charging continues as an automatic start.
                    updateChargingValue();
                    this.hw.Connector.sendMessage(MessageUtil.CreateMessage(getMeasurmentCmd()));
                    this.changeState(State.CHARGING_UP_START_BY_AUTOMATIC);
                }
                else if (state == State.CHARGING_UP_START_BY_USER || this.state == State.CHARGING_UP_START_BY_AUTOMATIC)
                {
                    // Shared by user and automatic starts: voltage and current are shown, start
                    // and small cancel give way to cancel plus optional adjust, and cancel is
                    // preselected.
                    this.showPowerInformation();

                    if (this.startLabel.Visible)
                    {
                        this.startLabel.Visible = false;
                    }

                    if (this.smallCancelLabel.Visible)
                    {
                        this.smallCancelLabel.Visible = false;
                    }

                    if (!this.smallAdjustedLabel.Visible)
                    {
                        this.smallAdjustedLabel.Visible = this.adjustPossible;
                    }

                    if (!this.cancelLabel.Visible)
                    {
                        this.cancelLabel.Visible = true;
                    }

                    this.selectedNavigation = Navigation.CANCEL_SMALLADJUST;
                    this.navigation[this.selectedNavigation].Current = Button.CANCEL;

                    this.changeState(State.CHARGING_UP_PRE);
                }
                else if (state == State.CHARGING_UP_PRE)
                {
                    // The target kV is converted to the byte the hardware takes, sent, and the
                    // measurement is started. The charge start is stamped after the transition, so
                    // thump timing counts from here.
                    Byte volt = Util.calculateHVSetVoltage(referenceVoltage);
                    this.hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(volt));
                    this.lm.startMeasurment();
                    this.changeState(State.CHARGING_UP);
                    this.updateChargingValue();
                    this.dtStartChargingTimestamp = DateTime.Now.Ticks;
                }
                else if (state == State.CHARGING_UP)
                {
                    // HV must stay on, charged or discharged, for the whole charge; any other
                    // state aborts.
                    if (actState != Const.HVState.ST_HVON && actState != Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.chargingAborted();
                    }
                    else
                    {
                        // Service users see the raw HV info while charging.
                        if(this.hw.HVInfo != null && Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                        {
                           this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                        }

                        this.updateChargingValue();
                        Measurement.Event evt = this.lm.checkChargingUp();

                        switch (evt)
                        {
                            case Measurement.Event.HVPS_OVERTEMP:
                                stopCharging(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), State.CHARGING_UP_HVPS_OVERTEMP);
                                break;
                            case Measurement.Event.HVPS_FAILURE:
                                stopCharging(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), State.CHARGING_UP_HVPS_FAILURE);
                                break;
                            case Measurement.Event.NOTHING:
                                // NOTHING means still charging. When the helper first reports 0 ms
                                // left to the expected thump, the time is stamped, and once
                                // CHARGE_TIMEOUT_MESSAGE_DURATION_MS more has passed, charging
                                // ends with CHARGING_UP_POST. The return skips the
                                // lastProcessedHVState update at the end of process().
                                long timeWasteBeforeNextThump = Util.timeInMsToNextThump(this.dtStartChargingTimestamp, this.expectedSecondsUntilShot);
                                if (timeWasteBeforeNextThump == 0 && !this.lastChargeNoShot)
                                {
                                    this.lastChargeNoShot = true;
                                    this.msLongChargeMessageTimeBeforeShot = DateTime.Now.Ticks;
                                }

                                if (this.lastChargeNoShot
                                        && Util.lastEventOlderThan(this.msLongChargeMessageTimeBeforeShot, CHARGE_TIMEOUT_MESSAGE_DURATION_MS))
                                {
                                    this.lastChargeNoShot = false;
                                    this.changeState(State.CHARGING_UP_POST);
                                    return;
                                }
                                break;
                            case Measurement.Event.LOW_BATTERY:
                                // Service users ignore the low-battery, no-value-change and
                                // breakdown events and keep charging.
                                if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                    break;
                                this.lowBatteryDetected();
                                break;
                            case Measurement.Event.NOVALUE_CHANGE:
                                if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                    break;
                                this.chargingUpTimeoutDetected();
                                break;
                            case Measurement.Event.BREAKDOWN:
                                if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                    break;
                                this.breakdownDetected();
                                break;
                            case Measurement.Event.REFVALUE_REACHED:
                                // Reaching the reference ends charging only after
                                // CHARGE_TIMEOUT_MESSAGE_DURATION_MS in CHARGING_UP; an earlier
                                // event is dropped, and the next pass asks lm again.
                                if (Util.lastEventOlderThan(this.lastStageChange, CHARGE_TIMEOUT_MESSAGE_DURATION_MS))
                                {
                                    this.changeState(State.CHARGING_UP_POST);
                                }
                                break;
                            case Measurement.Event.TOLERANCE_RANGE_REACHED:
                                TraceMonitor.Warn("Refvalue can't reached, use tolerance value");
                                // The display is pinned to the target with the last current even
                                // though the target was not reached, and charging ends at once.
                                updateChargingValue(referenceVoltage, lm.LastMeasurment != null ? lm.LastMeasurment.mA : 0, false);
                                this.changeState(State.CHARGING_UP_POST);
                                break;
                            default: break;
                        }
                    }
                }
                else if (this.state == State.CHARGING_UP_POST)
                {
                    // After 1500 in POST, the screen is left with the collected measurements.
                    if (Util.lastEventOlderThan(this.lastStageChange, 1500))
                        this.leaveScreenEvent(new ChargingScreen.ChargedUpEventArgs(this.lm));
                }
                else if (this.state == State.USER_LIKE_ADJUST_VALUE)
                {
                    // The adjust state only exists to leave the screen on the pass after it is
                    // entered.
                    this.leaveScreenEvent(new ChargingScreen.AdjustVoltageEventArgs());
                }
                else if (this.state == State.CHARGING_UP_LOW_BATTERY
                        || this.state == State.CHARGING_UP_TIMEOUT
                        || this.state == State.CHARGING_UP_BREAKDOWN
                        || this.state == State.CHARGING_UP_ABORTED
                        || this.state == State.CHARGING_UP_TIMEOUT_USER
                        || this.state == State.CHARGING_UP_HVPS_OVERTEMP
                        || this.state == State.CHARGING_UP_HVPS_FAILURE
                        || this.state == State.CHARGING_UP_HV_CAP_OVERPRESSURE)
                {
                    // Abort states first wait for discharge, then for the hardware to finish any
                    // switch move, and act once HV is off. Example: after a breakdown the red
                    // discharging text shows, then the switching text while the hardware is busy,
                    // and the state ends in FINISH_CHARGING_SCREEN.
                    if (actState == Const.HVState.ST_DISCHARGING)
                    {
                        if (this.InformationSecondLabel.SolidBrush == null || this.InformationSecondLabel.SolidBrush.Color != Color.Red)
                        {
                            this.InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                        }
                        this.InformationSecondLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                        this.descriptionLabel.Text = "";
                    }
                    else if (this.hw.State.Action != Const.Action.AC_Waiting && this.hw.State.Action != Const.Action.AC_WaitingForNominal)
                    {
                        // The switching text comes from the capacitor position the target needs,
                        // not from the action the hardware reports.
                        Const.CAN_CMD cmd = RequiredSwitchPosition.CapSwitch(referenceVoltage) == Const.FLAG_HAS_SERIAL ? Const.CAN_CMD.CM_SwitchToSerial : Const.CAN_CMD.CM_SwitchToParallel;
                        Const.Action act = cmd == Const.CAN_CMD.CM_SwitchToSerial ? Const.Action.AC_SwitchingToSerial : Const.Action.AC_SwitchingToPar;

                        if (this.InformationSecondLabel.SolidBrush == null || this.InformationSecondLabel.SolidBrush.Color != Color.Red)
                        {
                            this.InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                        }

                        this.InformationSecondLabel.Text = Util.getSwitchingToMsg(act);
                        this.descriptionLabel.Text = "";
                    }
                    else if (actState == Const.HVState.ST_HVOFF)
                    {

                        if (state == State.CHARGING_UP_ABORTED)
                        {
                            this.InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                            // Uses the hardware's abort reason unless one was stored, the same
                            // fallback as chargingUpAbortedBy.
                            Const.Security abortedBy = this.chargingAbortedBy == Const.Security.SC_RESERVE4 ? this.hw.MeasurmentAbortedBy : this.chargingAbortedBy;
                            this.InformationSecondLabel.Text = Screen.getMessage(Util.getKeyForHvOpenSecurity(abortedBy));
                            // After a low-battery capability stop, the reason and energy labels
                            // are hidden.
                            if (DisableHVTests)
                            {
                                InformationSecondLabel.Visible = false;
                                tlEnergy.Visible = false;
                            }
                        }
                        else if (state == State.CHARGING_UP_TIMEOUT_USER)
                        {
                            this.InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                            this.InformationSecondLabel.Text = Screen.getMessage("General.HVON.NoUserAction");
                        }
                        else if (state == State.CHARGING_UP_LOW_BATTERY)
                        {
                            this.InformationSecondLabel.Text = Screen.getMessage("Battery.PleaseRecharge");
                        }
                        else if (state == State.CHARGING_UP_HVPS_OVERTEMP)
                        {
                            this.InformationSecondLabel.Text = Screen.getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
                            this.InformationSecondLabel.SolidBrush = Const.SolidBrush.SignalRed;
                        }
                        else if (state == State.CHARGING_UP_HVPS_FAILURE)
                        {
                            this.InformationSecondLabel.Text = Screen.getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
                            this.InformationSecondLabel.SolidBrush = Const.SolidBrush.SignalRed;
                        }
                        else
                        {
                            // States without their own text here, such as the timeout and
                            // breakdown states, hide the second label.
                            this.InformationSecondLabel.Visible = false;
                        }

                        // add cancel entry if state == CHARGING_UP_LOW_BATTERY, CHARGING_UP_HVPS_OVERTEMP, CHARGING_UP_HVPS_FAILURE, CHARGING_UP_HV_CAP_OVERPRESSURE
                        if (state == State.CHARGING_UP_LOW_BATTERY 
                            || state == State.CHARGING_UP_HVPS_OVERTEMP
                            || state == State.CHARGING_UP_HVPS_FAILURE
                            || state == State.CHARGING_UP_HV_CAP_OVERPRESSURE)
                        {
                            // The CANCEL buffer is rebuilt with a handler that hides the small
                            // buttons and labels the single cancel as exit, and it becomes the
                            // selected navigation. OK at FINISH_CHARGING_SCREEN then leaves the
                            // screen.
                            this.navigation.Remove(Navigation.CANCEL);
                            RingBuffer<Button> rb = new RingBuffer<Button>(new Button[] { Button.CANCEL });
                            rb.Current = Button.CANCEL;
                            rb.valueChanged += delegate(object sender, EventArgs ea)
                            {
                                smallCancelLabel.Visible = false;
                                smallAdjustedLabel.Visible = false;
                                smallCancelLabel.Selected = false;
                                smallAdjustedLabel.Selected = false;
                                cancelLabel.Visible = true;
                                cancelLabel.Selected = true;
                                this.descriptionLabel.Text = Screen.getMessage("General.Exit");
                            };
                            this.navigation.Add(Navigation.CANCEL, rb);
                            this.selectedNavigation = Navigation.CANCEL;
                            this.navigation[this.selectedNavigation].Current = Button.CANCEL;
                            this.cancelLabel.Selected = true;
                            
                            // Display information about cause of abort.
                            if (state == State.CHARGING_UP_HVPS_OVERTEMP)
                            {
                                this.InformationSecondLabel.Text = Screen.getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
                            }
                            else if (state == State.CHARGING_UP_HVPS_FAILURE)
                            {
                                this.InformationSecondLabel.Text = Screen.getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
                            }
                            else if (state == State.CHARGING_UP_LOW_BATTERY)
                            {
                                this.InformationSecondLabel.Text = Screen.getMessage("Battery.PleaseRecharge");
                            }
                            else if (state == State.CHARGING_UP_HV_CAP_OVERPRESSURE)
                            {
                                this.InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.CapOverpressure");
                            }
                            this.InformationSecondLabel.SolidBrush = Const.SolidBrush.SignalRed;
                        }
                        else 
                        {
                            // The other abort states show a selected OK button instead.
                            this.okLabel.Selected = true;
                            this.okLabel.Visible = true;
                        }
                        // FINISH_CHARGING_SCREEN has no branch in process(), so the screen waits
                        // there for OK.
                        this.changeState(State.FINISH_CHARGING_SCREEN);
                    }
                }

                // Recorded after each pass that completes, so the URef start check sees the
                // previous HV state.
                this.lastProcessedHVState = actState;
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Abort reason for subclasses: the stored reason, or the hardware's while SC_RESERVE4 is
        /// still set.
        /// </summary>
        protected Const.Security chargingUpAbortedBy()
        {
            if (this.chargingAbortedBy == Const.Security.SC_RESERVE4)
            {
                return this.hw.MeasurmentAbortedBy;
            }
            else
            {
                return this.chargingAbortedBy;
            }
        }

        /// <summary>
        /// Shows the enable-HV message for a listed open safety-circuit reason; other reasons leave
        /// the label unchanged.
        /// </summary>
        private void safetyCircitNotReached()
        {
            if (this.hw.SafetyCircit.Safety != Const.Security.SC_NONE)
            {
                switch (this.hw.SafetyCircit.Safety)
                {
                    case Const.Security.SC_HVON:
                    case Const.Security.SC_FOHM:
                    case Const.Security.SC_KEYSW:
                    case Const.Security.SC_EMERG:
                    case Const.Security.SC_EXTKEYSW:
                    case Const.Security.SC_EXTEMERG:
                    case Const.Security.SC_CAPOVP:
                        this.InformationLabel.Text = Screen.getMessage(Util.getKeyForEnableHvSecurity(this.hw.SafetyCircit.Safety));
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Normal transitions go through here, which keeps the trace, lastProcessedState, the
        /// lastStageChange timestamp used by timeouts and the stateChanged flag consistent.
        /// </summary>
        private void changeState(State newState)
        {
            TraceMonitor.Debug(this.state.ToString() + " --> " + newState.ToString());
            this.lastProcessedState = this.state;
            this.state = newState;
            this.lastStageChange = DateTime.Now.Ticks;
            this.stateChanged = true;
        }

        /// <summary>
        /// Replaces voltage and current with a message line; showPowerInformation reverses this.
        /// </summary>
        private void showVMInformation(String msg)
        {
            if (this.tlActualVoltage.Visible)
            {
                this.tlActualVoltage.Visible = false;
            }

            if (this.tlCurrent.Visible)
            {
                this.tlCurrent.Visible = false;
            }

            this.tlVMInformation.Text = msg;
        }

        private void showPowerInformation()
        {
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;
            this.tlVMInformation.Visible = false;
        }

        /// <summary>
        /// Same UI as the CHOOSE_MEASUREMENT_METHOD path, with cancel preselected. lm must exist
        /// before the discharging and charging states call updateChargingValue, which reads
        /// lm.LastMeasurment.
        /// </summary>
        private void prepareForAutomaticCharging()
        {
            this.hw.resetMeasurementAborted();
            this.InformationLabel.Visible = false;
            this.vm.Visible = true;
            this.cancelLabel.Visible = true;
            this.cancelLabel.Selected = true;
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;
            this.selectedNavigation = Navigation.CANCEL_SMALLADJUST;
            this.navigation[Navigation.CANCEL_SMALLADJUST].Current = Button.CANCEL;

            this.lm = new LocateMeasurement(referenceVoltage);
        }

        /// <summary>
        /// Common abort pattern: hide the meter and buttons, show the reason in red, enter the
        /// abort state and switch HV off. The abort branch in process() then follows the discharge.
        /// </summary>
        private void breakdownDetected()
        {
            this.invisibleGraphicElements();
            this.InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            this.InformationLabel.Text = Screen.getMessage("Locate.Message.BreakdownWhileCharging");
            this.changeState(State.CHARGING_UP_BREAKDOWN);
            this.hw.HVOff();
        }

        /// <summary>
        /// The state is set directly rather than through changeState, so lastProcessedState and
        /// lastStageChange keep their earlier values and no trace line is written.
        /// </summary>
        private void chargingUpTimeoutDetected()
        {
            this.invisibleGraphicElements();
            this.InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            this.InformationLabel.Text = Screen.getMessage("Locate.Message.NoValueChange");
            this.state = State.CHARGING_UP_TIMEOUT;
            this.hw.HVOff();
            this.stateChanged = true;
        }

        /// <summary>
        /// Like chargingUpTimeoutDetected, this sets the state directly and so bypasses
        /// changeState's bookkeeping.
        /// </summary>
        private void lowBatteryDetected()
        {
            this.invisibleGraphicElements();
            this.InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            this.InformationLabel.Text = Screen.getMessage("Battery.Low");
            this.state = State.CHARGING_UP_LOW_BATTERY;
            this.hw.HVOff();
            this.stateChanged = true;
        }

        /// <summary>
        /// Logs the state and throws; process() rethrows the exception to the caller of update().
        /// </summary>
        private void handleTimeout()
        {
            TraceMonitor.Write("Timeout occured. Last state: " + state.ToString());
            throw new Exception("Backend Timeout");
        }

        /// <summary>
        /// Hides the meter area and every button except OK, leaving the information labels free for
        /// the abort message.
        /// </summary>
        private void invisibleGraphicElements()
        {
            if (this.tlVMInformation.Visible)
                this.tlVMInformation.Visible = false;

            if (this.vm.Visible)
                this.vm.Visible = false;

            if (this.startLabel.Visible)
                this.startLabel.Visible = false;

            if (this.smallAdjustedLabel.Visible)
                this.smallAdjustedLabel.Visible = false;

            if (this.smallCancelLabel.Visible)
                this.smallCancelLabel.Visible = false;

            if (this.cancelLabel.Visible)
                this.cancelLabel.Visible = false;

            if (this.tlActualVoltage.Visible)
                this.tlActualVoltage.Visible = false;

            if (this.tlCurrent.Visible)
                this.tlCurrent.Visible = false;

            if (this.tlEnergy.Visible)
                this.tlEnergy.Visible = false;
        }

        /// <summary>
        /// Raised when the user cancels, or at the finish of an abort that needs no further detail.
        /// </summary>
        public class CancelChargingEventArgs : ScreenEventArgs
        {
            public CancelChargingEventArgs()
            {
            }
        }

        /// <summary>
        /// Raised to go back and choose another voltage.
        /// </summary>
        public class AdjustVoltageEventArgs : ScreenEventArgs
        {
            public AdjustVoltageEventArgs()
            {
            }
        }

        /// <summary>
        /// Carries the LocateMeasurement of a completed charge to the next screen.
        /// </summary>
        public class ChargedUpEventArgs : ScreenEventArgs
        {
            public ChargedUpEventArgs(LocateMeasurement lm)
            {
                this.LocateMeasurement = lm;
            }

            public LocateMeasurement LocateMeasurement
            {
                set;
                get;
            }
        }

        /// <summary>
        /// Raised from FINISH_CHARGING_SCREEN after cap overpressure, HVPS overtemp or failure, or
        /// a low-battery capability stop.
        /// </summary>
        public class ChargedUpAbortedEventArgs : ScreenEventArgs
        {
            public Const.Security AbortedBy
            {
                set;
                get; 
            }

            public bool LowBattery
            {
                set;
                get;
            }

            // State before screen aborted. 
            public State LastProcessedState
            {
                get;
                set;
            }

            public ChargedUpAbortedEventArgs()
                : base()
            {
            }

        }

        /// <summary>
        /// Shows the hardware's current reading without going through lm, writing VoltageValueForce
        /// instead of VoltageValue; nothing changes while no HV info has arrived.
        /// </summary>
        private void updateChargingValueForce()
        {
            IOBoard.HVInfo hvInfo = this.hw.HVInfo;
            if (hvInfo == null)
            {
                return;
            }

            updateChargingValue(hvInfo.kV, hvInfo.mA, true);
        }
        /// <summary>
        /// Shows lm's latest sample; nothing changes until lm holds one.
        /// </summary>
        private void updateChargingValue()
        {
            IOBoard.HVInfo hvInfo = this.lm.LastMeasurment;

            if (hvInfo == null)
            {
                return;
            }

            updateChargingValue(hvInfo.kV, hvInfo.mA, false);
        }

        /// <summary>
        /// Clamps the meter to its maximum and shows readings just above the target as the target.
        /// Example: with target 8.0 kV, a reading of 8.3 shows 8.0 on meter and label, and 8.6
        /// shows 8.6. The label is not clamped, so a reading above the meter's maximum prints in
        /// full. Current within 0.2 mA of the unit's maximum output is rounded to a whole number,
        /// so 9.85 with a 10 mA maximum prints 10.00.
        /// </summary>
        private void updateChargingValue(double kV, double mA, bool force)
        {
            double voltageForMeter = kV <= this.vm.MaxVoltage ? kV : this.vm.MaxVoltage;
            
            if(kV <= this.vm.MaxVoltage && kV > referenceVoltage && kV < referenceVoltage + 0.5)
            {
               voltageForMeter = referenceVoltage;
            }
            if (force)
            {
                this.vm.VoltageValueForce = voltageForMeter;
            }
            else
            {
                this.vm.VoltageValue = voltageForMeter;
            }

            this.tlActualVoltage.Text = String.Format("{0:0.0}{1}", kV > referenceVoltage && kV < referenceVoltage + 0.5 ? referenceVoltage : kV, Screen.getMessage("Format.kV"));

            int flags = HardwareControllerSingleton.getInstance().Flags;

            this.tlCurrent.Text = String.Format("{0:0.00}{1}", mA >= getSettings().UnitSettings.MaxCurrentOutputMilliamps - 0.2 ? Math.Round(mA, 0): mA, Screen.getMessage("Format.mA"));

  
            this.updateEnergyLabel(kV);
        }

        /// <summary>
        /// Enters the user-timeout abort and runs process() at once, so the message appears during
        /// initializeScreen(sea) without waiting for update().
        /// </summary>
        private void chargingUserTimeout()
        {
            this.invisibleGraphicElements();
            this.InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            this.InformationLabel.Text = Screen.getMessage("Locate.Message.ChargingAborted");
            this.changeState(State.CHARGING_UP_TIMEOUT_USER);
            this.hw.HVOff();
            this.process();
        }

        /// <summary>
        /// Picks the overpressure state when SC_CAPOVP was stored and the general abort state
        /// otherwise; both show the same message.
        /// </summary>
        private void chargingAborted()
        {
            if (this.chargingAbortedBy == Const.Security.SC_CAPOVP)
            {
                this.stopCharging(Screen.getMessage("Locate.Message.ChargingAborted"), State.CHARGING_UP_HV_CAP_OVERPRESSURE);
            }
            else
            {
                this.stopCharging(Screen.getMessage("Locate.Message.ChargingAborted"), State.CHARGING_UP_ABORTED);
            }
        }

        /// <summary>
        /// Virtual so subclasses can extend the abort; the state changes before HV is switched off.
        /// </summary>
        protected virtual void stopCharging(String msg, ChargingScreen.State nextState)
        {
            this.invisibleGraphicElements();
            this.InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            this.InformationLabel.Text = msg;
            this.changeState(nextState);
            this.hw.HVOff();
        }

        /// <summary>
        /// Runs process() when something flagged a change, on every call while charging or about to
        /// charge, and otherwise once lastUpdateRun is older than 2000 by Util.lastEventOlderThan.
        /// </summary>
        public override void update()
        {
            if (this.stateChanged || state == State.CHARGING_UP
                || state == State.CHARGING_UP_PRE || Util.lastEventOlderThan(lastUpdateRun, 2000))
            {
                stateChanged = false;
                this.process();
                lastUpdateRun = DateTime.Now.Ticks;
            }
        }
        
        /// <summary>
        /// The maximum voltage depends on whether the HVPS is in full range; JouleCalculator
        /// combines it with the unit's capacitor and the measured kV, and the energy is shown
        /// rounded to a whole number.
        /// </summary>
        public void updateEnergyLabel(double measuredKV)
        {
            ThumpCapabilities thumpCapabilities = new ThumpCapabilities();
            bool hvpsFullrange = (hw.Flags & Const.FLAG_DISPLAY_FULL_RANGE) == Const.FLAG_DISPLAY_FULL_RANGE;
            double maxVoltage = thumpCapabilities.getMaxThumpVoltageForHVPSMode(hvpsFullrange);
            
            JouleCalculator jc = new JouleCalculator();
            double joule = jc.calculateJoules(getSettings().UnitSettings.Capacitor, measuredKV, maxVoltage);

            this.tlEnergy.Text = String.Format("{0:0}{1}", joule, SettingsSingleton.getInstance().Translator.getTranslation("Format.Capacity"));
        }

    }
}
