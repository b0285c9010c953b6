/*
 * Runs a sheath-fault high-voltage test as a state machine on one screen. initializeScreen builds
 * the buttons and the per-state navigation ring buffers. The overload that takes persisted state
 * reads the selected voltage, creates the voltage meter and value labels, checks that the hardware
 * is INIT_OK and enters INIT_TEST. Each update call may run process, which reads the hardware's HV
 * state and action, sends CAN messages and moves the state from arm switching through HV enable,
 * measurement and discharge to TEST_FINSIH. processCanMessage feeds HV samples into the
 * BurningMeasurement and aborts on safety-circuit signals, while the key events move or act on the
 * current state's selection and end with leaveScreenEvent.
 */
using etray_analyze;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Screen subclass whose whole flow is driven by the state field: key and CAN events change it,
    /// and process acts on it each time update runs.
    /// </summary>
    class SheathfaultTestScreen : Screen
    {
        /// <summary>
        /// Declaration order matters. The key handlers test state &lt;= INIT_TEST, so NONE and
        /// every INIT_* state declared before INIT_TEST use the INIT_TEST navigation buffer. Moving
        /// an entry across INIT_TEST changes which buttons respond in that state.
        /// </summary>
        public enum State
        {
            NONE,
            INIT_ARMPOS_PRE, INIT_ARMPOS, INIT_ARMPOS_POST, INIT_HVENABLE_REQUESTED, INIT_HVENABLED, INIT_TEST, 
            MEASUREMENT_READY_FOR_START, MEASUREMENT_USER_START, MEASUREMENT_AUTOMATIC_START, MEASUREMENT_RESISTOR_CHARGE, MEASUREMENT_RESISTOR_CHARGE_REACHED,
            MEASUREMENT_RUNNING_PRE, MEASUREMENT_RUNNING, MEASUREMENT_BREAKDOWN, MEASUREMENT_BREAKDOWN_WAIT, MEASUREMENT_TIMEOUT, MEASUREMENT_LOW_BATTERY, MEASUREMENT_BREAKDOWN_DISCHARGING_PRE, MEASUREMENT_NEXT_CHARGEING,
            /// <summary>
            /// process handles these two together with MEASUREMENT_TIMEOUT, MEASUREMENT_BREAKDOWN
            /// and MEASUREMENT_LOW_BATTERY as end states. In each of them it waits for discharge
            /// and HV off before moving to TEST_FINSIH.
            /// </summary>
            MESAUREMENT_ABORTED, MESAUREMENT_FINISH,
            USER_ADJUST_VALUE, USER_CANCEL_MEASUREMENT, TEST_FINSIH
        }

        /// <summary>
        /// Choices held in the navigation ring buffers; the chosen value is handed to
        /// leaveScreenEvent as ChosenItem.
        /// </summary>
        public enum Button
        {
            START, ADJUST, CANCEL, RETRY, NEXT, OK
        }
        #region Members
        /// <summary>
        /// States in which HV may be on. A non-SC_NONE safety-circuit signal aborts in any of them.
        /// okReleaseEvent also aborts in them, but only after its INIT, READY and RUNNING branches,
        /// so in MEASUREMENT_RUNNING the selected button decides instead. The values are stored as
        /// ints to suit Util.contains.
        /// </summary>
        public int[] statesHVON = new int[] { (int)State.MEASUREMENT_USER_START, (int)State.MEASUREMENT_RESISTOR_CHARGE, (int)State.MEASUREMENT_RESISTOR_CHARGE_REACHED, (int)State.MEASUREMENT_RUNNING_PRE, (int)State.MEASUREMENT_RUNNING, (int)State.MEASUREMENT_BREAKDOWN_DISCHARGING_PRE, (int)State.MEASUREMENT_NEXT_CHARGEING };
        private SelectableImageLabel startLabel;
        private SelectableImageLabel cancelLabel;
        private SelectableImageLabel okLabel;
        private SelectableImageLabel smallCancelLabel;
        private SelectableImageLabel smallAdjustedLabel;
        private SelectableImageLabel smallRetryLabel;
        private SheathfaultTestScreen.State state;
        /// <summary>
        /// Set by changeState to the state being left; together with the trace log it is the only
        /// place a short-lived state such as USER_CANCEL_MEASUREMENT remains visible.
        /// </summary>
        private SheathfaultTestScreen.State lastProcessedState;
        /// <summary>
        /// Selected test voltage read from persisted screen state. It sets the meter's MaxKv, is
        /// handed to BurningMeasurement, and every displayed kV value is compared against it.
        /// </summary>
        private double referenceVoltage;
        private VoltageMeter vm;
        private TextLabel tlVMInformation;
        /// <summary>
        /// Set by changeState, focus and every CAN message, and cleared by update just before
        /// process runs. This makes the next update run process at least once after any change.
        /// </summary>
        private bool stateChanged;
        /// <summary>
        /// DateTime ticks of the last changeState. The delayed checks against 1000 and 2000 in
        /// processCanMessage and safetyCircitNotReached measure from it.
        /// </summary>
        private long lastStageChange;
        /// <summary>
        /// SC_RESERVE4 marks that no reason has been recorded locally. When it still holds that
        /// value at the end of an aborted run, process shows hw.MeasurmentAbortedBy instead. User
        /// cancels store SC_NONE, and safety signals store their own reason.
        /// </summary>
        private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;
        /// <summary>
        /// Read when entering TEST_FINSIH to preselect CANCEL instead of RETRY, and passed to
        /// leaveScreenEvent together with breakdownAtVoltage.
        /// </summary>
        private bool breakdownDetected;
        private double breakdownAtVoltage;
        // Wird verwendet, um festzustelen, ob sich der Status der HV innerhalb der Schleife geändert hat.
        private Const.HVState lastProcessedHVState;

        private TextLabel tlActualVoltage;
        private TextLabel tlCurrent;
        private TextLabel tlResistor;
        private TextLabel tlInformation;
        private TextLabel tlInformationSecound;
        /// <summary>
        /// Maps a state to its button ring buffer. INIT_TEST and MEASUREMENT_RUNNING share one
        /// instance, so a selection made in one state carries into the other, and the same handler
        /// serves both.
        /// </summary>
        private Dictionary<State, RingBuffer<Button>> navigation;

        private HardwareController hw;
        /// <summary>
        /// Created by prepareForMeasurement. It stays null until HV first reaches
        /// ST_HVON_DISCHARGED with no pending action, and is replaced on each such call.
        /// </summary>
        private BurningMeasurement bm;
        /// <summary>
        /// Starts as Inaktive, the enum's first value. process toggles it between Charge and Wait
        /// only while the state is MEASUREMENT_RUNNING, and stopMeasurement sets it back to
        /// Inaktive.
        /// </summary>
        private ChargingStep charging;
        /// <summary>
        /// DateTime ticks of the last reference-voltage message sent by the charge toggle in
        /// process.
        /// </summary>
        private long lastTriggerEvent;
        #endregion

        public SheathfaultTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SheathfaultTestScreen, size, etrayScreen)
        {
        }

        /// <summary>
        /// Clears the hardware reference, then removes the voltage meter from the host screen's
        /// controls before disposing it. The removal is needed because vm was added directly to
        /// etrayScreen.Controls. Everything else is left to base.Dispose.
        /// </summary>
        public override void Dispose(bool disposeAll)
        {
            this.hw = null;
            if (this.vm != null)
            {
                this.etrayScreen.Controls.Remove(this.vm);
                this.vm.Dispose();
                this.vm = null;
            }
            base.Dispose(disposeAll);
        }

        /// <summary>
        /// Shows and selects the large cancel button and shows the small adjust button. Setting
        /// stateChanged makes the next update run process even when the state itself is idle.
        /// </summary>
        public override void focus()
        {
            cancelLabel.Visible = true;
            cancelLabel.Selected = true;
            smallAdjustedLabel.Visible = true;
            this.stateChanged = true;
        }

        #region Initialize
        /// <summary>
        /// Builds the controls shared by all states and registers the three navigation buffers. All
        /// buttons start hidden; prepareForMeasurement and the process branches show them as states
        /// are reached.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOff();
            CaptionLabel.Text = Screen.getMessage("Sheathfault.Caption");

            cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            smallRetryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_RETRY);

            navigation = new Dictionary<State, RingBuffer<Button>>();

            // Order CANCEL, ADJUST, starting on CANCEL. Its handler reads
            // navigation[State.INIT_TEST], which is the same object also registered for
            // MEASUREMENT_RUNNING.
            var navigationBuffer = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.ADJUST });
            navigationBuffer.Current = Button.CANCEL;
            navigationBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                cancelLabel.Selected = navigation[State.INIT_TEST].Current == Button.CANCEL;
                smallAdjustedLabel.Selected = navigation[State.INIT_TEST].Current == Button.ADJUST;
            };
            navigation.Add(State.INIT_TEST, navigationBuffer);
            navigation.Add(State.MEASUREMENT_RUNNING, navigationBuffer);

            // Order CANCEL, START, ADJUST, starting on START. Each selection change updates three
            // button highlights and swaps the description text; any other button clears the
            // description.
            navigationBuffer = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.START, Button.ADJUST });
            navigationBuffer.Current = Button.START;
            navigationBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                smallCancelLabel.Selected = navigation[State.MEASUREMENT_READY_FOR_START].Current == Button.CANCEL;
                smallAdjustedLabel.Selected = navigation[State.MEASUREMENT_READY_FOR_START].Current == Button.ADJUST;
                startLabel.Selected = navigation[State.MEASUREMENT_READY_FOR_START].Current == Button.START;

                switch (navigation[State.MEASUREMENT_READY_FOR_START].Current)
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
            navigation.Add(State.MEASUREMENT_READY_FOR_START, navigationBuffer);


            // No initial Current is set here. process sets it to CANCEL or RETRY just before
            // entering TEST_FINSIH, so that assignment is what first highlights a button.
            navigationBuffer = new RingBuffer<Button>(new Button[] { Button.RETRY, Button.CANCEL });

            navigationBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                smallRetryLabel.Selected = navigation[State.TEST_FINSIH].Current == Button.RETRY;
                cancelLabel.Selected = navigation[State.TEST_FINSIH].Current == Button.CANCEL;
            };

            // Second handler on the same buffer sets the description text; the first one only
            // updates the highlights.
            navigationBuffer.valueChanged += delegate(object sender, EventArgs ea)
            {
                if (navigation[State.TEST_FINSIH].Current == Button.RETRY)
                {
                    descriptionLabel.Text = Screen.getMessage("Sheathfault.Navigation.MeasurementFinished.Retry");
                }
                if (navigation[State.TEST_FINSIH].Current == Button.CANCEL)
                {
                    descriptionLabel.Text = Screen.getMessage("Sheathfault.Navigation.MeasurementFinished.Cancel");
                }
            };

            navigation.Add(State.TEST_FINSIH, navigationBuffer);


            // CancelLabel
            smallCancelLabel.Visible = false;
            // Places the small cancel button left of the centered start button with a scaled 10
            // gap. Example: display width 480 and start width 100 put start at x=190, so small
            // cancel ends at 180 minus the scaled 10 gap. All three bottom buttons sit a scaled 50
            // above the bottom edge.
            smallCancelLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2 - Util.scaledWidth(10) - smallCancelLabel.Size.Width,
                getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallCancelLabel.Size.Height);

            // RetryLabel
            smallRetryLabel.Visible = false;
            // Bottom-left corner, inset by a quarter of the button's width from the left and a
            // quarter of its height from the bottom.
            smallRetryLabel.Location = new Point(smallRetryLabel.Size.Width / 4,
                getSettings().DisplaySize.Height - smallRetryLabel.Height - smallRetryLabel.Height / 4);

            // Small Adjusted Label
            smallAdjustedLabel.Visible = false;
            // Mirror of the small cancel placement, on the right of the start button.
            smallAdjustedLabel.Location = new Point(getSettings().DisplaySize.Width / 2 + startLabel.Size.Width / 2 + Util.scaledWidth(10),
                getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallAdjustedLabel.Size.Height);

            // StartLabel
            startLabel.Visible = false;
            startLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2,
                getSettings().DisplaySize.Height - Util.scaledHeight(50) - startLabel.Size.Height);

            cancelLabel.Visible = false;
            // Cancel and OK share the start button's spot; which one shows depends on the
            // visibility set per state.
            cancelLabel.Location = startLabel.Location;

            okLabel.Visible = false;
            okLabel.Location = startLabel.Location;

            // Full-width, centered, red flashing line at scaled y 260. Voltage, current and
            // resistor labels use the same row, so the code that shows this line hides the voltage
            // and current labels first.
            tlVMInformation = new FlashingLabel();
            tlVMInformation.Font = getSettings().getSmallFont;
            tlVMInformation.SolidBrush = Const.SolidBrush.SignalRed;
            tlVMInformation.Alignment = StringAlignment.Center;
            tlVMInformation.Size = new Size(getSettings().DisplaySize.Width, tlVMInformation.GetPreferedSize().Height);
            tlVMInformation.Location = new Point(0, Util.scaledHeight(260));
            tlVMInformation.Visible = false;

            etrayScreen.Controls.Add(startLabel);
            etrayScreen.Controls.Add(smallRetryLabel);
            etrayScreen.Controls.Add(cancelLabel);
            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(smallAdjustedLabel);
            etrayScreen.Controls.Add(smallCancelLabel);
            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(tlVMInformation);
        }

        /// <summary>
        /// Second initialization step, run with the persisted state from the voltage selection
        /// screen. The cast throws if sea is not a ScreenKeyValueMap, and the unboxing throws if
        /// the stored value is not a boxed double. It ends by entering INIT_TEST, which starts the
        /// process chain on the next update.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            ScreenKeyValueMap hashMap = (ScreenKeyValueMap)sea;

            referenceVoltage = (double)hashMap.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);


            vm = new VoltageMeter();
            // Sets the meter's scale from the selected voltage and starts the needle at zero.
            vm.MaxKv = referenceVoltage;
            vm.VoltageValueForce = 0;
            vm.Size = new Size(getSettings().DisplaySize.Width, 160);
            vm.Location = new Point(0, 100);
            vm.Visible = false;

            tlInformation = new TextLabel();
            tlInformation.Font = getSettings().getDefaultFont;
            tlInformation.Size = new Size(getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
            tlInformation.Location = new Point(0, Util.scaledHeight(180));
            tlInformation.Visible = false;

            tlInformationSecound = new TextLabel();
            tlInformationSecound.Font = getSettings().getSmallFont;
            tlInformationSecound.Size = new Size(getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
            tlInformationSecound.Location = new Point(0, Util.scaledHeight(250));
            tlInformationSecound.Visible = false;

            tlActualVoltage = new TextLabel();
            tlActualVoltage.Font = getSettings().getDefaultFont;
            // The width is measured from a two-digit sample such as "00.0kV", so readings up to
            // 99.9 fit. The initial text uses the one-digit form "0.0kV".
            tlActualVoltage.Size = tlActualVoltage.GetPreferedSize(String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.kV")));
            tlActualVoltage.Alignment = StringAlignment.Center;
            tlActualVoltage.Location = new Point(getSettings().DisplaySize.Width / 2 - tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));
            tlActualVoltage.Visible = false;
            tlActualVoltage.Text = String.Format("{0:0.0}{1}", 0, Screen.getMessage("Format.kV"));

            tlCurrent = new TextLabel();
            tlCurrent.Font = getSettings().getSmallFont;
            // Width reserves two integer digits of mA. The same {0:00.0} format is used when
            // updating, so values below 10 show a leading zero, e.g. "05.3mA".
            tlCurrent.Size = tlCurrent.GetPreferedSize(String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.mA")));
            tlCurrent.Alignment = StringAlignment.Near;
            tlCurrent.Text = String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.mA"));
            tlCurrent.Visible = false;
            tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

            tlResistor = new TextLabel();
            tlResistor.Font = getSettings().getSmallFont;
            // Width reserves eight characters, and the label is right-aligned a scaled 60 from the
            // right edge, mirroring tlCurrent on the left.
            tlResistor.Size = tlActualVoltage.GetPreferedSize("########");
            tlResistor.Alignment = StringAlignment.Far;
            tlResistor.Visible = false;
            tlResistor.Location = new Point(getSettings().DisplaySize.Width - tlResistor.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

            etrayScreen.Controls.Add(vm);
            etrayScreen.Controls.Add(tlCurrent);
            etrayScreen.Controls.Add(tlResistor);
            etrayScreen.Controls.Add(tlActualVoltage);
            etrayScreen.Controls.Add(tlInformation);
            etrayScreen.Controls.Add(tlInformationSecound);
            tlActualVoltage.BringToFront();
            tlActualVoltage.Visible = false;

            // The controls above are already added when this throws, so a failed hardware check
            // leaves them on the host screen until Dispose.
            hw = HardwareController.getInstance();
            if (hw.HardwareState != HardwareState.INIT_OK)
            {
                throw new Exception("HardwareBackend not in state INIT");
            }

            // The state was NONE until now; this call also sets stateChanged, so the next update
            // runs process.
            changeState(State.INIT_TEST);
        }
        #endregion

        /// <summary>
        /// The three checks below are independent ifs, not else-ifs, so one signal can feed a
        /// sample, trigger the resistor reading and abort in the same call.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            stateChanged = true;
            // Is Measurement Running Adding Instruction
            if (state == State.MEASUREMENT_RUNNING || state == State.MEASUREMENT_RESISTOR_CHARGE
                || state == State.MEASUREMENT_RESISTOR_CHARGE_REACHED)
            {
                if (signal.SignalTyp == Const.Signal.SI_HVINFO)
                {
                    // Pairs each HV sample with the hardware's current LV info before adding it to
                    // the measurement, so checkChargingUp later sees both.
                    bm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, hw.LVInfo));
                }
            }

            // Measurement Charging Resistor Reached
            if (state == State.MEASUREMENT_RESISTOR_CHARGE_REACHED
                && Util.lastEventOlderThan(lastStageChange, 1000)
                && signal.SignalTyp == Const.Signal.SI_HVINFO)
            {
                // Runs only on the first HVINFO that arrives at least 1000 after entering the
                // charge-reached state, per Util.lastEventOlderThan. changeState right after moves
                // on, so the resistor value is computed once.
                calcResistorValue((IOBoard.HVInfo)signal);
                changeState(State.MEASUREMENT_RUNNING_PRE);
            }

            // SafetyCircit: if Measurement Runnging
            if (Util.contains(statesHVON, (int)state) && signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT && ((IOBoard.SafetyCircit)signal).Safety != Const.Security.SC_NONE)
            {
                // Records the safety reason so the end-of-run text in process names it instead of
                // the hardware's stored reason.
                measurmentAbortedBy = ((IOBoard.SafetyCircit)signal).Safety;
                measuermentAborted();
            }
        }

        /// <summary>
        /// Moves the current state's selection backwards. States without a navigation buffer ignore
        /// the key; every state up to INIT_TEST uses the INIT_TEST buffer.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (state <= State.INIT_TEST)
            {
                navigation[State.INIT_TEST].prev();
            }
            else if (state == SheathfaultTestScreen.State.MEASUREMENT_READY_FOR_START)
            {
                navigation[State.MEASUREMENT_READY_FOR_START].prev();
            }
            else if (state == State.TEST_FINSIH)
            {
                navigation[State.TEST_FINSIH].prev();
            }
            else if (state == State.MEASUREMENT_RUNNING)
            {
                navigation[State.MEASUREMENT_RUNNING].prev();
            }
        }

        /// <summary>
        /// Same dispatch as downPressEvent, moving the selection forwards.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (state <= State.INIT_TEST)
            {
                navigation[State.INIT_TEST].next();
            }
            else if (state == SheathfaultTestScreen.State.MEASUREMENT_READY_FOR_START)
            {
                navigation[State.MEASUREMENT_READY_FOR_START].next();
            }
            else if (state == State.TEST_FINSIH)
            {
                navigation[State.TEST_FINSIH].next();
            }
            else if (state == State.MEASUREMENT_RUNNING)
            {
                navigation[State.MEASUREMENT_RUNNING].next();
            }

        }

        /// <summary>
        /// Acts on the selected button of the current state. ADJUST turns HV off and waits in
        /// USER_ADJUST_VALUE until process sees HV off and leaves the screen. CANCEL aborts with
        /// reason SC_NONE, which process later uses to pick the end-of-run message.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            // Measurement Initial State
            if (state <= SheathfaultTestScreen.State.INIT_TEST)
            {
                switch (navigation[State.INIT_TEST].Current)
                {
                    case Button.ADJUST:
                        changeState(State.USER_ADJUST_VALUE);
                        hw.HVOff();
                        break;
                    case Button.CANCEL:
                        // measuermentAborted immediately replaces this state with
                        // MESAUREMENT_ABORTED, so USER_CANCEL_MEASUREMENT only appears in the
                        // trace log and in lastProcessedState.
                        changeState(State.USER_CANCEL_MEASUREMENT);
                        measurmentAbortedBy = Const.Security.SC_NONE;
                        measuermentAborted();
                        break;
                }

            }
            else if (state == SheathfaultTestScreen.State.MEASUREMENT_READY_FOR_START)
            {
                switch (navigation[State.MEASUREMENT_READY_FOR_START].Current)
                {
                    case Button.ADJUST:
                        hw.HVOff();
                        changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.START:
                        changeState(State.MEASUREMENT_USER_START);
                        break;
                    case Button.CANCEL:
                        measurmentAbortedBy = Const.Security.SC_NONE;
                        measuermentAborted();
                        break;
                }
            }

            else if (state == SheathfaultTestScreen.State.MEASUREMENT_RUNNING)
            {
                switch (navigation[State.MEASUREMENT_RUNNING].Current)
                {
                    case Button.ADJUST:
                        hw.HVOff();
                        changeState(State.USER_ADJUST_VALUE);
                        break;
                    case Button.CANCEL:
                        measurmentAbortedBy = Const.Security.SC_NONE;
                        measuermentAborted();
                        break;
                }
            }
            else if (Util.contains(statesHVON, (int)state))
            {
                measurmentAbortedBy = Const.Security.SC_NONE;
                measuermentAborted();
            }
            else if (state == State.TEST_FINSIH)
            {
                // Leaves the screen with RETRY or CANCEL, the state, the breakdown result and the
                // selected voltage.
                leaveScreenEvent(new BurningTestScreenEventArgs(navigation[State.TEST_FINSIH].Current, state, breakdownDetected, breakdownAtVoltage, referenceVoltage));
            }

        }

        #region Process States

        /// <summary>
        /// One pass of the state machine, run by update. It first drives the charge toggle, then
        /// handles exactly one state branch, and finally records the HV state for the next pass's
        /// transition checks.
        /// </summary>
        private void process()
        {
            try
            {

                // hw.State may be null before the hardware reports, in which case ST_NONE is used
                // here.
                Const.HVState hvState = hw.State == null ? Const.HVState.ST_NONE : hw.State.HVState;

                // While running, the reference voltage is toggled. In Charge, once 5000 has
                // elapsed, it sends 0 and switches to Wait; in Wait, once 3000 has elapsed, it
                // sends the computed HV setting and switches back. Trace: start sends 1 and sets
                // Wait, then after 3000 the full setting is sent, after 5000 more 0 is sent, and
                // so on until stopMeasurement sets Inaktive.
                if (charging != ChargingStep.Inaktive && state == SheathfaultTestScreen.State.MEASUREMENT_RUNNING)
                {
                    if (charging == ChargingStep.Charge && Util.lastEventOlderThan(lastTriggerEvent, 5000))
                    {
                        // trigger off
                        hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));
                        charging = ChargingStep.Wait;
                        lastTriggerEvent = DateTime.Now.Ticks;
                    }
                    else if (charging == ChargingStep.Wait && Util.lastEventOlderThan(lastTriggerEvent, 3000))
                    {
                        // trigger on
                        hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(Util.calcHVSetting(referenceVoltage)));
                        charging = ChargingStep.Charge;
                        lastTriggerEvent = DateTime.Now.Ticks;
                    }
                }

                // INIT: Start of Measurement
                if (state == State.INIT_TEST)
                {
                    // if Armpos != Nominalarmpos: show graphical Element for switiching cable
                    if (getSettings().UnitSettings.HasSwitchSerialParallel
                        || (getSettings().UnitSettings.UnitType == Const.UnitType.UN_SmartThump
                        && !getSettings().UnitSettings.DualStage
                        && getSettings().UnitSettings.HiVoltage == 5
                        && getSettings().UnitSettings.ThVoltage == 4))
                    {
                        if (hw.State.Action == Const.Action.AC_None || hw.State.Action == Const.Action.AC_WaitingForNominal)
                        {
                            // In this branch the action is AC_None or AC_WaitingForNominal, so the
                            // state becomes INIT_ARMPOS_PRE. While the hardware is still busy
                            // switching, the else branch shows the switching message instead.
                            changeState(hw.State.Action == Const.Action.AC_SwitchingToSerial
                                ? State.INIT_ARMPOS : State.INIT_ARMPOS_PRE);
                            InformationLabel.Visible = false;
                        }
                        else
                        {
                            InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
                        }
                    }
                    else
                    {
                        changeState(State.INIT_ARMPOS_POST);
                    }

                }
                else if (state == State.INIT_ARMPOS_PRE)
                {
                    if (hw.State.Action == Const.Action.AC_None || hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        // When bit 0x20 of hw.Flags is clear, the switch command is sent and the
                        // screen waits in INIT_ARMPOS. When it is already set, no switch is
                        // needed.
                        if ((hw.Flags & 0x20) != 0x20)
                        {
                            hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
                            showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));

                            changeState(State.INIT_ARMPOS);
                        }
                        else
                        {
                            changeState(State.INIT_ARMPOS_POST);
                        }
                    }
                    else
                    {
                        showInformation(Util.getSwitchingToMsg(hw.State.Action));
                    }
                }
                else if (state == State.INIT_ARMPOS)
                {
                    showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
                    // Stays here, repeating the message, until bit 0x20 is set and the hardware
                    // has no pending action.
                    if ((hw.Flags & 0x20) == 0x20 && (hw.State.Action == Const.Action.AC_None || hw.State.Action == Const.Action.AC_WaitingForNominal))
                    {
                        changeState(State.INIT_ARMPOS_POST);
                    }
                }
                else if (state == State.INIT_ARMPOS_POST)
                {
                    // HV is enabled exactly once, because the state changes in the same pass.
                    // INIT_HVENABLE_REQUESTED then only passes to INIT_HVENABLED on the next run,
                    // so the HV state is first judged one pass later.
                    hw.EnableHV();
                    changeState(State.INIT_HVENABLE_REQUESTED);
                }
                else if (state == State.INIT_HVENABLE_REQUESTED)
                {
                    changeState(State.INIT_HVENABLED);
                }
                else if (state == State.INIT_HVENABLED)
                {
                    // Aborts only on a change into ST_HVOFF. HV may still be off on the first
                    // passes after enabling, and an off state carried over from the previous pass
                    // does not abort.
                    if (hvState == Const.HVState.ST_HVOFF && lastProcessedHVState != Const.HVState.ST_HVOFF)
                    {
                        measuermentAborted();
                    }

                    switch (hvState)
                    {
                        // HV is enabled but not switched on; the safety circuit reason, or a
                        // timeout message, is shown until it closes.
                        case Const.HVState.ST_HVENABLED:
                        case Const.HVState.ST_HVREADY:
                            safetyCircitNotReached();
                            break;
                        case Const.HVState.ST_HVON_DISCHARGED:
                            // With no pending action, the hipot command is sent and the display
                            // prepared. This repeats on each pass until the hardware reports
                            // AC_WaitingForNominal, which then leads to a manual or automatic
                            // start depending on settings.
                            if (hw.State.Action == Const.Action.AC_None)
                            {
                                hw.Connector.sendMessage(MessageUtil.CreateHipotMessage());
                                prepareForMeasurement();
                            }
                            else if (hw.State.Action == Const.Action.AC_WaitingForNominal)
                            {
                                changeState(getSettings().MeasurementStartAutomatic ? State.MEASUREMENT_AUTOMATIC_START : State.MEASUREMENT_READY_FOR_START);
                            }
                            break;
                    }
                }
                else if (state == State.MEASUREMENT_READY_FOR_START)
                {
                    if (hvState == Const.HVState.ST_HVOFF)
                    {
                        measuermentAborted();
                    }
                }

                // MEASUREMENT_START
                else if (state == State.MEASUREMENT_USER_START || state == State.MEASUREMENT_AUTOMATIC_START)
                {
                    // Swaps the start controls for cancel and small adjust; the running state's
                    // shared buffer drives their highlight from here on.
                    startLabel.Visible = false;
                    smallCancelLabel.Visible = false;
                    smallAdjustedLabel.Visible = true;
                    cancelLabel.Selected = true;
                    cancelLabel.Visible = true;

                    bm.startMeasurment();
                    // The first reference message is 1, and charging starts in Wait, so the full
                    // HV setting is sent by the toggle above once 3000 has elapsed.
                    hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(1));
                    charging = ChargingStep.Wait;
                    lastTriggerEvent = DateTime.Now.Ticks;

                    changeState(SheathfaultTestScreen.State.MEASUREMENT_RUNNING);
                }

                // MEASUREMENT_RUNNING
                else if (state == State.MEASUREMENT_RUNNING)
                {
                    if (tlActualVoltage.SolidBrush == null || tlActualVoltage.SolidBrush != Const.SolidBrush.Text)
                    {
                        tlActualVoltage.SolidBrush = Const.SolidBrush.Text;
                    }

                    // Any HV state other than on or on-discharged ends the run as aborted.
                    if (hvState != Const.HVState.ST_HVON && hvState != Const.HVState.ST_HVON_DISCHARGED)
                    {
                        measuermentAborted();
                    }
                    else
                    {

                        // Service users see the current charge step in the description line while
                        // running.
                        if (hw.HVInfo != null && getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
                        {
                            descriptionLabel.Text = charging.ToString();
                        }

                        updateMesaeurmentValue();
                        checkMeasurement();
                    }
                }

                // ADJUST VALUE
                else if (state == State.USER_ADJUST_VALUE)
                {
                    // During discharge only the discharge notice remains; once HV is off the
                    // screen is left with ADJUST so the voltage can be chosen again.
                    if (hvState == Const.HVState.ST_DISCHARGING)
                    {
                        tlVMInformation.Text = Screen.getMessage("Burning.Message.Discharging");
                        tlVMInformation.Visible = true;
                        tlCurrent.Visible = false;
                        tlActualVoltage.Visible = false;
                        descriptionLabel.Text = "";
                        smallAdjustedLabel.Visible = false;
                        cancelLabel.Visible = false;
                    }

                    if (hvState == Const.HVState.ST_HVOFF && state == State.USER_ADJUST_VALUE)
                    {
                        leaveScreenEvent(new BurningTestScreenEventArgs(Button.ADJUST, state));
                    }
                }

                // TORTEDOR "MEASUREMENT_TIMEOUT, MEASUREMENT_FINISH, MEASUREMENT_BREAKDOWN, MEASUREMENT_LOW_BATTERY, MESAUREMENT_ABORTED"
                else if (state == State.MEASUREMENT_TIMEOUT || state == State.MEASUREMENT_BREAKDOWN ||
                    state == State.MESAUREMENT_ABORTED || state == State.MESAUREMENT_FINISH ||
                    state == State.MEASUREMENT_LOW_BATTERY)
                {
                    // End states first show a red discharge notice and then, once HV is off, the
                    // reason line, RETRY and cancel before entering TEST_FINSIH.
                    if (hvState == Const.HVState.ST_DISCHARGING)
                    {
                        if (!tlInformationSecound.Visible)
                        {
                            tlInformationSecound.Visible = true;
                        }
                        if (tlInformationSecound.SolidBrush == null ||
                            tlInformationSecound.SolidBrush != Const.SolidBrush.SignalRed)
                        {
                            tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                        }
                        tlInformationSecound.Text = Screen.getMessage("Burning.Message.Discharging");
                    }
                    else if (hvState == Const.HVState.ST_HVOFF)
                    {
                        if (state == State.MESAUREMENT_ABORTED)
                        {
                            tlVMInformation.Visible = false;
                            tlInformationSecound.Visible = true;
                            tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
                            // SC_RESERVE4 means no local reason was stored, so the hardware's
                            // recorded reason is used. Example: a safety signal stored SC_EMERG,
                            // so that reason is shown. An HV-off abort in process stored nothing,
                            // so hw.MeasurmentAbortedBy is shown.
                            Const.Security abortedBy = measurmentAbortedBy == Const.Security.SC_RESERVE4 ? hw.MeasurmentAbortedBy : measurmentAbortedBy;
                            tlInformationSecound.Text = Screen.getMessage(Util.getKeyForHvOpenSecurity(abortedBy));
                        }
                        else if (state == State.MEASUREMENT_LOW_BATTERY)
                        {
                            tlInformationSecound.Text = Screen.getMessage("Battery.PleaseRecharge");
                        }
                        else
                        {
                            tlInformationSecound.Visible = false;
                        }

                        smallRetryLabel.Visible = true;
                        cancelLabel.Visible = true;
                        // After a breakdown CANCEL is preselected, otherwise RETRY.
                        navigation[State.TEST_FINSIH].Current = breakdownDetected ? Button.CANCEL : Button.RETRY;
                        changeState(State.TEST_FINSIH);

                    }
                }
                lastProcessedHVState = hvState;
                return;
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                throw e;
            }
        }
        /// <summary>
        /// Explains why HV has not come on. Without any safety-circuit report, a timeout message
        /// appears once 2000 has passed since the last state change. Otherwise the message keyed to
        /// one of the listed open contacts is shown, and other reasons show nothing.
        /// </summary>
        private void safetyCircitNotReached()
        {
            if (hw.SafetyCircit == null)
            {
                if (Util.lastEventOlderThan(lastStageChange, 2000))
                {
                    showInformation(Screen.getMessage("General.Sc.Timeout"));
                }
                return;
            }

            if (hw.SafetyCircit.Safety != Const.Security.SC_NONE
                && (hw.SafetyCircit.Safety == Const.Security.SC_HVON
                    || hw.SafetyCircit.Safety == Const.Security.SC_FOHM
                    || hw.SafetyCircit.Safety == Const.Security.SC_KEYSW
                    || hw.SafetyCircit.Safety == Const.Security.SC_EMERG
                    || hw.SafetyCircit.Safety == Const.Security.SC_EXTKEYSW
                    || hw.SafetyCircit.Safety == Const.Security.SC_EXTEMERG))
            {
                showInformation(Screen.getMessage(Util.getKeyForEnableHvSecurity(hw.SafetyCircit.Safety)));
            }
        }

        #endregion

        #region processes
        /// <summary>
        /// Every state change goes through here. It logs the transition, keeps the previous state,
        /// and stamps the time used by the delayed checks in processCanMessage and
        /// safetyCircitNotReached.
        /// </summary>
        private void changeState(State newState)
        {
            TraceMonitor.Debug(string.Format("{0} --> {1}",
                this.state.ToString(), newState.ToString()));
            this.lastProcessedState = this.state;
            this.state = newState;
            this.lastStageChange = DateTime.Now.Ticks;

            // Let this override in the next ui loop, else the status can be unrecognized.
            this.stateChanged = true;
        }

        /// <summary>
        /// Called while still running when the reference or tolerance value is reached; it shows a
        /// note but does not stop the measurement or change state. The maximum is HiVoltage for
        /// SmartThump units and Voltage otherwise. Example: Voltage 8 and reference 5 give the
        /// SmallerMaxVoltage text and preselect ADJUST in the running buffer.
        /// </summary>
        private void noBreakdownDetected()
        {

            tlActualVoltage.Visible = false;
            tlCurrent.Visible = false;

            string msg;
            if (referenceVoltage < (getSettings().UnitSettings.UnitType == Const.UnitType.UN_SmartThump ? getSettings().UnitSettings.HiVoltage : getSettings().UnitSettings.Voltage))
            {
                msg = Screen.getMessage("Pinpointing.Message.NoBreakdown.SmallerMaxVoltage");
                navigation[State.MEASUREMENT_RUNNING].Current = Button.ADJUST;
            }
            else
            {
                msg = Screen.getMessage("Pinpointing.Message.NoBreakdown.WithMaxVoltage");
            }

            tlVMInformation.Text = msg;
            tlVMInformation.Visible = true;
        }

        /// <summary>
        /// Shows the information line and assigns the text only when it differs, so repeated calls
        /// from process each pass do not reset the label.
        /// </summary>
        private void showInformation(string msg)
        {
            if (!tlInformation.Visible)
            {
                tlInformation.Visible = true;
            }
            if (tlInformation.Text != null && msg.Equals(tlInformation.Text))
            {
                return;
            }
            tlInformation.Text = msg;
        }
        /// <summary>
        /// The voltage and current labels share the row of tlVMInformation at scaled y 260, so they
        /// are hidden before the message is shown.
        /// </summary>
        private void showVMInformation(string msg)
        {
            if (tlActualVoltage.Visible)
            {
                tlActualVoltage.Visible = false;
            }
            if (tlCurrent.Visible)
            {
                tlCurrent.Visible = false;
            }
            tlVMInformation.Text = msg;
            if (!tlVMInformation.Visible)
            {
                tlVMInformation.Visible = true;
            }
        }

        /// <summary>
        /// Resets the hardware's recorded abort reason and shows the meter and value labels. In
        /// manual-start mode it also shows start, adjust and cancel, with START preselected. A
        /// fresh BurningMeasurement replaces any earlier one, so earlier samples are dropped.
        /// </summary>
        private void prepareForMeasurement()
        {
            /* Prepare for measurement */
            hw.resetMeasurementAborted();

            // make informations labels invisible
            tlInformation.Visible = false;

            vm.Visible = true;
            if (!getSettings().MeasurementStartAutomatic)
            {
                startLabel.Visible = true;
                smallAdjustedLabel.Visible = true;
                smallCancelLabel.Visible = true;
            }

            tlActualVoltage.Visible = true;
            tlCurrent.Visible = true;

            if (!getSettings().MeasurementStartAutomatic)
            {
                navigation[State.MEASUREMENT_READY_FOR_START].Current = Button.START;
            }
            // refvalue in kV
            bm = new BurningMeasurement(referenceVoltage);
        }

        /// <summary>
        /// Hides the meter, values and start-phase buttons; the information lines, OK and retry
        /// buttons keep their visibility.
        /// </summary>
        private void invisibleGraphicElements()
        {
            vm.Visible = false;
            startLabel.Visible = false;
            smallAdjustedLabel.Visible = false;
            smallCancelLabel.Visible = false;
            cancelLabel.Visible = false;
            tlActualVoltage.Visible = false;
            tlCurrent.Visible = false;
            tlResistor.Visible = false;
        }

        /// <summary>
        /// kV divided by amperes gives kilo-ohms. Example: 2 kV at 10 mA is 2 / 0.01 = 200, shown
        /// as "200K" plus the ohm sign; 5 kV at 0.5 mA is 10000, shown as "&gt;1M". A current
        /// within 0.2 mA of the unit's maximum shows "&lt;20K", and below 0.1 mA shows "&gt;1M"
        /// without dividing.
        /// </summary>
        private void calcResistorValue(IOBoard.HVInfo hvinfo)
        {
            if (hvinfo.mA >= Settings.getInstance().UnitSettings.Current - 0.2)
            {
                tlResistor.Text = string.Format("<20K{0}", Convert.ToChar(getSettings().SpecialCharacterCodes.Ohm));
            }
            else if (hvinfo.mA < 0.1)
            {
                tlResistor.Text = string.Format(">1M{0}", Convert.ToChar(getSettings().SpecialCharacterCodes.Ohm));
            }
            else
            {
                double voltageResistor = hvinfo.kV / (hvinfo.mA / 1000.0);
                if (voltageResistor > 1000)
                {
                    tlResistor.Text = string.Format(">1M{0}", Convert.ToChar(getSettings().SpecialCharacterCodes.Ohm));
                }
                else if (voltageResistor < 20)
                {
                    tlResistor.Text = string.Format("<20K{0}", Convert.ToChar(getSettings().SpecialCharacterCodes.Ohm));
                }
                else
                {
                    tlResistor.Text = string.Format("{0}K{1}", Math.Round(voltageResistor, 0), Convert.ToChar(getSettings().SpecialCharacterCodes.Ohm));
                }
            }

            tlResistor.Visible = true;
        }

        /// <summary>
        /// Shows the latest sample and does nothing before the first one. A reading above the
        /// reference by less than 0.5 kV is shown as the reference. Example: reference 5 and sample
        /// 5.3 show 5.0kV, while 5.6 shows 5.6kV. The meter is also clamped to its MaxVoltage.
        /// </summary>
        private void updateMesaeurmentValue()
        {
            IOBoard.HVInfo value = bm.LastMeasurment;
            if (value == null)
            {
                return;
            }

            this.vm.VoltageValue = value.kV <= this.vm.MaxVoltage
                ? (value.kV > referenceVoltage && value.kV < referenceVoltage + 0.5) ? referenceVoltage : value.kV
                : vm.MaxVoltage;

            tlActualVoltage.Text = String.Format("{0:0.0}{1}", (value.kV > referenceVoltage && value.kV < referenceVoltage + 0.5) ? referenceVoltage : value.kV, Screen.getMessage("Format.kV"));
            // A current within 0.2 mA of the unit's maximum is rounded to a whole number. Example:
            // maximum 20 and reading 19.85 show "20.0mA".
            tlCurrent.Text = String.Format("{0:00.0}{1}", (value.mA >= getSettings().UnitSettings.Current - 0.2 ? Math.Round(value.mA, 0) : value.mA), Screen.getMessage("Format.mA"));
        }

        /// <summary>
        /// Maps the measurement's charge-up check to screen actions. Low battery ends as a timeout.
        /// Low resistance ends as a breakdown, with the highest measured kV, or 0, in the message.
        /// Reaching the reference or the tolerance range only shows the no-breakdown note, and
        /// NOTHING hides that note again.
        /// </summary>
        private void checkMeasurement()
        {
            Measurement.Event eventOccured = bm.checkChargingUp();

            switch (eventOccured)
            {
                case Measurement.Event.NOTHING:
                    if (tlVMInformation.Visible)
                    {
                        tlVMInformation.Visible = false;
                    }
                    break;

                case Measurement.Event.LOW_BATTERY:
                    stopMeasurement(Screen.getMessage("Battery.Low"), State.MEASUREMENT_TIMEOUT);
                    break;
                case Measurement.Event.NOVALUE_CHANGE:
                    // Users at TORTEDOR_SERVICE level or above are not stopped by these checks, so the
                    // run continues.
                    if (getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
                    {
                        stopMeasurement(Screen.getMessage("Burning.Message.NoValueChange"), State.MEASUREMENT_TIMEOUT);
                    }
                    break;
                case Measurement.Event.LOWRESISTENCE:
                    if (getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
                    {
                        stopMeasurement(String.Format(Screen.getMessage("Burning.Message.LowResistance"), bm.MaxMeasuredValue != null ? bm.MaxMeasuredValue.kV : 0, Screen.getMessage("Format.kV")), State.MEASUREMENT_BREAKDOWN);
                    }
                    break;

                case Measurement.Event.REFVALUE_REACHED:
                    noBreakdownDetected();
                    break;

                case Measurement.Event.TOLERANCE_RANGE_REACHED:
                    noBreakdownDetected();
                    TraceMonitor.Warn("Refvalue can't reached, use tolerance value");
                    break;

            }
        }

        /// <summary>
        /// Common abort path for user cancel, safety signals and unexpected HV states; all of them
        /// end in MESAUREMENT_ABORTED.
        /// </summary>
        private void measuermentAborted()
        {
            stopMeasurement(Screen.getMessage("Burning.Message.MeasurmentAborted"), State.MESAUREMENT_ABORTED);
        }

        /// <summary>
        /// Hides the measurement display, shows the reason in red, stops the charge toggle so no
        /// more reference messages are sent, enters the given end state and only then switches HV
        /// off. process then waits in that end state for discharge and HV off.
        /// </summary>
        private void stopMeasurement(String msg, State nextState)
        {
            invisibleGraphicElements();
            tlInformation.SolidBrush = new SolidBrush(Color.Red);
            showInformation(msg);

            if (tlVMInformation.Visible)
            {
                tlVMInformation.Visible = false;
            }

            charging = ChargingStep.Inaktive;
            descriptionLabel.Text = "";
            changeState(nextState);

            hw.HVOff();
        }

        #endregion

        #region User Interaction

        /// <summary>
        /// Update is called from the main ui thread.
        /// </summary>
        public override void update()
        {
            // process runs when something changed, on every call while charging or running so
            // samples are shown, and otherwise once 2000 has elapsed since the last run.
            // stateChanged is cleared before process, so a changeState inside it re-arms the next
            // run.
            if (this.stateChanged
                || state == State.MEASUREMENT_RESISTOR_CHARGE
                || state == State.MEASUREMENT_RESISTOR_CHARGE_REACHED
                || state == State.MEASUREMENT_RUNNING
                || Util.lastEventOlderThan(this.lastUpdateRun, 2000))
            {

                this.stateChanged = false;
                this.process();
                this.lastUpdateRun = System.DateTime.Now.Ticks;
            }
        }
        #endregion

        /// <summary>
        /// Result passed to leaveScreenEvent, carrying the chosen button and the state the screen
        /// was in when leaving.
        /// </summary>
        public class BurningTestScreenEventArgs : ScreenEventArgs
        {
            public SheathfaultTestScreen.Button ChosenItem { get; set; }
            public SheathfaultTestScreen.State LastState { get; set; }

            public BurningTestScreenEventArgs() { }
            public BurningTestScreenEventArgs(SheathfaultTestScreen.Button field, SheathfaultTestScreen.State lastState)
            {
                this.ChosenItem = field;
                this.LastState = lastState;
            }
            public BurningTestScreenEventArgs(SheathfaultTestScreen.Button field, SheathfaultTestScreen.State lastState, bool breakdownDetected, double breakdownDetectedAtVoltage, double referenceVoltage)
            {
                this.ChosenItem = field;
                this.LastState = lastState;
            }
        }

        /// <summary>
        /// Phases of the running-state reference toggle in process; Inaktive disables it.
        /// </summary>
        private enum ChargingStep
        {
            Inaktive, Charge, Wait
        }
    }
}
