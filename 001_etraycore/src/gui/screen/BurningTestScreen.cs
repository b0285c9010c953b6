/*
 * Runs a high-voltage burning test as a polled state machine: update() calls process() when a
 * change or CAN signal is flagged, on every call while measuring, or after a quiet interval, and
 * process handles the current State once per call. The init states set the arm and capacitor
 * switches, select the HVPS range and enable HV, and a reference-voltage monitor check then gates
 * the measurement. A ramp controller and a BurningMeasurement drive the measurement until an
 * evaluation event, an abort or a safety signal from processCanMessage stops it and switches HV
 * off. Up and down keys move the current button in per-state RingBuffers kept in navigation, whose
 * valueChanged handlers redraw labels, and OK acts on that button.
 * initializeScreen(ScreenStatePersistenz) must run after initializeBurningScreen, since it
 * supplies hw, the reference voltage, the text labels and the voltmeter that the process steps
 * use.
 */
using etray_analyze;
using etray_core;
using etray_core.Screens.Burning;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
namespace etray_core.gui.screen
{
    /// <summary>
    /// Subclasses can replace the running and finish buttons, the preselected finish button and
    /// most individual steps through the virtual hooks, and they share the sequence through the
    /// protected fields.
    /// </summary>
    public class BurningTestScreen : Screen
    {
        /// <summary>
        /// Passed to leaveScreenEvent when the screen is left: from TEST_FINISH with the button
        /// chosen there, and from USER_ADJUST_VALUE with ADJUST.
        /// </summary>
        public class BurningTestScreenEventArgs : ScreenEventArgs
        {
            public BurningTestScreen.Button ChosenItem { get; set; }
            public BurningTestScreen.State LastState { get; set; }
            public BurningTestScreenEventArgs()
            {
            }
            /// <summary>
            /// Stores the chosen button and the state the screen was in when it was left.
            /// </summary>
            public BurningTestScreenEventArgs(Button field, BurningTestScreen.State lastState)
            {
                this.ChosenItem = field;
                this.LastState = lastState;
            }
            /// <summary>
            /// Used from okReleaseEvent at TEST_FINISH; it sets the same two properties as the
            /// two-argument form.
            /// </summary>
            public BurningTestScreenEventArgs(Button field, BurningTestScreen.State lastState, bool breakdownDetected, double breakdownDetectedAtVoltage, double referenceVoltage)
            {
                this.ChosenItem = field;
                this.LastState = lastState;
            }
        }
        /// <summary>
        /// Buttons a navigation RingBuffer can hold; okReleaseEvent leaves a running measurement
        /// alone when TAKE_SHOT is the current button of the state's buffer.
        /// </summary>
        public enum Button
        {
            START,
            ADJUST,
            CANCEL,
            RETRY,
            NEXT,
            OK,
            TAKE_SHOT,
            VIRTUAL
        }
        /// <summary>
        /// Returns the button to preselect when the test finishes; the default picks CANCEL after a
        /// breakdown and RETRY otherwise.
        /// </summary>
        public delegate BurningTestScreen.Button CurrentButtonStrategy();
        /// <summary>
        /// Builds a navigation buffer, letting subclasses supply the MEASUREMENT_RUNNING and
        /// TEST_FINISH buttons through createMeasurementRunningStrategy and
        /// createTestFinishStrategy.
        /// </summary>
        protected delegate RingBuffer<BurningTestScreen.Button> RingBufferStrategy();
        /// <summary>
        /// Declaration order matters: key and OK handling treat every value up to INIT_TEST
        /// (ordinals 0 to 13) as the init phase, and statesHVON lists ordinals, so inserting or
        /// reordering values changes both.
        /// </summary>
        public enum State
        {
            NONE,
            INIT_ARMPOS_PRE,
            INIT_ARMPOS,
            INIT_ARMPOS_POST,
            INIT_CAPPOS_PRE,
            INIT_CAPPOS,
            INIT_CAPPOS_POST,
            INIT_HVPS_FR_PRE,
            INIT_HVPS_FR,
            INIT_HVPS_LR,
            INIT_HVPS_MODE_POST,
            INIT_HVENABLE_REQUESTED,
            INIT_HVENABLED,
            INIT_TEST,
            MEASUREMENT_READY_FOR_START,
            MEASUREMENT_USER_START,
            MEASUREMENT_AUTOMATIC_START,
            MEASUREMENT_RUNNING_PRE,
            MEASUREMENT_RUNNING,
            MEASUREMENT_HOLD_VALUE,
            MEASUREMENT_BREAKDOWN,
            MEASUREMENT_HVPS_OVERTEMP,
            MEASUREMENT_HVPS_FAILURE,
            MEASUREMENT_TIMEOUT,
            MEASUREMENT_LOW_BATTERY,
            MEASUREMENT_HV_CAP_OVERPRESSURE,
            MEASUREMENT_NOBREAKDOWN,
            MESAUREMENT_ABORTED,
            MESAUREMENT_FINISH,
            USER_ADJUST_VALUE,
            USER_CANCEL_MEASUREMENT,
            TEST_FINISH
        }
        /// <summary>
        /// Ordinals of the State values during which HV is treated as on: 15 is
        /// MEASUREMENT_USER_START, 17 MEASUREMENT_RUNNING_PRE, 18 MEASUREMENT_RUNNING and 19
        /// MEASUREMENT_HOLD_VALUE. processCanMessage aborts on a safety-circuit signal only in
        /// these states, and OK aborts in them.
        /// </summary>
        public int[] statesHVON = new int[]
        {
            15,
            17,
            18,
            19
        };
        protected SelectableImageLabel startLabel;
        protected SelectableImageLabel cancelLabel;
        protected SelectableImageLabel okLabel;
        protected SelectableImageLabel smallCancelLabel;
        protected SelectableImageLabel smallAdjustedLabel;
        protected SelectableImageLabel smallRetryLabel;
        /// <summary>
        /// Current step of the state machine; written only through changeState so the timestamp and
        /// the stateChanged flag stay in step with it.
        /// </summary>
        protected BurningTestScreen.State state;
        /// <summary>
        /// Previous state, recorded by changeState on each transition.
        /// </summary>
        private BurningTestScreen.State lastProcessedState;
        protected BurnLabelStrategy BurnLabelStrategy = new BurnLabelStrategy();
        protected etray_core.Screens.Burning.BurnVoltmeterStrategy BurnVoltmeterStrategy = new etray_core.Screens.Burning.BurnVoltmeterStrategy();
        /// <summary>
        /// Target voltage read from the persisted SELECTEDVOLTAGE value; it picks the HVPS range,
        /// is the ramp target and is used to snap the displayed voltage.
        /// </summary>
        protected double referenceVoltage;
        private VoltageMeter vm;
        /// <summary>
        /// Set by changeState, focus and every CAN signal; update runs process while it is set and
        /// clears it first.
        /// </summary>
        private bool stateChanged;
        /// <summary>
        /// DateTime ticks of the last changeState; the 2000 safety-circuit timeout and the 10000
        /// hold period are measured from it with Util.lastEventOlderThan.
        /// </summary>
        private long lastStageChange;
        /// <summary>
        /// Read when the test finishes to preselect CANCEL instead of RETRY.
        /// </summary>
        protected bool breakdownDetected;
        protected double breakdownAtVoltage;
        /// <summary>
        /// HV state seen on the previous process pass, used to act on transitions only: the abort
        /// when HV drops to off and the start of the reference-voltage monitor.
        /// </summary>
        private Const.HVState lastProcessedHVState;
        /// <summary>
        /// Set when the battery is too low for HV; the finish handling then hides the second info
        /// line and the resistor reading and leaves only CANCEL in the TEST_FINISH navigation.
        /// </summary>
        protected bool DisableHVTests
        {
            get;
            set;
        }
        protected TextLabel tlActualVoltage;
        protected TextLabel tlCurrent;
        protected TextLabel tlResistor;
        protected TextLabel tlInformation;
        protected TextLabel tlInformationSecound;
        /// <summary>
        /// Security reason shown when the test ends as aborted. SC_RESERVE4 works as the unset
        /// marker, in which case process falls back to the reason reported by the hardware
        /// controller; user cancels store SC_NONE and safety signals store their own reason.
        /// </summary>
        private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;
        protected BurningTestScreen.RingBufferStrategy _measurementRunningStrategy;
        protected BurningTestScreen.RingBufferStrategy _testFinishStrategy;
        /// <summary>
        /// One button buffer per state that accepts navigation: INIT_TEST, INIT_HVENABLED,
        /// MEASUREMENT_READY_FOR_START, MEASUREMENT_RUNNING and TEST_FINISH. Handlers read buffers
        /// through this map by key, so a buffer replaced in it is picked up without rewiring.
        /// </summary>
        protected Dictionary<BurningTestScreen.State, RingBuffer<BurningTestScreen.Button>> navigation;
        protected HardwareController hw;
        /// <summary>
        /// Collects HV samples and evaluates them; a new instance is created for each run in
        /// prepareForMeasurement.
        /// </summary>
        protected BurningMeasurement bm;
        /// <summary>
        /// Checks the HVPS reference voltage after HV is on and discharged, before the burn message
        /// is sent.
        /// </summary>
        protected Util.HVPS.AbstractURefMonitor _urefMon;
        /// <summary>
        /// Ramps the HVPS toward referenceVoltage in steps; created when the sequence enters
        /// MEASUREMENT_RUNNING_PRE.
        /// </summary>
        protected AbstractHVPSController _hvpsController;
        protected BurningTestScreen.CurrentButtonStrategy _testFinishButtonStrategy;
        public BurningTestScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.BurningTestScreen, size, etrayScreen)
        {
        }
        public BurningTestScreen(ScreenKey sk, Size size, EtrayScreen etrayScreen) : base(sk, size, etrayScreen)
        {
        }
        /// <summary>
        /// The flag is ignored; both forms of disposal take the same path.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            this.Dispose();
        }
        /// <summary>
        /// Undoes initialization: drops the hardware reference, removes and disposes the voltmeter
        /// from the host controls, and clears the IsBurn flag that initializeBurningScreen set.
        /// </summary>
        protected virtual void Dispose()
        {
            this.hw = null;
            if (this.vm != null)
            {
                this.etrayScreen.Controls.Remove(this.vm);
                this.vm.Dispose();
                this.vm = null;
            }
            SettingsSingleton.getInstance().UnitSettings.IsBurn = false;
        }
        /// <summary>
        /// Shows the big cancel and small adjust labels again, resets the init buttons to CANCEL
        /// and sets stateChanged so the next update runs process at once.
        /// </summary>
        public override void focus()
        {
            this.cancelLabel.Visible = true;
            this.smallAdjustedLabel.Visible = true;
            this.navigation[BurningTestScreen.State.INIT_TEST].Current = BurningTestScreen.Button.CANCEL;
            this.stateChanged = true;
        }
        public override void initializeScreen()
        {
            this.initializeBurningScreen();
        }
        /// <summary>
        /// Creates the button labels and the fixed navigation buffers, lays out the labels, adds
        /// them to the host and marks the unit as burning via IsBurn. It does not set hw, which
        /// initializeScreen(ScreenStatePersistenz) obtains, so the INIT_HVENABLED handler depends
        /// on that call having run.
        /// </summary>
        protected virtual void initializeBurningScreen()
        {
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOff();
            SettingsSingleton.getInstance().UnitSettings.IsBurn = true;
            this.DisableHVTests = false;
            this.cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            this.startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            this.okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            this.smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            this.smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            this.smallRetryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_RETRY);
            this.navigation = new Dictionary<BurningTestScreen.State, RingBuffer<BurningTestScreen.Button>>();
            // Init-phase buttons: CANCEL and ADJUST, starting on CANCEL.
            RingBuffer<BurningTestScreen.Button> ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
            {
                BurningTestScreen.Button.CANCEL,
                BurningTestScreen.Button.ADJUST
            });
            ringBuffer.Current = BurningTestScreen.Button.CANCEL;
            // Each handler reads its buffer back through navigation rather than through
            // ringBuffer: the local variable is reassigned below, and since anonymous methods
            // capture the variable and not its value, using it here would reach the last buffer
            // assigned.
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.cancelLabel.Selected = (this.navigation[BurningTestScreen.State.INIT_TEST].Current == BurningTestScreen.Button.CANCEL);
                this.smallAdjustedLabel.Selected = (this.navigation[BurningTestScreen.State.INIT_TEST].Current == BurningTestScreen.Button.ADJUST);
                switch (this.navigation[BurningTestScreen.State.INIT_TEST].Current)
                {
                    case BurningTestScreen.Button.ADJUST:
                        this.descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                        return;
                    case BurningTestScreen.Button.CANCEL:
                        this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                        return;
                    default:
                        this.descriptionLabel.Text = "";
                        return;
                }
            };
            this.navigation.Add(BurningTestScreen.State.INIT_TEST, ringBuffer);
            ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
            {
                BurningTestScreen.Button.CANCEL
            });
            ringBuffer.Current = BurningTestScreen.Button.CANCEL;
            // Redraws only while HV is on and discharged; a change in any other HV state is
            // ignored. It also hides the small adjust label, leaving cancel as the only choice
            // once HV is enabled.
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                if (this.hw.State.HVState != Const.HVState.ST_HVON_DISCHARGED)
                {
                    return;
                }
                this.smallAdjustedLabel.Visible = false;
                this.cancelLabel.Selected = (this.navigation[BurningTestScreen.State.INIT_HVENABLED].Current == BurningTestScreen.Button.CANCEL);
                if (this.navigation[BurningTestScreen.State.INIT_HVENABLED].Current == BurningTestScreen.Button.CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                    return;
                }
                this.descriptionLabel.Text = "";
            };
            this.navigation.Add(BurningTestScreen.State.INIT_HVENABLED, ringBuffer);
            // Running-phase buttons come from an overridable factory so subclasses can offer other
            // buttons while measuring.
            this._measurementRunningStrategy = this.createMeasurementRunningStrategy();
            ringBuffer = this._measurementRunningStrategy();
            this.navigation.Add(BurningTestScreen.State.MEASUREMENT_RUNNING, ringBuffer);
            // Listed in screen order: small cancel on the left, start in the centre, small adjust
            // on the right, with START preselected.
            ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
            {
                BurningTestScreen.Button.CANCEL,
                BurningTestScreen.Button.START,
                BurningTestScreen.Button.ADJUST
            });
            ringBuffer.Current = BurningTestScreen.Button.START;
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.smallCancelLabel.Selected = (this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current == BurningTestScreen.Button.CANCEL);
                this.smallAdjustedLabel.Selected = (this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current == BurningTestScreen.Button.ADJUST);
                this.startLabel.Selected = (this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current == BurningTestScreen.Button.START);
                switch (this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current)
                {
                    case BurningTestScreen.Button.ADJUST:
                        this.descriptionLabel.Text = Screen.getMessage("charging.adjust.description");
                        return;
                    case BurningTestScreen.Button.CANCEL:
                        this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                        return;
                    case BurningTestScreen.Button.START:
                        this.descriptionLabel.Text = Screen.getMessage("charging.start.description");
                        return;
                    default:
                        this.descriptionLabel.Text = "";
                        return;
                }
            };
            this.navigation.Add(BurningTestScreen.State.MEASUREMENT_READY_FOR_START, ringBuffer);
            this._testFinishStrategy = this.createTestFinishStrategy();
            ringBuffer = this._testFinishStrategy();
            this.navigation.Add(BurningTestScreen.State.TEST_FINISH, ringBuffer);
            this.smallCancelLabel.Visible = false;
            // Layout is anchored on the start label, centred horizontally with its bottom
            // scaledHeight(50) above the display bottom; small cancel sits scaledWidth(10) to its
            // left, small adjust scaledWidth(10) to its right, and cancel and OK take its
            // location. Example: on a 320-wide display with a 100-wide start label, start is at x
            // 110 and adjust at 210 plus scaledWidth(10).
            this.smallCancelLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2 - Util.scaledWidth(10) - this.smallCancelLabel.Size.Width, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallCancelLabel.Size.Height);
            this.smallRetryLabel.Visible = false;
            // The retry label sits at the bottom left, inset by a quarter of its own width from
            // the left and a quarter of its height from the bottom.
            this.smallRetryLabel.Location = new Point(this.smallRetryLabel.Size.Width / 4, Screen.getSettings().DisplaySize.Height - this.smallRetryLabel.Height - this.smallRetryLabel.Height / 4);
            this.smallAdjustedLabel.Visible = false;
            this.smallAdjustedLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 + this.startLabel.Size.Width / 2 + Util.scaledWidth(10), Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.smallAdjustedLabel.Size.Height);
            this.startLabel.Visible = false;
            this.startLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.startLabel.Size.Width / 2, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.startLabel.Size.Height);
            this.startLabel.Visible = false;
            this.cancelLabel.Location = this.startLabel.Location;
            this.cancelLabel.Visible = false;
            this.okLabel.Location = this.startLabel.Location;
            this.okLabel.Visible = false;
            this.etrayScreen.Controls.Add(this.startLabel);
            this.etrayScreen.Controls.Add(this.smallRetryLabel);
            this.etrayScreen.Controls.Add(this.cancelLabel);
            this.etrayScreen.Controls.Add(this.okLabel);
            this.etrayScreen.Controls.Add(this.smallAdjustedLabel);
            this.etrayScreen.Controls.Add(this.smallCancelLabel);
            this.etrayScreen.Controls.Add(this.okLabel);
            Settings.UnitConfig unitSettings = SettingsSingleton.getInstance().UnitSettings;
            // The reference-voltage monitor is built for the configured unit type, voltage and
            // ThVoltage.
            this._urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(unitSettings.UnitType, unitSettings.Voltage, unitSettings.ThVoltage);
        }
        /// <summary>
        /// Overridable source of the TEST_FINISH buttons; the default offers RETRY and CANCEL.
        /// </summary>
        protected virtual BurningTestScreen.RingBufferStrategy createTestFinishStrategy()
        {
            return new BurningTestScreen.RingBufferStrategy(this.defaultTestFinishStrategy);
        }
        /// <summary>
        /// Two handlers run on each change: one marks the selected label, the other sets the
        /// description for the current button.
        /// </summary>
        private RingBuffer<BurningTestScreen.Button> defaultTestFinishStrategy()
        {
            RingBuffer<BurningTestScreen.Button> ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
            {
                BurningTestScreen.Button.RETRY,
                BurningTestScreen.Button.CANCEL
            });
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.smallRetryLabel.Selected = (this.navigation[BurningTestScreen.State.TEST_FINISH].Current == BurningTestScreen.Button.RETRY);
                this.cancelLabel.Selected = (this.navigation[BurningTestScreen.State.TEST_FINISH].Current == BurningTestScreen.Button.CANCEL);
            };
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                if (this.navigation[BurningTestScreen.State.TEST_FINISH].Current == BurningTestScreen.Button.RETRY)
                {
                    this.descriptionLabel.Text = Screen.getMessage("Burning.Navigation.MeasurementFinished.Retry");
                }
                if (this.navigation[BurningTestScreen.State.TEST_FINISH].Current == BurningTestScreen.Button.CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("Burning.Navigation.MeasurementFinished.Cancel");
                }
            };
            return ringBuffer;
        }
        protected virtual BurningTestScreen.RingBufferStrategy createMeasurementRunningStrategy()
        {
            return new BurningTestScreen.RingBufferStrategy(this.defaultMeasurementRunningStrategy);
        }
        /// <summary>
        /// Only CANCEL is offered while measuring, so up and down keep it selected and OK aborts.
        /// </summary>
        private RingBuffer<BurningTestScreen.Button> defaultMeasurementRunningStrategy()
        {
            RingBuffer<BurningTestScreen.Button> ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
            {
                BurningTestScreen.Button.CANCEL
            });
            ringBuffer.Current = BurningTestScreen.Button.CANCEL;
            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                this.cancelLabel.Selected = (this.navigation[BurningTestScreen.State.MEASUREMENT_RUNNING].Current == BurningTestScreen.Button.CANCEL);
                if (this.navigation[BurningTestScreen.State.MEASUREMENT_RUNNING].Current == BurningTestScreen.Button.CANCEL)
                {
                    this.descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                    return;
                }
                this.descriptionLabel.Text = "";
            };
            return ringBuffer;
        }
        /// <summary>
        /// Per-run setup. The reference voltage is read first because the voltmeter strategy needs
        /// it, and the labels come from a strategy chosen by screenKey. It throws when the hardware
        /// backend is not in INIT_OK, after the labels were added and before the state is set to
        /// INIT_TEST.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap tmp = (ScreenKeyValueMap)sea;
            this.referenceVoltage = (double)tmp.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);
            this.DisableHVTests = false;
            // The label strategy supplies the caption text and the five text labels for this
            // screen key.
            IBurnLabelStrategy burnLabelStrategy = this.BurnLabelStrategy.Create(this.screenKey);
            this.CaptionLabel.Text = burnLabelStrategy.CaptionLabel.Text;
            this.tlInformation = burnLabelStrategy.Information;
            this.tlInformationSecound = burnLabelStrategy.InformationSecond;
            this.tlCurrent = burnLabelStrategy.Current;
            this.tlActualVoltage = burnLabelStrategy.Voltage;
            this.tlResistor = burnLabelStrategy.Resistor;
            this.etrayScreen.Controls.Add(this.tlCurrent);
            this.etrayScreen.Controls.Add(this.tlResistor);
            this.etrayScreen.Controls.Add(this.tlActualVoltage);
            this.etrayScreen.Controls.Add(this.tlInformation);
            this.etrayScreen.Controls.Add(this.tlInformationSecound);
            this.tlActualVoltage.BringToFront();
            this.tlActualVoltage.Visible = false;
            // hw is kept across runs and fetched only when unset; Dispose clears it.
            if (this.hw == null)
            {
                this.hw = HardwareControllerSingleton.getInstance();
            }
            // Clears an abort reason left from an earlier run so it is not reported for this one.
            this.hw.resetMeasurementAborted();
            if (this.hw.HardwareState != HardwareState.INIT_OK)
            {
                throw new Exception("HardwareBackend not in state INIT");
            }
            // Starts the sequence; the next update sees stateChanged and runs process from
            // INIT_TEST.
            this.changeState(BurningTestScreen.State.INIT_TEST);
            Settings.UnitConfig unitSettings = SettingsSingleton.getInstance().UnitSettings;
            this._urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(unitSettings.UnitType, unitSettings.Voltage, unitSettings.ThVoltage);
            // The voltmeter strategy can return null, in which case nothing is added here.
            this.vm = this.BurnVoltmeterStrategy.Create(this.screenKey, this.referenceVoltage);
            if (this.vm != null)
            {
                this.etrayScreen.Controls.Add(this.vm);
            }
        }
        /// <summary>
        /// Any signal sets stateChanged so the next update processes it. HV samples are recorded
        /// only while running or holding, paired with the latest LV info; an overtemperature flag
        /// in a state signal stops the test in any state; a safety-circuit signal other than
        /// SC_NONE aborts only in the statesHVON states and records its reason for the abort
        /// message.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            this.stateChanged = true;
            if (this.state == BurningTestScreen.State.MEASUREMENT_RUNNING || this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE)
            {
                if (signal.SignalTyp == Const.Signal.SI_HVINFO)
                {
                    this.bm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, this.hw.LVInfo));
                }
            }
            // The masked Flags are compared with the whole mask, so every bit of
            // STATE_HVPS_UREF_OVERTEMP must be set.
            if (signal.SignalTyp == Const.Signal.SI_STATE && (HardwareControllerSingleton.getInstance().Flags & Const.STATE_HVPS_UREF_OVERTEMP) == Const.STATE_HVPS_UREF_OVERTEMP)
            {
                this.stopMeasurement(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP);
            }
            if (Util.contains(this.statesHVON, (int)this.state) && signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
            {
                IOBoard.SafetyCircit safetyCircit = (IOBoard.SafetyCircit)signal;
                if (safetyCircit.Safety != Const.Security.SC_NONE)
                {
                    this.measurmentAbortedBy = safetyCircit.Safety;
                    this.measuermentAborted();
                }
            }
        }
        /// <summary>
        /// Steps back through the current state's buttons. All states up to INIT_TEST, including
        /// every INIT_* state, share the INIT_TEST buffer here; states with no branch ignore the
        /// key.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (this.state <= BurningTestScreen.State.INIT_TEST)
            {
                this.navigation[BurningTestScreen.State.INIT_TEST].prev();
                return;
            }
            if (this.state == BurningTestScreen.State.MEASUREMENT_RUNNING)
            {
                this.navigation[BurningTestScreen.State.MEASUREMENT_RUNNING].prev();
                return;
            }
            if (this.state == BurningTestScreen.State.MEASUREMENT_READY_FOR_START)
            {
                this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].prev();
                return;
            }
            if (this.state == BurningTestScreen.State.TEST_FINISH)
            {
                this.navigation[BurningTestScreen.State.TEST_FINISH].prev();
            }
        }
        /// <summary>
        /// Mirror of downPressEvent that steps forward with next().
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (this.state <= BurningTestScreen.State.INIT_TEST)
            {
                this.navigation[BurningTestScreen.State.INIT_TEST].next();
                return;
            }
            if (this.state == BurningTestScreen.State.MEASUREMENT_RUNNING)
            {
                this.navigation[BurningTestScreen.State.MEASUREMENT_RUNNING].next();
                return;
            }
            if (this.state == BurningTestScreen.State.MEASUREMENT_READY_FOR_START)
            {
                this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].next();
                return;
            }
            if (this.state == BurningTestScreen.State.TEST_FINISH)
            {
                this.navigation[BurningTestScreen.State.TEST_FINISH].next();
            }
        }
        /// <summary>
        /// Acts on the selected button. In the init phase ADJUST switches HV off and waits in
        /// USER_ADJUST_VALUE until process sees HV off, and CANCEL aborts with SC_NONE as the
        /// reason. At READY_FOR_START, START hands over to process for the user start. In the HV-on
        /// states any button but TAKE_SHOT aborts; at TEST_FINISH the screen is left with the
        /// chosen button.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (this.state <= BurningTestScreen.State.INIT_TEST)
            {
                switch (this.navigation[BurningTestScreen.State.INIT_TEST].Current)
                {
                    case BurningTestScreen.Button.ADJUST:
                        // The state changes before HVOff here and after it at READY_FOR_START;
                        // both end in USER_ADJUST_VALUE with HV switching off.
                        this.changeState(BurningTestScreen.State.USER_ADJUST_VALUE);
                        this.hw.HVOff();
                        return;
                    case BurningTestScreen.Button.CANCEL:
                        // USER_CANCEL_MEASUREMENT is replaced right away by the terminal state
                        // that measuermentAborted chooses.
                        this.changeState(BurningTestScreen.State.USER_CANCEL_MEASUREMENT);
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        this.measuermentAborted();
                        return;
                    default:
                        return;
                }
            }
            else
            {
                if (this.state == BurningTestScreen.State.MEASUREMENT_READY_FOR_START)
                {
                    switch (this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current)
                    {
                        case BurningTestScreen.Button.ADJUST:
                            this.hw.HVOff();
                            this.changeState(BurningTestScreen.State.USER_ADJUST_VALUE);
                            return;
                        case BurningTestScreen.Button.START:
                            this.changeState(BurningTestScreen.State.MEASUREMENT_USER_START);
                            return;
                        case BurningTestScreen.Button.CANCEL:
                            this.measurmentAbortedBy = Const.Security.SC_NONE;
                            this.measuermentAborted();
                            return;
                        default:
                            return;
                    }
                }
                else
                {
                    if (Util.contains(this.statesHVON, (int)this.state))
                    {
                        switch (this.navigation[this.state].Current)
                        {
                            case BurningTestScreen.Button.TAKE_SHOT:
                                return;
                            default:
                                break;
                        }
                        this.measurmentAbortedBy = Const.Security.SC_NONE;
                        this.measuermentAborted();
                        return;
                    }
                    if (this.state == BurningTestScreen.State.TEST_FINISH)
                    {
                        base.leaveScreenEvent(new BurningTestScreen.BurningTestScreenEventArgs(this.navigation[BurningTestScreen.State.TEST_FINISH].Current, this.state, this.breakdownDetected, this.breakdownAtVoltage, this.referenceVoltage));
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Reports BatteryLow to the base state machine only on the SmartThump 16, 25 and 16_20V2
        /// unit types when the battery voltage is under MinBattLevelForHV; every other case reports
        /// OK. Example: with a minimum of 110, a reading of 108 on a SmartThump25 gives BatteryLow,
        /// the same reading on another type gives OK.
        /// </summary>
        public override void updateHVCapabilities()
        {
            SettingsSingleton.getInstance();
            if (this.hw.LVInfo.BattVoltage < SettingsSingleton.getInstance().UnitSettings.MinBattLevelForHV && (Util.UnitDecoder.isSmartThump16() || Util.UnitDecoder.isSmartThump25() || Util.UnitDecoder.isSmartThump16_20V2()))
            {
                this._sm.EventOccurred(Screen.HVCapabilityEvent.BatteryLow);
                return;
            }
            this._sm.EventOccurred(Screen.HVCapabilityEvent.OK);
        }
        /// <summary>
        /// DisableHVTests is set before aborting so the finish handling in process sees it. The
        /// battery message is shown after measuermentAborted, so it replaces the aborted text that
        /// stopMeasurement put in tlInformation.
        /// </summary>
        protected override void handleDisableHVTestsLowBattery()
        {
            this.DisableHVTests = true;
            this.measuermentAborted();
            this.showInformation(Screen.getMessage("Battery.TooLowForHVPS"));
        }
        /// <summary>
        /// Runs one step for the current state, reading the HV state once at the start (ST_NONE
        /// while the controller has no state yet). Most steps poll a hardware flag or action and
        /// call changeState when it is reached; the new state is handled on a later update, since
        /// changeState sets stateChanged. Any exception is logged and rethrown.
        /// </summary>
        protected virtual void process()
        {
            try
            {
                Const.HVState hvState = (this.hw.State == null) ? Const.HVState.ST_NONE : this.hw.State.HVState;
                if (this.state == BurningTestScreen.State.INIT_TEST)
                {
                    // Units with a directly switched arm first check the arm position; others go
                    // straight to the capacitor step.
                    if (Screen.getSettings().UnitSettings.HasSwitchArmDirect)
                    {
                        this.changeState(BurningTestScreen.State.INIT_ARMPOS_PRE);
                    }
                    else
                    {
                        this.changeState(BurningTestScreen.State.INIT_ARMPOS_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_ARMPOS_PRE)
                {
                    // A switch command is sent only while no hardware action is running; during an
                    // action its progress message is shown and the state is kept.
                    if (this.hw.State.Action == Const.Action.AC_None)
                    {
                        CommandActionStrategy commandActionStrategy = CommandActionStrategyFactory.createBurnModeSwitchStrategy(this.screenKey);
                        // All required flags must be set: if the masked Flags differ from the
                        // required mask, the switch command is sent and INIT_ARMPOS waits for the
                        // result.
                        if ((this.hw.Flags & commandActionStrategy.getRequiredFlags()) != commandActionStrategy.getRequiredFlags())
                        {
                            this.hw.Connector.sendMessage(new CanMessage(commandActionStrategy.getCommand()));
                            this.showInformation(Util.getSwitchingToMsg(commandActionStrategy.getAction()));
                            this.changeState(BurningTestScreen.State.INIT_ARMPOS);
                        }
                        else
                        {
                            this.changeState(BurningTestScreen.State.INIT_ARMPOS_POST);
                        }
                    }
                    else
                    {
                        this.showInformation(Util.getSwitchingToMsg(this.hw.State.Action));
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_ARMPOS)
                {
                    // Waits until every required flag is set and the hardware is idle.
                    CommandActionStrategy commandActionStrategy = CommandActionStrategyFactory.createBurnModeSwitchStrategy(this.screenKey);
                    if ((this.hw.Flags & commandActionStrategy.getRequiredFlags()) == commandActionStrategy.getRequiredFlags() && this.hw.State.Action == Const.Action.AC_None)
                    {
                        this.changeState(BurningTestScreen.State.INIT_ARMPOS_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_ARMPOS_POST)
                {
                    // The capacitor switch is needed only when its flag is not yet set and the
                    // unit has a serial/parallel switch, is a SmartThump5, or has a cap bypass
                    // switch; otherwise the step goes straight to INIT_CAPPOS_POST.
                    int num = Util.Burning.RequiredSwitchPosition.CapSwitch();
                    if (Util.HW.flagsNotSet(num) && (Screen.getSettings().UnitSettings.HasSwitchSerialParallel || Util.UnitDecoder.isSmartThump5() || Screen.getSettings().UnitSettings.HasCapBypassSwitch))
                    {
                        if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
                        {
                            // When the hardware is already switching to serial the command is not
                            // sent again, and the step waits in INIT_CAPPOS.
                            if (this.hw.State.Action == Const.Action.AC_SwitchingToSerial)
                            {
                                this.changeState(BurningTestScreen.State.INIT_CAPPOS);
                            }
                            else
                            {
                                this.changeState(BurningTestScreen.State.INIT_CAPPOS_PRE);
                            }
                            this.InformationLabel.Visible = false;
                        }
                        else
                        {
                            this.InformationLabel.Text = Util.getSwitchingToMsg(this.hw.State.Action);
                        }
                    }
                    else
                    {
                        this.changeState(BurningTestScreen.State.INIT_CAPPOS_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_CAPPOS_PRE)
                {
                    int num = Util.Burning.RequiredSwitchPosition.CapSwitch();
                    // CapSwitch selects the command: 65536 sends the cap bypass command and 32 the
                    // serial command; any other value leaves the state at INIT_CAPPOS_PRE for the
                    // next pass.
                    if (65536 == num)
                    {
                        this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToCapBypass));
                        this.showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToNoCap));
                        this.changeState(BurningTestScreen.State.INIT_CAPPOS);
                    }
                    else if (32 == num)
                    {
                        this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                        this.showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                        this.changeState(BurningTestScreen.State.INIT_CAPPOS);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_CAPPOS)
                {
                    // Shows the action in progress until the required flag is set and the hardware
                    // is ready for a command or for nominal.
                    this.showInformation(Util.getSwitchingToMsg(this.hw.State.Action));
                    int num = Util.Burning.RequiredSwitchPosition.CapSwitch();
                    if (Util.HW.flagsAreSet(num) && (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
                    {
                        this.changeState(BurningTestScreen.State.INIT_CAPPOS_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_CAPPOS_POST)
                {
                    // Range selection applies only to dual-stage units and the single-stage
                    // MThump5; others go straight to enabling HV. It waits while any action other
                    // than AC_WaitingForNominal is running.
                    if (SettingsSingleton.getInstance().UnitSettings.DualStage || Util.UnitDecoder.isMThump5_SingleStage())
                    {
                        if (this.hw.State.Action == Const.Action.AC_None || this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            // With dual range allowed by the settings and not inhibited by the
                            // board, a low-range reference needs low range and any other needs
                            // full range; without it full range is always needed. The HPD message
                            // is sent only if the needed flag is missing, and INIT_HVPS_LR or
                            // INIT_HVPS_FR then waits for the flag.
                            if (Screen.getSettings().UnitSettings.HipotBurningDualRange && !this.hw.BoardInfo.HipotBurnDualRangeInhibited)
                            {
                                if (Util.HVPS.isConsideredLowRange(this.referenceVoltage))
                                {
                                    if ((this.hw.Flags & Const.STATE_HVPS_LR) != Const.STATE_HVPS_LR)
                                    {
                                        this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
                                        this.changeState(BurningTestScreen.State.INIT_HVPS_LR);
                                    }
                                    else
                                    {
                                        this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                                    }
                                }
                                else if ((this.hw.Flags & Const.STATE_HVPS_FR) != Const.STATE_HVPS_FR)
                                {
                                    this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                                    this.changeState(BurningTestScreen.State.INIT_HVPS_FR);
                                }
                                else
                                {
                                    this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                                }
                            }
                            else if ((this.hw.Flags & Const.STATE_HVPS_FR) != Const.STATE_HVPS_FR)
                            {
                                this.hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
                                this.changeState(BurningTestScreen.State.INIT_HVPS_FR);
                            }
                            else
                            {
                                this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                            }
                        }
                    }
                    else
                    {
                        this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_HVPS_FR)
                {
                    if ((this.hw.Flags & Const.STATE_HVPS_FR) == Const.STATE_HVPS_FR && (this.hw.State.Action == Const.Action.AC_None || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_HVPS_LR)
                {
                    if ((this.hw.Flags & Const.STATE_HVPS_LR) == Const.STATE_HVPS_LR && (this.hw.State.Action == Const.Action.AC_None || this.hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        this.changeState(BurningTestScreen.State.INIT_HVPS_MODE_POST);
                    }
                }
                else if (this.state == BurningTestScreen.State.INIT_HVPS_MODE_POST)
                {
                    // HV is requested once here; INIT_HVENABLE_REQUESTED then moves on to
                    // INIT_HVENABLED on the following pass.
                    this.hw.EnableHV();
                    this.changeState(BurningTestScreen.State.INIT_HVENABLE_REQUESTED);
                }
                else if (this.state == BurningTestScreen.State.INIT_HVENABLE_REQUESTED)
                {
                    this.changeState(BurningTestScreen.State.INIT_HVENABLED);
                }
                else if (this.state == BurningTestScreen.State.INIT_HVENABLED)
                {
                    // Keeps CANCEL as the selection while HV comes up. A drop to HV off counts as
                    // an abort only on the pass where it happens, as lastProcessedHVState shows.
                    this.navigation[BurningTestScreen.State.INIT_HVENABLED].Current = BurningTestScreen.Button.CANCEL;
                    if (hvState == Const.HVState.ST_HVOFF && this.lastProcessedHVState != Const.HVState.ST_HVOFF)
                    {
                        this.measuermentAborted();
                    }
                    switch (hvState)
                    {
                        case Const.HVState.ST_HVON_DISCHARGED:
                            if (this.hw.State.Action == Const.Action.AC_None)
                            {
                                // The monitor is started once, on the pass where HV first reports
                                // ST_HVON_DISCHARGED, then polled each pass until it reports
                                // URefComplete.
                                if (this.lastProcessedHVState != hvState)
                                {
                                    this._urefMon.Start();
                                }
                                if (this._urefMon.processFSM() != Util.HVPS.URefMonitorState.URefComplete)
                                {
                                    this.tlInformation.Text = "Initializing HVPS";
                                }
                                else
                                {
                                    this._urefMon.Stop();
                                    // Only a valid reference sends the burn message and prepares
                                    // the measurement; overtemperature and fault stop the test
                                    // with their own states. prepareForMeasurement does not change
                                    // state, so the step waits until the hardware action becomes
                                    // AC_WaitingForNominal.
                                    if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Valid)
                                    {
                                        this.hw.Connector.sendMessage(MessageUtil.CreateBurnMessage(Screen.getSettings().UnitSettings.UnitType));
                                        this.prepareForMeasurement();
                                    }
                                    else if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Overtemp)
                                    {
                                        this.stopMeasurement(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP);
                                    }
                                    else if (this._urefMon.checkURef() == Util.HVPS.URefStatus.Fault)
                                    {
                                        this.stopMeasurement(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), BurningTestScreen.State.MEASUREMENT_HVPS_FAILURE);
                                    }
                                }
                            }
                            else if (this.hw.State.Action == Const.Action.AC_WaitingForNominal)
                            {
                                // Whether the user must press START is a setting; with automatic
                                // start the READY_FOR_START buttons are skipped.
                                this.changeState(Screen.getSettings().MeasurementStartAutomatic ? BurningTestScreen.State.MEASUREMENT_AUTOMATIC_START : BurningTestScreen.State.MEASUREMENT_READY_FOR_START);
                            }
                            break;
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            // HV is enabled or ready but not yet on, so the blocking
                            // safety-circuit reason is shown.
                            this.safetyCircitNotReached();
                            break;
                    }
                }
                else if (this.state == BurningTestScreen.State.MEASUREMENT_READY_FOR_START)
                {
                    // HV dropping while the user decides ends the test as aborted.
                    if (hvState == Const.HVState.ST_HVOFF)
                    {
                        this.measuermentAborted();
                    }
                }
                else if (this.state == BurningTestScreen.State.MEASUREMENT_USER_START || this.state == BurningTestScreen.State.MEASUREMENT_AUTOMATIC_START)
                {
                    // The small buttons give way to the big cancel label, which is the only
                    // running-phase button by default.
                    this.startLabel.Visible = false;
                    this.smallCancelLabel.Visible = false;
                    this.smallAdjustedLabel.Visible = false;
                    this.cancelLabel.Selected = true;
                    this.cancelLabel.Visible = true;
                    this.bm.startMeasurment();
                    this.changeState(BurningTestScreen.State.MEASUREMENT_RUNNING_PRE);
                }
                else if (this.state == BurningTestScreen.State.MEASUREMENT_RUNNING_PRE)
                {
                    this.handleMeasurementRunningPreState();
                }
                else if (this.state == BurningTestScreen.State.MEASUREMENT_RUNNING || this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE)
                {
                    // HV must stay on, charged or discharged, while measuring; any other HV state
                    // aborts.
                    if (hvState != Const.HVState.ST_HVON && hvState != Const.HVState.ST_HVON_DISCHARGED)
                    {
                        this.measuermentAborted();
                    }
                    else
                    {
                        // Service users see the raw HVInfo in the description line.
                        if (this.hw.HVInfo != null && Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                        {
                            this.descriptionLabel.Text = this.hw.HVInfo.ToString();
                        }
                        this.handleMeasurement();
                    }
                    // A hold lasting longer than 10000 since it began ends as a pass: HV off,
                    // readings hidden, a green no-breakdown message and MESAUREMENT_FINISH.
                    // Leaving the hold for MEASUREMENT_RUNNING in handleBurningEvent ends the
                    // wait.
                    if (this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE && Util.lastEventOlderThan(this.lastStageChange, 10000L))
                    {
                        if (this.vm != null)
                        {
                            this.vm.Visible = false;
                        }
                        this.tlActualVoltage.Visible = false;
                        this.tlCurrent.Visible = false;
                        this.tlResistor.Visible = false;
                        this.hw.HVOff();
                        this.tlInformation.SolidBrush = Const.SolidBrush.SignalGreen;
                        this.showInformation(Screen.getMessage("Hipot.Message.NoBreakdown"));
                        this.cancelLabel.Visible = false;
                        this.changeState(BurningTestScreen.State.MESAUREMENT_FINISH);
                    }
                }
                else if (this.state == BurningTestScreen.State.USER_ADJUST_VALUE)
                {
                    // Leaves the screen with ADJUST only after HV is confirmed off.
                    if (hvState == Const.HVState.ST_HVOFF)
                    {
                        BurningTestScreen.State state = this.state;
                        if (state == BurningTestScreen.State.USER_ADJUST_VALUE)
                        {
                            base.leaveScreenEvent(new BurningTestScreen.BurningTestScreenEventArgs(BurningTestScreen.Button.ADJUST, this.state));
                        }
                    }
                }
                else if (this.state == BurningTestScreen.State.MEASUREMENT_TIMEOUT || this.state == BurningTestScreen.State.MEASUREMENT_BREAKDOWN || this.state == BurningTestScreen.State.MESAUREMENT_ABORTED || this.state == BurningTestScreen.State.MESAUREMENT_FINISH || this.state == BurningTestScreen.State.MEASUREMENT_LOW_BATTERY || this.state == BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP || this.state == BurningTestScreen.State.MEASUREMENT_HVPS_FAILURE || this.state == BurningTestScreen.State.MEASUREMENT_HV_CAP_OVERPRESSURE)
                {
                    // Shared handling of every terminal state: while HV discharges a red
                    // discharging line is shown, and once HV is off the cause-specific second
                    // line, the finish buttons and TEST_FINISH are set up. The state is kept while
                    // HV is in any other state.
                    if (hvState == Const.HVState.ST_DISCHARGING)
                    {
                        if (!this.tlInformationSecound.Visible)
                        {
                            this.tlInformationSecound.Visible = true;
                        }
                        if (this.tlInformationSecound.SolidBrush == null || this.tlInformationSecound.SolidBrush != Const.SolidBrush.SignalRed)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                        }
                        this.tlInformationSecound.Text = Screen.getMessage("Burning.Message.Discharging");
                    }
                    else if (hvState == Const.HVState.ST_HVOFF)
                    {
                        if (this.state == BurningTestScreen.State.MESAUREMENT_ABORTED)
                        {
                            this.tlInformationSecound.Visible = true;
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            // SC_RESERVE4 means this screen stored no reason, so the hardware
                            // controller's reason is shown.
                            Const.Security key = (this.measurmentAbortedBy == Const.Security.SC_RESERVE4) ? this.hw.MeasurmentAbortedBy : this.measurmentAbortedBy;
                            this.tlInformationSecound.Text = Screen.getMessage(Util.getKeyForHvOpenSecurity(key));
                            if (this.DisableHVTests)
                            {
                                this.tlInformationSecound.Visible = false;
                                this.tlResistor.Visible = false;
                            }
                        }
                        else if (this.state == BurningTestScreen.State.MEASUREMENT_LOW_BATTERY)
                        {
                            this.tlInformationSecound.Text = Screen.getMessage("Battery.PleaseRecharge");
                        }
                        else if (this.state == BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            this.tlInformationSecound.Text = Screen.getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
                        }
                        else if (this.state == BurningTestScreen.State.MEASUREMENT_HVPS_FAILURE)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            this.tlInformationSecound.Text = Screen.getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
                        }
                        else if (this.state == BurningTestScreen.State.MEASUREMENT_HV_CAP_OVERPRESSURE)
                        {
                            this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            this.tlInformationSecound.Text = Screen.getMessage(Util.getKeyForHvOpenSecurity(Const.Security.SC_CAPOVP));
                        }
                        else
                        {
                            this.tlInformationSecound.Visible = false;
                        }
                        // After HVPS overtemperature or failure retry is hidden and CANCEL is
                        // preselected; otherwise the finish button strategy picks the button.
                        if (this.state == BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP || this.state == BurningTestScreen.State.MEASUREMENT_HVPS_FAILURE)
                        {
                            this.smallRetryLabel.Visible = false;
                            this.cancelLabel.Visible = true;
                            this.navigation[BurningTestScreen.State.TEST_FINISH].Current = BurningTestScreen.Button.CANCEL;
                        }
                        else
                        {
                            this.smallRetryLabel.Visible = true;
                            this.cancelLabel.Visible = true;
                            this._testFinishButtonStrategy = this.createTestFinishButtonStrategy();
                            this.navigation[BurningTestScreen.State.TEST_FINISH].Current = this._testFinishButtonStrategy();
                        }
                        // With HV tests disabled or after capacitor overpressure the TEST_FINISH
                        // buffer is replaced by a cancel-only one whose handler hides the small
                        // labels; the old buffer and its handlers are dropped from navigation.
                        if (this.DisableHVTests || this.state == BurningTestScreen.State.MEASUREMENT_HV_CAP_OVERPRESSURE)
                        {
                            this.navigation.Remove(BurningTestScreen.State.TEST_FINISH);
                            RingBuffer<BurningTestScreen.Button> ringBuffer = new RingBuffer<BurningTestScreen.Button>(new BurningTestScreen.Button[]
                            {
                                BurningTestScreen.Button.CANCEL
                            });
                            ringBuffer.Current = BurningTestScreen.Button.CANCEL;
                            ringBuffer.valueChanged += delegate(object sender, EventArgs ea)
                            {
                                this.smallRetryLabel.Visible = false;
                                this.smallCancelLabel.Visible = false;
                                this.smallAdjustedLabel.Visible = false;
                                this.smallRetryLabel.Selected = false;
                                this.smallCancelLabel.Selected = false;
                                this.smallAdjustedLabel.Selected = false;
                                this.cancelLabel.Visible = true;
                                this.cancelLabel.Selected = true;
                                this.descriptionLabel.Text = Screen.getMessage("Burning.Navigation.MeasurementFinished.Cancel");
                            };
                            this.navigation.Add(BurningTestScreen.State.TEST_FINISH, ringBuffer);
                            this.navigation[BurningTestScreen.State.TEST_FINISH].Current = BurningTestScreen.Button.CANCEL;
                        }
                        this.changeState(BurningTestScreen.State.TEST_FINISH);
                    }
                }
                // Recorded after the state branch so the next pass can detect HV transitions; if a
                // step throws, it keeps its previous value.
                this.lastProcessedHVState = hvState;
            }
            catch (Exception ex)
            {
                TraceMonitor.LogException(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the ramp controller from the unit's step increment, starting from the present
        /// reading hw.HVInfo.kV and aiming at referenceVoltage, issues the first adjustment and
        /// moves to MEASUREMENT_RUNNING. Each later SUBVOLTAGE_REACHED event triggers the next
        /// adjustVoltage.
        /// </summary>
        protected virtual void handleMeasurementRunningPreState()
        {
            bool hasCapBypassSwitch = Screen.getSettings().UnitSettings.HasCapBypassSwitch;
            Const.UnitType unitType = Screen.getSettings().UnitSettings.UnitType;
            short voltage = Screen.getSettings().UnitSettings.Voltage;
            IStepVoltageStrategy stepVoltageStrategy = Capture.StepVoltageStrategyFactory.createStepVoltageStrategy(hasCapBypassSwitch, unitType, voltage);
            this._hvpsController = new HVPSRampController(this.bm, HardwareControllerSingleton.getInstance().Connector, this.referenceVoltage, this.hw.HVInfo.kV, stepVoltageStrategy.getStepVoltageIncrementKV());
            this._hvpsController.adjustVoltage();
            this.changeState(BurningTestScreen.State.MEASUREMENT_RUNNING);
        }
        /// <summary>
        /// Display first, then evaluation, so the shown values come from the same pass that may
        /// stop the test.
        /// </summary>
        protected virtual void handleMeasurement()
        {
            this.updateMeasurementValue();
            this.checkMeasurement();
        }
        protected virtual BurningTestScreen.CurrentButtonStrategy createTestFinishButtonStrategy()
        {
            return new BurningTestScreen.CurrentButtonStrategy(this.defaultTestFinishButtonStrategy);
        }
        /// <summary>
        /// After a detected breakdown CANCEL is preselected, otherwise RETRY.
        /// </summary>
        private Button defaultTestFinishButtonStrategy()
        {
            if (this.breakdownDetected)
            {
                return BurningTestScreen.Button.CANCEL;
            }
            return BurningTestScreen.Button.RETRY;
        }
        /// <summary>
        /// With no safety-circuit report yet, a timeout message appears once the state is older
        /// than 2000. With a report other than SC_NONE, only the listed reasons show their
        /// enable-HV message; any other shows nothing.
        /// </summary>
        private void safetyCircitNotReached()
        {
            if (this.hw.SafetyCircit == null)
            {
                if (Util.lastEventOlderThan(this.lastStageChange, 2000L))
                {
                    this.showInformation(Screen.getMessage("General.Sc.Timeout"));
                }
                return;
            }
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
                        this.showInformation(Screen.getMessage(Util.getKeyForEnableHvSecurity(this.hw.SafetyCircit.Safety)));
                        break;
                    default:
                        return;
                }
            }
        }
        /// <summary>
        /// Logs the transition, keeps the old state, stamps the time in DateTime ticks for the
        /// timeouts and flags that process must run.
        /// </summary>
        protected void changeState(BurningTestScreen.State newState)
        {
            TraceMonitor.Debug(string.Format("{0} --> {1}", this.state.ToString(), newState.ToString()));
            this.lastProcessedState = this.state;
            this.state = newState;
            this.lastStageChange = DateTime.Now.Ticks;
            this.stateChanged = true;
        }
        /// <summary>
        /// Also makes the label visible; an equal text is not assigned again, so repeated passes
        /// leave the label untouched.
        /// </summary>
        private void showInformation(string msg)
        {
            if (!this.tlInformation.Visible)
            {
                this.tlInformation.Visible = true;
            }
            if (this.tlInformation.Text != null && msg.Equals(this.tlInformation.Text))
            {
                return;
            }
            this.tlInformation.Text = msg;
        }
        /// <summary>
        /// Resets the abort reason, swaps the information text for the voltmeter and readings,
        /// shows the start buttons with START preselected only for manual start, and creates a
        /// fresh BurningMeasurement for referenceVoltage.
        /// </summary>
        protected virtual void prepareForMeasurement()
        {
            this.hw.resetMeasurementAborted();
            this.tlInformation.Visible = false;
            this.vm.Visible = true;
            if (!Screen.getSettings().MeasurementStartAutomatic)
            {
                this.startLabel.Visible = true;
                this.smallAdjustedLabel.Visible = true;
                this.smallCancelLabel.Visible = true;
            }
            this.tlActualVoltage.Visible = true;
            this.tlCurrent.Visible = true;
            if (!Screen.getSettings().MeasurementStartAutomatic)
            {
                this.navigation[BurningTestScreen.State.MEASUREMENT_READY_FOR_START].Current = BurningTestScreen.Button.START;
            }
            this.bm = new BurningMeasurement(this.referenceVoltage);
        }
        /// <summary>
        /// Hides the voltmeter, every button label except retry and OK, and the voltage, current
        /// and resistor readings.
        /// </summary>
        protected virtual void invisibleGraphicElements()
        {
            if (this.vm != null)
            {
                this.vm.Visible = false;
            }
            this.startLabel.Visible = false;
            this.smallAdjustedLabel.Visible = false;
            this.smallCancelLabel.Visible = false;
            this.cancelLabel.Visible = false;
            this.tlActualVoltage.Visible = false;
            this.tlCurrent.Visible = false;
            this.tlResistor.Visible = false;
        }
        /// <summary>
        /// Shows the latest sample, or nothing while there is none. The voltmeter is capped at
        /// MaxVoltage, and a reading just above the reference is shown as the reference.
        /// </summary>
        protected virtual void updateMeasurementValue()
        {
            IOBoard.HVInfo lastMeasurment = this.bm.LastMeasurment;
            if (lastMeasurment == null)
            {
                return;
            }
            double num = lastMeasurment.kV;
            // Readings above the reference by less than 0.5 are snapped to it. Example with
            // reference 10.0 and MaxVoltage 20: 10.3 shows 10.0, 10.6 shows 10.6, 9.8 shows 9.8,
            // and 25.0 shows 20 on the meter.
            this.vm.VoltageValue = ((num <= this.vm.MaxVoltage) ? ((num <= this.referenceVoltage || num >= this.referenceVoltage + 0.5) ? num : this.referenceVoltage) : this.vm.MaxVoltage);
            // The text uses the same snapping with one decimal but without the MaxVoltage cap, so
            // 10.3 becomes 10.0 and 25.0 stays 25.0, followed by the kV unit text.
            this.tlActualVoltage.Text = string.Format("{0:0.0}{1}", (num <= this.referenceVoltage || num >= this.referenceVoltage + 0.5) ? num : this.referenceVoltage, Screen.getMessage("Format.kV"));
            Const.UnitType unitType = Screen.getSettings().UnitSettings.UnitType;
            // Current text and colour are chosen by a strategy for the unit type and the sample's
            // mA.
            BurningCurrentLabelStrategy burnCurrentLabelStrategy = BurningCurrentLabelFactory.createBurnCurrentLabelStrategy(unitType, lastMeasurment.mA);
            this.tlCurrent.Text = burnCurrentLabelStrategy.getLabelText();
            this.tlCurrent.SolidBrush = burnCurrentLabelStrategy.getLabelSolidBrush();
        }
        protected void checkMeasurement()
        {
            Measurement.Event burningEvent = this.bm.checkChargingUp();
            this.handleBurningEvent(burningEvent);
        }
        protected virtual void handleBurningEvent(Measurement.Event burningEvent)
        {
            switch (burningEvent)
            {
                // Each reached sub-voltage triggers the next ramp step.
                case Measurement.Event.SUBVOLTAGE_REACHED:
                    this._hvpsController.adjustVoltage();
                    return;
                case Measurement.Event.REFVALUE_REACHED:
                case Measurement.Event.TOLERANCE_RANGE_REACHED:
                case Measurement.Event.NO_BREAKDOWN:
                case Measurement.Event.CABLE_NOT_CHARGEABLE:
                    return;
                case Measurement.Event.LOWRESISTENCE:
                    // Low resistance and no value change stop the test only for users ranked below
                    // UT_LABORATORY; higher users keep measuring. The message includes the highest
                    // voltage measured, or 0.0 when none was recorded.
                    if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.UT_LABORATORY)
                    {
                        this.stopMeasurement(string.Format(Screen.getMessage("Burning.Message.LowResistance"), (this.bm.MaxMeasuredValue != null) ? this.bm.MaxMeasuredValue.kV : 0.0, Screen.getMessage("Format.kV")), BurningTestScreen.State.MEASUREMENT_BREAKDOWN);
                    }
                    return;
                case Measurement.Event.NOTHING:
                    if (this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE)
                    {
                        this.changeState(BurningTestScreen.State.MEASUREMENT_RUNNING);
                    }
                    return;
                case Measurement.Event.NOVALUE_CHANGE:
                    if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.UT_LABORATORY)
                    {
                        this.stopMeasurement(Screen.getMessage("Burning.Message.NoValueChange"), BurningTestScreen.State.MEASUREMENT_TIMEOUT);
                    }
                    return;
                case Measurement.Event.HVPS_OVERTEMP:
                    this.stopMeasurement(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), BurningTestScreen.State.MEASUREMENT_HVPS_OVERTEMP);
                    return;
                case Measurement.Event.HVPS_FAILURE:
                    this.stopMeasurement(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), BurningTestScreen.State.MEASUREMENT_HVPS_FAILURE);
                    return;
                // Low battery ends in MEASUREMENT_TIMEOUT with the battery message.
                case Measurement.Event.LOW_BATTERY:
                    this.stopMeasurement(Screen.getMessage("Battery.Low"), BurningTestScreen.State.MEASUREMENT_TIMEOUT);
                    return;
                case Measurement.Event.BREAKDOWN:
                    if (this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE)
                    {
                        this.changeState(BurningTestScreen.State.MEASUREMENT_RUNNING);
                    }
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Chooses the terminal state by the hardware's abort reason: capacitor overpressure gets
        /// its own state, every other reason MESAUREMENT_ABORTED.
        /// </summary>
        private void measuermentAborted()
        {
            if (this.hw.MeasurmentAbortedBy == Const.Security.SC_CAPOVP)
            {
                this.stopMeasurement(Screen.getMessage("Burning.Message.MeasurmentAborted"), BurningTestScreen.State.MEASUREMENT_HV_CAP_OVERPRESSURE);
                return;
            }
            this.stopMeasurement(Screen.getMessage("Burning.Message.MeasurmentAborted"), BurningTestScreen.State.MESAUREMENT_ABORTED);
        }
        /// <summary>
        /// Hides readings and buttons, shows msg in red, clears the description and changes state
        /// before switching HV off; process then waits in the new terminal state for discharge and
        /// HV off.
        /// </summary>
        protected virtual void stopMeasurement(string msg, BurningTestScreen.State nextState)
        {
            this.invisibleGraphicElements();
            this.tlInformation.SolidBrush = new SolidBrush(Color.Red);
            this.showInformation(msg);
            this.descriptionLabel.Text = "";
            this.changeState(nextState);
            this.hw.HVOff();
        }
        /// <summary>
        /// Gate for process: it runs when a change is flagged, on every call while measuring or
        /// holding, and otherwise when the last run is older than 2000. stateChanged is cleared
        /// before process, so a changeState inside it sets the flag again and the next call
        /// continues the sequence.
        /// </summary>
        public override void update()
        {
            if (this.stateChanged || this.state == BurningTestScreen.State.MEASUREMENT_RUNNING || this.state == BurningTestScreen.State.MEASUREMENT_HOLD_VALUE || Util.lastEventOlderThan(this.lastUpdateRun, 2000L))
            {
                this.stateChanged = false;
                this.process();
                this.lastUpdateRun = DateTime.Now.Ticks;
            }
        }
    }
}
