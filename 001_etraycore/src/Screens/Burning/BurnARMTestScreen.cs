/*
 * Burning test screen for BurnARM that adds a take-shot button, a countdown and a live trace
 * screen to the base burning flow. When the measurement is about to run, it starts a countdown and
 * triggers the live trace. Countdown ticks update a caption on the UI thread, and expiry forwards
 * an OK to the trace screen. While measuring, CAN signals go to the trace screen, and each
 * measurement step updates it until it reports done. The trace screen is then disposed, cooldown
 * starts and the screen is left with a TAKE_SHOT result. Stopping or disposing the screen stops
 * the countdown and drops the trace screen.
 */
namespace etray_core.Screens.Burning {

    using System;

    using etray_core.gui.screen;

    public class BurnARMTestScreen : BurningTestScreen {
        /// <summary>
        /// Lets countdown ticks be marshalled onto the thread that owns classLabel through
        /// BeginInvoke.
        /// </summary>
        private delegate void UpdateTimerLabelDelegate(int secondsRemaining);

        private SelectableImageLabel takeShotLabel;
        /// <summary>
        /// Created in initializeBurningScreen and set to null once disposed. Every later use checks
        /// it for null, because it can be gone while the screen stays active.
        /// </summary>
        private Screen traceScreen;

        private CountdownTimer _countdownTimer;

        /// <summary>
        /// This constructor uses the charging-screen key. The second constructor lets the caller
        /// pass its own key.
        /// </summary>
        public BurnARMTestScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.BurnARMChargingScreen, size, etrayScreen) {

        }

        public BurnARMTestScreen(ScreenKey sk, System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(sk, size, etrayScreen) {

        }

        /// <summary>
        /// Stops the countdown first so no tick or expiry fires during teardown. The trace screen
        /// is disposed last and nulled, so later calls skip it.
        /// </summary>
        protected override void Dispose() {
            if (_countdownTimer != null) {
                _countdownTimer.Stop();
            }
            base.Dispose();
            invisibleGraphicElements();

            if (traceScreen != null) {
                traceScreen.Dispose();
                traceScreen = null;
            }
        }

        #region "BurningScreen Implementation"
        #region initializeBurningScreen
        protected override void initializeBurningScreen() {
            // this needs to be performed first, so the values are set
            base.initializeBurningScreen();

            takeShotLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);

            takeShotLabel.Visible = false;
            // The take-shot label takes the small cancel label's position and starts hidden. It is
            // shown only when the measurement is about to run.
            takeShotLabel.Location = smallCancelLabel.Location;

            // Added to etrayScreen's controls rather than to this screen's own controls.
            etrayScreen.Controls.Add(takeShotLabel);

            // Created here but only started later through the virtual key sent from the
            // pre-running state.
            traceScreen = new etray_core.MeasuringMethods.BurnArmLiveTraceScreen(etrayScreen.ClientRectangle.Size, etrayScreen);
        }
        #endregion

        /// <summary>
        /// Returns the method itself, so the ring buffer is built only when the base invokes the
        /// strategy.
        /// </summary>
        protected override RingBufferStrategy createMeasurementRunningStrategy() {
            return burnARMMeasurementRunningStrategy;
        }

        private RingBuffer<Button> burnARMMeasurementRunningStrategy() {

            // Navigation while running cycles between CANCEL and TAKE_SHOT, with CANCEL selected
            // first.
            RingBuffer<Button> result = new RingBuffer<Button>(new Button[] {
                Button.CANCEL,
                Button.TAKE_SHOT });

            result.Current = Button.CANCEL;

            // eventHander for change of selection
            result.valueChanged += new EventHandler<EventArgs>((sender, ea) => {
                // The handler reads the selection through navigation[State.MEASUREMENT_RUNNING]
                // rather than through result. It updates both labels' highlight and the
                // description text.
                cancelLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.CANCEL;
                takeShotLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.TAKE_SHOT;
                switch (navigation[State.MEASUREMENT_RUNNING].Current) {
                    case Button.CANCEL:
                        descriptionLabel.Text = Screen.getMessage("charging.cancel.description");
                    break;
                    case Button.TAKE_SHOT:
                        // The take-shot description has the BurnARM caption inserted into its
                        // translated template.
                        descriptionLabel.Text = String.Format(Screen.getMessage("BurningTestScreen.TakeFaultTraceDescription"), Screen.getMessage("BurnARM.Caption"));
                        break;
                    default:
                        descriptionLabel.Text = "";
                        break;
                }

            });


            return result;
        }

        protected override RingBufferStrategy createTestFinishStrategy() {
            return burnARMTestFinishStrategy;
        }

        protected override CurrentButtonStrategy createTestFinishButtonStrategy() {
            return burnARMTestFinishButtonStrategy;
        }

        /// <summary>
        /// OK is the only button when the test finishes, so it is also the one selected by default.
        /// </summary>
        private Button burnARMTestFinishButtonStrategy() {
            return Button.OK;
        }

