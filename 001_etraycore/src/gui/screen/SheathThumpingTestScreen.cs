/*
 * Runs a sheath pinpointing sequence as a polled state machine: update() decides when process()
 * runs, and each pass handles the current State, often sending a CAN command and then waiting on
 * hardware state. Setup sets the arm switches, the HVPS range and HV enable, and checks the
 * reference-voltage monitor; then it loops charging to referenceVoltage, releasing a shot and
 * checking for breakdown. processCanMessage feeds HVInfo into pm, advances on the shot release
 * action and aborts when HV drops or the safety circuit reports a reason. Key events step
 * RingBuffers in navigation. Both initializeScreen overloads must run before process(): one builds
 * the buttons and navigation, the other vm, the text labels, hw and the starting state.
 */
using System;
using System.Drawing;
using etray_analyze;
using System.Windows.Forms;
using etray_core.gui.screen;

namespace etray_core.gui.screen
{
    public class SheathThumpingTestScreen : Screen
    {
        /// <summary>
        /// Set by handleDisableHVTestsLowBattery and cleared by both initializeScreen overloads;
        /// while true, the aborted-and-HV-off branch of process() hides tlInformationSecound and
        /// tlEnergy, leaving the battery text in tlInformation on its own.
        /// </summary>
        protected bool DisableHVTests { get; set; }

        /// <summary>
        /// Extra wait in milliseconds in MESAUREMENT_CHARCHING_UP after the minimum thump time has
        /// run out without the measurement reporting the reference value; once it passes, the state
        /// moves to MESAUREMENT_REFERENCEVALUE_REACHED anyway.
        /// </summary>
        private const long CHARGE_TIMEOUT_MESSAGE_DURATION_MS = 3000;

        /// <summary>
        /// startLabel, cancelLabel and okLabel share one spot at the bottom centre, so visibility
        /// decides which one shows; the two small labels flank that spot.
        /// </summary>
        private SelectableImageLabel startLabel;
        private SelectableImageLabel cancelLabel;
        private SelectableImageLabel okLabel;
        private SelectableImageLabel smallCancelLabel;
        private SelectableImageLabel smallAdjustedLabel;
        /// <summary>
        /// Energy read-out, rewritten by updateEnergyLabel on every measurement update; each
        /// initializeScreen overload creates one and adds it to the screen controls.
        /// </summary>
        protected TextLabel tlEnergy;

        /// <summary>
        /// Current step of the sequence; NONE keeps update() from calling process(). Most changes
        /// go through changeState, but the overtemp, failure, charging-timeout and low-battery
        /// handlers assign it directly, which leaves lastStageChange untouched.
        /// </summary>
        private State state = State.NONE;
        /// <summary>
        /// Minimum charge time in seconds for referenceVoltage, from Util.getMinimumThumpTime; with
        /// dtStartChargingTimestamp it gives Util.timeInMsToNextThump the start and length of the
        /// charge.
        /// </summary>
        private int expectedSecondsUntilShot;
        /// <summary>
        /// DateTime.Now ticks taken when a charge cycle starts in MESAUREMENT_CHARCHING_UP_PRE.
        /// </summary>
        private long dtStartChargingTimestamp;
        /// <summary>
        /// Latch set on the first charging pass where timeInMsToNextThump returns 0, with
        /// msLongChargeMessageTimeBeforeShot holding the ticks of that pass; cleared when a charge
        /// cycle starts and when the forced move to the reference state happens.
        /// </summary>
        private bool lastChargeNoShot;
        private long msLongChargeMessageTimeBeforeShot;
        /// <summary>
        /// Target voltage in kV, read from the persisted SELECTEDVOLTAGE. It selects the
        /// serial/parallel position and HVPS range, gives the set-point byte, the meter scale and
        /// the PinpointingMeasurement target, and is handed back out when the user adjusts.
        /// </summary>
        private double referenceVoltage = 0;
        /// <summary>
        /// Voltage meter created by initializeScreen(ScreenStatePersistenz); Dispose removes it
        /// from the screen controls before disposing it.
        /// </summary>
        private VoltageMeter vm;
        /// <summary>
        /// Request flag for update(): when set, the next update() runs process() even outside the
        /// polled states. changeState, focus, processCanMessage and the direct-assignment handlers
        /// set it; update() clears it before calling process(), so a change made during the pass
        /// asks for another one.
        /// </summary>
        private bool stateChanged = false;
        /// <summary>
        /// Ticks of the latest changeState. Stage timeouts count from it: 2000 ms while waiting for
        /// HV enable or for the pinpointing start, 5000 ms after a shot is confirmed, and 2000 ms
        /// before the safety-circuit timeout text.
        /// </summary>
        private long lastStageChange;
        /// <summary>
        /// Ticks when the last shot command was sent; it spaces shots in
        /// MESAUREMENT_REFERENCEVALUE_REACHED and times the 5000 ms no-breakdown message during the
        /// next charge.
        /// </summary>
        private long lastShootReleased;
        /// <summary>
        /// True after a shot ended without breakdown. While set, MESAUREMENT_CHARCHING_UP_PRE
        /// leaves the no-breakdown message and the buffer preselection alone, and
        /// MESAUREMENT_CHARCHING_UP hides the readings until 5000 ms after lastShootReleased, then
        /// clears it.
        /// </summary>
        private bool lastShootNoBreakdown;
        /// <summary>
        /// HV state seen at the end of the previous process() pass; INIT_HVENABLED compares it with
        /// the live state so _urefMon.Start runs on the first pass in ST_HVON_DISCHARGED rather
        /// than on every pass.
        /// </summary>
        private Const.HVState lastProcessedHVState;

        /// <summary>
        /// State before the latest changeState, overwritten with the current state at the end of
        /// each completed process() pass.
        /// </summary>
        private State lastProcessedState = State.NONE;

        /// <summary>
        /// tlActualVoltage, tlCurrent, tlVMInformation and tlEnergy all sit on the row at scaled
        /// height 260, so showing a message in tlVMInformation goes with hiding the voltage and
        /// current labels.
        /// </summary>
        private TextLabel tlActualVoltage;
        private TextLabel tlCurrent;
        private TextLabel tlInformation;
        private TextLabel tlInformationSecound;
        private TextLabel tlVMInformation;


        /// Configuration which Button should be shown after 
        /// what state.
        private System.Collections.Generic.Dictionary<State, RingBuffer<Button>> navigation;

        /// <summary>
        /// Hardware controller, taken from HardwareControllerSingleton in
        /// initializeScreen(ScreenStatePersistenz) only while still null; Dispose sets it back to
        /// null.
        /// </summary>
        protected HardwareController hw;
        /// <summary>
        /// Measurement for the current run, recreated by prepareForMeasurement and
        /// prepareForAutomaticMeasurement; it must exist before any charge state, because
        /// processCanMessage adds HVInfo samples to it and updateMeasurementValue() reads its last
        /// sample.
        /// </summary>
        private PinpointingMeasurement pm;
        /// <summary>
        /// Reference-voltage monitor built from the unit type and voltages; INIT_HVENABLED starts
        /// it, polls processFSM each pass until URefComplete, then stops it and branches on
        /// checkURef.
        /// </summary>
        private Util.HVPS.AbstractURefMonitor _urefMon;

        /// <summary>
        /// States in which HV is expected to be on. An HV-off state or a safety-circuit reason
        /// received in any of them aborts the run, and the up, down and OK keys use the
        /// MESAUREMENT_RUNNING buffer in them. Membership is tested by casting state to int for
        /// Util.contains.
        /// </summary>
        public int[] statesHVON = new int[] {
            (int)State.MEASUREMENT_START_BY_USER,
            (int)State.MEASUREMENT_START_AUTOMATIC,
            (int)State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING,
            (int)State.MESAUREMENT_ARMPOS_SERPAR_PRE,
            (int)State.MESAUREMENT_ARMPOS_SERPAR,
            (int)State.MESAUREMENT_ARMPOS_SERPAR_POS,
            (int)State.MESAUREMENT_CHARCHING_UP_PRE,
            (int)State.MESAUREMENT_CHARCHING_UP,
            (int)State.MESAUREMENT_REFERENCEVALUE_REACHED,
            (int)State.MESAUREMENT_SHOOT_RELEASED_PRE,
            (int)State.MESAUREMENT_SHOOT_RELEASED,
            (int)State.MESAUREMENT_RUNNING,
            (int)State.MEASUREMENT_NOBREAKDOWN,
            (int)State.MEASUREMENT_HVPS_MODE_PRE,
            (int)State.MEASUREMENT_HVPS_FR,
            (int)State.MEASUREMENT_HVPS_LR,
            (int)State.MEASUREMENT_HVPS_MODE_POS
        };

        /// <summary>
        /// Used both as the interval passed to Util.timeInMsToNextShoot and as the minimum age of
        /// lastShootReleased before the next release.
        /// </summary>
        private int surgeRateInMilliseconds = 5; //wie oft wird wirklich ein shot abgegeben

        /// <summary>
        /// Choices held in the navigation RingBuffers and reported as ChosenItem when the screen is
        /// left.
        /// </summary>
        public enum Button
        {
            START,
            ADJUST,
            CANCEL,
            RETRY, 
            OK
        }

