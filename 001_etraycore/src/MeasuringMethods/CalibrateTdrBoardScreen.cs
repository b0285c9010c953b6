/*
 * Runs a guided TDR-board calibration as a chain of states layered on the base measuring screen.
 * INIT saves the pulse-width index and zero point, forces both to 0, and hands over to the base
 * arming states. An instruction page then asks for the coax cables to be disconnected. A live
 * trace state is entered once per pulse-width step until the last step leads to a finished page.
 * Sync-buffer signals decide whether the trace amplitude is acceptable, and only then is Continue
 * offered; until that point the knob adjusts gain. Cancel and OK both end in FINISH, which
 * restores the saved values and leaves the screen.
 */
using System.Drawing;

namespace etray_core.MeasuringMethods
{
    internal class CalibrateTdrBoardScreen : MeasuringMethodScreen
    {
        protected State CALIBRATE_TDRBOARD_DESC_START;
        protected State CALIBRATE_TDRBOARD_TRACE;
        protected State CALIBRATE_TDRBOARD_DESC_OK;
        /// <summary>
        /// orgPulseWidth and orgZeroPoint hold the values in effect before INIT forced both to 0.
        /// FINISH writes them back, so cancelling partway through restores memory.
        /// </summary>
        private byte orgPulseWidth;
        private double orgZeroPoint;
        /// <summary>
        /// Current amplitude verdict for the live trace. While it is false, the knob changes gain
        /// and Continue is withheld. It is reset to false on each entry to the trace state.
        /// </summary>
        private bool AmplitudeOK;
        /// <summary>
        /// True when the trace state was entered by a transition whose id is "BACK". It makes Back
        /// the focused button instead of Cancel or Continue.
        /// </summary>
        private bool cameFromBack;
        /// <summary>
        /// Lets the first sync buffer after entering the trace state use the looser threshold, so a
        /// trace already in range is accepted immediately.
        /// </summary>
        private bool firstTrace = true;

        public CalibrateTdrBoardScreen(Size size, EtrayScreen etrayScreen)
            : base(etray_core.ScreenKey.CalibrateTdrBoardScreen, size, etrayScreen)
        {
        }

        public override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();

            // Transient state. It shows samples 0 to 150 with cursors and zero point hidden,
            // removes invalid traces, then saves and zeroes the pulse width and zero point before
            // moving straight on to the base arming states.
            State CALIBRATE_TDRBOARD_INIT = new State("CALIBRATE_TDRBOARD_INIT",
                delegate(InStateArgs isa)
                {
                    tp.ViewPos.Start = 0;
                    tp.ViewPos.Width = 150;
                    tp.CursorOneEnabled = false;
                    tp.CableEndEnabled = false;
                    tp.CursorTwoEnabled = false;
                    tp.ZeroPointEnabled = false;
                    tp.ZeroPointPosForce = 0;
                    removeInvalidTraces();
                    orgPulseWidth = getMemory().PulseWidth.Index;
                    orgZeroPoint = getMemory().ZeroPoint;
                    // Calibration always starts from the first pulse-width step; the trace state
                    // then walks the steps upward.
                    getMemory().PulseWidth.Index = 0;
                    getMemory().ZeroPoint = 0;
                    isa.StateEngine.performTo(ForwardState.NEXT);
                    return Transition.TransitionState.NEXT;
                });

            // Instruction page with the trace panel hidden and Continue focused. Its routes lead
            // only into the trace state or to FINISH.
            CALIBRATE_TDRBOARD_DESC_START = new State("DESC_START",
            delegate(EnterStateArgs esa)
            {
                this.tp.Visible = false;

                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Text = "DISCONNECT coax cables";
                InformationSecondLabel.Text = "Press Knob to continue";

                InformationLabel.Visible = true;
                InformationSecondLabel.Visible = true;

                setupCurrentNavigation((long)DynamicStateSupportScreen.Button.SMALL_CANCEL | (long)DynamicStateSupportScreen.Button.NEXT, DynamicStateSupportScreen.Button.NEXT);

                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;

                return Transition.TransitionState.NEXT;
            }
            );