        private RingBuffer<Button> burnARMTestFinishStrategy() {
            RingBuffer<Button> result = new RingBuffer<Button>(new Button[] {
                Button.OK });

            #region eventHandler
            // On every selection change, retry and cancel are hidden and OK is shown and
            // highlighted.
            result.valueChanged += new EventHandler<EventArgs>((sender, ea) => {
                smallRetryLabel.Visible = false;
                smallRetryLabel.Selected = false;
                cancelLabel.Visible = false;
                okLabel.Visible = true;
                okLabel.Selected = navigation[State.TEST_FINISH].Current == Button.OK;
            });
            #endregion

            return result;
        }


        /// <summary>
        /// The base handles the signal first. The trace screen receives it only while running or
        /// holding a value.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal) {
            base.processCanMessage(signal);
            if (state == State.MEASUREMENT_RUNNING || state == State.MEASUREMENT_HOLD_VALUE) {
                if (traceScreen != null) {
                    traceScreen.processCanMessage(signal);
                }
            }

        }

        /// <summary>
        /// Forwards only the BurnARMScreen key, and only in the pre-running state. Every other key
        /// is ignored, and the base handler is not called.
        /// </summary>
        public override void handleVirtualKey(ScreenKey key, ScreenStatePersistenz ssp) {
            if ((key == ScreenKey.BurnARMScreen) && (state == State.MEASUREMENT_RUNNING_PRE)) {
                traceScreen.handleVirtualKey(key, ssp);
            }
        }

        #region handleMeasurementRunningPreState
        protected override void handleMeasurementRunningPreState() {
            takeShotLabel.Visible = true;
            takeShotLabel.Selected = false;
            // A new countdown is created each time this state is entered, replacing any previous
            // one in the field.
            _countdownTimer = CountdownTimerFactory.create(ScreenKey.BurnARMChargingScreen);

            _countdownTimer.Tick +=
                new EventHandler<CountdownTimerEventArgs>
                    ((sender, args) => {
                    object secondsRemaining = args.SecondsRemaining;
                    // The seconds are boxed for BeginInvoke and unboxed to int when the delegate
                    // runs on classLabel's thread.
                    classLabel.BeginInvoke(new UpdateTimerLabelDelegate(UpdateBurnARMCountdownCaption), secondsRemaining);
                });

            _countdownTimer.TimerExpired +=
                new EventHandler(
                    (sender, args) => {
                        // When the countdown expires, it acts as an OK press on the trace screen,
                        // which is skipped if that screen is already gone.
                        if (traceScreen != null) {
                            traceScreen.okReleaseEvent(sender, args);
                        }
                    });

            _countdownTimer.Start();

            // The live trace starts before the base call, which is kept last because it creates
            // TraceData.
            startBurnARMiveTrace();

            // call it last since it creates TraceData
            base.handleMeasurementRunningPreState();
        }

        private void UpdateBurnARMCountdownCaption(int burnARMSecondsRemaining) {
            classLabel.Visible = true;
            // From 10 seconds down, the caption turns red. Nothing in this method sets it back.
            if (burnARMSecondsRemaining <= 10) {
                classLabel.SolidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
            }

            double secs = Convert.ToDouble(burnARMSecondsRemaining);
            TimeSpan t = TimeSpan.FromSeconds(secs);
            // For example, 75 seconds gives "01:15". Only the Minutes and Seconds parts are used,
            // so 3700 seconds shows as "01:40".
            string formattedRemaining = string.Format("{0:00}:{1:00}", t.Minutes, t.Seconds);

            classLabel.Text = formattedRemaining + " " +
                string.Format(Screen.getMessage("BurningTestScreen.BurnARMTimeRemaining"),
                    Screen.getMessage("MainScreen.Navigation.Measurement.BurnARM"));
        }

        #endregion

        #region handleMeasurement
        /// <summary>
        /// Each measurement step refreshes values and checks limits. The method then returns early
        /// while the trace screen still reports not done. Once it is done, the trace screen is
        /// disposed, the screen's elements are hidden, cooldown starts and the screen is left. If
        /// the trace screen is already null, nothing happens after the check.
        /// </summary>
        protected override void handleMeasurement() {
            updateMeasurementValue();
            checkMeasurement();
            if (traceScreen != null) {
                if (!traceScreen.isDone()) {
                    traceScreen.update();
                    return;
                }

                // cleanup
                traceScreen.Dispose();
                traceScreen = null;
                invisibleGraphicElements();

                // activate cool down here...
                activateCooldownTimerStrategy();
                // The leave event carries TAKE_SHOT together with the current state, breakdown
                // flag, breakdown voltage and reference voltage.
                leaveScreenEvent(
                    new BurningTestScreenEventArgs(
                        Button.TAKE_SHOT,
                        state,
                        breakdownDetected,
                        breakdownAtVoltage,
                        referenceVoltage));
            }
        }

        #endregion

        #region prepareForMeasurement
        /// <summary>
        /// Clears the aborted flag and shows the voltage and current labels. The start, adjust and
        /// cancel labels are shown, with START preselected, only when measurements do not start
        /// automatically. A new BurningMeasurement at the reference voltage is created on every
        /// call.
        /// </summary>
        protected override void prepareForMeasurement() {
            hw.resetMeasurementAborted();

            tlInformation.Visible = false;
            if (!Screen.getSettings().MeasurementStartAutomatic) {
                startLabel.Visible = true;
                smallAdjustedLabel.Visible = true;
                smallCancelLabel.Visible = true;
            }

            tlActualVoltage.Visible = true;
            tlCurrent.Visible = true;
            if (!Screen.getSettings().MeasurementStartAutomatic) {
                navigation[State.MEASUREMENT_READY_FOR_START].Current = Button.START;
            }

            bm = new BurningMeasurement(referenceVoltage);
        }
        #endregion

        // nasty because it actually needs to care about what the referring screen class (here RingBuffer<T>)
        // and the environment (here EtrayScreen) triggers..
        public override void okReleaseEvent(object sender, EventArgs ea) {
            // In high-voltage states, TAKE_SHOT forwards the OK to the trace screen, and every
            // button stops the countdown. In TEST_FINISH, cooldown starts instead. In all cases
            // the base handler runs afterwards.
            if (Util.contains(statesHVON, (int)state)) {
                switch (navigation[state].Current) {
                    case Button.TAKE_SHOT:
                        if (traceScreen != null) {
                            traceScreen.okReleaseEvent(sender, ea);
                        }
                        disableCountdownTimer();
                        break;
                    case Button.CANCEL:
                    default:
                        disableCountdownTimer();
                        break;
                }
            } else if (state == State.TEST_FINISH) {
                activateCooldownTimerStrategy();
            }
            base.okReleaseEvent(sender, ea);
        }

        private void activateCooldownTimerStrategy() {
            // The cooldown strategy is chosen by this screen's key and started from the current
            // time.
            var strat = CooldownStrategyFactory.createCooldownTimer(screenKey);
            strat.startCooldown(DateTime.Now);
        }

        private void startBurnARMiveTrace() {
            // A VIRTUAL button event carrying the current state triggers the live trace through
            // the virtual key handling.
            processVirtualKeyEvent(new BurningTestScreenEventArgs(Button.VIRTUAL, state));
        }

        private void disableCountdownTimer() {
            _countdownTimer.Stop();
            // Also hides the countdown caption.
            classLabel.Visible = false;
        }

        #region invisibleGraphicElements
        /// <summary>
        /// Hides the labels and clears the description, but leaves the countdown caption in
        /// classLabel as it is.
        /// </summary>
        protected override void invisibleGraphicElements() {
            startLabel.Visible = false;
            smallAdjustedLabel.Visible = false;
            smallCancelLabel.Visible = false;
            cancelLabel.Visible = false;
            tlActualVoltage.Visible = false;
            tlCurrent.Visible = false;
            tlResistor.Visible = false;
            takeShotLabel.Visible = false;
            descriptionLabel.Text = "";
        }
        #endregion

        #region updateMeasurementValue
        protected override void updateMeasurementValue() {
            // Nothing is updated until the measurement has a last reading.
            IOBoard.HVInfo info = bm.LastMeasurment;

            if (info == null) {
                return;
            }

            // A reading above the reference by less than 0.5 kV shows the reference instead. With
            // a reference of 8.0, a reading of 8.3 shows "8.0", while 8.6 and 7.9 show as
            // measured.
            tlActualVoltage.Text = String.Format("{0:0.0}{1}", info.kV > referenceVoltage && info.kV < referenceVoltage + 0.5 ? referenceVoltage : info.kV, Screen.getMessage("Format.kV"));
            Const.UnitType unitType = Screen.getSettings().UnitSettings.UnitType;

            // The current label's text and colour come from a strategy chosen by unit type and
            // current.
            BurningCurrentLabelStrategy b = BurningCurrentLabelFactory.createBurnCurrentLabelStrategy(unitType, info.mA);
            tlCurrent.Text = b.getLabelText();
            tlCurrent.SolidBrush = b.getLabelSolidBrush();
        }
        #endregion

        #region stopMeasurement
        /// <summary>
        /// Hides the labels and stops the countdown if one was created. It then runs the base stop,
        /// and the trace screen is dropped only after that.
        /// </summary>
        protected override void stopMeasurement(String msg, State nextState) {
            invisibleGraphicElements();
            if (_countdownTimer != null) {
                disableCountdownTimer();
            }
            base.stopMeasurement(msg, nextState);
            if (traceScreen != null) {
                traceScreen.Dispose();
                traceScreen = null;
            }
        }
        #endregion
        #endregion
    }
}
