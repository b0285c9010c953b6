/*
 * Runs the measuring screen's state-engine steps: calibration, transformer search, high-voltage
 * release and shot, fault analysis, discharge and cursor editing. Each handler gets transition
 * arguments and returns a Transition.TransitionState. AGAIN makes the engine call it again, which
 * is how timeouts and hardware-state waits are polled, while stateEngine.performTo and performNext
 * jump elsewhere. The handlers share the Calibration singleton, whose MessageCallback, CalArgs,
 * CalResult, TfsArgs and TfsResult pass data between steps. They also share the plot object tp,
 * traceContainer and fields such as lastFaultPosition and transformerSensibility. Order matters: a
 * calibration result feeds SearchTransformers and AnalyzeResult, and AnalyzeResult sets
 * lastFaultPosition, which AfterMeasurementScreen reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Threading;

using etray_analyze;
using etray_core.Capture;
using UnitSettings = etray_core.Settings.UnitConfig;



namespace etray_core.MeasuringMethods
{
	public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
	{
        #region Cablestate actions
        /// <summary>
        /// Polled until the hardware reports ST_HVOFF_TDR, then sets up the display for the
        /// logged-in user level, fills CalibrationArgs and starts calibration. It throws once
        /// Util.lastEventOlderThan reports ta.Since older than 2000.
        /// </summary>
        private Transition.TransitionState InitCalibration(TransitionArgs ta)
        {

            CaptionLabel.Text = this.getCaptionLabelMessage();

            // The CM_TDR CAN message goes out only on the first run of this entry; AGAIN reruns
            // only re-check the state, so the command is not resent every poll.
            if (ta.isFirstRun)
            {
                if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                {
                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                }
            }

            // The timeout test comes before the state test, so a run past the 2000 limit throws
            // even if the state has just been reached.
            if (Util.lastEventOlderThan(ta.Since, 2000))
            {
                throw new Exception("Timeout for waiting HVOFF_TDR!");
            }

            if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
            {
                return Transition.TransitionState.AGAIN;
            }

            InformationLabel.Visible = false;
            setupCurrentNavigation(BUTTON_DISABLE_ALL);
            // Users at Customer level or below get the apb view with calibration messages routed
            // into it. Higher levels see the plot and two status lines. The test relies on the
            // ordering of Settings.UserLevel values.
            if (Settings.UserLevel.Customer >= SettingsSingleton.getInstance().LoggedInUser)
            {
                tp.Visible = false;
                apb.Visible = true;
                apb.EnableTimer = true;
                apb.Text = "";

                // Calibration calls this delegate with status text; Control.Invoke runs setText on
                // the thread that owns the control.
                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    apb.Invoke(new Screen.UpdateTextCallback(this.apb.setText), new Object[] { text });
                };
            }
            else
            {
                tp.Visible = true;
                apb.EnableTimer = false;
                apb.Visible = false;
                // Resetting to 0 makes DoCalibration zoom on its first poll whenever
                // Calibration.Range is nonzero.
                lastItermRange = 0;

                // The status labels are created once and reused on later calibrations; the
                // callback is wired on every calibration, as StopCalibration clears it.
                if (IntermStatus1st == null)
                {
                    IntermStatus1st = new TextLabel();

                    IntermStatus1st.Font = SettingsSingleton.getInstance().getSmallFont;
                    IntermStatus1st.Size = new Size(SettingsSingleton.getInstance().DisplaySize.Width, 25);
                    // The first status line sits two label heights (2 × 25) above the bottom of
                    // the display.
                    IntermStatus1st.Location = new Point(5, SettingsSingleton.getInstance().DisplaySize.Height - 2 * IntermStatus1st.Size.Height);
                    etrayScreen.Controls.Add(IntermStatus1st);
                }

                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    IntermStatus1st.Invoke(new Screen.UpdateTextCallback(this.IntermStatus1st.setText), new Object[] { text });
                };

                IntermStatus1st.Text = "";

                IntermStatus1st.Visible = true;
                IntermStatus1st.BringToFront();


                if (IntermStatus2nd == null)
                {
                    IntermStatus2nd = new TextLabel();

                    IntermStatus2nd.Font = SettingsSingleton.getInstance().getSmallFont;
                    IntermStatus2nd.Size = new Size(SettingsSingleton.getInstance().DisplaySize.Width, 25);
                    IntermStatus2nd.Location = new Point(4, iconSpace);
                    // The second status line sits one label height above the bottom, directly
                    // under the first line.
                    IntermStatus2nd.Location = new Point(5, SettingsSingleton.getInstance().DisplaySize.Height - IntermStatus2nd.Size.Height);
                    etrayScreen.Controls.Add(IntermStatus2nd);
                }

                IntermStatus2nd.Text = "";

                IntermStatus2nd.Visible = true;
                IntermStatus2nd.BringToFront();
            }

            CalibrationArgs ca = new CalibrationArgs();
            // The zero point is converted with the NewRange variant of the time-to-index
            // conversion; SearchTransformers and AnalyzeResult use ConvertTimeInBufIdx instead.
            ca.EndStartImpulse = (int)tp.ConvertTimeInBufIdxNewRange(tp.ZeroPointPos);
            Calibration.getInstance().CalArgs = ca;
            // Step-by-step confirmation is requested only when confirmEverySingleStep is set and
            // the user is above Customer level. Only that level's branch in DoCalibration shows
            // the OK button, so customer runs proceed without it.
            Calibration.getInstance().calStart(confirmEverySingleStep && (Settings.UserLevel.Customer < SettingsSingleton.getInstance().LoggedInUser));

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Polled until Calibration reports calFinished. For users above Customer level it mirrors
        /// calibration progress on every poll: it zooms to the current range, tracks the
        /// calibration cursor and offers OK while a step awaits confirmation. That branch uses both
        /// status labels without null checks, so InitCalibration must have created them in the same
        /// user-level branch.
        /// </summary>
        private Transition.TransitionState DoCalibration(TransitionArgs ta)
        {
            if (Settings.UserLevel.Customer < SettingsSingleton.getInstance().LoggedInUser)
            {
                // Zooming only when the range changes avoids re-zooming the plot on every poll.
                if (Calibration.Range != lastItermRange)
                {
                    lastItermRange = Calibration.Range;
                    this.zoomAutomaticToRange(lastItermRange);
                }

                // A cursor of 0 means calibration has none. The plot is moved and re-laid out only
                // when the converted position differs from the current one.
                if (Calibration.cursor != 0)
                {
                    if (tp.CursorOnePos != tp.ConvertBufIdxInTime((double)Calibration.cursor))
                    {
                        tp.CableEndEnabled = true;
                        tp.CursorOnePos = tp.ConvertBufIdxInTime((double)Calibration.cursor);
                        // The resize handler is called directly with null sender and arguments
                        // after the cursor moves, so it must accept nulls.
                        tp.TracePlotterPictureBox_Resize(null, null);
                    }
                }
                else
                {
                    if (tp.CursorOneEnabled == true)
                    {
                        tp.CursorOnePos = 0;
                        tp.CableEndEnabled = false;
                    }
                }

                // The okLabel check sets up navigation and focuses OK only once, so the
                // highlighted button is not reset on every poll. The labels are rewritten only
                // when the text changes.
                if (Calibration.getInstance().calWaitForConfirmation())
                {
                    Intermediate interm = Calibration.getInstance().interm;
                    if (!okLabel.Visible)
                    {
                        setupCurrentNavigation(64L);
                        navigation.Current = Button.OK;
                    }

                    if (IntermStatus1st.Text != interm.info1st)
                    {
                        IntermStatus1st.Text = interm.info1st;
                    }

                    if (IntermStatus2nd.Text != interm.info2nd)
                    {
                        IntermStatus2nd.Text = interm.info2nd;
                    }

                }
                else
                {
                    // When no confirmation is pending, every button is disabled and the second
                    // line is cleared again.
                    setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    IntermStatus2nd.Text = "";
                }

            }

            if (!Calibration.getInstance().calFinished())
            {
                return Transition.TransitionState.AGAIN;
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Hides the status labels, which are null-checked because only above-Customer runs create
        /// them. It resets cursor one and detaches the calibration message callback. Gain index and
        /// cable-end type are taken from the result only when ErrorNr equals CALIBRATION_OK;
        /// otherwise both keep their previous values.
        /// </summary>
        private Transition.TransitionState StopCalibration(TransitionArgs ta)
        {
            if (IntermStatus1st != null)
                IntermStatus1st.Visible = false;

            if (IntermStatus2nd != null)
                IntermStatus2nd.Visible = false;

            tp.CursorOnePos = 0;
            tp.CursorOneEnabled = false;
            Calibration.getInstance().MessageCallback = null;
            CalibrationResult cr = Calibration.getInstance().CalResult;
            if ((cr != null) && (cr.ErrorNr == Calibration.CALIBRATION_OK))
            {
                _gain.Index = cr.GainIndex;
                tp.CableEndTyp = cr.CableEnd;
            }

            apb.Visible = false;
            apb.EnableTimer = false;
            return Transition.TransitionState.NEXT;
        }
        #endregion

        #region LocateStates
        /// <summary>
        /// Handler with nothing to do on entering; it lets the engine continue.
        /// </summary>
        private static Transition.TransitionState IdleState(EnterStateArgs esa)
        {
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState ReturnToTraceProfile(InStateArgs isa)
        {
            stateEngine.performTo(TDR_TRACE);
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Shows the search message in apb, routes calibration messages to it and fills
        /// TransformerSearchArgs before starting the search. The previous result's
        /// transformerSensibility is the search sensibility.
        /// </summary>
        private Transition.TransitionState SearchTransformers(EnterStateArgs esa)
        {

            CaptionLabel.Text = this.getCaptionLabelMessage();
            InformationLabel.Visible = false;
            apb.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.SearchTransformers");
            apb.Visible = true;
            apb.EnableTimer = true;
            tp.Visible = false;
            Calibration.getInstance().MessageCallback = delegate(String text)
            {
                apb.Invoke(new Screen.UpdateTextCallback(this.apb.setText), new Object[] { text });
            };

            TransformerSearchArgs tfs = new TransformerSearchArgs();
            tfs.SearchSensibility = transformerSensibility;
            // Buffer indexes here come from ConvertTimeInBufIdx, matching the index space of the
            // positions converted back in EvaluateTransformer.
            tfs.CableEnd = (int)tp.ConvertTimeInBufIdx(tp.CableEndPos);

            // Only manual TDR mode on a MULTISHOT board takes range and start impulse from the
            // plot. Every other case reads CalResult without a null check, so a calibration result
            // must exist there.
            if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) &&
                (Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType))
            {
                // The range runs 100 samples past the cable end; a cable end at index 900 gives
                // Range 1000.
                tfs.Range = tfs.CableEnd + 100;
                tfs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            }
            else
            {
                tfs.Range = Calibration.getInstance().CalResult.Range;
                tfs.EndStartImpulse = Calibration.getInstance().CalResult.EndStartImpulse;
            }

            tfs.ZeroPoint = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            // The start impulse is never allowed before the zero point. With EndStartImpulse 30
            // and a zero point at index 45, 45 is used.
            if (tfs.EndStartImpulse < (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
            {
                tfs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            }
            Calibration.getInstance().TfsArgs = tfs;

            // TfsArgs must be assigned before tfsStart, which starts the search with them.
            Calibration.getInstance().tfsStart();

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Polled while in the state; it advances the engine with performNext only once tfsFinished
        /// is true and otherwise returns NEXT without moving.
        /// </summary>
        private Transition.TransitionState WaitForTransformerSearch(InStateArgs isa)
        {
            if (Calibration.getInstance().tfsFinished())
            {
                this.stateEngine.performNext();
            }
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Runs on leaving the search state. It detaches the message callback, hides apb and
        /// rebuilds traceContainer.TransformerList from TfsResult, converting each buffer-index
        /// position back to plot time.
        /// </summary>
        private Transition.TransitionState EvaluateTransformer(LeaveStateArgs lsa)
        {
            Calibration.getInstance().MessageCallback = null;
            apb.EnableTimer = false;
            apb.Visible = false;

            descriptionLabel.Text = "";
 
            traceContainer.TransformerList.Clear();
            TransformerSearchResult tfsr = Calibration.getInstance().TfsResult;
            if ((tfsr != null) && (tfsr.Transformers != null))
            {
                // With HIGH sectionalizing and a fault marked, it keeps every transformer before
                // the fault plus only the first one, in array order, at or beyond it. Positions
                // 100, 250, 400, 600 with the fault at 300 keep 100, 250 and 400.
                if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == (int)UnitSettings.EnumSectionalizing.HIGH &&
                    tp.FaultAtPos > 0)
                {
                    bool sectionalizingTranformerDone = false;
                    double faultAtPos = tp.ConvertTimeInBufIdx(tp.FaultAtPos);
                    foreach (Transformer t in tfsr.Transformers)
                    {
                        if (t.position < faultAtPos)
                        {
                            traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(t.position), t.likelyhood));
                        }
                        else if (t.position >= faultAtPos &&
                                 !sectionalizingTranformerDone)
                        {
                            traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(t.position), t.likelyhood));
                            sectionalizingTranformerDone = true;
                        }
                    }

                    transformerSensibility = tfsr.Transformers.Length;
                }
                else
                {
                    foreach (Transformer t in tfsr.Transformers)
                    {
                        traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(t.position), t.likelyhood));
                    }
                }

                // The count becomes the sensibility passed to the next SearchTransformers call.
                transformerSensibility = countIdentifiedTransformers();

            }

            // Set even when the search produced no result, so the search counts as done either
            // way.
            transformerSearchRealized = true;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Clears the fault fill and fault marker, redraws and marks the next run as not the first.
        /// It then jumps to the automatic or the user HV-release state according to
        /// MeasurementStartAutomatic.
        /// </summary>
        private Transition.TransitionState RestartMeasuring(InStateArgs isa)
        {
            CaptionLabel.Text = this.getCaptionLabelMessage();
            setupCurrentNavigation(BUTTON_DISABLE_ALL);

            if (null != traceContainer.FaultTrace)
            {
                traceContainer.FaultTrace.Filled = false;
                tp.FaultEnabled = false;
            }

            tp.Visible = true;
            tp.TraceBufferUpdated();
            locateScreenState.FirstMeasurementRun = false;

            if (Screen.getSettings().MeasurementStartAutomatic)
            {
                stateEngine.performTo(MEASUREMENT_HV_RELEASE_BY_AUTOMATIC);
            }
            else
            {
                stateEngine.performTo(MEASUREMENT_HV_RELEASE_BY_USER);
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// On leaving, it clears the run flags and builds the fault capture configuration. A
        /// builder chosen by board and unit type is handed to a strategy chosen by screenKey.
        /// HandleVisibleRange runs before the capture command is sent.
        /// </summary>
        private Transition.TransitionState StopMeasurement(LeaveStateArgs lsa)
        {
            firstMeasurementRun = false;
            lastMeasurementRunNoTrigger = false;
            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            FaultAcquisitionStrategy strategy = FaultAcquisitionStrategyFactory.createFaultAcquisitionStrategy(this.screenKey);
            CaptureConfig config = strategy.getFaultCommandCaptureConfig(captureConfigBuilder);
            this.tp.HandleVisibleRange();
            this.sendCaptureCMD(config);
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState signalHVON(InStateArgs isa)
        {
            stateEngine.performTo(MEASUREMENT_HV_RELEASED);
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Enables the start navigation and puts focus on START.
        /// </summary>
        private Transition.TransitionState enableStartButton(EnterStateArgs esa)
        {

            this.setupCurrentNavigation(129L);
            this.navigation.Current = Button.START;

            return Transition.TransitionState.NEXT;
        }

        private static Transition.TransitionState startButtonReleased(InStateArgs isa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// On the first run it disables buttons and shows the shooting label. It returns AGAIN
        /// until Util.lastEventOlderThan reports entry older than 200, so release comes no earlier
        /// than that. It then releases HV through a strategy chosen by screenKey.
        /// </summary>
        private Transition.TransitionState releaseShoot(EnterStateArgs esa)
        {
            if (esa.isFirstRun)
            {
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                shootingLabel.Visible = true;
            }

            if (!Util.lastEventOlderThan(esa.Since, 200))
            {
                return Transition.TransitionState.AGAIN;
            }

            IHVReleaseStrategy hvReleaseStrategy = HVReleaseStrategyFactory.createHVReleaseStrategy(screenKey, hw.Connector);
            hvReleaseStrategy.releaseHV();

            // With thumping configured, firstMeasurementRun is cleared as soon as HV is released.
            if (Screen.getSettings().UnitSettings.Thumping == true)
            {
                firstMeasurementRun = false;
            }

            locateScreenState.NoTriggerLastRun = false;
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Returns NONE on every call and never NEXT; the only transition it starts itself is the
        /// timeout jump. shootReleased is set on each poll.
        /// </summary>
        private Transition.TransitionState processShoot(InStateArgs isa)
        {
            shootReleased = true;

            // After 5000 with no other transition, the capture is stopped, the run is flagged as
            // having no trigger and the engine jumps to the no-trigger state.
            if (Util.lastEventOlderThan(isa.Since, 5000))
            {
                shootingLabel.Visible = false;
                lastMeasurementRunNoTrigger = true;
                hw.captureStop(true);
                stateEngine.performTo(MEASUREMENT_NO_TRIGGER_RECIEVED);

            }

            return Transition.TransitionState.NONE;
        }

        private Transition.TransitionState SetFaultTraceGain(EnterStateArgs esa)
        {
            // traceContainer.FaultTrace must be non-null here, as it is dereferenced directly.
            traceContainer.FaultTrace.GainIndex = _gain.Index;
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Compares the stored well trace with the fresh fault trace to find a fault position. It
        /// sets lastFaultPosition and the fault cursor, then jumps to a result state. Every path
        /// returns NONE after its own performTo.
        /// </summary>
        private Transition.TransitionState AnalyzeResult(InStateArgs isa)
        {

            shootingLabel.Visible = false;
            liveCaptureEnabled = true;

            if ((traceContainer != null) && (traceContainer.SecondaryWellTrace != null) &&
                (traceContainer.FaultTrace != null))
            {
                IAnalyzer analyzer = AnalyzerFactory.newAnalyzer();

                analyzer.SetTrace(traceContainer.SecondaryWellTrace.asNormalizedAnalyzeArray());
                analyzer.SetFaultTrace(traceContainer.FaultTrace.asNormalizedAnalyzeArray());
                analyzer.Prepare();
                // The start offset is the calibrated end of the start impulse, or 40 without a
                // calibration result. It is raised to the zero point and then pushed back by
                // FaultDelaySamples. EndStartImpulse 30, zero point 45 and 10 delay samples give
                // 55.
                int startOffset = (Calibration.getInstance().CalResult != null) ? Calibration.getInstance().CalResult.EndStartImpulse : 40;
                if (startOffset < (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
                {
                    startOffset = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }

                // With no cable-end marker enabled, the full TdrRangeSize counts as the cable end.
                int cableEnd = (tp.CableEndEnabled == true) ? (int)tp.ConvertTimeInBufIdx(tp.CableEndPos) : SettingsSingleton.getInstance().TdrRangeSize;
                int fault = -1;
                int compensationOffset = -1;
                startOffset += SettingsSingleton.getInstance().FaultDelaySamples;
                lastFaultPosition = analyzer.DetermineFaultPosition(startOffset, out fault, out compensationOffset, false);
                TraceMonitor.Debug(String.Format("Returnvalue DetermineFaultPosition: {0}, faultPos: {1}, offset: {2}", lastFaultPosition.ToString(), fault, compensationOffset));

                // A fault up to 299 samples beyond the cable end is snapped onto it. With cableEnd
                // 1000, 1150 becomes 1000, while 1300 is kept because the bound is exclusive.
                if ((fault > cableEnd) && (fault < (cableEnd + 300)))
                {
                    fault = cableEnd;
                }

                // Above Customer level both traces are saved for debugging, named with the fault
                // index, before any offset is applied.
                if (Settings.UserLevel.Customer < SettingsSingleton.getInstance().LoggedInUser)
                {
                    Util.saveTraceForDebug(traceContainer.SecondaryWellTrace.asNormalizedAnalyzeArray(), "WellTrace_" + fault.ToString());
                    Util.saveTraceForDebug(traceContainer.FaultTrace.asNormalizedAnalyzeArray(), "DetermineFaultPosition_" + fault.ToString());
                }

                // The initial -1 is always overwritten by the out parameter. Any nonzero
                // compensation shifts the fault trace before it is drawn.
                if (compensationOffset != 0)
                {
                    traceContainer.FaultTrace.offset(compensationOffset);
                }

                // Above Customer level, each analyzer debug line becomes a filled trace. Every
                // point is shifted by 128 into byte range, so -20.0 is stored as 108.
                if (Settings.UserLevel.Customer < SettingsSingleton.getInstance().LoggedInUser)
                {
                    traceContainer.ClearDebugTraceData();
                    DebugLines[] dataRows = analyzer.DataRowsToDraw();
                    if ((dataRows != null) && (dataRows.Length > 0))
                    {
                        foreach (DebugLines dataRow in dataRows)
                        {
                            Util.DebugTraceData drtd = new Util.DebugTraceData();
                            for (int i = 0; i < dataRow.dataPoints.Length; i++)
                                drtd.TraceBuffer[i] = (byte)(dataRow.dataPoints[i] + 128.0);
                            drtd.DrawingColor = dataRow.drawingColor;
                            drtd.StepWidth = 1;
                            drtd.Filled = true;
                            drtd.Count = dataRow.dataPoints.Length;
                            traceContainer.TraceList.Add(drtd);
                        }
                    }
                }

                // NoBreakdown turns the fault marker off, while Unknown and NoMatch only set the
                // background message. Ok and ProbableFailureFound place the fault cursor. Only
                // ProbableFailureFound goes to the shooting-result state; the others go to
                // AFTER_MEASUREMENT.
                FaultPosition fp = lastFaultPosition;
                switch (fp)
                {
                    case FaultPosition.NoBreakdown:
                        tp.FaultEnabled = false;
                        tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.AdjustManually");
                        this.startSaveTraceAutomatically();
                        stateEngine.performTo("AFTER_MEASUREMENT");
                        return Transition.TransitionState.NONE;

                    case FaultPosition.Unknown:
                    case FaultPosition.NoMatch:
                        tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoMatch") + " : " +
                                           (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoMatch.Description");
                        this.startSaveTraceAutomatically();
                        stateEngine.performTo("AFTER_MEASUREMENT");
                        return Transition.TransitionState.NONE;

                    case FaultPosition.Ok:
                    case FaultPosition.ProbableFailureFound:
                        // The old distance is removed first so the Add below never meets an
                        // existing key. When fault is negative, the key stays removed and the
                        // cursor is not moved.
                        if (Memory.getInstance().getKeyValueMap().ContainsKey("LastFaultDistance") == true)
                        {
                            Memory.getInstance().getKeyValueMap().Remove("LastFaultDistance");
                        }
                        if (fault >= 0)
                        {
                            Memory.getInstance().getKeyValueMap().Add("LastFaultDistance", tp.LengthConverter.valueToString(tp.ConvertBufIdxInTime(fault)));
                            tp.CursorOnePosForce = tp.ConvertBufIdxInTime(fault);
                            // FaultAtPos is read back from CursorOnePos after the forced set, so
                            // it takes whatever position the plot accepted.
                            tp.FaultAtPos = tp.CursorOnePos;
                            tp.FaultEnabled = true;
                        }

                        tp.TraceBufferUpdated(true);
                        this.startSaveTraceAutomatically();
                        if (FaultPosition.ProbableFailureFound == fp)
                        {
                            stateEngine.performTo(MEASUREMENT_SHOOTING_RESULT);
                        }
                        else
                        {
                            tp.BackgroundMsg = "";
                            stateEngine.performTo("AFTER_MEASUREMENT");
                        }

                        return Transition.TransitionState.NONE;
                }
            }

            // Reached when a trace is missing or the analyzer result matches none of the cases
            // above.
            stateEngine.performTo("AFTER_MEASUREMENT");
            return Transition.TransitionState.NONE;
        }

        private Transition.TransitionState ShootingResult(EnterStateArgs esa)
        {

            setupCurrentNavigation(64L, Button.OK);
            // SC_RESERVE4 in the screen's own field means no reason was recorded there, so the
            // reason reported by the hardware is shown instead.
            Const.Security security = this.measurmentAbortedBy;

            if (Const.Security.SC_RESERVE4 == security)
            {
                security = hw.MeasurmentAbortedBy;
            }

            InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage(Util.getKeyForHvOpenSecurity(security));
            return Transition.TransitionState.NEXT;
        }

        private static Transition.TransitionState ShootingResultLeave(LeaveStateArgs lsa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Hides the plot, shows the stop and discharge messages in red and switches HV off;
        /// checkDischarged then waits for the result.
        /// </summary>
        private Transition.TransitionState DischargeHV(TransitionArgs ta)
        {
            tp.Visible = false;
            setupCurrentNavigation(BUTTON_DISABLE_ALL);
            InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.MeasurementStopped");

            InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
            InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.Discharging");


            hw.HVOff();
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState checkDischarged(TransitionArgs ta)
        {
            // A null hardware state counts as not yet discharged, so polling continues until
            // ST_HVOFF is reported.
            if ((hw.State != null) && (hw.State.HVState == Const.HVState.ST_HVOFF))
                return Transition.TransitionState.NEXT;

            return Transition.TransitionState.AGAIN;
        }

        /// <summary>
        /// Drops the fault trace and both cursors so no stale result survives a shot without
        /// trigger. It switches HV off and offers only OK.
        /// </summary>
        private Transition.TransitionState HVReleasedNoTrigger(EnterStateArgs esa)
        {

            tp.Visible = false;
            InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.NoTrigger"); ;
            InformationBox.Visible = false;
            InformationLabel.Visible = true;
            fromSelectOptionPanel = false;
            tp.TraceContainer.FaultTrace = null;
            tp.CursorOneEnabled = false;
            tp.CursorTwoEnabled = false;
            hw.HVOff();
            setupCurrentNavigation(64L, Button.OK);
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState IndicateDischarging(InStateArgs isa)
        {
            // Shows the red discharge message while the hardware is discharging and hides the
            // second label once it is not.
            if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {
                InformationSecondLabel.SolidBrush = Const.SolidBrush.SignalRed;
                InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.Discharging");
            }
            else
            {
                InformationSecondLabel.Visible = false;
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Buttons are disabled once on entry. The state cannot be left while the hardware reports
        /// ST_DISCHARGING, and afterwards live capture resumes.
        /// </summary>
        private Transition.TransitionState HVReleasedNoTriggerLeave(LeaveStateArgs lsa)
        {
            if (lsa.isFirstRun)
            {
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
            }

            if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
            {
                return Transition.TransitionState.AGAIN;
            }
            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;
            liveCaptureEnabled = true;
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState AfterMeasurementScreen(EnterStateArgs esa)
        {
            // HV is switched off here too, unless the hardware already reports ST_HVOFF.
            if (hw.State.HVState != Const.HVState.ST_HVOFF)
            {
                hw.HVOff();
            }

            tp.Visible = false;
            setupCurrentNavigation(64L);
            navigation.Current = Button.OK;

            shootingLabel.Visible = false;

            // FaultPosition.Ok matches no case, so labels, fault marker and background message
            // keep whatever was set before.
            switch (this.lastFaultPosition)
            {
                case FaultPosition.Unknown:
                    InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.Unknown");
                    InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.Unknown.Description");
                    tp.FaultEnabled = false;
                    tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.Unknown");
                    break;
                case FaultPosition.NoBreakdown:
                    InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoBreakdown");
                    InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoBreakdown.Descripti");
                    tp.FaultEnabled = false;
                    tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoBreakdown");
                    break;
                case FaultPosition.NoMatch:
                    InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoMatch");
                    InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoMatch.Description");
                    tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.NoMatch");
                    tp.FaultEnabled = false;
                    break;
                case FaultPosition.ProbableFailureFound:
                    InformationLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.PFF");
                    InformationSecondLabel.Text = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.PFF.Description");
                    tp.BackgroundMsg = (string)SettingsSingleton.getInstance().defaultScreen.getMessage("Locate.Message.FaultPosition.PFF");
                    tp.FaultEnabled = true;
                    break;
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Enters cursor editing. The up and down labels follow whether cursor one can still move,
        /// the resolution starts at Large and live TDR updates are requested. The entering state
        /// and the current state are cast to CursorFunctionState, so this handler needs that state
        /// type.
        /// </summary>
        private Transition.TransitionState ModifyCursor(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOn();
            this.getNavigationLabel().EnableOkLabel = true;
            this.getNavigationLabel().EnableDownLabel = tp.CursorOneMoveLeftPossible;
            this.getNavigationLabel().EnableUpLabel = tp.CursorOneMoveRightPossible;

            ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;

            if (tp.CursorOneEnabled == false)
            {
                // A disabled cursor is placed in the middle of the visible window, at the time of
                // ViewPos.Start plus half the time of ViewPos.Width.
                tp.CursorOnePosForce = tp.ConvertBufIdxInTime(tp.ViewPos.Start) + (tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2);
            }

            CaptionLabel.Text = txtCaptionCursorOne(((CursorFunctionState)this.stateEngine.CurrentState).CurRes);
            // When the cursor lies beyond the view, the view is moved so the cable end sits at 90%
            // of the current span. With a span of 0 to 1000 and the cable end at 1500, the new
            // start is 600. The start is kept off the area before the zero point if that area was
            // not visible before, and never goes below 0.
            if (tp.ViewEndAtTime() < tp.CursorOnePos)
            {
                bool zeroPointInViewBuf = tp.ViewStartAtTime() < tp.ZeroPointPos;
                double percent = (tp.ViewEndAtTime() - tp.ViewStartAtTime()) * 0.9;
                tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.CableEndPos - percent);
                if ((zeroPointInViewBuf == false) && (tp.ViewStartAtTime() < tp.ZeroPointPos))
                {
                    tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                if (tp.ViewPos.Start < 0)
                {
                    tp.ViewPos.Start = 0;
                }
            }
            tp.CursorOneMoving = true;
            tp.Visible = true;

            tp.TraceBufferUpdated();

            Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
            Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
            ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
            this.tp.HandleVisibleRange();
            this.sendCaptureCMD(builder.TDRLiveUpdate());
            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState ModifyCursorLeave(LeaveStateArgs lsa)
        {
            // Leaving restores the overview zoom and the navigation labels. It sets
            // selectAutomaticStart so the automatic start choice is selected afterwards.
            zoomToBigPictureView();

            etrayScreen.turnNavigationLabelOff();
            tp.CursorOneMoving = false;
            descriptionLabel.Text = "";

            selectAutomaticStart = true;

            return Transition.TransitionState.NEXT;
        }


        /// <summary>
        /// Gives cursor one the same mid-view default if it is disabled. Cursor two is forced onto
        /// cursor one's position, and then the engine moves on.
        /// </summary>
        private Transition.TransitionState setCursorTwoPosition(InStateArgs isa)
        {
            if (tp.CursorOneEnabled == false)
            {
                tp.CursorOnePosForce = tp.ConvertBufIdxInTime(tp.ViewPos.Start) + (tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2);
            }

            tp.CursorTwoPosForce = tp.CursorOnePos;
            stateEngine.performNext();
            return Transition.TransitionState.NEXT;
        }
        #endregion


	}
}