        /// <summary>
        /// Declaration order matters: the key handlers treat every value up to SAFETY_CIRCUIT_OK as
        /// the setup phase by comparing with &lt;=, so a member inserted before SAFETY_CIRCUIT_OK
        /// joins that phase.
        /// </summary>
        public enum State
        {
            NONE,
            /// <summary>
            /// Start of the full setup, used when HV is not already on and no timeout or safety
            /// reason was persisted.
            /// </summary>
            INIT_PINPOINTING_SCREEN,
            INIT_ARMPOS_DIRECT_PRE,
            INIT_ARMPOS_DIRECT,
            INIT_ARMPOS_DIRECT_POS,
            INIT_ARMPOS_SERPAR_PRE,
            INIT_ARMPOS_SERPAR,
            INIT_ARMPOS_SERPAR_POS,
            INIT_HVPS_MODE_PRE,
            INIT_HVPS_FR,
            INIT_HVPS_LR,
            INIT_HVPS_MODE_POS,
            INIT_HVENABLE_REQUESTED,
            INIT_HVENABLED,
            INIT_PINPOINTING_TEST,
            /// <summary>
            /// Last value of the setup phase for the key handlers; on it process() prepares the
            /// measurement and sends the pinpointing message.
            /// </summary>
            SAFETY_CIRCUIT_OK,
            CHOOSE_MEASUREMENT_METHOD,
            MESAUREMENT_METHOD_READY_FOR_START,
            MEASUREMENT_START_BY_USER,
            MEASUREMENT_START_AUTOMATIC,
            /// <summary>
            /// Entered on resume when the measured voltage exceeds the target or the
            /// serial/parallel switch does not match; process() waits here for ST_HVON_DISCHARGED.
            /// </summary>
            MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING,

            MESAUREMENT_ARMPOS_SERPAR_PRE,
            MESAUREMENT_ARMPOS_SERPAR,
            MESAUREMENT_ARMPOS_SERPAR_POS,

            MEASUREMENT_HVPS_MODE_PRE,
            MEASUREMENT_HVPS_FR,
            MEASUREMENT_HVPS_LR,
            MEASUREMENT_HVPS_MODE_POS,

            MESAUREMENT_CHARCHING_UP_PRE,
            MESAUREMENT_CHARCHING_UP,
            MESAUREMENT_REFERENCEVALUE_REACHED,
            /// <summary>
            /// process() waits here for Const.TOLERANCE_VOLTAGE_FOR_TIME after entering, then moves
            /// to MESAUREMENT_REFERENCEVALUE_REACHED.
            /// </summary>
            MESAUREMENT_TOLERANCEBAND_REACHED,
            MESAUREMENT_SHOOT_RELEASED_PRE,
            MESAUREMENT_SHOOT_RELEASED,
            MESAUREMENT_RUNNING,
            MEASUREMENT_BREAKDOWN,
            MEASUREMENT_LOW_BATTERY,
            MEASUREMENT_TIMEOUT,
            MEASUREMENT_HVPS_OVERTEMP,
            MEASUREMENT_HVPS_FAILURE,
            MEASUREMENT_TIMEOUT_USER,
            MEASUREMENT_NOBREAKDOWN,
            MESAUREMENT_ABORTED,
            MESAUREMENT_FINISH,
            /// <summary>
            /// On it process() persists referenceVoltage under SELECTEDVOLTAGE and leaves the
            /// screen with Button.ADJUST.
            /// </summary>
            USER_ADJUST_VALUE,
            USER_CANCEL_MEASUREMENT,
            /// <summary>
            /// Final state, reached only after HV is off; OK then leaves the screen with Button.OK.
            /// </summary>
            PINPOINTING_TEST_FINISH
        }
        
        /// <summary>
        /// Reason shown after an abort. SC_RESERVE4 acts as the unset value: the aborted branch of
        /// process() then shows hw.MeasurmentAbortedBy instead. A user cancel stores SC_NONE, and
        /// SC_CAPOVP makes the final button cancel instead of OK.
        /// </summary>
        private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;
        
		/// <summary>
		/// Only registers the screen key and size with the base; the controls are built later by
		/// the initializeScreen overloads.
		/// </summary>
		public SheathThumpingTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SheathThumpingTestScreen, size, etrayScreen)
        {
        }

