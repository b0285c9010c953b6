/*
 * Runs a live burn/arm fault-trace screen. It reads the saved locate settings, builds the labels
 * and the trace plotter, and then loops through state-machine states: release a capture, wait for
 * a sync-buffer signal, plot the first raw fault trace, and capture again until OK is released. A
 * private screen state gates the whole loop: update and processCanMessage act only while it is
 * RUNNING or END_TRACE, okReleaseEvent sets END_TRACE, and the next pass through
 * PREPARE_FAULT_TRACE_OPTIONS_PANEL sets DONE, which isDone reports.
 * initializeScreen(ScreenStatePersistenz) must run first, because it creates the hardware handle,
 * trace sources, plotter and gain that later steps use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using etray_core.Capture;
using etray_analyze;
using System.Windows;


namespace etray_core.MeasuringMethods
{
    internal class BurnArmLiveTraceScreen : MeasuringMethodScreen
    {
        /// <summary>
        /// Screen-level lifecycle, kept separate from the state engine's states; it decides whether
        /// update and CAN signals reach the engine at all.
        /// </summary>
        private enum BurnArmLiveTraceState { NO_INIT, IDLE, RUNNING, END_TRACE, DONE };
        /// <summary>
        /// Starts as IDLE, so update does nothing until initializeScreen() switches to RUNNING;
        /// Dispose moves it to NO_INIT.
        /// </summary>
        private BurnArmLiveTraceState state = BurnArmLiveTraceState.IDLE;

        /// <summary>
        /// Terminal state built in setupMeasuringMethod; its handler always returns AGAIN, so once
        /// entered the engine stays there.
        /// </summary>
        protected State WAIT_FOR_TRACE_PROCESS_END;

        /// <summary>
        /// Uses the fixed BurnARMScreen key; the overload below lets the caller pass its own key.
        /// </summary>
        public BurnArmLiveTraceScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.BurnARMScreen, size, etrayScreen)
        {

        }

        public BurnArmLiveTraceScreen(etray_core.ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
            
        }

        /// <summary>
        /// Drops the fault and secondary fault traces and clears the trace list so the captured
        /// data can be collected. After that it disposes the base and sets NO_INIT, so update and
        /// processCanMessage stop acting.
        /// </summary>
        public override void Dispose()
        {
            // we need to release the reference to the raw data to let GC kick in, otherwise we may exhaust memeory
            if (tp != null && tp.TraceContainer != null)
            {
                if (tp.TraceContainer.FaultTrace != null)
                {
                    tp.TraceContainer.FaultTrace = null;
                }
                if (tp.TraceContainer.SecondaryFaultTrace != null)
                {
                    tp.TraceContainer.SecondaryFaultTrace = null;
                }
                if (tp.TraceContainer.TraceList != null && tp.TraceContainer.TraceList.Count > 0)
                {
                    this.traceContainer.TraceList.Clear();
                }
            }
            
            base.Dispose(true);
            state = BurnArmLiveTraceState.NO_INIT;
        }

        /// <summary>
        /// Every virtual key, whatever its value, rebuilds the screen from the given persistence
        /// object.
        /// </summary>
        public override void handleVirtualKey(etray_core.ScreenKey key, ScreenStatePersistenz ssp)
        {
            initializeScreen(ssp);
        }

        /// <summary>
        /// Only raises a flag; the state machine acts on it the next time
        /// PREPARE_FAULT_TRACE_OPTIONS_PANEL runs its In handler.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            state = BurnArmLiveTraceState.END_TRACE;
        }

        public override bool isDone()
        {
            return state == BurnArmLiveTraceState.DONE;
        }

        /// <summary>
        /// The persistence object must be a ScreenKeyValueMap, otherwise the cast throws. Missing
        /// keys leave the settings or the hipot result null. Controls are built every time, but the
        /// run is restored and started only when measuring settings exist; without them the screen
        /// state is left unchanged.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            ScreenKeyValueMap ss = (ScreenKeyValueMap)sea;
            // A value stored under this key that is not a LocateScreenState throws
            // InvalidCastException here.
            locateScreenState = ss.ContainsKey(KEY_MEASURING_SETTINGS) ? (MeasuringMethodScreen.LocateScreenState)ss.Value(KEY_MEASURING_SETTINGS) : null;
            hipotResult = ss.ContainsKey(KEY_HIPOT_INFORMATION) ? (Util.HipotResult)ss.Value(KEY_HIPOT_INFORMATION) : null;

            initialization();

            if (locateScreenState != null)
                initializeScreen();

            // will need this again if we have to restart...
            if (ss.ContainsKey(KEY_CHARGED_UP))
                ss.Remove(KEY_CHARGED_UP);
        }

        /// <summary>
        /// Builds every control, fetches the hardware and trace sources on the first call only, and
        /// creates a fresh TraceContainer each call. It throws if the hardware is not INIT_OK, by
        /// which point the labels have already been added to the screen.
        /// </summary>
        private void initialization()
        {
            descriptionLabel = new TextLabel();
            descriptionLabel.BackColor = Color.White;
            descriptionLabel.Font = getSettings().getSmallFont;
            descriptionLabel.ForeColor = Color.Black;
            descriptionLabel.Alignment = StringAlignment.Center;
            // The height is the font size plus 20 scaled pixels, and the width spans the whole
            // display; the next line pins the label to the bottom edge.
            descriptionLabel.Size = new Size(getSettings().DisplaySize.Width, (int)(descriptionLabel.Font.Size + Util.scaledHeight(20)));
            descriptionLabel.Name = "descriptionLabel";
            descriptionLabel.Location = new Point(0, getSettings().DisplaySize.Height - descriptionLabel.Size.Height);
            etrayScreen.Controls.Add(descriptionLabel);

            sbsCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            sbsNextLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            sbsNextStepLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.NEXTSTEP);
            sbsBackLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_BACK);
            sbsCancelShotLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            // Centred horizontally, with its bottom edge 50 scaled pixels above the display
            // bottom; the other small-bottom-bar labels are placed relative to this one.
            sbsNextLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - sbsNextLabel.Size.Width / 2, getSettings().DisplaySize.Height - Util.scaledHeight(50) - sbsNextLabel.Size.Height);
            sbsNextLabel.Visible = false;
            // The cancel-shot label shares the start label's slot, so at most one of the two
            // should be made visible at a time.
            sbsCancelShotLabel.Location = sbsNextLabel.Location;
            sbsCancelShotLabel.Visible = false;
            // Placed right of the start label with a 10-pixel scaled gap.
            sbsNextStepLabel.Location = new Point(sbsNextLabel.Location.X + sbsNextLabel.Size.Width + Util.scaledWidth(10), sbsNextLabel.Location.Y);
            sbsNextStepLabel.Visible = false;
            // Placed left of the start label, offset by the back label's width plus a 10-pixel
            // scaled gap.
            sbsCancelLabel.Location = new Point(sbsNextLabel.Location.X - sbsBackLabel.Size.Width - Util.scaledWidth(10), sbsNextLabel.Location.Y);
            sbsCancelLabel.Visible = false;
            // Inset from the bottom-left corner by a quarter of its own width and a quarter of its
            // own height.
            sbsBackLabel.Location = new Point(sbsBackLabel.Size.Width / 4, getSettings().DisplaySize.Height - sbsBackLabel.Height - (sbsBackLabel.Height / 4));
            sbsBackLabel.Visible = false;
            etrayScreen.Controls.Add(sbsNextLabel);
            etrayScreen.Controls.Add(sbsNextStepLabel);
            etrayScreen.Controls.Add(sbsCancelLabel);
            etrayScreen.Controls.Add(sbsBackLabel);
            etrayScreen.Controls.Add(sbsCancelShotLabel);

            CaptionLabel.Text = getCaptionLabelMessage();
            etrayScreen.turnNavigationLabelOff();

            // Resets the shared live-trace offset to 0 before a new live run.
            Memory.getInstance().LiveTraceOffset = 0;

            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            nextLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            retryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.RETRY);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            smallRetryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_RETRY);
            smallOptionSimpleLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            smallAutomaticLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_AUTOMATIC);

            // OK, start, next, cancel and retry all share this one centred slot 50 scaled pixels
            // above the bottom.
            okLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - okLabel.Size.Width / 2, getSettings().DisplaySize.Height - Util.scaledHeight(50) - okLabel.Size.Height);
            okLabel.Visible = false;
            startLabel.Location = okLabel.Location;
            startLabel.Visible = false;
            nextLabel.Location = okLabel.Location;
            nextLabel.Visible = false;
            cancelLabel.Location = okLabel.Location;
            cancelLabel.Visible = false;
            retryLabel.Location = okLabel.Location;
            retryLabel.Visible = false;
            smallOptionSimpleLabel.Location = new Point(startLabel.Location.X + startLabel.Size.Width + Util.scaledWidth(10), okLabel.Location.Y);
            smallOptionSimpleLabel.Visible = false;
            // With a manual TDR mode on a multishot board, small retry takes the adjust slot right
            // of start. Otherwise it sits in the bottom-left corner, like the back label.
            if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Settings.TDRMode.Manual
                && (Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT))
            {
                smallRetryLabel.Location = smallOptionSimpleLabel.Location;
                smallRetryLabel.Visible = false;
            }
            else
            {
                smallRetryLabel.Location = new Point(smallRetryLabel.Size.Width / 4, getSettings().DisplaySize.Height - smallRetryLabel.Height - (smallRetryLabel.Height / 4));
                smallRetryLabel.Visible = false;
            }
            smallCancelLabel.Location = new Point(startLabel.Location.X - smallOptionSimpleLabel.Size.Width - Util.scaledWidth(10), okLabel.Location.Y);
            smallCancelLabel.Visible = false;
            smallAutomaticLabel.Location = smallCancelLabel.Location;
            smallAutomaticLabel.Visible = false;
            // The hardware handle and both trace sources are created only when null, so they
            // survive repeated initialization.
            if (hw == null)
                hw = HardwareControllerSingleton.getInstance();
            if (traceDataSource == null)
            {
                traceDataSource = TraceDataFactory.createTraceDataSource();
            }
            if (faultTraceSource == null)
            {
                faultTraceSource = TraceDataFactory.createFaultTraceSource();
            }
            // A new container with an empty primary well trace; initializeScreen() later swaps in
            // the saved container when settings exist.
            traceContainer = new TraceContainer();
            traceContainer.PrimaryWellTrace = new Util.TraceData();
            if (hw.HardwareState != HardwareState.INIT_OK)
            {
                throw new Exception("HardwareBackend not in state INIT");
            }
            shootingLabel = new TextLabel();
            shootingLabel.Font = getSettings().getSmallFont;
            shootingLabel.Text = "";
            shootingLabel.SolidBrush = new SolidBrush(Color.Red);
            shootingLabel.Visible = false;
            Size preferredSize = shootingLabel.GetPreferedSize();
            shootingLabel.Size = new Size(preferredSize.Width + Util.scaledWidth(20), preferredSize.Height + Util.scaledHeight(20));
            // Centred horizontally on the same row as the OK label; its width and height are the
            // preferred size plus 20 scaled pixels.
            shootingLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - shootingLabel.Size.Width / 2, okLabel.Location.Y);

            etrayScreen.Controls.Add(apb);
            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(cancelLabel);
            etrayScreen.Controls.Add(startLabel);
            etrayScreen.Controls.Add(nextLabel);
            etrayScreen.Controls.Add(retryLabel);
            etrayScreen.Controls.Add(smallOptionSimpleLabel);
            etrayScreen.Controls.Add(smallRetryLabel);
            etrayScreen.Controls.Add(smallCancelLabel);
            etrayScreen.Controls.Add(smallAutomaticLabel);
            etrayScreen.Controls.Add(shootingLabel);
            if (tp == null)
            {
                tp = new TracePlotterPictureBox();
            }

            // Resizes only when the plotter differs from full display width by 225 pixels high,
            // and passes the new size to setSize as well.
            if (tp.Size.Width != SettingsSingleton.getInstance().DisplaySize.Width || tp.Size.Height != 225)
            {
                tp.Size = new Size(SettingsSingleton.getInstance().DisplaySize.Width, 225);
                tp.setSize(tp.Size);
            }

            tp.Location = new Point(10, 95);
            tp.Visible = false;
            tp.TraceContainer = traceContainer;
            tp.DrawMode = GraphicalTracePlotter.DrawMode.DRAW_WITH_ONE_LAYER;
            tp.ZeroPointPosForce = getZeroPoint();
            tp.CursorOneEnabled = false;
            tp.CursorTwoEnabled = false;
            tp.CableEndEnabled = false;
            // The view starts at the zero point's buffer index and is 180 samples wide. It is
            // widened to at least the index of 5.0, then clipped so start plus width stays within
            // TdrRangeSize. Example: start 100 and range 256 give a width of 256 - 100 = 156.
            tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            tp.ViewPos.Width = 180;
            if (tp.ViewPos.Width < tp.ConvertTimeInBufIdx(5.0))
            {
                tp.ViewPos.Width = tp.ConvertTimeInBufIdx(5.0);
            }
            if (tp.ViewPos.Width + tp.ViewPos.Start > SettingsSingleton.getInstance().TdrRangeSize)
            {
                tp.ViewPos.Width = SettingsSingleton.getInstance().TdrRangeSize - tp.ViewPos.Start;
            }
            tp.TraceContainer.PrimaryWellTrace.VerticalOffset = 0;
            // The default comes from a constant; initializeScreen() overwrites it with the saved
            // LiveCapteringEnabled value.
            liveCaptureEnabled = Const.LiveCapteringByDefaultEnabled;

            tp.BringToFront();
            tp.LengthConverter = new LengthConverter();
            etrayScreen.Controls.Add(tp);
            analyzer = AnalyzerFactory.newAnalyzer();
            // Also runs again in initializeScreen(), where each In and Leave handler is reassigned
            // and the wait state is rebuilt.
            setupMeasuringMethod();
            stateEngine.Log = (string str) => TraceMonitor.Debug(str);


            Const.CaptureBoardType board = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;

            // The gain type depends on the board type; its index is set later from the saved
            // settings.
            _gain = GainFactory.createGain(board);
        }

        /// <summary>
        /// Requires locateScreenState to be non-null, which initializeScreen(ScreenStatePersistenz)
        /// checks. It restores the run flags and results and points both the plotter and the screen
        /// at the saved container, replacing the one built in initialization. It then starts the
        /// engine at MEASUREMENT_HV_RELEASE_START and sets RUNNING so update begins checking
        /// states.
        /// </summary>
        public override void initializeScreen()
        {
            _gain.Index = locateScreenState.GainIndex;
            firstMeasurementRun = locateScreenState.FirstMeasurementRun;
            lastMeasurementRunNoTrigger = locateScreenState.NoTriggerLastRun;
            transformerSensibility = locateScreenState.TransformerSensibility;
            transformerSearchRealized = locateScreenState.TransformerSearchRealized;
            hipotResult = locateScreenState.HipotResult;
            calibrationResult = locateScreenState.CalibrationResult;
            this.liveCaptureEnabled = locateScreenState.LiveCapteringEnabled;
            shootReleased = locateScreenState.ShootReleased;
            cableEndMoved = locateScreenState.CableEndMoved;
            searchTransformersWithChangedSetup = locateScreenState.SearchTransformersWithChangedSetup;
            // go to the point where we left the HV and let the new calc run
            reopenMode = false;
            this.tp.PlotterSettings = locateScreenState.TracePlotterSetup;
            this.tp.TraceContainer = locateScreenState.TraceContainer;
            this.traceContainer = locateScreenState.TraceContainer;
            setupMeasuringMethod();
            this.stateEngine.setStartState(MEASUREMENT_HV_RELEASE_START);
            state = BurnArmLiveTraceState.RUNNING;
        }


        // setup stateMachine:
        public override void setupMeasuringMethod()
        {
            // The base call runs first so the states it sets up exist before handlers are attached
            // to them below.
            base.setupMeasuringMethod();

            #region MEASUREMENT_HV_RELEASE_START
            // On entry: refreshes the caption, disables all buttons, shows and redraws the
            // plotter, then moves straight to MEASUREMENT_HV_RELEASE_BY_AUTOMATIC.
            MEASUREMENT_HV_RELEASE_START.In = (isa) =>
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                tp.Visible = true;
                tp.TraceBufferUpdated();
                stateEngine.performTo(MEASUREMENT_HV_RELEASE_BY_AUTOMATIC);
                return Transition.TransitionState.NEXT;
            };

            // On leaving the start state, clears the first-run and no-trigger flags. It then
            // builds a capture config for the burn-arm live strategy from the board and unit
            // types, updates the plotter's visible range and sends the capture command. Every
            // cycle back through this state therefore starts a new capture.
            MEASUREMENT_HV_RELEASE_START.Leave = (lsa) =>
            {
                firstMeasurementRun = false;
                lastMeasurementRunNoTrigger = false;
                
                Const.CaptureBoardType board = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType unit = SettingsSingleton.getInstance().UnitSettings.UnitType;

                ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(board, unit);
                FaultAcquisitionStrategy strategy = FaultAcquisitionStrategyFactory.createFaultAcquisitionStrategy(FaultAcquisitionStrategyFactory.FaultAcquisitionStrategyType.BURN_ARM_LIVE_STRATEGY);
                CaptureConfig config = strategy.getFaultCommandCaptureConfig(builder);
                tp.HandleVisibleRange();
                sendCaptureCMD(config);
                return Transition.TransitionState.NEXT;
            };

            MEASUREMENT_HV_RELEASE_START.addNextState(MEASUREMENT_TRIGGER_RECEIVED);
            #endregion

            #region MEASUREMENT_TRIGGER_RECEIVED
            // Forces live capture on. When the container holds both a secondary well trace and a
            // fault trace, it redraws with the new buffer, clears the background message and goes
            // to the options-panel state; otherwise it goes to AFTER_MEASUREMENT.
            MEASUREMENT_TRIGGER_RECEIVED.In = (isa) =>
            {
                this.liveCaptureEnabled = true;
                if (this.traceContainer != null && this.traceContainer.SecondaryWellTrace != null && this.traceContainer.FaultTrace != null)
                {
                    tp.TraceBufferUpdated(true);
                    tp.BackgroundMsg = "";
                    stateEngine.performTo("PREPARE_FAULT_TRACE_OPTIONS_PANEL");
                    return Transition.TransitionState.NONE;
                }
                else
                {
                    stateEngine.performTo("AFTER_MEASUREMENT");
                    return Transition.TransitionState.NONE;
                }
            };
            #endregion

            // The loop point of the live run. If OK was released, it parks the engine in the wait
            // state and sets DONE, so update stops calling stateEngine.check. Otherwise it returns
            // AGAIN until lastEventOlderThan reports that the entry time is past the 250
            // threshold, and then goes back to the start state for another capture.
            PREPARE_FAULT_TRACE_OPTIONS_PANEL.In = (isa) =>
            {
                if (state == BurnArmLiveTraceState.END_TRACE)
                {
                    stateEngine.performTo(WAIT_FOR_TRACE_PROCESS_END);
                    state = BurnArmLiveTraceState.DONE;
                    return Transition.TransitionState.NEXT;
                }
                else
                {
                    if (Util.lastEventOlderThan(isa.Since, 250))
                    {
                        stateEngine.performTo(MEASUREMENT_HV_RELEASE_START);
                        return Transition.TransitionState.NONE;
                    }
                    else
                    {
                        return Transition.TransitionState.AGAIN;                        
                    }
                }
            };

            // Its handler always returns AGAIN and has no next states, so the engine stays here
            // until the screen is reinitialized.
            WAIT_FOR_TRACE_PROCESS_END = new State("WAIT_FOR_TRACE_PROCESS_END", (InStateArgs isa) => 
            {
                
                return Transition.TransitionState.AGAIN;
            });

            #region internal transitions (transition without trigger)
            // Transitions that need no external trigger: trigger-received goes to the options
            // panel, and the options panel goes either back to the start or to the wait state.
            MEASUREMENT_TRIGGER_RECEIVED.addNextState(PREPARE_FAULT_TRACE_OPTIONS_PANEL);
            PREPARE_FAULT_TRACE_OPTIONS_PANEL.addNextState(this.MEASUREMENT_HV_RELEASE_START);
            PREPARE_FAULT_TRACE_OPTIONS_PANEL.addNextState(WAIT_FOR_TRACE_PROCESS_END);

            #endregion
        }

        /// <summary>
        /// Only RUNNING and END_TRACE drive the base update and the state engine; NO_INIT, IDLE and
        /// DONE leave the screen idle.
        /// </summary>
        public override void update()
        {
            switch (state)
            {
                case BurnArmLiveTraceState.NO_INIT:
                case BurnArmLiveTraceState.IDLE:
                    break;
                case BurnArmLiveTraceState.RUNNING:
                case BurnArmLiveTraceState.END_TRACE:
                    base.update();
                    stateEngine.check();
                    break;
                case BurnArmLiveTraceState.DONE:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only on SI_TDR_SYNCBUF while RUNNING or END_TRACE. It records the board type and
        /// software version on every such signal, but builds traces only when the engine is in
        /// MEASUREMENT_HV_RELEASED, and then moves the engine to MEASUREMENT_TRIGGER_RECEIVED.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            if (state == BurnArmLiveTraceState.RUNNING || state == BurnArmLiveTraceState.END_TRACE)
            {
                switch (signal.SignalTyp)
                {
                    case Const.Signal.SI_TDR_SYNCBUF:

                        #region Measured SetupSettings translation
                        traceContainer.PulseBoardType = Screen.getSettings().UnitSettings.CaptureBoardType;
                        traceContainer.SWVersion = Const.SW_VERSION;
                        #endregion

                        if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASED)
                        {
                            // Takes a copy of the fault source's trace list so later captures are
                            // read into the source rather than into this container's list.
                            traceContainer.RawFaultTraceList = this.faultTraceSource.CloneTraceDataList();
                            Settings.TDRMode unitModeType = Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);
                            Const.CaptureBoardType boardType = Screen.getSettings().UnitSettings.CaptureBoardType;
                            TraceContainerVisitorFactory.FaultSelectionAlgo traceSelectionAlgo = TraceContainerVisitorFactory.FaultSelectionAlgo.GroupedThenBinned;
                            var traceVisitor = TraceContainerVisitorFactory.createMultishotTraceContainerVisitor(unitModeType, traceSelectionAlgo, this._range);
                            // The first raw trace becomes the fault, optimal and secondary trace
                            // all at once. They are the same object, so the vertical offset set on
                            // the next lines applies to all three.
                            traceContainer.FaultTrace = traceContainer.RawFaultTraceList[0];
                            ITraceOffsetCalculator calculator = new MultishotDisplayTraceOffsetCalculator();
                            traceContainer.FaultTrace.VerticalOffset = calculator.calculateOffset(traceContainer.RawFaultTraceList[0]);
                            traceContainer.OptimalFaultTrace = traceContainer.FaultTrace;
                            traceContainer.SecondaryFaultTrace = traceContainer.FaultTrace;
                            Settings.TDRMode unitMode = Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode);
                            FaultTraceIteratorStrategyArgs args = new FaultTraceIteratorStrategyArgs(unitMode, this.traceContainer, this._range, FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace, false);
                            // Rebuilds the multishot iterator strategy over this container on each
                            // sync, in dual compound-trace mode.
                            faultTraceIteratorStrategy = etray_core.Capture.FaultTraceIteratorStrategyFactory.createMultishotFaultTraceIteratorStrategy(args);
                            traceContainer.TDRMode = Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);
                            stateEngine.performTo(MEASUREMENT_TRIGGER_RECEIVED);
                        }
                        break;
                }
            }
        }
    }
}