            // Finished page reached after the last pulse width. Capture is disabled here; stepping
            // Back into the trace state sends the capture command again on entry.
            CALIBRATE_TDRBOARD_DESC_OK = new State("DESC_OK",
            delegate(EnterStateArgs esa)
            {
                this.tp.Visible = false;

                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Text = "FINISHED";
                InformationSecondLabel.Text = "Press Knob to continue";

                InformationLabel.Visible = true;
                InformationSecondLabel.Visible = true;

                disableCapturing(true);

                setupCurrentNavigation((long)DynamicStateSupportScreen.Button.STEPBYSTEP_BACK | (long)DynamicStateSupportScreen.Button.OK, DynamicStateSupportScreen.Button.OK);

                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            }
            );

            // Entered once per pulse-width step through its own NEXT and BACK self-transitions, so
            // all per-step setup lives in this enter delegate.
            CALIBRATE_TDRBOARD_TRACE = new State("CALIBRATE_TDRBOARD_TRACE",
            delegate(EnterStateArgs esa)
            {
                if (tp.TraceContainer != null)
                {
                    // Installs a 200-sample fault trace with every sample at byte.MaxValue and
                    // empties the trace list before the live capture for this step is requested.
                    Util.TraceData traceData = new Util.TraceData();
                    traceData.Count = 200;
                    traceData.StartFilled = 0;
                    for (int i = 0; i < traceData.Count; i++)
                    {
                        traceData.TraceBuffer[i] = byte.MaxValue;
                    }
                    traceData.Filled = true;

                    tp.TraceContainer.SecondaryWellTrace = null;
                    tp.TraceContainer.FaultTrace = traceData;

                    if (tp.TraceContainer.TraceList != null && tp.TraceContainer.TraceList.Count > 0)
                    {
                        tp.TraceContainer.TraceList.Clear();
                    }
                    tp.TraceContainer.FaultTrace = traceData;
                }
                // Each step starts unaccepted, so only Cancel and Back are offered until a verdict
                // arrives. firstTrace lets the first buffer use the looser threshold.
                AmplitudeOK = false;
                firstTrace = true;
                cameFromBack = esa.ComeFrom.Id == "BACK";

                setupCurrentNavigation((long)DynamicStateSupportScreen.Button.SMALL_CANCEL | (long)DynamicStateSupportScreen.Button.STEPBYSTEP_BACK, cameFromBack ? DynamicStateSupportScreen.Button.STEPBYSTEP_BACK : DynamicStateSupportScreen.Button.SMALL_CANCEL);

                CaptionLabel.Text = string.Format(" Calibrate {0}", getMemory().PulseWidth.ToString());

                // A new config builder is created from the unit settings on every entry, and the
                // high-sensitivity live-update command is sent each time.
                Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                Capture.ICaptureConfigBuilder captureConfigBuilder = Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
                this.sendCaptureCMD(captureConfigBuilder.TDRLiveUpdateHighSens());

                this.tp.Visible = true;
                return Transition.TransitionState.NEXT;
            },
            delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;

                return Transition.TransitionState.NEXT;
            }
            );

            CALIBRATE_TDRBOARD_INIT.addNextState(new ForwardState(ForwardState.NEXT, ARM_START));

