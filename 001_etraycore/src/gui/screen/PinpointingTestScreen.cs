/*
 * Runs one pinpointing test on the high-voltage unit as a state machine behind a screen. The
 * board's CAN signals and the up, down and OK keys only record events or change state, and
 * update() calls process() to move one step at a time. A run first walks the INIT_ states to set
 * the arm, serial/parallel and HVPS range positions and enable HV, then waits for the safety
 * circuit and a start choice. It then loops: charge up to the reference voltage, release a shot
 * paced by the surge rate, check for breakdown. Errors, timeouts and aborts switch HV off, wait
 * for discharge and end in PINPOINTING_TEST_FINISH, where OK leaves the screen; the parameterless
 * initializeScreen must run before initializeScreen(sea), which picks the entry state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using etray_core.gui.screen;
using System.Windows.Forms;
using System.Timers;

using etray_core;

namespace etray_core.gui.screen
{
    public class PinpointingTestScreen : Screen
    {
        /// <summary>
        /// Milliseconds that must pass since msLongChargeMessageTimeBeforeShot before a charge
        /// flagged by lastChargeNoShot is treated as having reached the reference value; it is
        /// compared through Util.lastEventOlderThan in MEASUREMENT_CHARCHING_UP.
        /// </summary>
        private const long CHARGE_TIMEOUT_MESSAGE_DURATION_MS = 3000L;

        /// <summary>
        /// Entries of the navigation ring buffers; OK is in no ring and is only reported in the
        /// event args when the finished screen is left.
        /// </summary>
        public enum Button { START, ADJUST, CANCEL, SURGERATE, OK };

        /// <summary>
        /// The order of the members matters: the key handlers treat every state up to and including
        /// SAFETY_CIRCUIT_OK as the initialisation phase through a &lt;= comparison. A state
        /// inserted before SAFETY_CIRCUIT_OK therefore joins that phase and drives the
        /// initialisation ring.
        /// </summary>
        public enum State
        {
            // Initialisierung
            NONE,
            /// <summary>
            /// Entry of the cold-start path, chosen by initializeScreen(sea) when HV is not already
            /// on; process() walks the INIT_ states that follow mostly in declaration order.
            /// </summary>
            INIT_PINPOINTING_SCREEN,
            INIT_ARMPOS_DIRECT_PRE,
            INIT_ARMPOS_DIRECT,
            INIT_ARMPOS_DIRECT_POS,
            INIT_ARMPOS_SERPAR_PRE,
            INIT_ARMPOS_SERPAR,
            INIT_ARMPOS_SERPAR_POS,
            INIT_HVPS_MODE_PRE,
            INIT_HVPS_LR,
            INIT_HVPS_FR,
            INIT_HVPS_MODE_POS,
            INIT_HVENABLE_REQUESTED,
            INIT_HVENABLED,
            INIT_PINPOINTING_TEST,
            SAFETY_CIRCUIT_OK,

            // Method to start measurment
            CHOOSE_MEASUREMENT_METHOD,
            /// <summary>
            /// The only state that offers the START button; it has its own navigation ring and is
            /// not part of statesHVON.
            /// </summary>
            MEASUREMENT_METHOD_READY_FOR_START,
            MEASUREMENT_START_BY_USER,
            MEASUREMENT_START_AUTOMATIC,
            MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING,

            // prepare for charging up
            MEASUREMENT_ARMPOS_SERPAR_PRE,
            MEASUREMENT_ARMPOS_SERPAR,
            MEASUREMENT_ARMPOS_SERPAR_POS,
            MEASUREMENT_HVPS_MODE_PRE,
            MEASUREMENT_HVPS_LR,
            MEASUREMENT_HVPS_FR,
            MEASUREMENT_HVPS_MODE_POS,

            //Charging Up
            MEASUREMENT_CHARCHING_UP_PRE,
            MEASUREMENT_CHARCHING_UP,

            // shootreleased
            MEASUREMENT_REFERENCEVALUE_REACHED,
            MEASUREMENT_TOLERANCEBAND_REACHED,          // NOT-USED with SmartThump5 (_TOLERANCEBAND_ is already included with _REFERENCEVALUE_REACHED_)
            /// <summary>
            /// Entered from MEASUREMENT_REFERENCEVALUE_REACHED when more than 1000 ms remain before
            /// the next thump allowed by the surge rate; it returns there once less than 1000 ms
            /// remain.
            /// </summary>
            MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME,
            MEASUREMENT_SHOOT_RELEASED_PRE,
            MEASUREMENT_SHOOT_RELEASED,
            MEASUREMENT_RUNNING,        // this state is used when not next steps are needed

            // errors
            MEASUREMENT_BREAKDOWN,
            MEASUREMENT_LOW_BATTERY,
            MEASUREMENT_TIMEOUT,
            MEASUREMENT_TIMEOUT_USER,
            MEASUREMENT_NOBREAKDOWN,
            /// <summary>
            /// Reached through measuermentAborted after a user cancel, HV dropping off, a
            /// safety-circuit signal or a charge-abort event; its final text depends on
            /// measurmentAbortedBy.
            /// </summary>
            MEASUREMENT_ABORTED,
            MEASUREMENT_HVPS_OVERTEMP,
            MEASUREMENT_HVPS_FAILURE,

            // business states
            MEASUREMENT_IDLE,
            MEASUREMENT_FINISH,

            // user input
            USER_ADJUST_VALUE,
            USER_ADJUST_SURGE_RATE,
            USER_CANCEL_MEASUREMENT,

            PINPOINTING_TEST_FINISH
        };

        /// <summary>
        /// Carries the button that ended the screen and the state at that moment to whoever handles
        /// leaveScreenEvent; ADJUST and SURGERATE exits also attach a ScreenKeyValueMap through
        /// StatePersistenz.
        /// </summary>
        public class PinpointingTestScreenEventArgs : ScreenEventArgs
        {
            private Button chosenItem;
            private State lastState;

            public PinpointingTestScreenEventArgs()
                : base()
            {
            }

            public PinpointingTestScreenEventArgs(Button field, State lastState)
                : base()
            {
                this.chosenItem = field;
                this.lastState = lastState;
            }

            public Button ChosenItem
            {
                get { return chosenItem;}
                set { chosenItem = value;}
            }

            public State LastState
            {
                get { return lastState; }
                set { lastState = value; }
            }

        }
        // this variable can be setted by derived screen classes
        protected bool DisableHVTests { get; set; }

        private SelectableImageLabel startLabel;
        private SelectableImageLabel cancelLabel;
        private SelectableImageLabel okLabel;

        private SelectableImageLabel smallCancelLabel;
        private SelectableImageLabel smallAdjustedLabel;
        private SelectableImageLabel smallSurgeRateLabel;

        /// <summary>
        /// Current step of the state machine; written by changeState and, in the detection
        /// handlers, directly.
        /// </summary>
        protected State state = State.NONE;

        /// <summary>
        /// Target voltage in kV from the SELECTEDVOLTAGE argument. It sets the meter scale, the
        /// serial/parallel and HVPS range choice, the set voltage sent to the board and the display
        /// snapping in updateMeasurementValue.
        /// </summary>
        private double referenceVoltage = 0;

        /// <summary>
        /// Used as seconds between shots: a shot is released only after surgeRate * 1000 ms since
        /// lastShootReleased, so 6 allows at most one shot every 6000 ms.
        /// </summary>
        private int surgeRate = 0;

        private VoltageMeter vm;
        /// <summary>
        /// Set by changeState, focus and every CAN signal, so that the next update() runs process()
        /// even in states that are not polled on every call.
        /// </summary>
        private bool stateChanged = false;

        /// <summary>
        /// DateTime ticks of the last changeState call; the 2000 ms and 7000 ms step timeouts and
        /// the safety-circuit message delay are measured from it.
        /// </summary>
        private long lastStageChange;
        /// <summary>
        /// DateTime ticks set when charging starts and when a shot is released; drives the
        /// surge-rate pacing and the 5000 ms hold of the no-breakdown message.
        /// </summary>
        private long lastShootReleased;
        /// <summary>
        /// True after a shot without breakdown; while it is set, the next charge keeps voltage and
        /// current hidden so the no-breakdown text on the same row stays readable.
        /// </summary>
        private bool lastShootNoBreakdown = false;
        /// <summary>
        /// Checked in MEASUREMENT_CHARCHING_UP: while true the tlVMInformation message is kept
        /// visible, and once CHARGE_TIMEOUT_MESSAGE_DURATION_MS has passed, charging is treated as
        /// complete. Cleared whenever the reference value or the tolerance range is reached.
        /// </summary>
        private bool lastChargeNoShot = false;
        private long msLongChargeMessageTimeBeforeShot;
        /// <summary>
        /// HV state seen at the end of the previous process() pass; INIT_HVENABLED compares against
        /// it so the URef monitor is started only on the pass where the state first becomes
        /// ST_HVON_DISCHARGED.
        /// </summary>
        private Const.HVState lastProcessedHVState;
        /// <summary>
        /// Set to the old state by changeState and overwritten with the current state at the end of
        /// each process() pass.
        /// </summary>
        private State lastProcessedState;

        protected TextLabel tlActualVoltage;
        protected TextLabel tlCurrent;
        private TextLabel tlInformation;
        private TextLabel tlInformationSecound;
        protected TextLabel tlVMInformation;
        /// <summary>
        /// Created with the instance so that invisibleGraphicElements and updateEnergyLabel always
        /// have a label; initializeScreen(sea) replaces it with a sized and positioned one.
        /// </summary>
        protected TextLabel tlEnergy = new TextLabel();

        /// <summary>
        /// One ring of buttons per phase, keyed by INIT_PINPOINTING_TEST,
        /// MEASUREMENT_METHOD_READY_FOR_START and MEASUREMENT_RUNNING. The key handlers choose the
        /// ring from the current state, and each ring's valueChanged handler updates the label
        /// selection and the description text.
        /// </summary>
        private Dictionary<State, RingBuffer<Button>> navigation;

        protected HardwareController hw;
        /// <summary>
        /// Measurement of the current run, created anew with the reference voltage by
        /// prepareForMeasurement or prepareForAutomaticMeasurement; both entry paths into charging
        /// create it before any charging state runs.
        /// </summary>
        private PinpointingMeasurement pm;

        /// <summary>
        /// Charge-monitor controller chosen by run mode: the FSM wraps it, the TimeoutObserver
        /// watches controller and FSM, and the ChargeAbortObserver listens to the controller as
        /// abort source. update() aborts the run whenever the abort observer reports an event.
        /// </summary>
        private AbstractChargeMonitorController chargeController = null;
        private ChargeMonitorFSM chargeFSM = null;
        protected IChargeMonitorEvent chargeFSMInterface = null;
        private TimeoutObserver chargeLimitObserver = null;

        private IChargingAborted chargeAbortSource = null;
        private ChargeAbortObserver chargeAbortObserver = null;

        /// <summary>
        /// Duty-cycle controller, FSM and timeout observer are built the same way. The FSM gets
        /// Start when a run begins, ThumpComplete before MEASUREMENT_IDLE and Cancel on abort; the
        /// observer's OnTimeExpired and OffTimeExpired decide when to pause and when to resume.
        /// </summary>
        private etray_core.Testing.DutyCycle.AbstractDutyCycleController dutyCycleController = null;
        private DutyCycle.DutyCycleFSM dutyCycleFSM = null;
        
        protected DutyCycle.IDutyCycleFSMEvent dutyCycleFSMInterface = null;
        protected etray_core.Testing.DutyCycle.DutyCycleTimeoutObserver dutyCycleTimeoutObserver = null;

        /// <summary>
        /// Checks the HVPS reference once HV reaches ST_HVON_DISCHARGED during initialisation; its
        /// result chooses between SAFETY_CIRCUIT_OK, overtemperature and HVPS failure.
        /// </summary>
        private Util.HVPS.AbstractURefMonitor _urefMon = null;

        /// <summary>
        /// SC_RESERVE4 marks that no reason was set on this screen: the MEASUREMENT_ABORTED text
        /// then uses the hardware's own abort reason. A user cancel sets SC_NONE, and
        /// safety-circuit signals or arguments set the reason they report.
        /// </summary>
        private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;

        /// <summary>
        /// States in which HV is expected to be on: an ST_HVOFF state or a safety-circuit reason
        /// other than SC_NONE in any of them aborts the run, and the keys drive the
        /// MEASUREMENT_RUNNING ring. CHOOSE_MEASUREMENT_METHOD and
        /// MEASUREMENT_METHOD_READY_FOR_START are not listed, so processCanMessage does not abort
        /// in those states.
        /// </summary>
        public int[] statesHVON = new int[] { (int)State.MEASUREMENT_START_BY_USER,
                                                     (int)State.MEASUREMENT_START_AUTOMATIC,
                                                     (int)State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING,
                                                     (int)State.MEASUREMENT_ARMPOS_SERPAR_PRE,
                                                     (int)State.MEASUREMENT_ARMPOS_SERPAR,
                                                     (int)State.MEASUREMENT_ARMPOS_SERPAR_POS,
                                                     (int)State.MEASUREMENT_CHARCHING_UP_PRE,
                                                     (int)State.MEASUREMENT_CHARCHING_UP,
                                                     (int)State.MEASUREMENT_REFERENCEVALUE_REACHED,
                                                     (int)State.MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME,
                                                     (int)State.MEASUREMENT_SHOOT_RELEASED_PRE,
                                                     (int)State.MEASUREMENT_SHOOT_RELEASED,
                                                     (int)State.MEASUREMENT_RUNNING,
                                                     (int)State.MEASUREMENT_NOBREAKDOWN,
                                                     (int)State.MEASUREMENT_HVPS_MODE_PRE,
                                                     (int)State.MEASUREMENT_HVPS_LR,
                                                     (int)State.MEASUREMENT_HVPS_FR,
                                                     (int)State.MEASUREMENT_HVPS_MODE_POS,
                                                     (int)State.MEASUREMENT_IDLE
                                                    };
        public PinpointingTestScreen(Size size, EtrayScreen etrayScreen)
            :
            base(ScreenKey.PinpointingTestScreen, size, etrayScreen)
        {
        }


        /// <summary>
        /// Drops the hardware reference and removes and disposes the voltage meter; disposeAll is
        /// not read.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            this.hw = null;

            if (this.vm != null)
            {
                etrayScreen.Controls.Remove(this.vm);
                vm.Dispose();
                vm = null;
            }
        }

        /// <summary>
        /// Forces the next update() to run process(), so the current state is processed again when
        /// the screen regains focus.
        /// </summary>
        public override void focus()
        {
            this.stateChanged = true;
        }

        /// <summary>
        /// True in the automatic start, charging, reference-reached, shot and no-breakdown states;
        /// MEASUREMENT_START_BY_USER is not among them.
        /// </summary>
        private bool isMeasurementRunning()
        {
            return (state == State.MEASUREMENT_START_AUTOMATIC ||
                     state == State.MEASUREMENT_CHARCHING_UP_PRE ||                     
                     state == State.MEASUREMENT_CHARCHING_UP ||
                     state == State.MEASUREMENT_REFERENCEVALUE_REACHED ||
                     state == State.MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME ||
                     state == State.MEASUREMENT_SHOOT_RELEASED_PRE ||
                     state == State.MEASUREMENT_SHOOT_RELEASED ||
                     state == State.MEASUREMENT_NOBREAKDOWN);
        }

        /// <summary>
        /// Builds the buttons, the three navigation rings, the charge-monitor and duty-cycle
        /// machinery, the URef monitor and the no-breakdown strategy. initializeScreen(sea) and
        /// process() use all of them, so this overload has to run first. Every button starts
        /// hidden; process() shows them phase by phase.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOff();

            DisableHVTests = false;

            CaptionLabel.Text = getMessage("Pinpointing.Caption");

            this.cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            this.startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);

            this.okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);

            this.smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            this.smallSurgeRateLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_EXPERT);
            this.smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);

            this.navigation = new Dictionary<State, RingBuffer<Button>>();
            // Initialisation ring: CANCEL and ADJUST, with SURGERATE in front when showSurgeRate()
            // is true, and the cursor starts on CANCEL. The handler reads the ring back through
            // the dictionary; that works because Current is set before the handler is attached, so
            // it only fires after the Add below.
            RingBuffer<Button> navigationInitPinpointing = new RingBuffer<Button>(new Button[] {Button.CANCEL, Button.ADJUST});

            if (this.showSurgeRate())
            {
                navigationInitPinpointing = new RingBuffer<Button>(new Button[] { Button.SURGERATE, Button.CANCEL, Button.ADJUST });
            }

            navigationInitPinpointing.Current = Button.CANCEL;
            navigationInitPinpointing.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.cancelLabel.Selected = navigation[State.INIT_PINPOINTING_TEST].Current == Button.CANCEL;
                this.smallAdjustedLabel.Selected = navigation[State.INIT_PINPOINTING_TEST].Current == Button.ADJUST;
                this.smallSurgeRateLabel.Selected = navigation[State.INIT_PINPOINTING_TEST].Current == Button.SURGERATE;

                switch (navigation[State.INIT_PINPOINTING_TEST].Current)
                {
                    case Button.CANCEL:
                        this.descriptionLabel.Text = getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        this.descriptionLabel.Text = getMessage("charging.adjust.description");
                        break;
                    case Button.SURGERATE:
                        // The surge-rate description is a literal string, not a getMessage key.
                        this.descriptionLabel.Text = "Surge rate";
                        break;
                    default:
                        this.descriptionLabel.Text = "";
                        break;
                }
            };
            this.navigation.Add(State.INIT_PINPOINTING_TEST, navigationInitPinpointing);

            // The same run mode chooses both controller factories; the no-breakdown strategy below
            // reads the run mode again through Screen.getSettings().
            Settings.RunMode runMode = SettingsSingleton.getInstance().DefaultRunMode;
            chargeController = ChargeMonitorControllerFactory.createChargeMonitorController(runMode);
            chargeFSM = new ChargeMonitorFSM(chargeController);
            chargeFSMInterface = chargeFSM;
            chargeLimitObserver = new TimeoutObserver(chargeController, chargeFSM);
            chargeAbortSource = chargeController;
            chargeAbortObserver = new ChargeAbortObserver(chargeAbortSource);

            dutyCycleController = etray_core.Testing.DutyCycle.DutyCycleControllerFactory.createDutyCycleController(runMode);
            dutyCycleFSM = new DutyCycle.DutyCycleFSM(dutyCycleController);
            dutyCycleFSMInterface = dutyCycleFSM;
            dutyCycleTimeoutObserver = new etray_core.Testing.DutyCycle.DutyCycleTimeoutObserver(dutyCycleController, dutyCycleFSMInterface);

            Settings.UnitConfig unitSettings = SettingsSingleton.getInstance().UnitSettings;
            _urefMon = etray_core.Util.HVPS.URefMonitorFactory.createURefMonitor(unitSettings.UnitType, unitSettings.Voltage, unitSettings.ThVoltage);

            // In production a shot without breakdown moves to MEASUREMENT_NOBREAKDOWN and shows a
            // message; in every other run mode it only sends NoBreakdown to the charge FSM and
            // leaves the state unchanged.
            if (Screen.getSettings().DefaultRunMode == Settings.RunMode.Production)
            {
                _noBreakdownHandlerStrategy = productionModeNoBreakdownHandler;
            }
            else
            {
                _noBreakdownHandlerStrategy = developmentModeNoBreakdownHandler;
            }

            // Ring for the manual-start phase: START is the default and sits between CANCEL and
            // ADJUST, so one up or down press reaches either neighbour, with or without SURGERATE
            // in front.
            RingBuffer<Button> navigationInitSurround = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.START, Button.ADJUST });

            if (this.showSurgeRate())
            {
                navigationInitSurround = new RingBuffer<Button>(new Button[] { Button.SURGERATE, Button.CANCEL, Button.START, Button.ADJUST });
            }

            navigationInitSurround.Current = Button.START;
            navigationInitSurround.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.smallCancelLabel.Selected = navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current == Button.CANCEL;
                this.smallAdjustedLabel.Selected = navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current == Button.ADJUST;
                this.smallSurgeRateLabel.Selected = navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current == Button.SURGERATE;
                this.startLabel.Selected = navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current == Button.START;

                switch (navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current)
                {
                    case Button.CANCEL:
                        this.descriptionLabel.Text = getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        this.descriptionLabel.Text = getMessage("charging.adjust.description");
                        break;
                    case Button.SURGERATE:
                        this.descriptionLabel.Text = "Surge rate";
                        break;
                    case Button.START:
                        this.descriptionLabel.Text = getMessage("charging.start.description");
                        break;
                    default:
                        this.descriptionLabel.Text = "";
                        break;
                }
            };
            this.navigation.Add(State.MEASUREMENT_METHOD_READY_FOR_START, navigationInitSurround);

            // Ring for charging and shooting, with the same buttons as the initialisation ring.
            // Its cursor is reset to CANCEL at each charge start unless a no-breakdown shot just
            // happened, and noBreakdownDetected moves it to ADJUST below the maximum thump
            // voltage.
            RingBuffer<Button> navigationMeasurmentRunning = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.ADJUST });

            if (this.showSurgeRate())
            {
                navigationMeasurmentRunning = new RingBuffer<Button>(new Button[] { Button.SURGERATE, Button.CANCEL, Button.ADJUST });
            }

            navigationMeasurmentRunning.Current = Button.CANCEL;
            navigationMeasurmentRunning.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.cancelLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.CANCEL;
                this.smallAdjustedLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.ADJUST;
                this.smallSurgeRateLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.SURGERATE;

                switch (navigation[State.MEASUREMENT_RUNNING].Current)
                {
                    case Button.CANCEL:
                        this.descriptionLabel.Text = getMessage("charging.cancel.description");
                        break;
                    case Button.ADJUST:
                        this.descriptionLabel.Text = getMessage("charging.adjust.description");
                        break;
                    case Button.SURGERATE:
                        this.descriptionLabel.Text = "Surge rate";
                        break;
                    default:
                        this.descriptionLabel.Text = "";
                        break;
                }
            };
            this.navigation.Add(State.MEASUREMENT_RUNNING, navigationMeasurmentRunning);

            this.smallCancelLabel.Visible = false;
            // Layout: the large start, cancel and OK labels share one centred position 50 scaled
            // pixels above the bottom edge, with the small cancel label 10 scaled pixels left of
            // it and the small adjust label 10 right of it. At scale 1, width 320, a 100-wide
            // start label and 40-wide small labels, small cancel sits at x 60 and small adjust at
            // x 220.
            this.smallCancelLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2 - Util.scaledWidth(10) - this.smallCancelLabel.Size.Width, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallCancelLabel.Size.Height);

            this.smallAdjustedLabel.Visible = false;
            this.smallAdjustedLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 + this.startLabel.Size.Width / 2 + Util.scaledWidth(10), Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallAdjustedLabel.Size.Height);

            this.smallSurgeRateLabel.Visible = false;

            // The small surge-rate label takes the same position as the small cancel label;
            // prepareForMeasurement shows small cancel, and the start states hide it before
            // showing the surge-rate label.
            this.smallSurgeRateLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2 - Util.scaledWidth(10) - this.smallSurgeRateLabel.Size.Width, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallSurgeRateLabel.Size.Height);
            
            this.startLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.startLabel.Size.Height);
            this.startLabel.Visible = false;

            this.cancelLabel.Location = this.startLabel.Location;
            this.cancelLabel.Visible = false;

            this.okLabel.Location = this.startLabel.Location;
            this.okLabel.Visible = false;

            this.etrayScreen.Controls.Add(this.startLabel);
            this.etrayScreen.Controls.Add(this.cancelLabel);
            this.etrayScreen.Controls.Add(this.okLabel);
            this.etrayScreen.Controls.Add(this.smallAdjustedLabel);

            // The surge-rate label is added to the screen only when showSurgeRate() is true,
            // matching the rings that contain SURGERATE.
            if (this.showSurgeRate())
            {
                this.etrayScreen.Controls.Add(this.smallSurgeRateLabel);
            }
            this.etrayScreen.Controls.Add(this.smallCancelLabel);
        }

        /// <summary>
        /// Depends only on the unit type, so the three ring builds and the label registration all
        /// get the same answer.
        /// </summary>
        private bool showSurgeRate()
        {
            return etray_core.Util.UnitDecoder.isSmartThump5();
        }

        /// <summary>
        /// False while charging, waiting at the reference value, releasing a shot, or in the
        /// breakdown, no-breakdown and tolerance-band states. MEASUREMENT_TOLERANCEBAND_REACHED and
        /// MEASUREMENT_BREAKDOWN are included here but not in isMeasurementRunning; every other
        /// state allows switching off.
        /// </summary>
        public override bool possibleSwitchOff()
        {
            return (state != State.MEASUREMENT_START_AUTOMATIC &&
                    state != State.MEASUREMENT_CHARCHING_UP_PRE &&
                    state != State.MEASUREMENT_CHARCHING_UP &&
                    state != State.MEASUREMENT_REFERENCEVALUE_REACHED &&
                    state != State.MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME &&
                    state != State.MEASUREMENT_TOLERANCEBAND_REACHED &&
                    state != State.MEASUREMENT_SHOOT_RELEASED_PRE &&
                    state != State.MEASUREMENT_SHOOT_RELEASED &&
                    state != State.MEASUREMENT_BREAKDOWN &&
                    state != State.MEASUREMENT_NOBREAKDOWN);
        }

        /// <summary>
        /// Reads the reference voltage and surge rate, builds the meter and text labels, sends
        /// StartTest to the charge FSM, then chooses the entry state. A passed timeout flag ends in
        /// MEASUREMENT_TIMEOUT_USER, a passed safety-circuit reason in MEASUREMENT_ABORTED, HV
        /// already on resumes an automatic run, and anything else starts the INIT_ sequence.
        /// SELECTEDVOLTAGE must be present, because it is unboxed as double.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            ScreenKeyValueMap args = (ScreenKeyValueMap)sea;

            this.DisableHVTests = false;

            this.referenceVoltage = (double)args.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);

            // A surge rate passed back from the surge-rate screen wins; without one, the unit's
            // DefaultSurgeRate is used.
            this.surgeRate = (args.Value(PinpointingSurgeRateScreen.SURGERATE) != null) ?
                (int)args.Value(PinpointingSurgeRateScreen.SURGERATE) :
                this.surgeRate = SettingsSingleton.getInstance().UnitSettings.DefaultSurgeRate;

            vm = new VoltageMeter();
            // The meter's scale maximum comes from the reference voltage, and it starts at 0
            // through the forced setter, the same one updateMeasurementValueForce uses.
            vm.MaxKv = this.referenceVoltage;
            vm.VoltageValueForce = 0;

            vm.Size = new Size(Screen.getSettings().DisplaySize.Width, 160);
            vm.Location = new Point(0, 100);
            vm.Visible = false;

            tlInformation = new TextLabel();
            tlInformation.Font = Screen.getSettings().getDefaultFont;
            tlInformation.Size = new Size(Screen.getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
            tlInformation.Location = new Point(0, Util.scaledHeight(180));
            tlInformation.Visible = false;

            tlInformationSecound = new TextLabel();
            tlInformationSecound.Font = Screen.getSettings().getSmallFont;
            tlInformationSecound.Size = new Size(Screen.getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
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

            // Label sizes are measured from sample strings, a two-digit kV value and a two-digit
            // mA value, so the text can change without the label resizing.
            tlActualVoltage.Size = tlActualVoltage.GetPreferedSize(string.Format("{0:00.0}{1}", 10, getMessage("Format.kV")));
            tlActualVoltage.Alignment = StringAlignment.Center;

            // Voltage is centred at scaled height 260, current sits at x 60 and energy is
            // right-aligned 60 from the right edge, all on the same row as tlVMInformation. That
            // is why showVMInformation hides voltage and current before showing its text.
            tlActualVoltage.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));
            tlActualVoltage.Visible = false;
            tlActualVoltage.Text = string.Format("{0:0.0}{1}", 0, getMessage("Format.kV"));

            tlCurrent = new TextLabel();
            tlCurrent.Font = Screen.getSettings().getSmallFont;
            tlCurrent.Size = tlCurrent.GetPreferedSize(string.Format("{0:00.00}{1}", 10, getMessage("Format.mA")));
            tlCurrent.Alignment = StringAlignment.Near;
            tlCurrent.Text = string.Format("{0:0.00}{1}", 0, getMessage("Format.mA")); 
            tlCurrent.Visible = false;
            tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

            tlEnergy = new TextLabel();
            tlEnergy.Font = Screen.getSettings().getSmallFont;
            // The energy label is measured through tlActualVoltage with eight '#' characters, so
            // its width follows that label's font, not its own small font.
            tlEnergy.Size = tlActualVoltage.GetPreferedSize("########");
            tlEnergy.Alignment = StringAlignment.Far;
            tlEnergy.Visible = false;
            tlEnergy.Location = new Point(Screen.getSettings().DisplaySize.Width - tlEnergy.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

            this.etrayScreen.Controls.Add(vm);
            this.etrayScreen.Controls.Add(tlCurrent);
            this.etrayScreen.Controls.Add(tlEnergy);
            this.etrayScreen.Controls.Add(tlActualVoltage);
            this.etrayScreen.Controls.Add(tlInformation);
            this.etrayScreen.Controls.Add(tlInformationSecound);
            this.etrayScreen.Controls.Add(tlVMInformation);

            // BringToFront raises the message and voltage labels above the other controls on the
            // shared row; both stay hidden until process() shows them.
            tlVMInformation.BringToFront();
            tlVMInformation.Visible = false;

            tlActualVoltage.BringToFront();
            tlActualVoltage.Visible = false;


            // The URef monitor is created again here with the same unit settings as in the
            // parameterless overload, so each screen entry starts with a new monitor.
            Settings.UnitConfig unitSettings = SettingsSingleton.getInstance().UnitSettings;
            _urefMon = etray_core.Util.HVPS.URefMonitorFactory.createURefMonitor(unitSettings.UnitType, unitSettings.Voltage, unitSettings.ThVoltage);

            // StartTest is sent before the entry state is chosen, so the charge FSM sees it on the
            // timeout and abort paths too.
            this.chargeFSMInterface.Event(ChargingEvent.StartTest);

            // hw is looked up only when null, so a reference set earlier is reused; Dispose sets
            // it back to null.
            if (this.hw == null)
                this.hw = HardwareControllerSingleton.getInstance();

            // Clears the hardware's stored abort reason before the entry decision;
            // MEASUREMENT_ABORTED falls back to that reason while measurmentAbortedBy is still
            // SC_RESERVE4.
            this.hw.resetMeasurementAborted();
            // The timeout flag is read only when its key exists; a SAFETY_CIRCUIT value is cast to
            // Const.Security and becomes the reason shown at the end.
            if (args.ContainsKey(SelectVoltageScreenWithHVSupport.TIMEOUT) && (bool)args.Value(SelectVoltageScreenWithHVSupport.TIMEOUT))
            {
                measuermentUserTimeout();
            }
            else if (args.ContainsKey(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT))
            {
                this.measurmentAbortedBy = (Const.Security)args.Value(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT);
                measuermentAborted();
            }
            else if (this.hw.State != null && this.hw.State.HVState == Const.HVState.ST_HVON)
            {
                // HV is already on, so the setup steps are skipped: pm is created, the cancel
                // button is shown and the meter jumps straight to the board's current reading.
                prepareForAutomaticMeasurement();

                this.updateMeasurementValueForce();

                double measuredVoltage = this.hw.HVInfo != null ? this.hw.HVInfo.kV : 0;

                // A restart that discharges first is needed when the measured voltage is above the
                // new reference, or when a unit with a serial/parallel switch lacks a bit of the
                // position CapSwitch requires. Example: reference 8 kV and measured 10 kV
                // discharges regardless of the switch; measured 5 kV with the required bit set in
                // hw.Flags goes straight to MEASUREMENT_START_AUTOMATIC.
                if (measuredVoltage > this.referenceVoltage || getSettings().UnitSettings.HasSwitchSerialParallel)
                {
                    int switchReq = etray_core.Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);

                    // switchReq != (Flags & switchReq) is true when any required bit is missing;
                    // extra bits in Flags do not matter.
                    if (measuredVoltage > this.referenceVoltage || switchReq != (this.hw.Flags & switchReq))
                    {
                        showVMInformation(getMessage("Pinpointing.Message.Discharging"));

                        // After this message, process() waits in
                        // MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING until the board reports
                        // ST_HVON_DISCHARGED, then runs the serial/parallel and HVPS range steps
                        // again.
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
        /// Reports BatteryLow only when the battery voltage is below MinBattLevelForHV and the unit
        /// is one of the three types checked; every other unit reports OK whatever its battery
        /// level.
        /// </summary>
        public override void updateHVCapabilities()
        {
            SettingsSingleton settings = SettingsSingleton.getInstance();

            // Battery to low for pinpointing test?
            if (this.hw.LVInfo.BattVoltage < settings.UnitSettings.MinBattLevelForHV &&
                (etray_core.Util.UnitDecoder.isSmartThump16() ||
                 etray_core.Util.UnitDecoder.isSmartThump25() ||
                 etray_core.Util.UnitDecoder.isSmartThump16_20V2()))
                _sm.EventOccurred(HVCapabilityEvent.BatteryLow);
            else
                _sm.EventOccurred(HVCapabilityEvent.OK);
        }

        /// <summary>
        /// DisableHVTests is set first so that the MEASUREMENT_ABORTED handling in process(), which
        /// measuermentAborted runs at once, hides the secondary reason text. The battery message
        /// then replaces the abort text in tlInformation.
        /// </summary>
        protected override void handleDisableHVTestsLowBattery()
        {
            this.DisableHVTests = true;

            measuermentAborted();
            showInformation(etray_core.Screen.getMessage("Battery.TooLowForHVPS"));
        }

        /// <summary>
        /// Called for each received signal; every signal marks the state as changed so the next
        /// update() runs process(). The checks below are independent and one signal can trigger
        /// several, in this order: HV-off abort, overtemperature, sample recording, shot
        /// confirmation, discharge display, safety-circuit abort.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            this.stateChanged = true;

            if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT || signal.SignalTyp == Const.Signal.SI_STATE)
            {
                Const.HVState hvState = ((IOBoard.State)signal).HVState;

                // HV falling to ST_HVOFF in any statesHVON state aborts at once, without waiting
                // for process().
                if (Util.contains(statesHVON, (int)state) && hvState == Const.HVState.ST_HVOFF)
                    this.measuermentAborted();
            }


            // The overtemperature flag is read from the hardware singleton's Flags, not from the
            // signal, on every state signal and in any screen state.
            if (signal.SignalTyp == Const.Signal.SI_STATE && (HardwareControllerSingleton.getInstance().Flags & (int)Const.Flag.OVERTEMP) == (int)Const.Flag.OVERTEMP)
            {
                this.overtempDetected();
            }
            
            // HV samples go into pm only while charging or around a shot; pm's latest sample then
            // feeds the display through updateMeasurementValue().
            if (this.state == State.MEASUREMENT_CHARCHING_UP || this.state == State.MEASUREMENT_SHOOT_RELEASED_PRE ||
                this.state == State.MEASUREMENT_SHOOT_RELEASED)
            {
                if (signal.SignalTyp == Const.Signal.SI_HVINFO)
                {
                    this.pm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, this.hw.LVInfo));
                    updateMeasurementValue();
                }
            }

            // The board echoing AC_ReleaseShoot confirms the shot requested in
            // MEASUREMENT_REFERENCEVALUE_REACHED. The 7000 ms shot timeout starts only here,
            // because changeState resets lastStageChange.
            if (this.state == State.MEASUREMENT_SHOOT_RELEASED_PRE && signal.SignalTyp == Const.Signal.SI_STATE &&
                ((IOBoard.State)signal).Action == Const.Action.AC_ReleaseShoot)
            {
                this.changeState(State.MEASUREMENT_SHOOT_RELEASED);
            }

            // While discharging before a restart, the raw signal values are shown directly, since
            // pm records no samples in this state.
            if (this.state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING && signal.SignalTyp == Const.Signal.SI_HVINFO)
            {
                IOBoard.HVInfo hvInfo = (IOBoard.HVInfo)signal;

                this.updateMeasurementValue(hvInfo.kV, hvInfo.mA, false);
            }

            // Any safety-circuit reason other than SC_NONE in an HV-on state aborts, and the
            // reason is kept for the final message.
            if (Util.contains(statesHVON, (int)state) && signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
            {
                if (((IOBoard.SafetyCircit)signal).Safety != Const.Security.SC_NONE)
                {
                    this.measurmentAbortedBy = ((IOBoard.SafetyCircit)signal).Safety;
                    this.measuermentAborted();
                }
            }
        }

        /// <summary>
        /// Down steps the ring backwards, up forwards. Every state up to SAFETY_CIRCUIT_OK uses the
        /// initialisation ring, MEASUREMENT_METHOD_READY_FOR_START has its own ring, and any
        /// statesHVON state uses the running ring. In other states, such as the error and finish
        /// states, the key does nothing.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (state <= State.SAFETY_CIRCUIT_OK)
            {
                this.navigation[State.INIT_PINPOINTING_TEST].prev();
                return;
            }
            else if (state == State.MEASUREMENT_METHOD_READY_FOR_START)
            {
                this.navigation[State.MEASUREMENT_METHOD_READY_FOR_START].prev();
                return;
            }
            else if (Util.contains(statesHVON, (int)state))
            {
                this.navigation[State.MEASUREMENT_RUNNING].prev();
                return;
            }
        }

        /// <summary>
        /// Mirror of downPressEvent: calls next() on the same choice of ring.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (state <= State.SAFETY_CIRCUIT_OK)
            {
                this.navigation[State.INIT_PINPOINTING_TEST].next();
                return;
            }
            else if (state == State.MEASUREMENT_METHOD_READY_FOR_START)
            {
                this.navigation[State.MEASUREMENT_METHOD_READY_FOR_START].next();
                return;
            }
            else if (Util.contains(statesHVON, (int)state))
            {
                this.navigation[State.MEASUREMENT_RUNNING].next();
                return;
            }
        }

        /// <summary>
        /// Acts on the current button of the phase's ring. ADJUST and SURGERATE only change state,
        /// and the next process() pass leaves the screen with the value to edit. CANCEL aborts with
        /// SC_NONE as the reason, and OK in PINPOINTING_TEST_FINISH leaves the screen.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (state <= State.SAFETY_CIRCUIT_OK)
            {
                switch (this.navigation[State.INIT_PINPOINTING_TEST].Current)
                {
                    // Before the measurement runs, HV is switched off outright; in the running
                    // phase ADJUST sends reference voltage 0 instead, and SURGERATE leaves HV
                    // untouched.
                    case Button.ADJUST:
                        this.hw.HVOff();
                        this.changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.SURGERATE:
                        this.hw.HVOff();
                        this.changeState(State.USER_ADJUST_SURGE_RATE);
                        break;
                    case Button.CANCEL:
                        // USER_CANCEL_MEASUREMENT is replaced at once by MEASUREMENT_ABORTED
                        // inside measuermentAborted. SC_NONE as the reason means the HV-open
                        // message for SC_NONE is shown instead of the hardware's stored reason.
                        this.changeState(State.USER_CANCEL_MEASUREMENT);
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        this.measuermentAborted();
                        break;
                }
            }
            else if (state == State.MEASUREMENT_METHOD_READY_FOR_START)
            {
                switch (this.navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current)
                {
                    case Button.ADJUST:
                        this.hw.HVOff();
                        this.changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.SURGERATE:
                        this.hw.HVOff();
                        this.changeState(State.USER_ADJUST_SURGE_RATE);
                        break;
                    case Button.START:
                        this.changeState(State.MEASUREMENT_START_BY_USER);
                        break;
                    case Button.CANCEL:
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        this.measuermentAborted();
                        break;
                }
            }
            else if (Util.contains(statesHVON, (int)state))
            {
                switch (this.navigation[State.MEASUREMENT_RUNNING].Current)
                {
                    case Button.ADJUST:
                        this.hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));

                        this.changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.SURGERATE:
                        this.changeState(State.USER_ADJUST_SURGE_RATE);
                        break;
                    case Button.CANCEL:
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        this.measuermentAborted();
                        break;
                }
            }
            else if (state == State.PINPOINTING_TEST_FINISH)
            {
                // Always reports Button.OK, including when the cancel label was the one shown in
                // the finish state.
                this.leaveScreenEvent(new PinpointingTestScreenEventArgs(Button.OK, state));
            }
        }


        /// <summary>
        /// Parameterless handler type for the no-breakdown strategy; assigned once in
        /// initializeScreen() and called by defaultPinpointingEventHandler.
        /// </summary>
        protected delegate void VoidDelegateHandler();
        protected VoidDelegateHandler _noBreakdownHandlerStrategy;

        /// <summary>
        /// One step of the state machine, run from update(). Each branch checks the board state and
        /// either waits, to be retried on a later pass, or calls changeState, which sets
        /// stateChanged so the next update() goes on at once. The HV state is read once per pass,
        /// as ST_NONE while no board state exists. Any exception, including the one handleTimeout
        /// throws, is logged with the current state and rethrown.
        /// </summary>
        private void process()
        {
           try
            {
                Const.HVState hvState = (this.hw.State == null) ? Const.HVState.ST_NONE : this.hw.State.HVState;

                // Shows the cancel and small adjust buttons for the initialisation phase and
                // resets that ring's cursor to CANCEL.
                if (state == State.INIT_PINPOINTING_SCREEN)
                {
                    this.cancelLabel.Visible = true;
                    this.smallAdjustedLabel.Visible = true;
                    this.smallSurgeRateLabel.Visible = false;

                    navigation[State.INIT_PINPOINTING_TEST].Current = Button.CANCEL;

                    this.changeState(State.INIT_ARMPOS_DIRECT_PRE);
                }
                else if (state == State.INIT_ARMPOS_DIRECT_PRE)
                {
                    // Units without an arm-direct switch go straight to INIT_ARMPOS_DIRECT_POS.
                    // Otherwise the switch command is sent only when the board is ready for a
                    // command or waiting for nominal and ARM_DIRECT is not set; while the board is
                    // busy, its current action is shown as a switching message.
                    if (Screen.getSettings().UnitSettings.HasSwitchArmDirect)
                    {
                        if (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            // Arm direct?
                            if ((this.hw.Flags & (int)Const.Flag.ARM_DIRECT) != (int)Const.Flag.ARM_DIRECT)
                            {
                                if( this.hw.State.Action == Const.Action.AC_SwitchingToDirect )
                                    this.changeState(State.INIT_ARMPOS_DIRECT);
                                else
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
                                    this.changeState(State.INIT_ARMPOS_DIRECT);
                                }
                            }
                            else
                                this.changeState(State.INIT_ARMPOS_DIRECT_POS);
                        }
                        else
                            showInformation(Util.getSwitchingToMsg(this.hw.State.Action));
                    }
                    else
                        this.changeState(State.INIT_ARMPOS_DIRECT_POS);
                }
                else if (state == State.INIT_ARMPOS_DIRECT)
                {
                    // Waits until ARM_DIRECT is set and the board is idle again; no timeout
                    // applies here.
                    if ((this.hw.Flags & (int)Const.Flag.ARM_DIRECT) == (int)Const.Flag.ARM_DIRECT &&
                        (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.INIT_ARMPOS_DIRECT_POS);
                    }
                    else
                    {
                        if (this.hw.State.Action == Const.Action.AC_SwitchingToDirect)
                            showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToDirect));
                    }
                }
                else if (state == State.INIT_ARMPOS_DIRECT_POS)
                {
                    this.changeState(State.INIT_ARMPOS_SERPAR_PRE);
                }
                else if (state == State.INIT_ARMPOS_SERPAR_PRE)
                {
                    // CapSwitch maps the reference voltage to the required switch flag. Units with
                    // a serial/parallel switch, and the single-stage type checked here, send the
                    // matching PARALLEL or SERIAL command when the flag is missing and the board
                    // is ready. If the flag is already set, the step is skipped.
                    int reqSwitch = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);

                    if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel || etray_core.Util.UnitDecoder.isMThump5_SingleStage())
                    {
                        if (Util.HW.flagsNotSet(reqSwitch))
                        {
                            if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
                            {
                                if ((int)Const.Flag.PARALLEL == reqSwitch)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                                    showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToPar));
                                }
                                else if ((int)Const.Flag.SERIAL == reqSwitch)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                                    showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                                }
                                this.changeState(State.INIT_ARMPOS_SERPAR);
                            }
                            else
                                showInformation(Util.getSwitchingToMsg(this.hw.State.Action));
                        }
                        else
                            this.changeState(State.INIT_ARMPOS_SERPAR_POS);
                    }
                    else
                        this.changeState(State.INIT_ARMPOS_SERPAR_POS);
                }
                else if (state == State.INIT_ARMPOS_SERPAR)
                {
                    // Advances only when every bit of the required switch flag is set and the
                    // board is ready again.
                    int reqSwitch = etray_core.Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);

                    if (Util.HW.flagsAreSet(reqSwitch) && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                    {
                        this.changeState(State.INIT_ARMPOS_SERPAR_POS);
                    }

                }
                else if (state == State.INIT_ARMPOS_SERPAR_POS)
                {
                    // Dual-stage units choose the HVPS range from the reference voltage: low range
                    // when it counts as low and LOW_RANGE is not yet set, full range in the same
                    // way, and otherwise the range is already right. The HPD message carries true
                    // for low range and false for full range. While the board is busy, the step is
                    // retried on the next pass.
                    if (SettingsSingleton.getInstance().UnitSettings.DualStage)
                    {
                        if (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            if (etray_core.Util.HVPS.isConsideredLowRange(this.referenceVoltage) && Util.HW.flagsNotSet((int)Const.Flag.LOW_RANGE))
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                                this.changeState(State.INIT_HVPS_LR);
                            }
                            else if (etray_core.Util.HVPS.isConsideredFullRange(this.referenceVoltage) && Util.HW.flagsNotSet((int)Const.Flag.FULL_RANGE))
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                                this.changeState(State.INIT_HVPS_FR);
                            }
                            else
                                this.changeState(State.INIT_HVPS_MODE_POS);
                        }
                    }
                    else if (Util.UnitDecoder.isMThump5_SingleStage())
                    {
                        // The single-stage unit type takes the required range flag from
                        // Util.Rules.Thumping instead of the reference voltage. When the flag is
                        // missing and the board is busy, neither branch fires and the step waits.
                        int reqHvpsFlag = Util.Rules.Thumping.RequiredHVPSFlags;

                        if ((Util.HW.flagsNotSet(reqHvpsFlag)) && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                        {
                            // Set low range
                            if ((int)Const.Flag.LOW_RANGE == reqHvpsFlag)
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                                this.changeState(State.INIT_HVPS_LR);
                            }
                            else // Set full range
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                                this.changeState(State.INIT_HVPS_FR);
                            }
                        }
                        else if (!Util.HW.flagsNotSet(reqHvpsFlag))
                            this.changeState(State.INIT_HVPS_MODE_POS);
                    }
                    else
                    {
                        this.changeState(State.INIT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.INIT_HVPS_LR)
                {
                    // Both range-wait states need the requested flag set and the board ready
                    // before HV is enabled.
                    if ((int)Const.Flag.LOW_RANGE == (this.hw.Flags & (int)Const.Flag.LOW_RANGE) &&
                        (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.INIT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.INIT_HVPS_FR)
                {
                    if ((int)Const.Flag.FULL_RANGE == (this.hw.Flags & (int)Const.Flag.FULL_RANGE) &&
                        (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.INIT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.INIT_HVPS_MODE_POS)
                {
                    // EnableHV is requested once; INIT_HVENABLE_REQUESTED then has 2000 ms from
                    // this state change to see ST_HVENABLED or ST_HVREADY before handleTimeout
                    // throws.
                    this.hw.EnableHV();

                    this.changeState(State.INIT_HVENABLE_REQUESTED);
                }
                else if (state == State.INIT_HVENABLE_REQUESTED)
                {
                    switch (hvState)
                    {
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            this.changeState(State.INIT_HVENABLED);
                            break;

                        default:
                            if (Util.lastEventOlderThan(this.lastStageChange, 2000))
                            {
                                this.handleTimeout();
                            }
                            break;
                    }
                }
                else if (state == State.INIT_HVENABLED)
                {
                    // After enabling, ST_HVOFF aborts, HV enabled or ready means the safety
                    // circuit has not closed yet and its reason is shown, and ST_HVON_DISCHARGED
                    // runs the URef check. Any other HV state just waits.
                    switch (hvState)
                    {
                        case Const.HVState.ST_HVOFF:
                            this.measuermentAborted();
                            break;

                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            this.safetyCircitNotReached();
                            break;

                        case Const.HVState.ST_HVON_DISCHARGED:
                            // The monitor starts only on the pass where the HV state first changes
                            // to ST_HVON_DISCHARGED. Later passes keep polling processFSM until it
                            // reports URefComplete, with a fixed text shown meanwhile.
                            if (this.lastProcessedHVState != hvState)
                            {
                                this._urefMon.Start();
                            }

                            if (this._urefMon.processFSM() != Util.HVPS.URefMonitorState.URefComplete)
                            {
                                this.tlInformation.Text = "Initializing HVPS";
                                break;
                            }

                            this._urefMon.Stop();
                            // Valid leads to SAFETY_CIRCUIT_OK; Overtemp and Failure go to their
                            // error handlers, which switch HV off.
                            if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Valid)
                            {
                                this.changeState(State.SAFETY_CIRCUIT_OK);
                            }
                            else if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Overtemp)
                            {
                                this.overtempDetected();
                            }
                            else if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Failure)
                            {
                                this.hvpsFailureDetected();
                            }

                            break;
                    }
                }
                else if (state == State.SAFETY_CIRCUIT_OK)
                {
                    // pm is created and the buttons for the configured start mode are shown before
                    // the pinpointing message is sent; CHOOSE_MEASUREMENT_METHOD then waits for
                    // the board to confirm.
                    this.prepareForMeasurement();

                    this.hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());

                    this.changeState(State.CHOOSE_MEASUREMENT_METHOD);
                }
                else if (state == State.CHOOSE_MEASUREMENT_METHOD)
                {
                    // The board must report ST_HVON_DISCHARGED with AC_WaitingForNominal, and
                    // MeasurementStartAutomatic then decides between starting at once and waiting
                    // for START. The 2000 ms check below runs in the same pass, but a state change
                    // made just now has reset lastStageChange, so it fires only when the board
                    // never confirms.
                    if (hvState == Const.HVState.ST_HVON_DISCHARGED && this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        this.changeState((SettingsSingleton.getInstance().MeasurementStartAutomatic) ?
                                State.MEASUREMENT_START_AUTOMATIC :
                                State.MEASUREMENT_METHOD_READY_FOR_START);
                    }

                    if (Util.lastEventOlderThan(this.lastStageChange, 2000))
                    {
                        this.handleTimeout();
                    }

                    // Users ranked above QualityAssurance see the raw HVInfo text in the
                    // description label; the same check recurs in the charging and reference-value
                    // states.
                    if (this.hw.HVInfo != null && (int)Screen.getSettings().LoggedInUser > (int)etray_core.Settings.LoggedInUserType.QualityAssurance)
                    {
                        this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                    }

                }
                else if (state == State.MEASUREMENT_METHOD_READY_FOR_START)
                {
                    // While waiting for START, HV going off aborts here; this state is not in
                    // statesHVON, so processCanMessage does not react to it.
                    if (hvState == Const.HVState.ST_HVOFF)
                    {
                        this.measuermentAborted();
                    }
                }
                else if (state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING)
                {
                    // The restart path goes on only once the board reports ST_HVON_DISCHARGED.
                    if (this.hw.State.HVState == Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.changeState(State.MEASUREMENT_ARMPOS_SERPAR_PRE);
                    }
                }
                else if (state == State.MEASUREMENT_ARMPOS_SERPAR_PRE)
                {
                    // Same serial/parallel logic as the INIT_ steps, but gated only by
                    // HasSwitchSerialParallel and reported through showVMInformation, because the
                    // meter is already on screen.
                    if ((this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel)
                        {
                            int requiredSwitchPosition = etray_core.Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);

                            if (requiredSwitchPosition != (this.hw.Flags & requiredSwitchPosition))
                            {
                                if ((int)Const.Flag.PARALLEL == requiredSwitchPosition)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
                                    showVMInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToPar));
                                }
                                else if ((int)Const.Flag.SERIAL == requiredSwitchPosition)
                                {
                                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                                    showVMInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                                }

                                this.changeState(State.MEASUREMENT_ARMPOS_SERPAR);
                            }
                            else
                            {
                                this.changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
                            }
                        }
                        else
                            this.changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
                    }
                    else
                        showVMInformation(Util.getSwitchingToMsg(this.hw.State.Action));
                }
                else if (state == State.MEASUREMENT_ARMPOS_SERPAR)
                {
                    int requiredSwitchPosition = etray_core.Util.Pinpointing.RequiredSwitchPosition.CapSwitch(this.referenceVoltage);

                    if (requiredSwitchPosition == (this.hw.Flags & requiredSwitchPosition) &&
                        (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
                    }
                }
                else if (state == State.MEASUREMENT_ARMPOS_SERPAR_POS)
                {
                    // Only dual-stage units check the HVPS range again on the restart path.
                    if (SettingsSingleton.getInstance().UnitSettings.DualStage)
                        this.changeState(State.MEASUREMENT_HVPS_MODE_PRE);
                    else
                        this.changeState(State.MEASUREMENT_HVPS_MODE_POS);
                }
                else if (state == State.MEASUREMENT_HVPS_MODE_PRE)
                {
                    // Here the range follows the switch position already set: SERIAL selects full
                    // range, PARALLEL low range. With neither flag set, or the board busy, the
                    // step waits.
                    if (this.hw.State.Action == Const.Action.AC_ReadyForCommand || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        if ((this.hw.Flags & (int)Const.Flag.SERIAL) == (int)Const.Flag.SERIAL)
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));

                            this.changeState(State.MEASUREMENT_HVPS_FR);
                        }
                        else if ((this.hw.Flags & (int)Const.Flag.PARALLEL) == (int)Const.Flag.PARALLEL)
                        {
                            this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));

                            this.changeState(State.MEASUREMENT_HVPS_LR);
                        }
                    }
                }
                else if (state == State.MEASUREMENT_HVPS_FR)
                {
                    if ((this.hw.State.Action == Const.Action.AC_ReadyForCommand ||
                        this.hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (this.hw.Flags & (int)Const.Flag.FULL_RANGE) == (int)Const.Flag.FULL_RANGE)
                    {
                        this.changeState(State.MEASUREMENT_HVPS_MODE_POS);
                    }

                }
                else if (state == State.MEASUREMENT_HVPS_LR)
                {
                    if ((this.hw.State.Action == Const.Action.AC_ReadyForCommand ||
                        this.hw.State.Action == Const.Action.AC_WaitingForNominal) &&
                        (this.hw.Flags & (int)Const.Flag.LOW_RANGE) == (int)Const.Flag.LOW_RANGE)
                    {
                        this.changeState(State.MEASUREMENT_HVPS_MODE_POS);
                    }
                }
                else if (state == State.MEASUREMENT_HVPS_MODE_POS)
                {
                    // Replaces any switching message with voltage and current, then continues into
                    // the normal automatic start.
                    this.tlVMInformation.Visible = false;
                    this.tlActualVoltage.Visible = true;
                    this.tlCurrent.Visible = true;

                    this.changeState(State.MEASUREMENT_START_AUTOMATIC);
                }
                else if (state == State.MEASUREMENT_START_BY_USER || state == State.MEASUREMENT_START_AUTOMATIC)
                {
                    // Swaps the start-phase buttons for the running ones: start and small cancel
                    // are hidden, small adjust and, if enabled, surge rate are shown, and the
                    // large cancel label is selected. The duty cycle starts here, once per start,
                    // not on each recharge.
                    this.startLabel.Visible = false;
                    this.smallCancelLabel.Visible = false;

                    if (showSurgeRate())
                        this.smallSurgeRateLabel.Visible = true;

                    this.smallAdjustedLabel.Visible = true;

                    this.cancelLabel.Selected = true;
                    this.cancelLabel.Visible = true;

                    this.dutyCycleFSMInterface.Event(DutyCycle.DutyCycleFSMEvent.Start);

                    this.changeState(State.MEASUREMENT_CHARCHING_UP_PRE);
                }
                else if (state == State.MEASUREMENT_IDLE)
                {
                    // During the duty-cycle pause the caption reads IDLE; once the off-time has
                    // expired, charging resumes without a new duty-cycle Start event. The meter is
                    // refreshed from hw.HVInfo through the forced setter on each pass.
                    if (this.dutyCycleTimeoutObserver.OffTimeExpired)
                    {
                        this.tlVMInformation.Visible = false;
                        this.changeState(State.MEASUREMENT_CHARCHING_UP_PRE);
                        this.CaptionLabel.Text = Screen.getMessage("Pinpointing.Caption");
                    }
                    else
                    {
                        this.CaptionLabel.Text = "IDLE";
                    }
                    this.updateMeasurementValueForce();
                }
                else if (state == State.MEASUREMENT_CHARCHING_UP_PRE)
                {
                    // The reference voltage is converted to the byte that the reference-voltage
                    // message carries, and it is sent again on every entry, so each shot cycle
                    // repeats the target.
                    byte thumpVoltage = etray_core.Util.calculateHVSetVoltage(this.referenceVoltage);

                    this.hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(thumpVoltage));

                    this.chargeFSMInterface.Event(ChargingEvent.Charging);

                    // After a no-breakdown shot, the readings stay hidden and the ring cursor is
                    // not reset, so the no-breakdown message and its ADJUST default carry over
                    // into the next charge.
                    if (!this.lastShootNoBreakdown)
                    {
                        this.tlVMInformation.Visible = false;
                        this.tlCurrent.Visible = true;
                        this.tlActualVoltage.Visible = true;

                        this.navigation[State.MEASUREMENT_RUNNING].Current = Button.CANCEL;
                    }

                    TraceMonitor.Debug(string.Format("referenceVoltage for pinpointing: {0}", referenceVoltage));

                    // pm begins a new charging measurement. lastShootReleased is reset to now
                    // after the state change, so the surge-rate wait and the 5000 ms message hold
                    // both count from the start of this charge.
                    this.pm.startMeasurment();

                    this.changeState(State.MEASUREMENT_CHARCHING_UP);

                    this.lastShootReleased = DateTime.Now.Ticks;

                    this.updateMeasurementValue();
                }
                else if (state == State.MEASUREMENT_CHARCHING_UP)
                {
                    // After a no-breakdown shot, voltage and current stay hidden for 5000 ms from
                    // the charge start so the message on the same row stays readable; then the
                    // readings return and the flag is cleared.
                    if (this.lastShootNoBreakdown)
                    {
                        if (tlActualVoltage.Visible)
                            tlActualVoltage.Visible = false;

                        if (tlCurrent.Visible)
                            tlCurrent.Visible = false;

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
                        if (this.tlVMInformation.Visible && !this.lastChargeNoShot)
                            this.tlVMInformation.Visible = false;

                        if (!this.tlActualVoltage.Visible)
                            this.tlActualVoltage.Visible = true;

                        if (!this.tlCurrent.Visible)
                            this.tlCurrent.Visible = true;
                    }

                    // While charging, HV must stay ST_HVON or ST_HVON_DISCHARGED; any other state
                    // aborts.
                    if (hvState != Const.HVState.ST_HVON && hvState != Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.measuermentAborted();
                    }
                    else
                    {
                        if (this.hw.HVInfo != null && (int)Screen.getSettings().LoggedInUser > (int)Settings.LoggedInUserType.QualityAssurance)
                        {
                            this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                        }

                        this.updateMeasurementValue();

                        // pm.checkChargingUp classifies the samples that processCanMessage
                        // collected. Failure and overtemperature always stop the run; low battery,
                        // no value change and breakdown while charging are ignored for the one
                        // user type excluded below. Reaching the reference value or the tolerance
                        // range moves on to MEASUREMENT_REFERENCEVALUE_REACHED.
                        switch (this.pm.checkChargingUp())
                        {
                            case Measurement.Event.HVPS_FAILURE:
                                this.hvpsFailureDetected();
                                break;

                            case Measurement.Event.HVPS_OVERTEMP:
                                this.overtempDetected();
                                break;

                            case Measurement.Event.NOTHING:
                                // In some cases CM_CHARGE is cancelled before pinpointing tests are finished (e.g. in service mode + short press of HV_ON).
                                // If SM still wait for CM_RELEASE_SHOT (flag "lastChargeNoShot"), the SM sends CM_PINPOINTING to stop charging.
                                // Because of the application logic charging isn't stopped (discharging will never reach measurement).
                                // For this situtation there is one userinteraction. After the next time (max) charging up time the interaction enables again
                                // (therfore flag "lastShootNoBreakdown" has to be setted false).
                                if (this.lastChargeNoShot)
                                {
                                    if (Util.lastEventOlderThan(this.msLongChargeMessageTimeBeforeShot, CHARGE_TIMEOUT_MESSAGE_DURATION_MS))
                                    {
                                        this.lastChargeNoShot = false;
                                        this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
                                        return;
                                    }
                                    else
                                    {
                                        this.lastShootNoBreakdown = false;
                                    }
                                }
                                break;
                            case Measurement.Event.LOW_BATTERY:
                                // Users logged in as TORTEDOR_SERVICE are not stopped by low-battery,
                                // no-value-change or breakdown-while-charging events.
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
                                this.lastChargeNoShot = false;
                                this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
                                break;

                            case Measurement.Event.TOLERANCE_RANGE_REACHED:
                                this.lastChargeNoShot = false;
                                // Within the tolerance range the display is set to exactly the
                                // reference voltage, with the last sampled current, or 0 when no
                                // sample exists.
                                this.updateMeasurementValue(this.referenceVoltage, (this.pm.LastMeasurment != null ? this.pm.LastMeasurment.mA : 0), false);
                                this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
                                break;
                        }
                    }
                }
                else if (state == State.MEASUREMENT_TOLERANCEBAND_REACHED)
                {
                    // Waits Const.TOLERANCE_VOLTAGE_FOR_TIME ms from entering this state before
                    // treating the voltage as reached.
                    if (Util.lastEventOlderThan(this.lastStageChange, Const.TOLERANCE_VOLTAGE_FOR_TIME))
                    {
                        this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
                    }
                }
                else if (state == State.MEASUREMENT_REFERENCEVALUE_REACHED)
                {
                    // ChargingComplete is sent on each pass through this state, and update()
                    // processes this state on every call.
                    this.chargeFSMInterface.Event(ChargingEvent.ChargingComplete);

                    if (this.hw.HVInfo != null && (int)Screen.getSettings().LoggedInUser > (int)Settings.LoggedInUserType.QualityAssurance)
                    {
                        this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                    }
                    this.updateMeasurementValue();

                    // Pacing by surge rate: with more than 1000 ms left until the next thump, the
                    // screen parks in the WAIT_FOR_MIN_TIME state. Otherwise it waits here until
                    // surgeRate seconds have passed since lastShootReleased and HV is ST_HVON.
                    // Example: surgeRate 6 releases the shot no earlier than 6000 ms after
                    // lastShootReleased.
                    if (etray_core.Util.timeInMsToNextThump(this.lastShootReleased, this.surgeRate) > 1000)
                    {
                        this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME);
                        return;
                    }
                    else
                    {
                        if (Util.lastEventOlderThan(this.lastShootReleased, (this.surgeRate * 1000)) && hvState == Const.HVState.ST_HVON)
                        {
                            this.tlActualVoltage.Visible = true;
                            this.tlCurrent.Visible = true;
                            this.tlVMInformation.Visible = false;
                            this.lastShootNoBreakdown = false;

                            // The state changes to SHOOT_RELEASED_PRE before the release command
                            // is sent, and lastShootReleased restarts the surge-rate interval.
                            // pm.prepareForShoot runs before the command, so it is done when the
                            // shot samples arrive; processCanMessage moves on once the board
                            // reports AC_ReleaseShoot.
                            this.changeState(State.MEASUREMENT_SHOOT_RELEASED_PRE);

                            this.lastShootReleased = DateTime.Now.Ticks;

                            this.pm.prepareForShoot();

                            this.hw.Connector.sendMessage(MessageUtil.CreateMessage(Const.CAN_CMD.CM_ReleaseShoot));

                            this.updateMeasurementValue();
                        }
                    }
                }
                else if (state == State.MEASUREMENT_REFERENCEVALUE_REACHED_WAIT_FOR_MIN_TIME)
                {
                    if (this.hw.HVInfo != null && (int)Screen.getSettings().LoggedInUser > (int)Settings.LoggedInUserType.QualityAssurance)
                    {
                        this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                    }

                    // Returns to MEASUREMENT_REFERENCEVALUE_REACHED once less than 1000 ms remain.
                    // At exactly 1000 ms neither this check nor the > 1000 check there switches,
                    // so the screen stays in whichever of the two states it is in.
                    if (etray_core.Util.timeInMsToNextThump(this.lastShootReleased, this.surgeRate) < 1000)
                    {
                        this.changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
                        return;
                    }
                    else
                    {
                        this.updateMeasurementValue();
                        this.tlActualVoltage.Visible = true;
                        this.tlCurrent.Visible = true;
                        this.tlVMInformation.Visible = false;
                        this.lastShootNoBreakdown = false;
                    }
                }
                else if (state == State.MEASUREMENT_SHOOT_RELEASED_PRE)
                {
                    // Until the board confirms the shot, HV must stay ST_HVON; ST_HVON_DISCHARGED
                    // is not accepted here, unlike while charging.
                    if (hvState != Const.HVState.ST_HVON)
                    {
                        this.measuermentAborted();
                    }

                    this.updateMeasurementValue();
                }
                else if (state == State.MEASUREMENT_SHOOT_RELEASED)
                {
                    // The board has 7000 ms from the shot confirmation, after which handleTimeout
                    // throws. Breakdown is checked only while the board reports
                    // AC_WaitingForNominal.
                    if (Util.lastEventOlderThan(this.lastStageChange, 7000))
                    {
                        this.handleTimeout();
                    }
                    else
                    {
                        this.updateMeasurementValue();

                        if (this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            Measurement.Event pinpointingEvent = this.pm.checkForBreakDown();
                            defaultPinpointingEventHandler(pinpointingEvent);
                        }
                    }
                }
                else if (state == State.MEASUREMENT_NOBREAKDOWN)
                {
                    // Reached only through the production no-breakdown strategy: it flags the next
                    // charge to keep the message visible and recharges at once.
                    this.lastShootNoBreakdown = true;

                    this.changeState(State.MEASUREMENT_CHARCHING_UP_PRE);

                    updateMeasurementValue();
                }
                else if (state == State.USER_ADJUST_VALUE)
                {
                    // The current reference voltage is handed over in the state persistence, with
                    // this screen's key set, for the adjust screen.
                    ScreenKeyValueMap args = new ScreenKeyValueMap();
                    args.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, this.referenceVoltage);
                    args.ScreenKey = base.screenKey;
                    PinpointingTestScreenEventArgs eventArgs = new PinpointingTestScreenEventArgs(Button.ADJUST, state);
                    eventArgs.StatePersistenz = args;


                    this.leaveScreenEvent(eventArgs);
                }
                else if (state == State.USER_ADJUST_SURGE_RATE)
                {
                    // Same hand-over for the surge rate; initializeScreen(sea) reads SURGERATE
                    // back when it is present.
                    ScreenKeyValueMap args = new ScreenKeyValueMap();
                    args.Add(PinpointingSurgeRateScreen.SURGERATE, this.surgeRate);
                    args.ScreenKey = base.screenKey;
                    PinpointingTestScreenEventArgs eventArgs = new PinpointingTestScreenEventArgs(Button.SURGERATE, state);
                    eventArgs.StatePersistenz = args;


                    this.leaveScreenEvent(eventArgs);
                }
                else if (state == State.MEASUREMENT_LOW_BATTERY || 
                           state == State.MEASUREMENT_TIMEOUT ||
                           state == State.MEASUREMENT_BREAKDOWN ||
                           state == State.MEASUREMENT_ABORTED ||
                           state == State.MEASUREMENT_FINISH ||
                           state == State.MEASUREMENT_TIMEOUT_USER ||
                           state == State.MEASUREMENT_HVPS_OVERTEMP ||
                           state == State.MEASUREMENT_HVPS_FAILURE)
                {
                    // Terminal states: while the board reports ST_DISCHARGING, a red discharging
                    // note is shown. Only once HV is ST_HVOFF is the final reason text chosen and
                    // the screen moved to PINPOINTING_TEST_FINISH; other HV states just wait.
                    if (hvState == Const.HVState.ST_DISCHARGING)
                    {
                        if (!this.tlInformationSecound.Visible)
                            this.tlInformationSecound.Visible = true;

                        if (this.tlInformationSecound.SolidBrush == null || this.tlInformationSecound.SolidBrush.Color != Color.Red)
                            this.tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);

                        this.tlInformationSecound.Text = getMessage("Pinpointing.Message.Discharging");
                    }
                    else if (hvState == Const.HVState.ST_HVOFF)
                    {
                        if (state == State.MEASUREMENT_ABORTED)
                        {
                            this.tlInformationSecound.Visible = true;
                            this.tlInformationSecound.SolidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);

                            // SC_RESERVE4 means no reason was recorded on this screen, so the
                            // hardware's stored reason is used; a detected charge-abort event
                            // overrides either with its own text.
                            Const.Security abortReason = (this.measurmentAbortedBy == Const.Security.SC_RESERVE4) ? this.hw.MeasurmentAbortedBy : this.measurmentAbortedBy;

                            if (this.chargeAbortObserver.EventDetected)
                                this.tlInformationSecound.Text = this.chargeAbortObserver.ChargeAbortReason;
                            else 
                                this.tlInformationSecound.Text = getMessage(Util.getKeyForHvOpenSecurity(abortReason));
                            
                            if (this.DisableHVTests)
                                this.tlInformationSecound.Visible = false;    // suppress info message that some capacitors wasn't set some secounds before HVPS was initialised
                        }
                        else if (state == State.MEASUREMENT_TIMEOUT_USER)
                        {
                            this.tlInformationSecound.Visible = true;
                            this.tlInformationSecound.SolidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                            this.tlInformationSecound.Text = getMessage("General.HVON.NoUserAction");
                        }
                        else if (state == State.MEASUREMENT_LOW_BATTERY)
                        {
                            this.tlInformationSecound.Text = getMessage("Battery.PleaseRecharge");
                        }
                        else if (state == State.MEASUREMENT_HVPS_OVERTEMP)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            this.tlInformationSecound.Text = getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
                        }
                        else if (state == State.MEASUREMENT_HVPS_FAILURE)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            this.tlInformationSecound.Text = getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
                        }
                        else
                            this.tlInformationSecound.Visible = false;

                        // Low battery, HVPS overtemperature or failure, and an abort with reason
                        // SC_CAPOVP end with the cancel label; every other ending shows OK. Both
                        // labels share one position, and okReleaseEvent treats them the same.
                        if (state == State.MEASUREMENT_LOW_BATTERY || 
                            state == State.MEASUREMENT_HVPS_OVERTEMP || 
                            state == State.MEASUREMENT_HVPS_FAILURE ||
                            (state == State.MEASUREMENT_ABORTED && this.measurmentAbortedBy == Const.Security.SC_CAPOVP) )
                        {
                            this.cancelLabel.Selected = true;
                            this.cancelLabel.Visible = true;
                        }
                        else
                        {
                            this.okLabel.Selected = true;
                            this.okLabel.Visible = true;
                        }

                        this.changeState(State.PINPOINTING_TEST_FINISH);
                    }
                }

                // Recorded after every branch, including those that changed state, so the next
                // pass compares against this pass's HV state.
                this.lastProcessedHVState = hvState;
                this.lastProcessedState = state;
            }
            catch( Exception ex )
           {
              // The exception is rethrown after logging, so a timeout or failure here leaves
              // process() and goes through update() to its caller.
              TraceMonitor.Write("state: " + state.ToString());
              TraceMonitor.LogException(ex);
              throw ex;
           }
        }

        /// <summary>
        /// Handles the result of checkForBreakDown after a shot. A breakdown either ends the
        /// duty-cycle on-time, sending ThumpComplete and moving to MEASUREMENT_IDLE, or recharges
        /// for the next shot; NO_BREAKDOWN goes to the run-mode strategy. Any other event leaves
        /// the state in MEASUREMENT_SHOOT_RELEASED, where the 7000 ms limit still applies.
        /// </summary>
        protected void defaultPinpointingEventHandler(Measurement.Event pinpointingEvent)
        {
            switch (pinpointingEvent)
            {
                case Measurement.Event.BREAKDOWN:
                    this.tlVMInformation.Visible = true;

                    if (this.dutyCycleTimeoutObserver.OnTimeExpired)
                    {
                        this.dutyCycleFSMInterface.Event(DutyCycle.DutyCycleFSMEvent.ThumpComplete);
                        this.changeState(State.MEASUREMENT_IDLE);
                    }
                    else
                    {
                        this.changeState(State.MEASUREMENT_CHARCHING_UP_PRE);
                    }

                    this.tlActualVoltage.Visible = true;
                    this.tlCurrent.Visible = true;

                    break;
                case Measurement.Event.NO_BREAKDOWN:
                    _noBreakdownHandlerStrategy();
                    break;
            }
        }

        /// <summary>
        /// Production strategy: changes state first, then shows the message, so the message is
        /// already in place when MEASUREMENT_NOBREAKDOWN sets lastShootNoBreakdown and recharges.
        /// </summary>
        protected void productionModeNoBreakdownHandler()
        {
            this.changeState(State.MEASUREMENT_NOBREAKDOWN);
            this.noBreakdownDetected();
        }

        /// <summary>
        /// Strategy for other run modes: only notifies the charge FSM, and the state stays
        /// MEASUREMENT_SHOOT_RELEASED.
        /// </summary>
        protected void developmentModeNoBreakdownHandler()
        {
            this.chargeFSMInterface.Event(ChargingEvent.NoBreakdown);
        }

        /// <summary>
        /// Called while HV is enabled but not yet on. Without any safety-circuit information, a
        /// timeout message appears once more than 2000 ms have passed since the last state change,
        /// with ticks converted by Const.TICKS_PER_MILLISECOUND. With a reason other than SC_NONE,
        /// a specific message is shown for the seven listed reasons; other reasons show nothing.
        /// </summary>
        private void safetyCircitNotReached()
        {
            if (hw.SafetyCircit == null)
            {
                if (((DateTime.Now.Ticks - this.lastStageChange) / Const.TICKS_PER_MILLISECOUND) > 2000) // is there a problem with the safetycircit after 2 seconds
                    showInformation(getMessage("General.Sc.Timeout"));
            }
            else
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
                            showInformation(getMessage(Util.getKeyForEnableHvSecurity(this.hw.SafetyCircit.Safety)));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs the transition, stores the old state in lastProcessedState, timestamps the change
        /// for every elapsed-time check and sets stateChanged so update() processes the new state
        /// on its next call. The detection handlers below set state directly, so their changes are
        /// neither logged nor timestamped.
        /// </summary>
        private void changeState(State newState)
        {
            TraceMonitor.Debug(string.Format("{0} --> {1}", state.ToString(), newState.ToString()));

            lastProcessedState = state;
            this.state = newState;

            this.lastStageChange = DateTime.Now.Ticks;
            stateChanged = true;
        }

        /// <summary>
        /// Uses the row shared with voltage and current, so those two are hidden first; each
        /// Visible is written only when it differs.
        /// </summary>
        private void showVMInformation(string msg)
        {
            if (this.tlActualVoltage.Visible)
                this.tlActualVoltage.Visible = false;

            if (this.tlCurrent.Visible)
                this.tlCurrent.Visible = false;

            this.tlVMInformation.Text = msg;

            if (!tlVMInformation.Visible)
                this.tlVMInformation.Visible = true;
        }

        /// <summary>
        /// Makes the main information label visible and skips the assignment when the text is
        /// unchanged, so repeated calls from each process() pass do not rewrite the label.
        /// </summary>
        private void showInformation(string msg)
        {
            if (!this.tlInformation.Visible)
                this.tlInformation.Visible = true;

            if (this.tlInformation.Text != null && msg.Equals(this.tlInformation.Text))
                return;

            this.tlInformation.Text = msg;
        }

        /// <summary>
        /// Used on the cold-start path at SAFETY_CIRCUIT_OK. It clears the hardware's abort reason,
        /// shows the meter and readings and, for manual start, the start, small adjust and small
        /// cancel buttons with START preselected; it also creates pm, which the charging states
        /// need.
        /// </summary>
        private void prepareForMeasurement()
        {
            this.hw.resetMeasurementAborted();
            this.tlInformation.Visible = false;
            this.vm.Visible = true;

            if (!SettingsSingleton.getInstance().MeasurementStartAutomatic)
            {
                this.startLabel.Visible = true;
                this.smallAdjustedLabel.Visible = true;
                this.smallCancelLabel.Visible = true;
            }

            this.tlVMInformation.Visible = false;
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;

            if (!SettingsSingleton.getInstance().MeasurementStartAutomatic)
            {
                navigation[State.MEASUREMENT_METHOD_READY_FOR_START].Current = Button.START;
            }

            this.pm = new PinpointingMeasurement(this.referenceVoltage);
        }

        /// <summary>
        /// Resume path from initializeScreen(sea) when HV is already on: the same reset and a new
        /// pm, but the large cancel label is shown and selected instead of the start buttons.
        /// </summary>
        private void prepareForAutomaticMeasurement()
        {
            this.hw.resetMeasurementAborted();
            this.tlInformation.Visible = false;
            this.vm.Visible = true;

            this.cancelLabel.Visible = true;
            this.cancelLabel.Selected = true;

            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;

            this.pm = new PinpointingMeasurement(this.referenceVoltage);
        }

        /// <summary>
        /// Hides the meter, the readings, the energy label and every button except okLabel;
        /// tlInformation and tlInformationSecound are left alone so the error handlers can show
        /// their text.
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

            if (this.smallSurgeRateLabel.Visible)
                this.smallSurgeRateLabel.Visible = false;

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
        /// Shows pm's latest sample through the smoothed setter; does nothing before any sample
        /// exists.
        /// </summary>
        private void updateMeasurementValue()
        {
            IOBoard.HVInfo hvinfo = this.pm.LastMeasurment;
            
            if (hvinfo == null)
                return;

            updateMeasurementValue(hvinfo.kV, hvinfo.mA, false); 
        }


        /// <summary>
        /// Shows the board's current reading through the forced setter; used on resume and in
        /// MEASUREMENT_IDLE, where pm is not collecting.
        /// </summary>
        private void updateMeasurementValueForce()
        {
            IOBoard.HVInfo hvinfo = this.hw.HVInfo;

            if (hvinfo == null)
                return;

            updateMeasurementValue(hvinfo.kV, hvinfo.mA, true);
        }

        /// <summary>
        /// Display rules: a voltage above the reference by less than 0.5 kV is shown as the
        /// reference itself, and the meter never goes past its MaxVoltage. Example: with reference
        /// 8.0 kV, a reading of 8.3 shows 8.0 and 8.6 shows 8.6; a reading over MaxVoltage puts the
        /// meter at MaxVoltage while the text still shows the reading.
        /// </summary>
        private void updateMeasurementValue(double kV, double mA, bool force)
        {
            double voltageForDisplay = (kV <= this.vm.MaxVoltage) ? 
                ( (kV > referenceVoltage && kV < referenceVoltage + 0.5) ? referenceVoltage : kV) : 
                this.vm.MaxVoltage;

            if (force)
            {
                this.vm.VoltageValueForce = voltageForDisplay;
            }
            else
            {
                this.vm.VoltageValue = voltageForDisplay;
            }

            if (this.tlActualVoltage.Visible)
                this.tlActualVoltage.Text = string.Format("{0:0.0}{1}", 
                    ((kV > referenceVoltage && kV < referenceVoltage + 0.5) ? referenceVoltage : kV), getMessage("Format.kV"));


            // Energy is computed from the raw kV, not from the snapped display value.
            this.updateEnergyLabel(kV);

            int flags = HardwareControllerSingleton.getInstance().Flags;

            // A current within 0.2 mA of MaxCurrentOutputMilliamps is rounded to a whole number.
            // With a maximum of 10, a reading of 9.85 shows as 10.00 and 9.7 as 9.70.
            if (this.tlCurrent.Visible)
                this.tlCurrent.Text = string.Format("{0:0.00}{1}",
                    (mA >= SettingsSingleton.getInstance().UnitSettings.MaxCurrentOutputMilliamps - 0.2 ? Math.Round(mA, 0) : mA), getMessage("Format.mA"));
        }

        /// <summary>
        /// Breakdown while charging: clears the display, shows a red message, records
        /// MEASUREMENT_BREAKDOWN and switches HV off; process() then waits for discharge before
        /// finishing.
        /// </summary>
        private void breakdownDetected()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(getMessage("Pinpointing.Message.BreakdownWhileCharging"));

            this.changeState(State.MEASUREMENT_BREAKDOWN);

            this.hw.HVOff();
        }

        /// <summary>
        /// Derived screens may override this. Below the unit's maximum thump voltage the
        /// SmallerMaxVoltage message is shown and the running ring moves to ADJUST; at the maximum,
        /// the WithMaxVoltage message is shown and the cursor stays where it is.
        /// </summary>
        protected virtual void noBreakdownDetected()
        {
           this.tlActualVoltage.Visible = false;
           this.tlCurrent.Visible = false;

           string msg;
           if (referenceVoltage < Util.Unit.MaxThumpVoltage)
           {
              msg = getMessage("Pinpointing.Message.NoBreakdown.SmallerMaxVoltage");
              this.navigation[ State.MEASUREMENT_RUNNING ].Current = Button.ADJUST;
           }
           else
           {
              msg = getMessage("Pinpointing.Message.NoBreakdown.WithMaxVoltage");
           }

           this.tlVMInformation.Text = msg;
           this.tlVMInformation.Visible = true;
         }

        /// <summary>
        /// Used when charging shows no value change: sets MEASUREMENT_TIMEOUT directly and marks
        /// stateChanged by hand, since changeState is not used; the terminal handling then waits
        /// for HV off.
        /// </summary>
        private void chargingUpTimeoutDetected()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(getMessage("Pinpointing.Message.NoValueChange"));

            this.state = State.MEASUREMENT_TIMEOUT;

            this.hw.HVOff();

            this.stateChanged = true;
        }

        /// <summary>
        /// Same pattern for HVPS overtemperature, which can come from a CAN flag, the URef check or
        /// pm; the description label is also cleared.
        /// </summary>
        private void overtempDetected()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
            this.showInformation(getMessage("HVPS.Overtemp.Warning.InfoLabel"));

            this.state = State.MEASUREMENT_HVPS_OVERTEMP;

            this.descriptionLabel.Text = "";

            this.hw.HVOff();

            this.stateChanged = true;
        }

        /// <summary>
        /// Same pattern for HVPS failure reported by the URef check or by pm.
        /// </summary>
        private void hvpsFailureDetected()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
            this.showInformation(getMessage("HVPS.Failure.Warning.InfoLabel"));

            this.state = State.MEASUREMENT_HVPS_FAILURE;

            this.descriptionLabel.Text = "";

            this.hw.HVOff();

            this.stateChanged = true;
        }

        /// <summary>
        /// Same pattern for low battery reported by pm while charging.
        /// </summary>
        private void lowBatteryDetected()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(getMessage("Battery.Low"));

            this.state = State.MEASUREMENT_LOW_BATTERY;

            this.hw.HVOff();

            this.stateChanged = true;
        }

        /// <summary>
        /// Common abort path: cancels the duty cycle, reports SystemAbort to the charge FSM, clears
        /// the display, shows the red abort message, moves to MEASUREMENT_ABORTED, switches HV off
        /// and runs process() at once. It can be called from inside process(); the nested pass
        /// handles MEASUREMENT_ABORTED, which never calls back here, so the nesting stops after one
        /// level.
        /// </summary>
        private void measuermentAborted()
        {
            this.dutyCycleFSMInterface.Event(DutyCycle.DutyCycleFSMEvent.Cancel);
            this.chargeFSMInterface.Event(ChargingEvent.SystemAbort);

            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(getMessage("Pinpointing.Message.MeasurmentAborted"));

            this.descriptionLabel.Text = "";

            this.changeState(State.MEASUREMENT_ABORTED);

            this.hw.HVOff();

            this.process();
        }

        /// <summary>
        /// User-timeout ending requested through the TIMEOUT argument: the same display and HV-off
        /// steps as an abort, but without duty-cycle or charge FSM events, ending in
        /// MEASUREMENT_TIMEOUT_USER.
        /// </summary>
        private void measuermentUserTimeout()
        {
            this.invisibleGraphicElements();

            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(getMessage("Pinpointing.Message.MeasurmentAborted"));

            this.descriptionLabel.Text = "";

            this.changeState(State.MEASUREMENT_TIMEOUT_USER);

            this.hw.HVOff();

            this.process();
        }

        /// <summary>
        /// Logs the state and flushes the trace before throwing. The exception leaves process()
        /// after its catch logs and rethrows it, so no state change and no HV-off happen here.
        /// </summary>
        private void handleTimeout()
        {
            TraceMonitor.Write("Timeout occured. Last state: " + state.ToString());
            TraceMonitor.Flush();

            throw new Exception("Backend Timeout");
        }

        /// <summary>
        /// Runs process() when something changed, on every call in the charging, reference-reached
        /// and shot-pending states, and otherwise at least every 2000 ms. Nothing runs in
        /// State.NONE, which lasts until initializeScreen(sea) picks an entry state. A pending
        /// charge-abort event aborts after the pass, on each call while the observer reports it.
        /// </summary>
        public override void update()
        {
            if (state == State.NONE)
                return;

            // Update every 2 secounds to synchronise the screen
            if (this.stateChanged ||
                state == State.MEASUREMENT_CHARCHING_UP ||
                state == State.MEASUREMENT_REFERENCEVALUE_REACHED ||
                state == State.MEASUREMENT_SHOOT_RELEASED_PRE ||
                Util.lastEventOlderThan(this.lastUpdateRun, 2000))
            {
                this.stateChanged = false;

                this.process();

                // lastUpdateRun is stamped after process(), so the 2000 ms interval counts from
                // the end of the last pass.
                this.lastUpdateRun = DateTime.Now.Ticks;
            }

            if (this.chargeAbortObserver.EventDetected)
                this.measuermentAborted();
        }

        /// <summary>
        /// Energy in joules from the configured capacitor, the measured kV and the maximum thump
        /// voltage for the current HVPS range, which follows the FULL_RANGE flag; shown without
        /// decimals and with the translated unit.
        /// </summary>
        public void updateEnergyLabel(double measuredKV)
        {
            ThumpCapabilities tc = new ThumpCapabilities();

            bool isFullRange = (this.hw.Flags & (int)Const.Flag.FULL_RANGE) == (int)Const.Flag.FULL_RANGE;
            double maxThumpVoltage = tc.getMaxThumpVoltageForHVPSMode(isFullRange);

            JouleCalculator jc = new JouleCalculator();
            double joules = jc.calculateJoules(getSettings().UnitSettings.Capacitor, measuredKV, maxThumpVoltage);

            tlEnergy.Text = string.Format("{0:0}{1}", joules, SettingsSingleton.getInstance().Translator.getTranslation("Format.Capacity"));
        }
    }
}