        /// <summary>
        /// vm is removed from etrayScreen.Controls before it is disposed, so the screen's control
        /// list does not keep the disposed meter.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            hw = null;
            if(vm != null)
            {
                this.etrayScreen.Controls.Remove(vm);
                vm.Dispose();
                vm = null;
            }
        }

        /// <summary>
        /// Gaining focus forces one process() pass on the next update(), even in states that are
        /// not polled.
        /// </summary>
        public override void focus()
        {
            stateChanged = true;
        }

        /// <summary>
        /// True for the automatic start, charge, reference-reached, shot and no-breakdown states;
        /// MEASUREMENT_START_BY_USER, the arm and HVPS mode states and MESAUREMENT_RUNNING are in
        /// statesHVON but not in this set.
        /// </summary>
        private bool isMeasurementRunning()
        {
            return
                state == State.MEASUREMENT_START_AUTOMATIC ||
                state == State.MESAUREMENT_CHARCHING_UP_PRE ||
                state == State.MESAUREMENT_CHARCHING_UP ||
                state == State.MESAUREMENT_REFERENCEVALUE_REACHED ||
                state == State.MESAUREMENT_SHOOT_RELEASED_PRE ||
                state == State.MESAUREMENT_SHOOT_RELEASED ||
                state == State.MEASUREMENT_NOBREAKDOWN;
        }

        /// <summary>
        /// Builds the bottom buttons, the three navigation buffers with their selection handlers,
        /// the first energy label and _urefMon; the other overload and process() rely on these
        /// labels and buffers.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();

            this.etrayScreen.turnNavigationLabelOff();

            DisableHVTests = false;

            lastChargeNoShot = false;
            CaptionLabel.Text = Screen.getMessage("SheathPinpointing.Caption");

            cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);

            navigation = new System.Collections.Generic.Dictionary<SheathThumpingTestScreen.State, RingBuffer<Button>>();
            // Setup-phase buffer, keyed by INIT_PINPOINTING_TEST: cancel or adjust, starting on
            // cancel. Current is set before the handler is attached, so this assignment cannot run
            // the handler.
            RingBuffer<Button> rb = new RingBuffer<Button>(new[] { Button.CANCEL, Button.ADJUST });
            rb.Current = Button.CANCEL;

            // Each handler reads its buffer back through navigation instead of rb, because the
            // lambda captures the variable rb, which is reassigned to the next buffer below;
            // reading rb here would see the last buffer created.
            rb.valueChanged += (sender, ea) =>
            {
                // In the setup phase the large cancelLabel pairs with the small adjust label.
                cancelLabel.Selected = navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].Current == Button.CANCEL;
                smallAdjustedLabel.Selected = navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].Current == Button.ADJUST;
                switch (navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].Current)
                {
                    case Button.CANCEL:
                        descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }
            };
            navigation.Add(SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST, rb);

            // Manual-start buffer with three choices, starting on START; it drives
            // smallCancelLabel, startLabel and smallAdjustedLabel.
            rb = new RingBuffer<Button>(new[] { Button.CANCEL, Button.START, Button.ADJUST });
            rb.Current = Button.START;

            rb.valueChanged += (sender, ea) =>
            {
                smallCancelLabel.Selected = navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.CANCEL;
                smallAdjustedLabel.Selected = navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.ADJUST;
                startLabel.Selected = navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.START;
                switch (navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current)
                {
                    case Button.CANCEL:
                        descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                        break;
                    case Button.START:
                        descriptionLabel.Text = Screen.getMessage("charging.start.description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }
            };
            navigation.Add(SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START, rb);

            // Buffer for the HV-on states, keyed by MESAUREMENT_RUNNING: cancel or adjust,
            // starting on cancel.
            rb = new RingBuffer<Button>(new[] { Button.CANCEL, Button.ADJUST });
            rb.Current = Button.CANCEL;

            rb.valueChanged += (sender, ea) =>
            {
                cancelLabel.Selected = navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current == Button.CANCEL;
                smallAdjustedLabel.Selected = navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current == Button.ADJUST;
                switch (navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current)
                {
                    case Button.CANCEL:
                        descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }
            };
            navigation.Add(SheathThumpingTestScreen.State.MESAUREMENT_RUNNING, rb);            

            this.smallCancelLabel.Visible = false;
            // Places the small cancel button left of startLabel with a scaled 10 px gap: with
            // display width 480, start width 100, small width 50 and a gap of 10, x is 240 - 50 -
            // 10 - 50 = 130. Each bottom button ends 50 scaled px above the display bottom.
            this.smallCancelLabel.Location= new Point(
                    Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2 - Util.scaledWidth(10) - this.smallCancelLabel.Size.Width,
                    Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallCancelLabel.Size.Height);

            this.smallAdjustedLabel.Visible = false;
            // Mirror of the small cancel position on the right: with the same numbers x is 240 +
            // 50 + 10 = 300.
            this.smallAdjustedLabel.Location = new Point(
                    Screen.getSettings().DisplaySize.Width / 2 + this.startLabel.Size.Width / 2 + Util.scaledWidth(10),
                    Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallAdjustedLabel.Size.Height);

            startLabel.Location = new System.Drawing.Point(
                    Screen.getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2,
                    Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - startLabel.Size.Height);

            startLabel.Visible = false;

            // Cancel and OK take the start position, so they overlap the start button; process()
            // switches visibility between them.
            cancelLabel.Location = startLabel.Location;
            cancelLabel.Visible = false;

            okLabel.Location = startLabel.Location;
            okLabel.Visible = false;

            // First energy label, sized for five '#' characters and right-aligned 60 scaled px
            // from the right edge; initializeScreen(ScreenStatePersistenz) creates another one and
            // points tlEnergy at it.
            tlEnergy = new TextLabel();
            tlEnergy.Font = Screen.getSettings().getSmallFont;
            tlEnergy.Size = tlEnergy.GetPreferedSize("#####");
            tlEnergy.Alignment = StringAlignment.Far;

            tlEnergy.Visible = false;
            tlEnergy.Location = new Point(Screen.getSettings().DisplaySize.Width - tlEnergy.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

            etrayScreen.Controls.Add(startLabel);
            etrayScreen.Controls.Add(cancelLabel);
            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(this.smallAdjustedLabel);
            etrayScreen.Controls.Add(this.smallCancelLabel);
            etrayScreen.Controls.Add(this.tlEnergy);

            var unitSettings = SettingsSingleton.getInstance().UnitSettings;
            _urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(
                unitSettings.UnitType,
                unitSettings.Voltage,
                unitSettings.ThVoltage);
        }

        /// <summary>
        /// Reports that switching off is not possible while this screen is shown, whatever the
        /// state.
        /// </summary>
        public override bool possibleSwitchOff()
        {
            return false;
        }

        /// <summary>
        /// Shared end for an overtemp report from the URef check, the charging check or the
        /// STATE_HVPS_UREF_OVERTEMP flag. It assigns the state directly, calls hw.HVOff and sets
        /// stateChanged, so the next process() pass enters the final branch, which waits for HV off
        /// before showing next steps.
        /// </summary>
        private void overtempDetected()
        {
            invisibleGraphicElements();

            this.tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
            showInformation(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"));

            this.state = State.MEASUREMENT_HVPS_OVERTEMP;
            this.descriptionLabel.Text = "";
            hw.HVOff();
            this.stateChanged = true;
        }

        /// <summary>
        /// Same path as overtempDetected, with the failure message and MEASUREMENT_HVPS_FAILURE.
        /// </summary>
        private void hvpsFailureDetected()
        {
            invisibleGraphicElements();

            this.tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
            showInformation(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"));

            this.state = State.MEASUREMENT_HVPS_FAILURE;
            this.descriptionLabel.Text = "";
            hw.HVOff();
            this.stateChanged = true;
        }

        /// <summary>
        /// Restores the run from the previous screen's ScreenKeyValueMap, which must carry
        /// SELECTEDVOLTAGE as a boxed double because of the unboxing cast. It builds the meter and
        /// text labels, gets hw and picks the start: persisted timeout first, then a persisted
        /// safety reason, then resuming a run whose HV is already on, otherwise the full setup from
        /// INIT_PINPOINTING_SCREEN.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            var statePersistenz = (ScreenKeyValueMap)sea;
            referenceVoltage = (double)statePersistenz.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);
            expectedSecondsUntilShot = Util.getMinimumThumpTime(referenceVoltage);
            lastChargeNoShot = false;
            DisableHVTests = false;

            // The meter scale is referenceVoltage and VoltageValueForce starts it at 0; its 160 px
            // height and y of 100 are not scaled, unlike the labels.
            vm = new VoltageMeter();
            vm.MaxKv = referenceVoltage;
            vm.VoltageValueForce = 0;
            vm.Size = new Size(Screen.getSettings().DisplaySize.Width, 160);
            vm.Location = new Point(0, 100);
            vm.Visible = false;

            tlInformation = new TextLabel();
            tlInformation.Font = Screen.getSettings().getDefaultFont;
            tlInformation.Size = new Size(Screen.getSettings().DisplaySize.Width,
                tlInformation.GetPreferedSize().Height);
            tlInformation.Location = new Point(0, Util.scaledHeight(180));
            tlInformation.Visible = false;

            tlInformationSecound = new TextLabel();
            tlInformationSecound.Font = Screen.getSettings().getSmallFont;
            tlInformationSecound.Size = new Size(Screen.getSettings().DisplaySize.Width,
                tlInformation.GetPreferedSize().Height);
            tlInformationSecound.Location = new Point(0, Util.scaledHeight(250));
            tlInformationSecound.Visible = false;

            tlVMInformation = new FlashingLabel();
            tlVMInformation.Font = Screen.getSettings().getSmallFont;
            tlVMInformation.SolidBrush = Const.SolidBrush.SignalRed;
            tlVMInformation.Alignment = StringAlignment.Center;
            tlVMInformation.Size = new Size(Screen.getSettings().DisplaySize.Width, tlVMInformation.GetPreferedSize().Height);
            tlVMInformation.Location = new Point(0, Util.scaledHeight(260));
            tlVMInformation.Visible = false;            

            tlActualVoltage = new TextLabel();
            tlActualVoltage.Font = Screen.getSettings().getDefaultFont;
            // Sized for two integer digits plus the kV unit, wider than the initial one-digit
            // text, so larger readings fit.
            tlActualVoltage.Size = tlActualVoltage.GetPreferedSize(String.Format("{0:00.0}{1}", 10, Screen.getMessage("Format.kV")));
            tlActualVoltage.Alignment = StringAlignment.Center;
            tlActualVoltage.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));
            tlActualVoltage.Visible = false;
            tlActualVoltage.Text = String.Format("{0:0.0}{1}", 0, Screen.getMessage("Format.kV"));

            tlCurrent = new TextLabel();
            tlCurrent.Font = Screen.getSettings().getSmallFont;
            // Likewise sized for two integer and two decimal digits plus the mA unit, left-aligned
            // 60 scaled px from the left edge.
            tlCurrent.Size = tlCurrent.GetPreferedSize(String.Format("{0:00.00}{1}", 10, Screen.getMessage("Format.mA")));
            tlCurrent.Alignment = StringAlignment.Near;
            tlCurrent.Text = String.Format("{0:0.00}{1}", 0, Screen.getMessage("Format.mA"));
            tlCurrent.Visible = false;
            tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

            // Replaces the tlEnergy reference made in initializeScreen(); its width comes from
            // tlActualVoltage's GetPreferedSize for eight '#' characters, and tlCurrent then takes
            // its height so both share the reading row height.
            tlEnergy = new TextLabel();
            tlEnergy.Font = Screen.getSettings().getSmallFont;
            tlEnergy.Size = tlActualVoltage.GetPreferedSize("########");
            tlCurrent.Size = new Size(tlCurrent.Width, tlEnergy.Height);
            tlEnergy.Alignment = StringAlignment.Far;

            tlEnergy.Visible = false;
            tlEnergy.Location = new Point(Screen.getSettings().DisplaySize.Width - tlEnergy.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

            this.etrayScreen.Controls.Add(this.vm);
            this.etrayScreen.Controls.Add(this.tlCurrent);
            this.etrayScreen.Controls.Add(this.tlActualVoltage);
            this.etrayScreen.Controls.Add(this.tlInformation);
            this.etrayScreen.Controls.Add(this.tlInformationSecound);
            this.etrayScreen.Controls.Add(this.tlVMInformation);
            this.etrayScreen.Controls.Add(this.tlEnergy);

            // Raises the message and voltage labels above the other controls, including vm, which
            // was added earlier; Visible is set to false again after each BringToFront.
            tlVMInformation.BringToFront();
            tlVMInformation.Visible = false;
            tlActualVoltage.BringToFront();
            tlActualVoltage.Visible = false;

            // hw is kept across entries and only looked up again after Dispose cleared it.
            if (hw == null)
                hw = HardwareControllerSingleton.getInstance();

            // Clears any abort flag left on the controller from an earlier run before the start
            // decision below reads hardware state.
            hw.resetMeasurementAborted();

            var unitSettings = SettingsSingleton.getInstance().UnitSettings;
            _urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(
                unitSettings.UnitType,
                unitSettings.Voltage,
                unitSettings.ThVoltage);

            // Order sets precedence: a persisted timeout wins over a persisted safety reason, and
            // both win over resuming with HV on. The abort paths run process() at once, so the
            // final branch reacts in this call.
            if (statePersistenz.ContainsKey(SelectVoltageScreenWithHVSupport.TIMEOUT) &&
                (bool)statePersistenz.Value(SelectVoltageScreenWithHVSupport.TIMEOUT))
            {
                measuermentUserTimeout();
            }
            else if (statePersistenz.ContainsKey(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT))
            {
                measurmentAbortedBy = (Const.Security)statePersistenz.Value(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT);
                measuermentAborted();
            }
            else if (
                hw.State != null &&
                hw.State.HVState == Const.HVState.ST_HVON
                )
            {
                prepareForAutomaticMeasurement();
                updateMeasurementValueForce();
                // Current output voltage, or 0 when no HVInfo has arrived yet.
                double _mom = hw.HVInfo != null ? hw.HVInfo.kV : 0;

                // Discharging first happens when the output is above the target or, on
                // serial/parallel units, when the switch lacks a bit of CapSwitch's required
                // position. Example: target 8 kV with 12 kV measured goes to
                // MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING; 7 kV measured with a matching
                // switch starts directly.
                if (_mom > referenceVoltage || Screen.getSettings().UnitSettings.HasSwitchSerialParallel)
                {
                    var r = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);
                    if (_mom > referenceVoltage || r != (this.hw.Flags & r))
                    {
                        this.showVMInformation(Screen.getMessage("SheathPinpointing.Message.Discharging"));
                        // Same pinpointing message as in SAFETY_CIRCUIT_OK; process() then waits
                        // for ST_HVON_DISCHARGED before setting the switch.
                        this.hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());
                        this.changeState(State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING);
                    }
                    else
                    {
                        this.changeState(State.MEASUREMENT_START_AUTOMATIC);
                    }
                }
                else
                {
                    this.changeState(State.MEASUREMENT_START_AUTOMATIC);
                }
            }
            else
            {
                this.changeState(State.INIT_PINPOINTING_SCREEN);
            }
        }

        /// <summary>
        /// Every signal sets stateChanged, so process() runs on the next update(). The checks below
        /// are independent and several can act on one signal; an abort inside one runs process() at
        /// once, and the new aborted state makes the later state-based checks fall through.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            stateChanged = true;

            if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT ||
                signal.SignalTyp == Const.Signal.SI_STATE)
            {
                // Reads the HV state carried by the signal itself rather than hw.State, for both
                // safety-circuit and state signals.
                Const.HVState _hvs = ((IOBoard.State)signal).HVState;

                if (Util.contains(statesHVON, (int)this.state) &&
                    _hvs == Const.HVState.ST_HVOFF)
                {
                    measuermentAborted();
                }
            }

            // HVInfo samples reach pm only while charging or around a shot, so its charge and
            // breakdown checks see only those samples.
            if (this.state == State.MESAUREMENT_CHARCHING_UP ||
                this.state == State.MESAUREMENT_SHOOT_RELEASED_PRE ||
                this.state == State.MESAUREMENT_SHOOT_RELEASED)
            {
                if (signal.SignalTyp == Const.Signal.SI_HVINFO)
                {
                    pm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, hw.LVInfo));
                    updateMeasurementValue();
                }
            }

            // The hardware confirms the shot by reporting AC_ReleaseShoot; only then does the
            // sequence leave MESAUREMENT_SHOOT_RELEASED_PRE.
            if (this.state == State.MESAUREMENT_SHOOT_RELEASED_PRE &&
                signal.SignalTyp == Const.Signal.SI_STATE &&
                ((IOBoard.State)signal).Action == Const.Action.AC_ReleaseShoot)
            {
                this.changeState(State.MESAUREMENT_SHOOT_RELEASED);
            }

            // Checked on any state signal whatever the current state, using the singleton's flags
            // rather than the signal contents.
            if (signal.SignalTyp == Const.Signal.SI_STATE &&
                (HardwareControllerSingleton.getInstance().Flags & Const.STATE_HVPS_UREF_OVERTEMP) == Const.STATE_HVPS_UREF_OVERTEMP)
            {
                overtempDetected();
            }

            // While discharging on resume the samples skip pm, and the meter and labels take the
            // raw signal values directly.
            if (this.state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING &&
                signal.SignalTyp == Const.Signal.SI_HVINFO)
            {
                var hvInfo = (IOBoard.HVInfo)signal;
                updateMeasurementValue(hvInfo.kV, hvInfo.mA, false);
            }

            // Stores the hardware reason so the final message can name it; a reason of SC_NONE is
            // ignored.
            if (Util.contains(statesHVON, (int)this.state) &&
                signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT &&
                ((IOBoard.SafetyCircit)signal).Safety != Const.Security.SC_NONE)
            {
                measurmentAbortedBy = ((IOBoard.SafetyCircit)signal).Safety;
                measuermentAborted();
            }
        }

        /// <summary>
        /// Down steps back with prev() in the buffer for the current phase: setup states use the
        /// INIT_PINPOINTING_TEST buffer, manual start its own, and the HV-on states the
        /// MESAUREMENT_RUNNING one. Other states, such as CHOOSE_MEASUREMENT_METHOD or the ending
        /// states, ignore the key.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (this.state <= State.SAFETY_CIRCUIT_OK)
            {
                navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].prev();
            }
            else
            {
                if (this.state == State.MESAUREMENT_METHOD_READY_FOR_START)
                {
                    navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].prev();
                }
                else
                {
                    if (Util.contains(statesHVON, (int)this.state))
                    {
                        navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].prev();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of downPressEvent, stepping forward with next() in the same choice of buffer.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (this.state <= State.SAFETY_CIRCUIT_OK)
            {
                navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].next();
            }
            else
            {
                if (this.state == State.MESAUREMENT_METHOD_READY_FOR_START)
                {
                    navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].next();
                }

                else
                {
                    if (Util.contains(statesHVON, (int)this.state))
                    {
                        navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].next();
                    }
                }
            }
        }

        /// <summary>
        /// Acts on the button selected in the phase's buffer. Adjust calls hw.HVOff in the setup
        /// and manual-start phases but only sends a zero reference voltage in the HV-on states;
        /// either way USER_ADJUST_VALUE leaves the screen on the next process() pass. Cancel stores
        /// SC_NONE and aborts. In PINPOINTING_TEST_FINISH, OK leaves the screen whichever of
        /// okLabel or cancelLabel is shown.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (this.state <= State.SAFETY_CIRCUIT_OK)
            {
                switch (navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].Current)
                {
                    case Button.ADJUST:
                        hw.HVOff();
                        changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.CANCEL:
                        // USER_CANCEL_MEASUREMENT lasts only until measuermentAborted moves on to
                        // MESAUREMENT_ABORTED in the same call.
                        this.changeState(State.USER_CANCEL_MEASUREMENT);
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        measuermentAborted();
                        break;
                }
            }
            else
            {
                if (this.state == State.MESAUREMENT_METHOD_READY_FOR_START)
                {
                    switch (navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current)
                    {
                        case Button.ADJUST:
                            hw.HVOff();
                            changeState(State.USER_ADJUST_VALUE);
                            break;
                        case Button.START:
                            this.changeState(State.MEASUREMENT_START_BY_USER);
                            break;
                        case Button.CANCEL:
                            this.measurmentAbortedBy = Const.Security.SC_NONE;
                            measuermentAborted();
                            break;
                    }
                }
                else
                {
                    if (Util.contains(statesHVON, (int)this.state))
                    {
                        switch (navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current)
                        {
                            case Button.ADJUST:
                                hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));
                                changeState(State.USER_ADJUST_VALUE);
                                break;
                            case Button.CANCEL:
                                this.measurmentAbortedBy = Const.Security.SC_NONE;
                                this.measuermentAborted();
                                break;
                        }
                    }
                    else if (this.state == State.PINPOINTING_TEST_FINISH)
                    {
                        this.leaveScreenEvent(new SheathPinpointingTestScreenEventArgs(Button.OK, this.state));
                    }
                }
            }
        }

        /// <summary>
        /// On the three SmartThump unit types listed, a battery below MinBattLevelForHV reports
        /// BatteryLow to _sm; every other case reports OK.
        /// </summary>
        public override void updateHVCapabilities() 
        {
            var settings = SettingsSingleton.getInstance();
            if (hw.LVInfo.BattVoltage < settings.UnitSettings.MinBattLevelForHV)
            {
                if (Util.UnitDecoder.isSmartThump16()
                    || Util.UnitDecoder.isSmartThump25()
                    || Util.UnitDecoder.isSmartThump16_20V2())
                {
                    _sm.EventOccurred(Screen.HVCapabilityEvent.BatteryLow);
                    return;
                }
            }
            _sm.EventOccurred(Screen.HVCapabilityEvent.OK);
        }

        /// <summary>
        /// The battery message is written after the abort, so it replaces the abort text in
        /// tlInformation; DisableHVTests also hides the second line in the final branch.
        /// </summary>
        protected override void handleDisableHVTestsLowBattery()
        {
            DisableHVTests = true;
            this.measuermentAborted();
            this.showInformation(Screen.getMessage("Battery.TooLowForHVPS"));
        }

        /// <summary>
        /// One pass of the state machine. The else-if chain handles only the state current at
        /// entry, so a pass advances at most one ordinary step and changeState schedules the next
        /// through stateChanged. Aborts called from inside re-enter process() once. Exceptions,
        /// including the one from handleTimeout, are logged with the state and rethrown.
        /// </summary>
        private void process()
        {
            try
            {
                // hvs is ST_NONE when hw.State is null, so the switches on it take their default
                // path.
                Const.HVState hvs = hw.State == null ? Const.HVState.ST_NONE : hw.State.HVState;

                //** PINPOINTING NOT ACTIVATED **
                if (state == State.INIT_PINPOINTING_SCREEN)
                {
                    // Shows cancel and the small adjust button for the setup phase and resets that
                    // buffer to CANCEL.
                    this.cancelLabel.Visible = true;
                        this.cancelLabel.Selected = true;
                        this.smallAdjustedLabel.Visible = true;
                        navigation[SheathThumpingTestScreen.State.INIT_PINPOINTING_TEST].Current = Button.CANCEL;

                    changeState(State.INIT_ARMPOS_DIRECT_PRE);
                }

                else if (state == State.INIT_ARMPOS_DIRECT_PRE)
                {
                    // Units without a direct arm switch skip straight to the POS step. With one, a
                    // command is sent only while the hardware is idle (Action 0 or
                    // WaitingForNominal) and the direct flag is missing; while the hardware is
                    // busy, its switching message is shown and the state is retried on later
                    // passes.
                    if (Screen.getSettings().UnitSettings.HasSwitchArmDirect)
                    {
                        if ((int)hw.State.Action == 0 || hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            if ((hw.Flags & Const.FLAG_ARMPOS_DIRECT) != Const.FLAG_ARMPOS_DIRECT)
                            {
                                if (hw.State.Action == Const.Action.AC_SwitchingToDirect)
                                {
                                    changeState(State.INIT_ARMPOS_DIRECT);
                                }
                                else
                                {
                                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
                                    changeState(State.INIT_ARMPOS_DIRECT);
                                }
                            }
                            else
                            {
                                changeState(State.INIT_ARMPOS_DIRECT_POS);
                            }
                        }
                        else
                        {
                            showInformation(Util.getSwitchingToMsg(hw.State.Action));
                        }
                    }
                    else
                    {
                        changeState(State.INIT_ARMPOS_DIRECT_POS);
                    }
                }

                else if (state == State.INIT_ARMPOS_DIRECT)
                {
                    // Waits until the direct flag is set and the hardware is idle again; while it
                    // reports AC_SwitchingToDirect the switching message stays up.
                    if ((hw.Flags & Const.FLAG_ARMPOS_DIRECT) == Const.FLAG_ARMPOS_DIRECT &&
                        ((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        changeState(State.INIT_ARMPOS_DIRECT_POS);
                    }
                    else if (hw.State.Action == Const.Action.AC_SwitchingToDirect)
                    {
                        showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToDirect));
                    }
                }

                else if (state == State.INIT_ARMPOS_DIRECT_POS)
                {
                    changeState(State.INIT_ARMPOS_SERPAR_PRE);
                }

                else if (state == State.INIT_ARMPOS_SERPAR_PRE)
                {
                    // Serial/parallel setup also runs on SmartThump5 units. CapSwitch gives the
                    // flag required for referenceVoltage; when any of its bits is missing from
                    // hw.Flags, the matching switch command is sent, otherwise the step is
                    // skipped.
                    if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel
                        || Util.UnitDecoder.isSmartThump5())
                    {
                        if ((int)hw.State.Action == 0 ||
                            hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            var switchPosition = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);
                            if (switchPosition != (hw.Flags & switchPosition))
                            {
                                if (switchPosition == Const.FLAG_ARMPOS_PARA)
                                {
                                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                                        showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToPar));

                                }
                                else if (switchPosition == Const.FLAG_ARMPOS_SER)
                                {
                                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                                        showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                                }
                                // Moves on even when CapSwitch returned neither flag;
                                // INIT_ARMPOS_SERPAR then waits until the required bits and an
                                // idle action are both reported.
                                changeState(State.INIT_ARMPOS_SERPAR);
                            }
                            else
                            {
                                changeState(State.INIT_ARMPOS_SERPAR_POS);
                            }
                        }
                        else
                        {
                            showInformation(Util.getSwitchingToMsg(hw.State.Action));
                        }
                    }
                    else
                    {
                        changeState(State.INIT_ARMPOS_SERPAR_POS);
                    }
                }

                else if (state == State.INIT_ARMPOS_SERPAR)
                {
                    var switchPosition = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);
                    if (switchPosition == (hw.Flags & switchPosition) &&
                        ((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        changeState(State.INIT_ARMPOS_SERPAR_POS);
                    }
                }

                else if (state == State.INIT_ARMPOS_SERPAR_POS)
                {
                    changeState(State.INIT_HVPS_MODE_PRE);
                }
                else if (state == State.INIT_HVPS_MODE_PRE)
                {
                    // Only dual-stage supplies switch range: low-range voltages send
                    // CreateHpdMessage(true) and full-range ones false, if that mode flag is not
                    // yet set and the hardware is ready. When neither condition holds, including
                    // when the hardware is not ready, the step moves on without a command.
                    if (SettingsSingleton.getInstance().UnitSettings.DualStage)
                    {
                        if (Util.HVPS.isConsideredLowRange(referenceVoltage) &&
                            Util.HW.flagsNotSet(Const.FLAG_HVPS_MODE_LR) &&
                            (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                        {
                            hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                            changeState(State.INIT_HVPS_LR);
                        }
                        else if (
                            Util.HVPS.isConsideredFullRange(referenceVoltage) &&
                            Util.HW.flagsNotSet(Const.FLAG_HVPS_MODE_FR) &&
                            (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                        {
                            hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                            changeState(State.INIT_HVPS_FR);
                        }
                        else
                        {
                            changeState(State.INIT_HVPS_MODE_POS);
                        }
                    }
                    else
                    {
                        changeState(State.INIT_HVPS_MODE_POS);
                    }
                }

                else if (state == State.INIT_HVPS_LR)
                {
                    // Waits for an idle action together with the LR flag; no timeout applies in
                    // this state.
                    if (
                        ((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (hw.Flags & Const.FLAG_HVPS_MODE_LR) == Const.FLAG_HVPS_MODE_LR)
                    {
                        changeState(State.INIT_HVPS_MODE_POS);
                    }
                }

                else if (state == State.INIT_HVPS_FR)
                {
                    // Same wait, for the FR flag.
                    if (
                        ((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (hw.Flags & Const.FLAG_HVPS_MODE_FR) == Const.FLAG_HVPS_MODE_FR)
                    {
                        changeState(State.INIT_HVPS_MODE_POS);
                    }
                }

                else if (state == State.INIT_HVPS_MODE_POS)
                {
                    // HV enable is requested once; the next state waits for the hardware to report
                    // it.
                    hw.EnableHV();
                    changeState(State.INIT_HVENABLE_REQUESTED);
                }

                else if (state == State.INIT_HVENABLE_REQUESTED)
                {
                    // Enabled or ready moves on; any other HV state, ST_NONE included, fails
                    // through handleTimeout once 2000 ms have passed since the enable request.
                    switch (hvs)
                    {
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            changeState(State.INIT_HVENABLED);
                            break;
                        default:
                            if (Util.lastEventOlderThan(lastStageChange, 2000))
                            {
                                handleTimeout();
                            }
                            break;
                    }
                }
                else if (state == State.INIT_HVENABLED)
                {
                    // Only ST_HVON_DISCHARGED can move the sequence on. Enabled or ready shows the
                    // safety-circuit reason through safetyCircitNotReached and retries; HV off
                    // aborts; other HV states do nothing this pass.
                    switch (hvs)
                    {
                        case Const.HVState.ST_HVOFF:
                            measuermentAborted();
                            break;
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            safetyCircitNotReached();
                            break;
                        case Const.HVState.ST_HVON_DISCHARGED:
                            // Starts the monitor on the first pass in this HV state, detected by
                            // comparing with lastProcessedHVState.
                            if (lastProcessedHVState != hw.State.HVState)
                            {
                                _urefMon.Start();
                            }

                            var urefState = _urefMon.processFSM();
                            if (urefState != Util.HVPS.URefMonitorState.URefComplete)
                            {
                                // Fixed text set on tlInformation while the monitor runs; the
                                // label's visibility is not changed here.
                                this.tlInformation.Text = "Initializing HVPS";
                            }
                            else
                            {
                                _urefMon.Stop();
                                // Valid continues to the measurement; overtemp and failure end the
                                // run with HV off. Other statuses leave the state unchanged.
                                var status = _urefMon.checkURef();
                                if (status == Util.HVPS.URefStatus.Valid)
                                {
                                    changeState(State.SAFETY_CIRCUIT_OK);
                                }
                                else if (status == Util.HVPS.URefStatus.Overtemp)
                                {
                                    overtempDetected();
                                }
                                else if (status == Util.HVPS.URefStatus.Failure)
                                {
                                    hvpsFailureDetected();
                                }
                            }
                            break;
                    }
                }

                //** PINPOINTING ACTIVATED **

                else if (state == State.SAFETY_CIRCUIT_OK)
                {
                    // pm is created here, before any charge state can add samples to it.
                    prepareForMeasurement();
                    hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());
                    changeState(State.CHOOSE_MEASUREMENT_METHOD);
                }
                else if (state == State.CHOOSE_MEASUREMENT_METHOD)
                {
                    // Waits for discharged HV with WaitingForNominal, then starts automatically or
                    // waits for the user, per MeasurementStartAutomatic. The timeout check that
                    // follows counts from lastStageChange, which the changeState just above
                    // resets, so a pass that leaves this state never times out.
                    if (hw.State.HVState == Const.HVState.ST_HVON_DISCHARGED
                        && hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        changeState(Screen.getSettings().MeasurementStartAutomatic ? State.MEASUREMENT_START_AUTOMATIC : State.MESAUREMENT_METHOD_READY_FOR_START);
                    }

                    if (Util.lastEventOlderThan(lastStageChange, 2000))
                    {
                        handleTimeout();
                    }

                    if (hw.HVInfo != null && Screen.getSettings().LoggedInUser > Settings.LoggedInUserType.TORTEDOR_SERVICE)
                    {
                        this.descriptionLabel.Text = hw.HVInfo.ToString();
                    }
                }
                else if (state == State.MESAUREMENT_METHOD_READY_FOR_START)
                {
                    // Waits for the OK key; only an HV-off state is handled here.
                    if(hw.State.HVState == Const.HVState.ST_HVOFF)
                    {
                        measuermentAborted();
                    }
                }
                else if (state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING)
                {
                    // Waits for ST_HVON_DISCHARGED before the serial/parallel setup; there is no
                    // timeout in this state.
                    if (hw.State.HVState == Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.changeState(State.MESAUREMENT_ARMPOS_SERPAR_PRE);
                    }
                }
                else if (this.state == State.MESAUREMENT_ARMPOS_SERPAR_PRE)
                {
                    // Repeats the setup-phase switch logic for the measurement phase, but only on
                    // units with a serial/parallel switch, and shows its messages on the reading
                    // row through showVMInformation instead of tlInformation.
                    if ((int)this.hw.State.Action == 0 ||
                        this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel)
                        {
                            var switchPosition = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);
                            if (switchPosition != (hw.Flags & switchPosition))
                            {
                                if (switchPosition == Const.FLAG_ARMPOS_PARA)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                                    this.showVMInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToPar));
                                }
                                else if (switchPosition == Const.FLAG_ARMPOS_SER)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                                    this.showVMInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                                }
                                this.changeState(State.MESAUREMENT_ARMPOS_SERPAR);
                            }
                            else
                            {
                                this.changeState(State.MESAUREMENT_ARMPOS_SERPAR_POS);
                            }
                        }
                        else
                        {
                            this.changeState(State.MESAUREMENT_ARMPOS_SERPAR_POS);
                        }
                    }
                    else
                    {
                        showVMInformation(Util.getSwitchingToMsg(hw.State.Action));
                    }
                }
                else if (this.state == State.MESAUREMENT_ARMPOS_SERPAR)
                {
                    var switchPosition = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);
                    if (switchPosition == (hw.Flags & switchPosition) &&
                        ((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.MESAUREMENT_ARMPOS_SERPAR_POS);
                    }
                }
                else if (this.state == State.MESAUREMENT_ARMPOS_SERPAR_POS)
                {
                    this.changeState(State.MEASUREMENT_HVPS_MODE_PRE);
                }
                else if (this.state == State.MEASUREMENT_HVPS_MODE_PRE)
                {
                    // Here the dual-stage range follows the arm position: parallel selects the low
                    // range, serial the full range. With neither flag set no branch runs and the
                    // state is retried on later passes.
                    if (SettingsSingleton.getInstance().UnitSettings.DualStage)
                    {
                        if ((hw.Flags & Const.FLAG_ARMPOS_PARA) == Const.FLAG_ARMPOS_PARA)
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                            this.changeState(State.MEASUREMENT_HVPS_LR);
                        }
                        else if ((hw.Flags & Const.FLAG_ARMPOS_SER) == Const.FLAG_ARMPOS_SER)
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                            this.changeState(State.MEASUREMENT_HVPS_FR);
                        }
                    }
                    else
                    {
                        this.changeState(State.MEASUREMENT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.MEASUREMENT_HVPS_LR)
                {
                    if (((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (hw.Flags & Const.FLAG_HVPS_MODE_LR) == Const.FLAG_HVPS_MODE_LR)
                    {
                        changeState(State.MEASUREMENT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.MEASUREMENT_HVPS_FR)
                {
                    if (((int)hw.State.Action == 0 ||
                        hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (hw.Flags & Const.FLAG_HVPS_MODE_FR) == Const.FLAG_HVPS_MODE_FR)
                    {
                        changeState(State.MEASUREMENT_HVPS_MODE_POS);
                    }
                }

                else if (state == State.MEASUREMENT_HVPS_MODE_POS)
                {
                    // Resumed runs rejoin the main loop here, with the readings back in place of
                    // any switching message.
                    this.tlVMInformation.Visible = false;
                    this.tlActualVoltage.Visible = true;
                    this.tlCurrent.Visible = true;

                    changeState(State.MEASUREMENT_START_AUTOMATIC);
                }
                else if (state == State.MEASUREMENT_START_BY_USER ||
                    state == State.MEASUREMENT_START_AUTOMATIC)
                {
                    // Both start paths swap the manual-start buttons for the large cancel and
                    // small adjust buttons.
                    startLabel.Visible = false;
                    smallCancelLabel.Visible = false;
                    smallAdjustedLabel.Visible = true;
                    cancelLabel.Selected = true;
                    cancelLabel.Visible = true;

                    changeState(State.MESAUREMENT_CHARCHING_UP_PRE);
                }
                else if (state == State.MESAUREMENT_CHARCHING_UP_PRE)
                {
                    // Sends the set-point as a byte from Util.calculateHVSetVoltage. After a shot
                    // without breakdown the readings stay hidden and the buffer keeps its
                    // preselection; otherwise the readings return and cancel is preselected.
                    byte hvRefValue = Util.calculateHVSetVoltage(referenceVoltage);
                    hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(hvRefValue));

                    if (!this.lastShootNoBreakdown)
                    {
                        this.tlVMInformation.Visible = false;
                        this.tlCurrent.Visible = true;
                        this.tlActualVoltage.Visible = true;
                        navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current = Button.CANCEL;
                    }

                    TraceMonitor.Debug(String.Format("referenceVoltage for pinpointing: {0}", referenceVoltage));
                    // pm.startMeasurment runs before the state becomes MESAUREMENT_CHARCHING_UP,
                    // which is when processCanMessage starts adding samples; the charge start time
                    // is taken after both.
                    pm.startMeasurment();
                    changeState(State.MESAUREMENT_CHARCHING_UP);
                    updateMeasurementValue();
                    dtStartChargingTimestamp = DateTime.Now.Ticks;
                    lastChargeNoShot = false;
                }
                else if (state == State.MESAUREMENT_CHARCHING_UP)
                {
                    //** nach dem messwert 1 übernimmt uc das laden und es geht die spannung kontinuierlich nach oben bis zum referenzwert
                    if (this.lastShootNoBreakdown)
                    {
                        // After a no-breakdown shot the readings stay hidden behind the message
                        // until 5000 ms after lastShootReleased; then they return and the flag
                        // clears.
                        if (this.tlActualVoltage.Visible)
                        {
                            this.tlActualVoltage.Visible = false;
                        }
                        if (this.tlCurrent.Visible)
                        {
                            this.tlCurrent.Visible = false;
                        }
                        if (Util.lastEventOlderThan(this.lastShootReleased, 5000))
                        {
                            this.tlVMInformation.Visible = false;
                            this.tlActualVoltage.Visible = true;
                            this.tlCurrent.Visible = true;
                            this.lastShootNoBreakdown = false;
                        }
                    }
                    else
                    {
                        if (this.tlVMInformation.Visible)
                        {
                            this.tlVMInformation.Visible = false;
                        }

                        if (!this.tlActualVoltage.Visible)
                        {
                            this.tlActualVoltage.Visible = true;
                        }
                        if (!this.tlCurrent.Visible)
                        {
                            this.tlCurrent.Visible = true;
                        }
                    }

                    // Charging needs ST_HVON or ST_HVON_DISCHARGED; any other HV state aborts.
                    if (hvs != Const.HVState.ST_HVON &&
                        hvs != Const.HVState.ST_HVON_DISCHARGED)
                    {
                        measuermentAborted();
                    }
                    else
                    {
                        // The raw HVInfo text is only shown to users ranked above TORTEDOR_SERVICE.
                        if (hw.HVInfo != null && Screen.getSettings().LoggedInUser > Settings.LoggedInUserType.TORTEDOR_SERVICE)
                        {
                            this.descriptionLabel.Text = hw.HVInfo.ToString();
                        }

                        // pm.checkChargingUp classifies the run so far. Overtemp and failure end
                        // the run for every user, while low battery, no value change and breakdown
                        // are ignored for the TORTEDOR_SERVICE user, so charging continues.
                        updateMeasurementValue();
                        var _event = pm.checkChargingUp();
                        switch (_event)
                        {
                            case Measurement.Event.HVPS_OVERTEMP:
                                overtempDetected();
                                break;
                            case Measurement.Event.HVPS_FAILURE:
                                hvpsFailureDetected();
                                break;
                            case Measurement.Event.NOTHING:
                                //** Pulsen wenn Ziel-Kv erreicht **
                                long _timeBeforeShot = Util.timeInMsToNextThump(dtStartChargingTimestamp, expectedSecondsUntilShot);
                                // Fallback when the reference event does not arrive: the first
                                // pass where the minimum thump time has run out sets the latch,
                                // and CHARGE_TIMEOUT_MESSAGE_DURATION_MS later the state moves on.
                                // Example: minimum time reached at t with no reference event, so
                                // the move happens on the first pass after t + 3000 ms.
                                if (_timeBeforeShot == 0 && !this.lastChargeNoShot)
                                {
                                    lastChargeNoShot = true;
                                    msLongChargeMessageTimeBeforeShot = DateTime.Now.Ticks;
                                }
                                if (lastChargeNoShot && Util.lastEventOlderThan(msLongChargeMessageTimeBeforeShot, CHARGE_TIMEOUT_MESSAGE_DURATION_MS))
                                {
                                    lastChargeNoShot = false;
                                    this.changeState(State.MESAUREMENT_REFERENCEVALUE_REACHED);
                                }
                                break;
                            case Measurement.Event.LOW_BATTERY:
                                if (Screen.getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                {
                                    this.lowBatteryDetected();
                                }
                                break;
                            case Measurement.Event.NOVALUE_CHANGE:
                                if (Screen.getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                {
                                    this.chargingUpTimeoutDetected();
                                }
                                break;
                            case Measurement.Event.BREAKDOWN:
                                if (Screen.getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
                                {
                                    this.breakdownDetected();
                                }
                                break;
                            case Measurement.Event.REFVALUE_REACHED:
                                this.changeState(State.MESAUREMENT_REFERENCEVALUE_REACHED);
                                break;

                            case Measurement.Event.TOLERANCE_RANGE_REACHED:
                                // Within the tolerance band the display shows referenceVoltage
                                // exactly, with the last sampled current or 0 when there is none.
                                updateMeasurementValue(this.referenceVoltage, this.pm.LastMeasurment != null ? this.pm.LastMeasurment.mA : 0 , false);

                                this.changeState(State.MESAUREMENT_REFERENCEVALUE_REACHED);
                                break;
                        }
                    }
                }
                else if (this.state == State.MESAUREMENT_TOLERANCEBAND_REACHED)
                {
                    if (Util.lastEventOlderThan(this.lastStageChange, Const.TOLERANCE_VOLTAGE_FOR_TIME))
                    {
                        this.changeState(State.MESAUREMENT_REFERENCEVALUE_REACHED);
                    }
                }

                else if (state == State.MESAUREMENT_REFERENCEVALUE_REACHED)
                {
                    if (hw.HVInfo != null && Screen.getSettings().LoggedInUser > Settings.LoggedInUserType.TORTEDOR_SERVICE)
                    {
                        this.descriptionLabel.Text = hw.HVInfo.ToString();
                    }

                    updateMeasurementValue();

                    //** nächsten Stoß ausführen
                    long msToNextSurge = Util.timeInMsToNextShoot(lastShootReleased, surgeRateInMilliseconds);

                    // A shot is released only when timeInMsToNextShoot reports at most 1000 ms,
                    // the last release is older than surgeRateInMilliseconds and HV is ST_HVON;
                    // ST_HVON_DISCHARGED does not qualify.
                    if (msToNextSurge <= 1000)
                    {
                        if (Util.lastEventOlderThan(lastShootReleased, surgeRateInMilliseconds) && hvs == Const.HVState.ST_HVON)
                        {
                            // The shooting message takes the reading row in place of voltage and
                            // current.
                            this.tlVMInformation.Text = Screen.getMessage("SheathPinpointing.Message.Shooting");
                            this.tlActualVoltage.Visible = false;
                            this.tlCurrent.Visible = false;
                            this.tlVMInformation.Visible = true;
                            this.lastShootNoBreakdown = false;

                            // Order matters: the state becomes MESAUREMENT_SHOOT_RELEASED_PRE
                            // before CM_ReleaseShoot is sent, so processCanMessage already accepts
                            // the AC_ReleaseShoot reply and shot samples when they arrive; the
                            // release time and pm.prepareForShoot are also set before sending.
                            changeState(State.MESAUREMENT_SHOOT_RELEASED_PRE);
                            lastShootReleased = DateTime.Now.Ticks;
                            pm.prepareForShoot();
                            hw.Connector.sendMessage(MessageUtil.CreateMessage(Const.CAN_CMD.CM_ReleaseShoot));
                            updateMeasurementValue();
                        }
                    }
                }
                else if (state == State.MESAUREMENT_SHOOT_RELEASED_PRE)
                {
                    // Waits for processCanMessage to see AC_ReleaseShoot; losing ST_HVON aborts,
                    // and no timeout applies in this state.
                    if (hvs != Const.HVState.ST_HVON)
                    {
                        measuermentAborted();
                    }
                    updateMeasurementValue();
                }
                else if (state == State.MESAUREMENT_SHOOT_RELEASED)
                {
                    // A 5000 ms limit from entering this state throws through handleTimeout. Once
                    // the hardware returns to WaitingForNominal, checkForBreakDown decides:
                    // breakdown starts the next charge cycle, no breakdown goes through
                    // MEASUREMENT_NOBREAKDOWN, and any other event keeps waiting.
                    if (Util.lastEventOlderThan(lastStageChange, 5000))
                    {
                        handleTimeout();
                    }

                    updateMeasurementValue();
                    if (hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        var _event = pm.checkForBreakDown();
                        switch (_event)
                        {
                            case Measurement.Event.BREAKDOWN:
                                this.tlVMInformation.Visible = false;
                                changeState(State.MESAUREMENT_CHARCHING_UP_PRE);
                                this.tlActualVoltage.Visible = true;
                                this.tlCurrent.Visible = true;
                                break;
                            case Measurement.Event.NO_BREAKDOWN:
                                changeState(State.MEASUREMENT_NOBREAKDOWN);
                                // noBreakdownDetected runs after changeState, so its message and
                                // ADJUST preselection are in place before the next pass recharges.
                                this.noBreakdownDetected();
                                break;
                        }
                    }
                }
                else if (state == State.MEASUREMENT_NOBREAKDOWN)
                {
                    // The flag makes the coming charge cycle keep the no-breakdown message and
                    // preselection.
                    this.lastShootNoBreakdown = true;
                    this.changeState(State.MESAUREMENT_CHARCHING_UP_PRE);
                    updateMeasurementValue();
                }

                else if (state == State.USER_ADJUST_VALUE)
                {
                    // Hands referenceVoltage back under the same key it was read from, tagged with
                    // this screen's key.
                    ScreenKeyValueMap skVMf = new ScreenKeyValueMap();
                    skVMf.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, referenceVoltage);
                    skVMf.ScreenKey = screenKey;

                    var args = new SheathPinpointingTestScreenEventArgs(Button.ADJUST, state);
                    args.StatePersistenz = skVMf;
                    leaveScreenEvent(args);
                }
                else if (state == State.MEASUREMENT_LOW_BATTERY ||
                    state == State.MEASUREMENT_TIMEOUT ||
                    state == State.MEASUREMENT_BREAKDOWN ||
                    state == State.MESAUREMENT_ABORTED ||
                    state == State.MESAUREMENT_FINISH ||
                    state == State.MEASUREMENT_TIMEOUT_USER ||
                    state == State.MEASUREMENT_HVPS_OVERTEMP ||
                    state == State.MEASUREMENT_HVPS_FAILURE)
                {
                    // Final branch for the ending states listed. While ST_DISCHARGING lasts it
                    // shows a red discharging line and nothing else; only once HV is off are the
                    // reason or next-step text set, a button chosen and PINPOINTING_TEST_FINISH
                    // reached.
                    if (hvs == Const.HVState.ST_DISCHARGING)
                    {
                        if (!tlInformationSecound.Visible)
                        {
                            tlInformationSecound.Visible = true;
                        }

                        // A new red brush is made only when the current one is missing or not red,
                        // so repeated passes do not keep replacing it.
                        if (tlInformationSecound.SolidBrush == null ||
                            tlInformationSecound.SolidBrush.Color != Color.Red)
                        {
                            tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);
                        }

                        tlInformationSecound.Text = Screen.getMessage("SheathPinpointing.Message.Discharging");
                    }
                    else if (hvs == Const.HVState.ST_HVOFF)
                    {
                        if (state == State.MESAUREMENT_ABORTED)
                        {
                            tlInformationSecound.Visible = true;
                            tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);
                            // Example: a user cancel stored SC_NONE, so its key is used; an abort
                            // from an HV-off state signal with nothing stored before leaves
                            // SC_RESERVE4, so the controller's own reason is shown.
                            Const.Security m = measurmentAbortedBy == Const.Security.SC_RESERVE4
                                ? hw.MeasurmentAbortedBy
                                : measurmentAbortedBy;
                            tlInformationSecound.Text = Screen.getMessage(
                                Util.getKeyForHvOpenSecurity(m)
                                );
                            if (DisableHVTests)
                            {
                                this.tlInformationSecound.Visible = false;
                                this.tlEnergy.Visible = false;
                            }
                        }
                        else if (state == State.MEASUREMENT_TIMEOUT_USER)
                        {
                            tlInformationSecound.Visible = true;
                            tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);
                            tlInformationSecound.Text = Screen.getMessage(
                                "General.HVON.NoUserAction"
                                );
                        }
                        else if (state == State.MEASUREMENT_LOW_BATTERY)
                        {
                            tlInformationSecound.Text = Screen.getMessage(
                                "Battery.PleaseRecharge"
                                );
                        }
                        else if (state == State.MEASUREMENT_HVPS_OVERTEMP)
                        {
                            tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            tlInformationSecound.Text = Screen.getMessage(
                                "HVPS.Overtemp.NextSteps.InfoSecondLabel"
                                );
                        }
                        else if (state == State.MEASUREMENT_HVPS_FAILURE)
                        {
                            tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            tlInformationSecound.Text = Screen.getMessage(
                                "HVPS.Failure.NextSteps.InfoLabelSecond"
                                );
                        }
                        else
                        {
                            this.tlInformationSecound.Visible = false;
                        }

                        // && binds tighter than ||, so the SC_CAPOVP test applies only to
                        // MESAUREMENT_ABORTED: low battery, overtemp, failure and an abort by
                        // SC_CAPOVP show cancel; every other ending shows OK.
                        if (state == State.MEASUREMENT_LOW_BATTERY ||
                            state == State.MEASUREMENT_HVPS_OVERTEMP ||
                            state == State.MEASUREMENT_HVPS_FAILURE ||
                            state == State.MESAUREMENT_ABORTED &&
                            measurmentAbortedBy == Const.Security.SC_CAPOVP)
                        {
                            cancelLabel.Selected = true;
                            cancelLabel.Visible = true;
                        }
                        else
                        {
                            okLabel.Selected = true;
                            okLabel.Visible = true;
                        }

                        changeState(State.PINPOINTING_TEST_FINISH);
                    }
                }

                // Recorded only when the pass completes; an exception skips both assignments.
                lastProcessedHVState = hvs;
                lastProcessedState = state;
            }
            catch (Exception e)
            {
                // Logs which state failed, then rethrows to the caller of update().
                TraceMonitor.Write("state: " + this.state.ToString());
                TraceMonitor.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Shows why HV enable has not reached the next stage. With no safety-circuit message yet,
        /// a timeout text appears after 2000 ms in the stage: at 10,000 ticks per millisecond,
        /// 25,000,000 ticks gives 2500 ms and shows it. Listed reasons show their enable-HV text;
        /// SC_HVOFF and unlisted reasons show nothing.
        /// </summary>
        private void safetyCircitNotReached()
        {
            if (hw.SafetyCircit == null)
            {
                if ((DateTime.Now.Ticks - lastStageChange) / Const.TICKS_PER_MILLISECOUND > 2000)
                {
                    showInformation(Screen.getMessage("General.Sc.Timeout"));
                }
                return;
            }

            if (hw.SafetyCircit.Safety != Const.Security.SC_NONE)
            {
                switch (hw.SafetyCircit.Safety)
                {
                    case Const.Security.SC_HVON:
                    case Const.Security.SC_FOHM:
                    case Const.Security.SC_KEYSW:
                    case Const.Security.SC_EMERG:
                    case Const.Security.SC_EXTKEYSW:
                    case Const.Security.SC_EXTEMERG:
                    case Const.Security.SC_CAPOVP:
                        showInformation(Screen.getMessage(Util.getKeyForEnableHvSecurity(hw.SafetyCircit.Safety)));
                        break;
                    case Const.Security.SC_HVOFF:
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Breakdown while charging ends the run; unlike the other handlers it uses changeState, so
        /// lastStageChange is updated, and hw.HVOff is called after the state change.
        /// </summary>
        private void breakdownDetected()
        {
            this.invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(Screen.getMessage("SheathPinpointing.Message.BreakdownWhileCharging"));
            this.changeState(State.MEASUREMENT_BREAKDOWN);

            hw.HVOff();
        }

        /// <summary>
        /// Swaps the readings for a no-breakdown message. Below Util.Sheathfault.MaxVoltage it
        /// preselects ADJUST in the HV-on buffer; at or above it the current selection is kept.
        /// </summary>
        private void noBreakdownDetected()
        {
            tlActualVoltage.Visible = false;
            tlCurrent.Visible = false;
            string msg;
            if (referenceVoltage < Util.Sheathfault.MaxVoltage)
            {
                msg = Screen.getMessage("SheathPinpointing.Message.NoBreakdown.SmallerMaxVoltage");
                navigation[SheathThumpingTestScreen.State.MESAUREMENT_RUNNING].Current = Button.ADJUST;
            }
            else
            {
                msg = Screen.getMessage("SheathPinpointing.Message.NoBreakdown.WithMaxVoltage");
            }
            tlVMInformation.Text = msg;
            tlVMInformation.Visible = true;
        }

        /// no change in messured values - breakdown?
        private void chargingUpTimeoutDetected()
        {
            // Sets MEASUREMENT_TIMEOUT directly and calls hw.HVOff; the final branch of process()
            // then waits for HV off.
            this.invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(Screen.getMessage("SheathPinpointing.Message.NoValueChange"));
            this.state = State.MEASUREMENT_TIMEOUT;

            hw.HVOff();

            stateChanged = true;
        }

        private void lowBatteryDetected()
        {
            // Same pattern for low battery, ending in MEASUREMENT_LOW_BATTERY.
            this.invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(Screen.getMessage("Battery.Low"));
            this.state = State.MEASUREMENT_LOW_BATTERY;

            hw.HVOff();

            stateChanged = true;
        }

        private void measuermentAborted()
        {
            // Common abort: hides the measurement view, shows the red abort text, moves to
            // MESAUREMENT_ABORTED, calls hw.HVOff and runs process() at once so the final branch
            // reacts in the same call. Callers inside process() re-enter it one level deep; the
            // aborted branch does not abort again.
            invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(Screen.getMessage("SheathPinpointing.Message.MeasurmentAborted"));
            this.descriptionLabel.Text = "";
            changeState(State.MESAUREMENT_ABORTED);
            hw.HVOff();
            process();
        }

        private void measuermentUserTimeout()
        {
            // Same as measuermentAborted but ends in MEASUREMENT_TIMEOUT_USER, whose final text
            // reports no user action.
            invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(Screen.getMessage("SheathPinpointing.Message.MeasurmentAborted"));
            this.descriptionLabel.Text = "";
            changeState(State.MEASUREMENT_TIMEOUT_USER);
            hw.HVOff();
            process();
        }

        private void handleTimeout()
        {
            // Logs and flushes the state, then throws; process() logs it again and rethrows, so a
            // stage timeout ends processing in the caller of update().
            TraceMonitor.Write("Timeout occured. Last state: " + this.state.ToString());
            TraceMonitor.Flush();
            throw new Exception("Backend Timeout");
        }

	    override public void update()
        {
            // Runs process() when the state is set and either a change was requested, the state is
            // one of the three polled ones, or 2000 ms passed since lastUpdateRun. Example: idle
            // in MESAUREMENT_METHOD_READY_FOR_START, process() still runs about every 2000 ms and
            // can notice HV off.
            if (this.state != State.NONE &&
                (stateChanged ||
                this.state == State.MESAUREMENT_CHARCHING_UP ||
                this.state == State.MESAUREMENT_REFERENCEVALUE_REACHED ||
                this.state == State.MESAUREMENT_SHOOT_RELEASED_PRE ||
                Util.lastEventOlderThan(lastUpdateRun, 2000))
                )
            {
                // Cleared before process(), so requests made during the pass are kept for the next
                // update().
                stateChanged = false;
                process();
                lastUpdateRun = DateTime.Now.Ticks;
            }
        }

        private void changeState(State newState)
        {
            // Single path for ordinary transitions: traces old and new state, keeps the old one,
            // stamps lastStageChange and requests another pass.
            TraceMonitor.Debug(string.Format("{0} --> {1}", state.ToString(), newState.ToString()));
            this.lastProcessedState = this.state;
            this.state = newState;
            this.lastStageChange = DateTime.Now.Ticks;
            this.stateChanged = true;
        }
 
        private void showVMInformation(string msg)
        {
            // The voltage and current labels share the row with tlVMInformation, so they are
            // hidden before the message shows.
            if (this.tlActualVoltage.Visible)
            {
                this.tlActualVoltage.Visible = false;
            }
            if (this.tlCurrent.Visible)
            {
                this.tlCurrent.Visible = false;
            }

            this.tlVMInformation.Text = msg;
            if (!this.tlVMInformation.Visible)
            {
                this.tlVMInformation.Visible = true;
            }
        }

        private void showInformation(string msg)
        {
            // msg must not be null because of msg.Equals; the label is made visible first and its
            // text reassigned only when it differs.
            if (!this.tlInformation.Visible)
            {
                this.tlInformation.Visible = true;
            }

            if (msg.Equals(this.tlInformation.Text)) return;

            this.tlInformation.Text = msg;
        }

        private void prepareForMeasurement()
        {
            // Setup after the safety circuit is ready. With manual start the start and small
            // buttons appear with START preselected. A new PinpointingMeasurement for
            // referenceVoltage replaces any previous pm.
            hw.resetMeasurementAborted();
            this.tlInformation.Visible = false;
            this.vm.Visible = true;

            if (!Screen.getSettings().MeasurementStartAutomatic)
            {
                this.startLabel.Visible = true;
                this.smallAdjustedLabel.Visible = true;
                this.smallCancelLabel.Visible = true;
            }
            this.tlVMInformation.Visible = false;
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;

            if (!Screen.getSettings().MeasurementStartAutomatic)
            {
                navigation[SheathThumpingTestScreen.State.MESAUREMENT_METHOD_READY_FOR_START].Current = Button.START;
            }
            this.pm = new PinpointingMeasurement(this.referenceVoltage);
        }

        private void prepareForAutomaticMeasurement()
        {
            // Resume setup when HV is already on: no start buttons, cancel shown and selected,
            // readings visible and a new pm.
            hw.resetMeasurementAborted();
            this.tlInformation.Visible = false;
            this.vm.Visible = true;
            this.cancelLabel.Visible = true;
            this.cancelLabel.Selected = true;
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;
            this.pm = new PinpointingMeasurement(this.referenceVoltage);
        }

        private void invisibleGraphicElements()
        {
            // Hides the meter, buttons and readings before an ending message; tlInformation,
            // tlInformationSecound, okLabel and tlEnergy are left as they are.
            this.tlVMInformation.Visible = false;
            this.vm.Visible = false;

            this.startLabel.Visible = false;
            this.smallAdjustedLabel.Visible = false;
            this.smallCancelLabel.Visible = false;

            this.cancelLabel.Visible = false;
            this.tlActualVoltage.Visible = false;
            this.tlCurrent.Visible = false;
        }
        private void updateMeasurementValue()
        {
            // Redraws from pm's last sample and does nothing before the first one; pm must already
            // exist.
            IOBoard.HVInfo _hvInfo = this.pm.LastMeasurment;
            if (_hvInfo == null) return;
            updateMeasurementValue(_hvInfo.kV, _hvInfo.mA, false);
        }

        private void updateMeasurementValueForce()
        {
            // Uses hw.HVInfo and the meter's VoltageValueForce instead of VoltageValue; called on
            // resume, before pm has samples.
            IOBoard.HVInfo _hvInfo = this.hw.HVInfo;
            if (_hvInfo == null) return;
            updateMeasurementValue(_hvInfo.kV, _hvInfo.mA, true);
        }

        private void updateMeasurementValue(double kV, double mA, bool force)
        {
            // Above vm.MaxVoltage the meter shows MaxVoltage; a value above the target by less
            // than 0.5 kV shows as the target. Example with target 8.0: 8.3 shows 8.0, 8.5 shows
            // 8.5, 7.9 shows 7.9. The voltage text applies the same band but not the max clamp.
            double kvForVoltMeter = kV <= this.vm.MaxVoltage
                           ? kV > this.referenceVoltage && kV < this.referenceVoltage + 0.5
                            ? this.referenceVoltage
                            : kV
                           : this.vm.MaxVoltage;
            if (force)
            {
                this.vm.VoltageValueForce = kvForVoltMeter;
            }
            else
            {
                this.vm.VoltageValue = kvForVoltMeter;
            }

            if (this.tlActualVoltage.Visible)
            {

                this.tlActualVoltage.Text =
                    string.Format("{0:0.0}{1}",
                                kV > this.referenceVoltage && kV < this.referenceVoltage + 0.5 ? this.referenceVoltage : kV,
                                Screen.getMessage("Format.kV"));
            }

            var _flags = HardwareControllerSingleton.getInstance().Flags;

            if (this.tlCurrent.Visible)
            {
                // Currents within 0.2 mA of MaxCurrentOutputMilliamps are rounded to a whole
                // number: with a maximum of 50, 49.85 shows 50.00mA while 49.70 stays 49.70mA.
                this.tlCurrent.Text =
                    string.Format("{0:0.00}{1}",
                            mA >= Screen.getSettings().UnitSettings.MaxCurrentOutputMilliamps - 0.2 ? Math.Round(mA, 0) : mA,
                            Screen.getMessage("Format.mA"));
            }
            // The energy text is recomputed on every update, even while its label is hidden.
            updateEnergyLabel(kV);
        }

        /// <summary>
        /// Event data passed to leaveScreenEvent: the chosen Button and the State at the moment of
        /// leaving.
        /// </summary>
        public class SheathPinpointingTestScreenEventArgs : ScreenEventArgs
        {
            private Button chosenItem;
            private State lastState;

            public SheathPinpointingTestScreenEventArgs()
            {

            }

            public SheathPinpointingTestScreenEventArgs(Button field, State lastState)
            {
                this.chosenItem = field;
                this.lastState = lastState;
            }
            public Button ChosenItem
            {
                get { return chosenItem; }
                set { chosenItem = value; }
            }
            public State LastState
            {
                get { return lastState; }
                set { lastState = value; }
            }
        }

        public void updateEnergyLabel(double measuredKV)
        {
            // Energy text for a measured voltage: the FR flag selects the HVPS mode,
            // ThumpCapabilities gives the maximum thump voltage for it, and JouleCalculator
            // combines that with the unit's capacitor and the measured kV. The result is shown
            // with no decimals and the translated Format.Capacity unit.
            var thumpCaps = new ThumpCapabilities();
            var hpdModeHigh = (hw.Flags & Const.FLAG_HVPS_MODE_FR) == Const.FLAG_HVPS_MODE_FR;
            var ret = thumpCaps.getMaxThumpVoltageForHVPSMode(hpdModeHigh);

            var c = new JouleCalculator();
            var j = c.calculateJoules(
                Screen.getSettings().UnitSettings.Capacitor,
                measuredKV,
                ret);

            this.tlEnergy.Text = string.Format("{0:0}{1}", j, SettingsSingleton.getInstance().Translator.getTranslation("Format.Capacity"));
        }
    }
}