            // Replaces the base transition out of ARM_FINSIHED so that arming leads to the
            // instruction page.
            ARM_FINSIHED.removeTransition();
            ARM_FINSIHED.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_DESC_START));

            CALIBRATE_TDRBOARD_DESC_START.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_DESC_START.addNextState(this.FINISH);

            CALIBRATE_TDRBOARD_TRACE.addNextState(new ForwardState(ForwardState.NEXT, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_TRACE.addNextState(new ForwardState(ForwardState.BACK, this.CALIBRATE_TDRBOARD_TRACE));
            CALIBRATE_TDRBOARD_TRACE.addNextState(this.CALIBRATE_TDRBOARD_DESC_START);
            CALIBRATE_TDRBOARD_TRACE.addNextState(this.CALIBRATE_TDRBOARD_DESC_OK);
            CALIBRATE_TDRBOARD_TRACE.addNextState(this.FINISH);
            CALIBRATE_TDRBOARD_DESC_OK.addNextState(this.FINISH);
            CALIBRATE_TDRBOARD_DESC_OK.addNextState(new ForwardState(ForwardState.BACK, CALIBRATE_TDRBOARD_TRACE));
            // Replaces the base FINISH behaviour. Restoring values here covers both Cancel from
            // any state and OK on the finished page.
            FINISH.In = delegate(InStateArgs isa)
            {
                if (this.tp != null)
                    this.tp.Visible = false;
                getMemory().PulseWidth.Index = orgPulseWidth;
                getMemory().ZeroPoint = orgZeroPoint;
                this.leaveScreenEvent(new ScreenEventArgs());
                return Transition.TransitionState.NEXT;
            };

            // Redirects the base START so the sequence begins with INIT.
            START.removeTransition();
            START.addNextState(new ForwardState(ForwardState.NEXT, CALIBRATE_TDRBOARD_INIT));
        }

        /// <summary>
        /// Labels for the buttons this screen uses; any other button falls back to the base
        /// description.
        /// </summary>
        protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
        {
            switch (button)
            {
                case DynamicStateSupportScreen.Button.CANCEL:
                case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                    return "Cancel";

                case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                    return "Back";

                case DynamicStateSupportScreen.Button.NEXT:
                    return "Continue";
                case DynamicStateSupportScreen.Button.OK:
                    return "OK";
            }

            return base.getButtonDescription(state, button);
        }

        /// <summary>
        /// Handles a knob press. Cancel goes to FINISH from any state; otherwise the focused button
        /// is interpreted for the current state. States not handled here go to the base handler.
        /// </summary>
        public override void okReleaseEvent(object sender, System.EventArgs ea)
        {
            switch (navigation.Current)
            {
                case DynamicStateSupportScreen.Button.CANCEL:
                case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                    stateEngine.performTo(this.FINISH);
                    return;
            }

            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_DESC_START)
            {

                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.NEXT:
                        this.stateEngine.performTo(ForwardState.NEXT);
                        break;
                    case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                        this.stateEngine.performTo(ForwardState.BACK);
                        break;
                }

            }
            else if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.NEXT:
                        // Continue moves to the next pulse width and re-enters the trace state; at
                        // the last width it goes to the finished page instead. Back mirrors this
                        // and returns to the instruction page from the first width.
                        if (getMemory().PulseWidth.hasNext())
                        {
                            getMemory().PulseWidth.increment();
                            this.stateEngine.performTo(ForwardState.NEXT);
                        }
                        else
                        {
                            this.stateEngine.performTo("DESC_OK");
                        }
                        break;
                    case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                        if (getMemory().PulseWidth.hasPrev())
                        {
                            getMemory().PulseWidth.decrement();
                            this.stateEngine.performTo(ForwardState.BACK);
                        }
                        else
                        {
                            this.stateEngine.performTo("DESC_START");
                        }
                        break;
                }
            }
            else if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_DESC_OK)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.OK:
                        this.stateEngine.performTo(FINISH);
                        break;
                    case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                        this.stateEngine.performTo(ForwardState.BACK);
                        break;
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        /// <summary>
        /// In the trace state, before the amplitude is accepted, a knob turn steps the gain down,
        /// clamped at its lowest value, and applies it. On Windows CE devices, or once the
        /// amplitude is accepted, it moves navigation focus instead.
        /// </summary>
        public override void downPressEvent(object sender, System.EventArgs ea)
        {
            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE &&
                !this.AmplitudeOK && !Util.isWinCEDevice())
            {
                if (_gain.hasPrev())
                    _gain.decrement();

                changeGain();
            }
            else
                navigation.prev();
        }

        /// <summary>
        /// Mirror of downPressEvent: it steps the gain up, clamped at its highest value.
        /// </summary>
        public override void upPressEvent(object sender, System.EventArgs ea)
        {
            if (this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE &&
                !this.AmplitudeOK && !Util.isWinCEDevice())
            {
                if (_gain.hasNext())
                    _gain.increment();

                changeGain();
            }
            else
                navigation.next();
        }

        public override void processCanMessage(IOBoard.Signal signal)
        {
            base.processCanMessage(signal);

            // Thresholds on the count of saturated samples, indexed by pulse-width index. Both
            // arrays have 8 entries, so the index must be in the range 0 to 7.
            byte[] goodPeakCounter = new byte[] { 3, 3, 3, 4, 5, 6, 7, 12 };
            byte[] badPeakCounter = new byte[] { 1, 1, 1, 2, 2, 2, 2, 3 };

            if (signal.SignalTyp == Const.Signal.SI_TDR_SYNCBUF && this.stateEngine.CurrentState == this.CALIBRATE_TDRBOARD_TRACE)
            {
                // Counts the samples equal to byte.MaxValue among the first 200 of a cloned copy
                // of the current trace.
                int maxValueCount = 0;
                bool currentAmplitudeOK = false;
                Util.TraceData traceData = traceDataSource.CloneTraceData();
                for (int i = 0; i < 200; i++)
                    if (traceData.TraceBuffer[i] == byte.MaxValue)
                        maxValueCount++;

                byte msIndex = getMemory().PulseWidth.Index;

                // Applies hysteresis. A trace becomes accepted with 1 to good-1 saturated samples,
                // but once accepted, or on the first buffer, it stays accepted up to good+bad-1.
                // Example at index 0 (good 3, bad 1): an unaccepted trace needs 1 or 2 samples,
                // and an accepted one stays with 1 to 3. At index 7 (good 12, bad 3) the ranges
                // are 1 to 11 and 1 to 14. Zero saturated samples is never accepted.
                if (AmplitudeOK || this.firstTrace)
                {
                    currentAmplitudeOK = maxValueCount > 0 &&
                        maxValueCount < (goodPeakCounter[msIndex] + badPeakCounter[msIndex]);
                    this.firstTrace = false;
                }
                else
                {
                    currentAmplitudeOK = maxValueCount > 0 &&
                        maxValueCount < goodPeakCounter[msIndex];
                }

                // Navigation is rebuilt only when the verdict changes, so focus is not reset on
                // every buffer. Acceptance adds Continue and focuses it, unless the step was
                // entered going back.
                if (currentAmplitudeOK != AmplitudeOK)
                {
                    AmplitudeOK = currentAmplitudeOK;
                    if (!currentAmplitudeOK)
                        setupCurrentNavigation((long)DynamicStateSupportScreen.Button.SMALL_CANCEL | (long)DynamicStateSupportScreen.Button.STEPBYSTEP_BACK, cameFromBack ? DynamicStateSupportScreen.Button.STEPBYSTEP_BACK : DynamicStateSupportScreen.Button.SMALL_CANCEL);
                    else
                        setupCurrentNavigation((long)DynamicStateSupportScreen.Button.SMALL_CANCEL | (long)DynamicStateSupportScreen.Button.NEXT | (long)DynamicStateSupportScreen.Button.STEPBYSTEP_BACK, cameFromBack ? DynamicStateSupportScreen.Button.STEPBYSTEP_BACK : DynamicStateSupportScreen.Button.NEXT);
                }
            }
        }

        protected override string getCaptionLabelMessage()
        {
            return "Calibrate TDR-Board";
        }

        /// <summary>
        /// Checks the state engine after every base update.
        /// </summary>
        public override void update()
        {
            base.update();
            stateEngine.check();
        }
    }
}
