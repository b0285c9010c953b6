using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using etray_analyze;
using etray_core.Capture;
using etray_core.gui.screen;

namespace etray_core.MeasuringMethods
{
    /// <summary>
    /// Initialisation of the screen (controls, hardware access, restored measurement), the
    /// navigation of the button bar and option icons, the zoom helpers and the trace updates
    /// from the capture board.
    /// </summary>
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        #region initialisation
        /// <summary>
        /// Takes the measurement handed over by the previous screen (KEY_MEASURING_SETTINGS), the
        /// hipot result and the sectionalizing mode and builds the screen. Coming back from an
        /// option choice (KEY_SELECTED_OPTION) the measurement resumes at the chosen option's
        /// function, or at STATE_ON_REENTRY when none was chosen. Coming back charged up or after
        /// an aborted charge, the subclasses choose the way on, so the engine stays at START.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            ScreenKeyValueMap map = sea as ScreenKeyValueMap;

            locateScreenState = null;
            if (map != null)
            {
                if (map.ContainsKey(KEY_MEASURING_SETTINGS))
                {
                    locateScreenState = map.Value(KEY_MEASURING_SETTINGS) as LocateScreenState;
                }
                // The trace chosen in the trace memory (Load) is the one FUNC_REOPEN_TRACE opens.
                List<Util.TraceInfo> chosenTraces = map.Value(Const.KEY_TRACES_FOR_PROCESSING) as List<Util.TraceInfo>;
                if (locateScreenState != null && chosenTraces != null && chosenTraces.Count > 0)
                {
                    locateScreenState.ReopendTrace = chosenTraces[0];
                    map.Remove(Const.KEY_TRACES_FOR_PROCESSING);
                }
                if (map.ContainsKey(KEY_HIPOT_INFORMATION))
                {
                    hipotResult = map.Value(KEY_HIPOT_INFORMATION) as Util.HipotResult;
                }
                if (map.ContainsKey(KEY_SECTIONALIZING_MODE) && map.Value(KEY_SECTIONALIZING_MODE) is bool)
                {
                    executeSectionalizing = (bool)map.Value(KEY_SECTIONALIZING_MODE);
                }
            }

            bool reentry = locateScreenState != null
                && map.ContainsKey(KEY_SELECTED_OPTION)
                && !isFlagSet(map, KEY_CHARGED_UP)
                && !isFlagSet(map, KEY_CHARGED_UP_ABORTED)
                && !map.ContainsKey(KEY_HVPS_ABORTED);

            initializeScreen();

            if (reentry)
            {
                State resumeAt = STATE_ON_REENTRY;
                if (map.Value(KEY_SELECTED_OPTION) is Const.Option)
                {
                    State optionState = func2State((Const.Option)map.Value(KEY_SELECTED_OPTION));
                    if (optionState != null)
                    {
                        resumeAt = optionState;
                    }
                }
                if (resumeAt != null)
                {
                    // Leaves START straight for the target, so the target's enter handler sets up
                    // its navigation and capture as on a normal visit.
                    stateEngine.performToByEmptyTransition(resumeAt);
                }
                // The choice is used once; a later initialisation starts normally again.
                map.Remove(KEY_SELECTED_OPTION);
            }
        }

        private static bool isFlagSet(ScreenKeyValueMap map, string key)
        {
            return map.ContainsKey(key) && map.Value(key) is bool && (bool)map.Value(key);
        }

        /// <summary>
        /// Builds the controls of the measuring screen, connects the hardware and the trace
        /// sources, restores a handed-over measurement and sets up the state machine.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOff();

            createNavigationLabels();

            if (apb == null)
            {
                apb = new AnimatedProgressBar();
                apb.Font = Screen.getSettings().getDefaultFont;
                apb.Size = new Size(Screen.getSettings().DisplaySize.Width - Util.scaledWidth(40), Util.scaledHeight(60));
                apb.Location = new Point(Util.scaledWidth(20), (Screen.getSettings().DisplaySize.Height - apb.Size.Height) / 2);
            }
            apb.Visible = false;
            apb.EnableTimer = false;

            // The label shows the surge while the HV is released and the discharge afterwards; it
            // is sized for the longer of the two texts.
            shootingLabel = new TextLabel();
            shootingLabel.Font = Screen.getSettings().getSmallFont;
            shootingLabel.SolidBrush = new SolidBrush(Color.Red);
            shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
            Size preferred = shootingLabel.GetPreferedSize();
            shootingLabel.Text = Screen.getMessage("Locate.Message.Shooting");
            Size preferredShooting = shootingLabel.GetPreferedSize();
            shootingLabel.Size = new Size(Math.Max(preferred.Width, preferredShooting.Width) + Util.scaledWidth(20),
                Math.Max(preferred.Height, preferredShooting.Height) + Util.scaledHeight(20));
            shootingLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - shootingLabel.Size.Width / 2, okLabel.Location.Y);
            shootingLabel.Visible = false;

            // The status lines belong to the controls cleared above; they are made again when a
            // calibration needs them.
            IntermStatus1st = null;
            IntermStatus2nd = null;
            ftBestValuesCapturedMessage = null;

            if (hw == null)
            {
                hw = HardwareControllerSingleton.getInstance();
            }
            if (traceDataSource == null)
            {
                traceDataSource = TraceDataFactory.createTraceDataSource();
            }
            if (faultTraceSource == null)
            {
                faultTraceSource = TraceDataFactory.createFaultTraceSource();
            }

            Const.CaptureBoardType board = Screen.getSettings().UnitSettings.CaptureBoardType;
            if (_gain == null)
            {
                _gain = GainFactory.createGain(board);
            }
            if (_range == null)
            {
                _range = RangeFactory.createRange(board, Screen.getSettings().UnitSettings.ExtendedRange, Memory.getInstance().IsIceMode);
            }
            if (analyzer == null)
            {
                analyzer = AnalyzerFactory.newAnalyzer();
            }

            if (locateScreenState != null && locateScreenState.TraceContainer != null)
            {
                traceContainer = locateScreenState.TraceContainer;
            }
            else
            {
                traceContainer = new TraceContainer();
                traceContainer.PrimaryWellTrace = new Util.TraceData();
            }

            createTracePlotter();

            if (locateScreenState != null)
            {
                restoreScreenState(locateScreenState);
            }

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
            etrayScreen.Controls.Add(tp);

            setupMeasuringMethod();
            stateEngine.Log = (string str) => TraceMonitor.Debug(str);

            // The states read and write the measurement state while they run (e.g. the first-run
            // flag on release), so a fresh measurement gets one from the start.
            if (locateScreenState == null)
            {
                locateScreenState = getScreenState();
            }

            CaptionLabel.Text = getCaptionLabelMessage();
        }

        /// <summary>
        /// The big buttons share the centre slot 50 scaled pixels above the bottom edge; small
        /// cancel and automatic sit left of it, the options button right of it, and small retry
        /// beside start in manual multishot mode, else in the bottom-left corner.
        /// </summary>
        private void createNavigationLabels()
        {
            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            nextLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
            retryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.RETRY);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            smallRetryLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_RETRY);
            smallOptionSimpleLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
            smallAutomaticLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_AUTOMATIC);

            okLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - okLabel.Size.Width / 2,
                Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - okLabel.Size.Height);
            startLabel.Location = okLabel.Location;
            nextLabel.Location = okLabel.Location;
            cancelLabel.Location = okLabel.Location;
            retryLabel.Location = okLabel.Location;
            smallOptionSimpleLabel.Location = new Point(startLabel.Location.X + startLabel.Size.Width + Util.scaledWidth(10), okLabel.Location.Y);
            if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Settings.TDRMode.Manual
                && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
            {
                smallRetryLabel.Location = smallOptionSimpleLabel.Location;
            }
            else
            {
                smallRetryLabel.Location = new Point(smallRetryLabel.Size.Width / 4,
                    Screen.getSettings().DisplaySize.Height - smallRetryLabel.Height - smallRetryLabel.Height / 4);
            }
            smallCancelLabel.Location = new Point(startLabel.Location.X - smallOptionSimpleLabel.Size.Width - Util.scaledWidth(10), okLabel.Location.Y);
            smallAutomaticLabel.Location = smallCancelLabel.Location;

            foreach (SelectableImageLabel label in new SelectableImageLabel[] { okLabel, startLabel, nextLabel, cancelLabel, retryLabel,
                smallCancelLabel, smallRetryLabel, smallOptionSimpleLabel, smallAutomaticLabel })
            {
                label.Visible = false;
            }
        }

        /// <summary>
        /// The plotter is made once and reused; it opens at the zero point, 180 samples wide but
        /// never narrower than 5 µs, and never past the end of the TDR range.
        /// </summary>
        private void createTracePlotter()
        {
            if (tp == null)
            {
                tp = new TracePlotterPictureBox();
            }
            if (tp.Size.Width != Screen.getSettings().DisplaySize.Width || tp.Size.Height != 225)
            {
                tp.Size = new Size(Screen.getSettings().DisplaySize.Width, 225);
                tp.setSize(tp.Size);
            }
            tp.Location = new Point(10, 95);
            tp.Visible = false;
            tp.LengthConverter = new LengthConverter();
            tp.TraceContainer = traceContainer;
            tp.DrawMode = GraphicalTracePlotter.DrawMode.DRAW_WITH_ONE_LAYER;
            tp.ZeroPointPosForce = getZeroPoint();
            tp.CursorOneEnabled = false;
            tp.CursorTwoEnabled = false;
            tp.CableEndEnabled = false;

            tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            tp.ViewPos.Width = 180;
            if (tp.ViewPos.Width < tp.ConvertTimeInBufIdx(5.0))
            {
                tp.ViewPos.Width = tp.ConvertTimeInBufIdx(5.0);
            }
            if (tp.ViewPos.Width + tp.ViewPos.Start > Screen.getSettings().TdrRangeSize)
            {
                tp.ViewPos.Width = Screen.getSettings().TdrRangeSize - tp.ViewPos.Start;
            }
            updateZoomfactor();
            tp.BringToFront();
        }

        /// <summary>
        /// Takes over the values of a handed-over measurement; the plotter shows its traces with
        /// its plotter setup.
        /// </summary>
        private void restoreScreenState(LocateScreenState state)
        {
            _gain.Index = state.GainIndex;
            firstMeasurementRun = state.FirstMeasurementRun;
            lastMeasurementRunNoTrigger = state.NoTriggerLastRun;
            transformerSensibility = state.TransformerSensibility;
            transformerSearchRealized = state.TransformerSearchRealized;
            hipotResult = state.HipotResult ?? hipotResult;
            calibrationResult = state.CalibrationResult;
            liveCaptureEnabled = state.LiveCapteringEnabled;
            shootReleased = state.ShootReleased;
            cableEndMoved = state.CableEndMoved;
            justTDRCableEndConfirmed = state.JustTDRCableEndConfirmed;
            searchTransformersWithChangedSetup = state.SearchTransformersWithChangedSetup;
            executeSectionalizing = executeSectionalizing || state.InSectionalizingMode;
            reopenMode = false;

            if (state.TracePlotterSetup != null)
            {
                tp.PlotterSettings = state.TracePlotterSetup;
            }
            if (state.TraceContainer != null)
            {
                traceContainer = state.TraceContainer;
                tp.TraceContainer = traceContainer;
            }
        }
        #endregion

        #region trace updates
        /// <summary>
        /// A sync buffer of the capture board is the fault trace while the HV is released, and a
        /// new live well trace in every other state (unless a stored trace is reopened). The
        /// calibration sees every signal, as it waits for the buffers of its own captures.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            Calibration.getInstance().processCanMessage(signal);

            if (signal.SignalTyp != Const.Signal.SI_TDR_SYNCBUF || traceContainer == null || tp == null)
            {
                base.processCanMessage(signal);
                return;
            }

            traceContainer.SWVersion = Const.SW_VERSION;
            traceContainer.PulseBoardType = Screen.getSettings().UnitSettings.CaptureBoardType;

            if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASED)
            {
                takeFaultTrace();
            }
            else if (!reopenMode && liveCaptureEnabled)
            {
                TracePlotterPictureBoxUpdater tppbUpdater =
                    TracePlotterPictureBoxUpdaterFactory.createTracePlotterPictureBoxUpdater(!Screen.getSettings().SimulateBackend, tp);
                TraceUpdater traceUpdater = TraceUpdaterFactory.createTraceUpdater(Screen.getSettings().UnitSettings.CaptureBoardType,
                    new TraceUpdaterParams(traceDataSource, traceContainer, Memory.getInstance().LiveTraceOffset, tppbUpdater));
                if (traceUpdater != null)
                {
                    traceUpdater.updateTrace();
                }
            }
        }

        /// <summary>
        /// Multishot boards deliver a list of raw shots: they are grouped, offset for display and
        /// iterated by the strategy of the TDR mode; manual mode then goes to the fault trace
        /// options. Single-shot boards deliver the fault trace itself.
        /// </summary>
        private void takeFaultTrace()
        {
            Settings.TDRMode tdrMode = Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);
            if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
            {
                traceContainer.RawFaultTraceList = faultTraceSource.CloneTraceDataList();
                TraceContainerVisitor visitor = TraceContainerVisitorFactory.createMultishotTraceContainerVisitor(tdrMode,
                    TraceContainerVisitorFactory.FaultSelectionAlgo.GroupedThenBinned, _range);
                traceContainer.accept(visitor);

                ITraceOffsetCalculator offsetCalculator = new MultishotDisplayTraceOffsetCalculator();
                foreach (Util.TraceData rawTrace in traceContainer.RawFaultTraceList)
                {
                    rawTrace.VerticalOffset = offsetCalculator.calculateOffset(rawTrace);
                }

                FaultTraceIteratorStrategyArgs args = new FaultTraceIteratorStrategyArgs(tdrMode, traceContainer, _range,
                    FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace, false);
                faultTraceIteratorStrategy = FaultTraceIteratorStrategyFactory.createMultishotFaultTraceIteratorStrategy(args);
                traceContainer.TDRMode = tdrMode;

                stateEngine.setStartState(Settings.TDRMode.Manual == tdrMode ? PREPARE_FAULT_TRACE_OPTIONS_PANEL : MEASUREMENT_TRIGGER_RECEIVED);
            }
            else
            {
                traceContainer.FaultTrace = traceDataSource.CloneTraceData();
                stateEngine.setStartState(MEASUREMENT_TRIGGER_RECEIVED);
            }
        }
        #endregion

        #region navigation
        /// <summary>
        /// The buttons of the measuring screen in the order the keys cycle through them, from
        /// left to right on the screen, with the label that shows each (null: no own label).
        /// </summary>
        private KeyValuePair<Button, SelectableImageLabel>[] getNavigationButtonLabels()
        {
            return new KeyValuePair<Button, SelectableImageLabel>[]
            {
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_RETRY, smallRetryLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_CANCEL, smallCancelLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_AUTOMATIC, smallAutomaticLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_DIRECT1, null),
                new KeyValuePair<Button, SelectableImageLabel>(Button.CANCEL, cancelLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.CANCEL_CHARGED_UP_MEASUREMENT, cancelLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.RETRY, retryLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.START, startLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.NEXT, nextLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.OK, okLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_OK1, null),
                new KeyValuePair<Button, SelectableImageLabel>(Button.SMALL_OK2, null),
                new KeyValuePair<Button, SelectableImageLabel>(Button.CHARGED_UP_RETRY, smallRetryLabel),
                new KeyValuePair<Button, SelectableImageLabel>(Button.OPTION_SIMPLE, smallOptionSimpleLabel),
            };
        }

        /// <summary>
        /// Adds the measuring buttons set in flags to the ring the base class builds for the
        /// step-by-step buttons, shows their labels and moves the highlight with the selection.
        /// The centre buttons go back to the centre slot, which the option panel may have used.
        /// </summary>
        protected override void setupCurrentNavigation(Int64 flags)
        {
            base.setupCurrentNavigation(flags);

            if (okLabel == null)
            {
                // The labels are not built yet; only the step-by-step buttons exist.
                return;
            }
            startLabel.Location = okLabel.Location;
            nextLabel.Location = okLabel.Location;

            KeyValuePair<Button, SelectableImageLabel>[] buttons = getNavigationButtonLabels();
            foreach (KeyValuePair<Button, SelectableImageLabel> entry in buttons)
            {
                if (entry.Value != null)
                {
                    entry.Value.Visible = false;
                    entry.Value.Selected = false;
                }
            }
            foreach (KeyValuePair<Button, SelectableImageLabel> entry in buttons)
            {
                if ((flags & (Int64)entry.Key) == (Int64)entry.Key)
                {
                    navigation.Add(entry.Key);
                    if (entry.Value != null)
                    {
                        entry.Value.Visible = true;
                        entry.Value.BringToFront();
                    }
                }
            }

            if (flags != this.BUTTON_DISABLE_ALL)
            {
                navigation.valueChanged += delegate(object sender, EventArgs ea)
                {
                    Button current = navigation.Current;
                    foreach (KeyValuePair<Button, SelectableImageLabel> entry in buttons)
                    {
                        if (entry.Value != null && entry.Value.Visible)
                        {
                            bool selected = false;
                            foreach (KeyValuePair<Button, SelectableImageLabel> other in buttons)
                            {
                                if (other.Value == entry.Value && other.Key == current)
                                {
                                    selected = true;
                                }
                            }
                            entry.Value.Selected = selected;
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Option panel: the option icons are laid out around OK, those up to okPosition to its
        /// left and the rest to its right, one icon slot (iconSpace) apart; icons that do not fit
        /// on the display stay hidden. In manual multishot mode the start (before a shot) or next
        /// (after it) button sits directly left of OK, so the fault trace can be started from the
        /// panel. The description shows the text of the selected icon.
        /// </summary>
        protected virtual void setupCurrentNavigation(List<OptionIcon> optionList)
        {
            long flags = (long)Button.OK;
            Button goButton = Button.NONE;
            if (Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT
                && Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                && !(tdrOnly || setupChangeRateFactorNavigation || reopenMode))
            {
                if (!getLocateContext(Const.OptionType.SIMPLE).AfterShoot)
                {
                    goButton = Button.START;
                }
                else if (screenKey != etray_core.ScreenKey.BurnARMScreen)
                {
                    goButton = Button.NEXT;
                }
            }

            // Only OK comes from the flag word; the ring is then built in screen order.
            setupCurrentNavigation(flags);
            navigation = new RingBuffer<Button>();

            List<KeyValuePair<Button, Control>> items = new List<KeyValuePair<Button, Control>>();
            int okIndex = 0;
            for (int i = 0; i < optionList.Count; i++)
            {
                if (i <= okPosition)
                {
                    items.Add(new KeyValuePair<Button, Control>(optionList[i].Button, optionList[i].Icon));
                }
            }
            if (goButton != Button.NONE)
            {
                SelectableImageLabel goLabel = goButton == Button.START ? startLabel : nextLabel;
                items.Add(new KeyValuePair<Button, Control>(goButton, goLabel));
            }
            okIndex = items.Count;
            items.Add(new KeyValuePair<Button, Control>(Button.OK, okLabel));
            for (int i = 0; i < optionList.Count; i++)
            {
                if (i > okPosition)
                {
                    items.Add(new KeyValuePair<Button, Control>(optionList[i].Button, optionList[i].Icon));
                }
            }

            int okCentre = okLabel.Location.X + okLabel.Size.Width / 2;
            int width = Screen.getSettings().DisplaySize.Width;
            // Every option is in the ring; the row scrolls by whole slots so that the selected
            // one is on the screen, and only the icons that fit are shown.
            int scroll = 0;
            System.Action layout = delegate
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Control control = items[i].Value;
                    int x = okCentre + (i - okIndex - scroll) * iconSpace - control.Size.Width / 2;
                    int y = okLabel.Location.Y + okLabel.Size.Height / 2 - control.Size.Height / 2;
                    control.Location = new Point(x, y);
                    control.Visible = x >= 0 && x + control.Size.Width <= width;
                }
            };
            layout();
            for (int i = 0; i < items.Count; i++)
            {
                Control control = items[i].Value;
                if (control is SelectableImageLabel)
                {
                    ((SelectableImageLabel)control).Selected = false;
                }
                control.BringToFront();
                navigation.Add(items[i].Key);
            }

            navigation.valueChanged += delegate(object sender, EventArgs ea)
            {
                int selected = items.FindIndex(item => item.Key == navigation.Current);
                while (selected >= 0 && !items[selected].Value.Visible)
                {
                    scroll += items[selected].Value.Location.X < 0 ? -1 : 1;
                    layout();
                }
            };
            navigation.valueChanged += delegate(object sender, EventArgs ea)
            {
                foreach (KeyValuePair<Button, Control> item in items)
                {
                    if (item.Value is SelectableImageLabel)
                    {
                        ((SelectableImageLabel)item.Value).Selected = item.Key == navigation.Current;
                    }
                }
            };
            navigation.valueChanged += delegate(object sender, EventArgs ea)
            {
                descriptionLabel.Text = getButtonDescription(this.stateEngine.CurrentState, navigation.Current);
            };
        }

        /// <summary>
        /// The small icon that stands for an option in the option panel.
        /// </summary>
        protected virtual SelectableImageLabel getIconForOption(Const.Option option)
        {
            SelectImageLabelFactory.Key key;
            switch (option)
            {
                case Const.Option.ZOOM: key = SelectImageLabelFactory.Key.SMALL_ZOOM; break;
                case Const.Option.POSITION_CURSOR_ONE: key = SelectImageLabelFactory.Key.SMALL_CURSOR; break;
                case Const.Option.POSITION_CURSOR_TWO: key = SelectImageLabelFactory.Key.SMALL_MARKER; break;
                case Const.Option.HOLD_TRACE: key = SelectImageLabelFactory.Key.SMALL_HOLD; break;
                case Const.Option.MOVE_CABLE_END: key = SelectImageLabelFactory.Key.SMALL_CABLE_END; break;
                case Const.Option.CHANGE_RATE_FACTOR: key = SelectImageLabelFactory.Key.SMALL_CABLE_SPEED; break;
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY: key = SelectImageLabelFactory.Key.SMALL_CHANGE_TRANSFORMER_SENSITIVITY; break;
                case Const.Option.GAIN: key = SelectImageLabelFactory.Key.SMALL_GAIN; break;
                case Const.Option.PULSEWIDTH: key = SelectImageLabelFactory.Key.SMALL_PULSEWIDTH; break;
                case Const.Option.DELAYTIME: key = SelectImageLabelFactory.Key.SMALL_DELAYTIME; break;
                case Const.Option.OPEN_TRACE_MEMORY: key = SelectImageLabelFactory.Key.SMALL_OPEN_TRACE_MEMORY; break;
                case Const.Option.LOAD_TRACE_FROM_MEMORY: key = SelectImageLabelFactory.Key.SMALL_OPEN_TRACE_MEMORY; break;
                case Const.Option.STORE_CURRENT_TRACE: key = SelectImageLabelFactory.Key.SMALL_SAVE_TRACE; break;
                case Const.Option.MOVE_ZERO_POINT: key = SelectImageLabelFactory.Key.SMALL_MOVE_ZERO_POINT; break;
                case Const.Option.RESET_ZERO_POINT: key = SelectImageLabelFactory.Key.SMALL_MOVE_ZERO_POINT; break;
                case Const.Option.MOVE_TRACE_Y: key = SelectImageLabelFactory.Key.SMALL_MOVE_TRACE_Y; break;
                case Const.Option.MOVE_TRACE: key = SelectImageLabelFactory.Key.SMALL_MOVE_TRACE; break;
                case Const.Option.ENABLE_LIVECAPTURING: key = SelectImageLabelFactory.Key.SMALL_ENABLE_LIVE_CAPTURING; break;
                case Const.Option.DISABLE_LIVECAPTURING: key = SelectImageLabelFactory.Key.SMALL_DISABLE_LIVE_CAPTURING; break;
                case Const.Option.FIND_TRANSFORMERS: key = SelectImageLabelFactory.Key.SMALL_FIND_TRANSFORMERS; break;
                case Const.Option.STORE_FULLTRACE_TO_USB: key = SelectImageLabelFactory.Key.SMALL_SAVE_TRACE; break;
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH: key = SelectImageLabelFactory.Key.SMALL_FULLTRACE2USB_GAIN_PULSEWIDTH; break;
                case Const.Option.FIND_OPTGAIN_ATPOINT: key = SelectImageLabelFactory.Key.SMALL_GAIN; break;
                case Const.Option.FAULT_TRACE_SELECTION: key = SelectImageLabelFactory.Key.SMALL_FAULT_TRACE_SELECTION; break;
                default: key = SelectImageLabelFactory.Key.SMALL_EXPERT; break;
            }
            return SelectImageLabelFactory.createImageLabel(key);
        }

        /// <summary>
        /// The navigation button an option is chosen with; okReleaseEvent maps it to the
        /// option's function state.
        /// </summary>
        protected virtual Button getButtonForOption(Const.Option option)
        {
            switch (option)
            {
                case Const.Option.ZOOM: return Button.ZOOM;
                case Const.Option.POSITION_CURSOR_ONE: return Button.POSITION_CURSOR_ONE;
                case Const.Option.POSITION_CURSOR_TWO: return Button.POSITION_CURSOR_TWO;
                case Const.Option.HOLD_TRACE: return Button.HOLD_TRACE;
                case Const.Option.MOVE_CABLE_END: return Button.MOVE_CABLE_END;
                case Const.Option.CHANGE_RATE_FACTOR: return Button.CHANGE_RATE_FACTOR;
                case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY: return Button.CHANGE_TRANSFORMER_SENSITIVITY;
                case Const.Option.GAIN: return Button.GAIN;
                case Const.Option.PULSEWIDTH: return Button.PULSEWIDTH;
                case Const.Option.DELAYTIME: return Button.DELAYTIME;
                case Const.Option.OPEN_TRACE_MEMORY: return Button.OPEN_TRACE_MEMORY;
                case Const.Option.STORE_CURRENT_TRACE: return Button.STORE_CURRENT_TRACE;
                case Const.Option.MOVE_ZERO_POINT: return Button.MOVE_ZERO_POINT;
                case Const.Option.MOVE_TRACE_Y: return Button.MOVE_TRACE_Y;
                case Const.Option.ENABLE_LIVECAPTURING: return Button.ENABLE_LIVECAPTURING;
                case Const.Option.DISABLE_LIVECAPTURING: return Button.DISABLE_LIVECAPTURING;
                case Const.Option.ENABLE_GRAPHIC_TRACEVIEW: return Button.ENABLE_GRAPHIC_TRACEVIEW;
                case Const.Option.ENABLE_TEXT_TRACEVIEW: return Button.ENABLE_TEXT_TRACEVIEW;
                case Const.Option.ENABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH: return Button.ENABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH;
                case Const.Option.DISABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH: return Button.DISABLE_USE_CHANGED_VALUES_FOR_TRANSFORMERSEARCH;
                case Const.Option.FIND_TRANSFORMERS: return Button.FIND_TRANSFORMERS;
                case Const.Option.STORE_FULLTRACE_TO_USB: return Button.STORE_FULLTRACE_TO_USB;
                case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH: return Button.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH;
                case Const.Option.LOAD_TRACE_FROM_MEMORY: return Button.LOAD_TRACE_FROM_MEMORY;
                case Const.Option.FIND_OPTGAIN_ATPOINT: return Button.FIND_OPTGAIN_ATPOINT;
                case Const.Option.MOVE_TRACE: return Button.MOVE_TRACE;
                case Const.Option.FAULT_TRACE_SELECTION: return Button.FAULT_TRACE_SELECTION;
                // Options without a button of their own (e.g. RESET_ZERO_POINT) cannot be chosen here.
                default: return Button.NONE;
            }
        }
        #endregion

        #region zoom
        /// <summary>
        /// Shows width samples from the zero point on, at least 2 µs and never past the end of
        /// the TDR range. The zoom factor follows the width without a change event, so the view
        /// set here is kept.
        /// </summary>
        protected virtual void zoomAutomaticToRange(int width)
        {
            if (tp == null)
            {
                return;
            }
            int rangeSize = Screen.getSettings().TdrRangeSize;
            double start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            double newWidth = width;
            double minWidth = tp.ConvertTimeInBufIdx(2.0);
            if (newWidth < minWidth)
            {
                newWidth = minWidth;
            }
            if (start + newWidth > rangeSize)
            {
                newWidth = rangeSize - start;
            }
            tp.setZoomFactorWithoutChangeEvent(Util.getZoomfactorByWidth(newWidth));
            tp.ViewPos.Start = start;
            tp.ViewPos.Width = newWidth;
            tp.Invalidate();
        }

        /// <summary>
        /// Zooms so that the cable end lies at four fifths of the view; without a cable end the
        /// whole trace is shown.
        /// </summary>
        protected virtual void zoomAutomaticToCableend()
        {
            if (tp == null)
            {
                return;
            }
            if (!tp.CableEndEnabled || tp.CableEndPos <= tp.ZeroPointPos)
            {
                zoomAutomaticToRange(Screen.getSettings().TdrRangeSize);
                tp.TraceBufferUpdated();
                return;
            }
            double distance = tp.ConvertTimeInBufIdx(tp.CableEndPos) - tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            zoomAutomaticToRange((int)Math.Ceiling(distance * 5.0 / 4.0));
            tp.TraceBufferUpdated();
        }

        /// <summary>
        /// Brings back the view the operator had before the fine zoom of a marker: the view saved
        /// in tracePlotterSetup on entering the marker's function, with the markers as they are
        /// now. Without a saved view the automatic view of the cable end is shown.
        /// </summary>
        protected virtual void zoomToBigPictureView()
        {
            if (tp == null)
            {
                return;
            }
            if (tracePlotterSetup == null)
            {
                zoomAutomaticToCableend();
                return;
            }
            tp.ViewPos = tracePlotterSetup.ViewPos;
            updateZoomfactor();
            tp.TraceBufferUpdated();
        }

        /// <summary>
        /// Brings the zoom factor in line with the view width after the plotter setup has been
        /// set directly.
        /// </summary>
        protected void updateZoomfactor()
        {
            tp.setZoomFactorWithoutChangeEvent(Util.getZoomfactorByWidth(tp.ViewPos.Width));
            tp.Invalidate();
        }
        #endregion

        #region transformers and lists
        /// <summary>
        /// Number of transformers the last search found in the trace.
        /// </summary>
        protected int countIdentifiedTransformers()
        {
            if (traceContainer == null || traceContainer.TransformerList == null)
            {
                return 0;
            }
            return traceContainer.TransformerList.Count;
        }

        /// <summary>
        /// A list of the cables of the selected cable list; choosing one takes over its
        /// velocity as the rate factor. The list is shown while the state is active.
        /// </summary>
        protected virtual ShowListState initShowListState()
        {
            ShowListState showList = null;
            showList = new ShowListState("FUNC_CHANGE_RATE_FACTOR_SHOW_LIST", delegate(EnterStateArgs esa)
            {
                List<KeyValuePair<object, string>> items = new List<KeyValuePair<object, string>>();
                CableList cables = new CableListFileReader().readCableList(Screen.getSettings().SelectedCableListFile);
                if (cables != null)
                {
                    foreach (CableDef cable in cables.Cables)
                    {
                        items.Add(new KeyValuePair<object, string>(cable, string.Format(
                            cable.CableVelocity.Unit == Settings.MeasuringUnit.Meter ? "{0} {1:0.0}m/µs" : "{0} {1:0}ft/µs",
                            cable.getCableAttr("TYPE"), cable.CableVelocity.Value)));
                    }
                }
                ScrollingItemList list = new ScrollingItemList(items.ToArray(), Screen.getSettings().getSmallFont);
                list.Location = new Point(0, tp.Location.Y);
                list.Size = new Size(Screen.getSettings().DisplaySize.Width, tp.Size.Height);
                list.initialize();
                showList.ScrollingItemList = list;
                tp.Visible = false;
                etrayScreen.Controls.Add(list);
                list.BringToFront();
                etrayScreen.turnNavigationLabelOn();
                CaptionLabel.Text = Screen.getMessage("CableVelocity.ByCableList.Description");
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                if (showList.ScrollingItemList != null)
                {
                    etrayScreen.Controls.Remove(showList.ScrollingItemList);
                    showList.ScrollingItemList.Dispose();
                    showList.ScrollingItemList = null;
                }
                etrayScreen.turnNavigationLabelOff();
                tp.Visible = true;
                return Transition.TransitionState.NEXT;
            });
            showList.valueSelected = delegate(object o)
            {
                CableDef cable = o as CableDef;
                if (cable != null)
                {
                    Memory.getInstance().CableVelocityValue = cable.CableVelocity.getValueInMeterPerMicroSecond();
                    tp.TraceBufferUpdated();
                }
            };
            return showList;
        }
        #endregion
    }
}
