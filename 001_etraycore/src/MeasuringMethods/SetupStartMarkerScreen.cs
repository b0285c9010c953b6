/*
 * Runs a guided start-marker (zero point) setup as a state machine. The user first opens the test
 * lead, the unit optimises gain and lets the user adjust it, and the open-lead trace is kept as a
 * reference. The user then shorts the lead, and live captures are compared with that reference
 * until a significant change appears. An analyzer proposes the splice position as cursor one, the
 * user refines it, and the confirmed position is stored as the zero point. setupMeasuringMethod
 * wires the states once; the overridden key and CAN handlers then branch on
 * stateEngine.CurrentState, which is why the states that handlers test are kept in fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using etray_analyze;
using static etray_core.Util;
using etray_core.MeasuringMethods;
using etray_core.Capture;

namespace etray_core.MeasuringMethods
{
    class SetupStartMarkerScreen : MeasuringMethodScreen
    {
        /// <summary>
        /// States kept as fields rather than locals because getButtonDescription, okReleaseEvent,
        /// the up/down handlers and processCanMessage compare stateEngine.CurrentState against them
        /// by reference.
        /// </summary>
        protected State SETUP_STARTMARKER_TDR_TRACE_GAIN;
        protected State SETUP_STARTMARKER_DESC_CABLE_OPEN;
        protected State SETUP_STARTMARKER_DESC_CABLE_SHORT;
        protected State SETUP_STARTMARKER_CURSOR;
        protected State SETUP_STARTMARKER_VALUE_CHANGED;
        public SetupStartMarkerScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupStartMarkerScreen, size, etrayScreen)
        {            
        }

        public override void setupMeasuringMethod()
        {
            // The base states (START, ARM_START, ARM_FINSIHED, FUNC_GAIN, FINISH) must exist
            // before the rewiring below can read or change them.
            base.setupMeasuringMethod();
            // Resets the plotter to a fixed view of start 0 and width 200, with cursors, cable end
            // and zero point all off. ZeroPointPosForce = 0 removes any earlier offset before a
            // new marker is measured. It then moves on at once to ARM_START without waiting for
            // input; this is also where BACK and RETRY return.
            State SETUP_STARTMARKER_INIT = new State("SETUP_STARTMARKER_INIT",
                delegate(InStateArgs isa)
                {
                    tp.ViewPos.Start = 0;
                    tp.ViewPos.Width = 200;
                    tp.CursorOneEnabled = false;
                    tp.CableEndEnabled = false;
                    tp.CursorTwoEnabled = false;
                    tp.ZeroPointEnabled = false;
                    tp.ZeroPointPosForce = 0;
                    removeInvalidTraces();
                    isa.StateEngine.performTo(ForwardState.NEXT);
                    return Transition.TransitionState.NEXT;
                }
            );
            // Cancel path: stops capturing and falls straight through to SETUP_FINISH, so the view
            // is restored in the same way as on a normal finish.
            State SETUP_CANCEL = new State("SETUP_CANCEL",
                delegate(InStateArgs isa)
                {
                    disableCapturing(false);
                    isa.StateEngine.performTo(ForwardState.NEXT);
                    return Transition.TransitionState.NEXT;
                }
            );
            // SETUP_FINISH has no enter handler; its In handler advances immediately, so the leave
            // handler does the real work of restoring the plot view.
            State SETUP_FINISH = new State("SETUP_FINISH",
                null,
                delegate(InStateArgs isa)
                {
                    isa.StateEngine.performTo(ForwardState.NEXT);
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lea)
                {
                    // With the cable end shown, or with no saved tracePlotterSetup, the view is
                    // auto-zoomed to the cable end. Otherwise the saved plotter settings are
                    // reapplied, with the zero point and the view start (converted from time to
                    // buffer index) taken from the current plotter.
                    if (tp.CableEndEnabled)
                    {
                        zoomAutomaticToCableend();
                    }
                    else if (tracePlotterSetup != null)
                    {
                        tracePlotterSetup.ZeroPointPos = tp.ZeroPointPos;
                        tracePlotterSetup.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                        tp.PlotterSettings = tracePlotterSetup;
                    }
                    else
                    {
                        zoomAutomaticToCableend();
                    }
                    // Set on every exit path so the next screen re-selects its start
                    // automatically.
                    selectAutomaticStart = true;
                    return Transition.TransitionState.NEXT;
                }
            );

            // Prompt to open the test lead: the plot is hidden and only NEXT and SMALL_CANCEL are
            // offered, with NEXT preselected.
            SETUP_STARTMARKER_DESC_CABLE_OPEN = new State("DESC_CABLE_OPEN",
                 delegate(EnterStateArgs esa)
                 {
                     tp.Visible = false;
                     CaptionLabel.Text = getCaptionLabelMessage();
                     InformationLabel.Text = Screen.getMessage("SetupStartMarker.MsgOpenTestLead.First");
                     InformationSecondLabel.Text = Screen.getMessage("SetupStartMarker.MsgOpenTestLead.Second");
                     InformationLabel.Visible = true;
                     InformationSecondLabel.Visible = true;
                     this.setupCurrentNavigation((long)(DynamicStateSupportScreen.Button.NEXT | DynamicStateSupportScreen.Button.SMALL_CANCEL), DynamicStateSupportScreen.Button.NEXT);
                     return Transition.TransitionState.NEXT;
                 },
                 delegate(LeaveStateArgs lsa)
                 {
                     InformationLabel.Visible = false;
                     InformationSecondLabel.Visible = false;
                     return Transition.TransitionState.NEXT;
                 }
            );
            // Automatic gain search. Navigation is disabled and a progress bar shows calibration
            // messages while Calibration searches over the current view range.
            State SETUP_STARTMARKER_OPTGAIN = new State("SETUP_STARTMARKER_OPTGAIN",
                delegate(EnterStateArgs esa)
                {
                    setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;
                    etrayScreen.turnNavigationLabelOff();
                    tp.Visible = false;
                    apb.Text = "";
                    apb.Visible = true;
                    apb.EnableTimer = true;
                    
                    // The callback goes through apb.Invoke so that text from Calibration is set on
                    // the control's UI thread, whichever thread raises it.
                    Calibration.getInstance().MessageCallback = new Calibration.MessageHandler(
                           delegate(String text)
                           {
                               apb.Invoke(new Screen.UpdateTextCallback(apb.setText), text);
                           }
                           );

                    // The search window is the current view, which SETUP_STARTMARKER_INIT fixed at
                    // start 0 and width 200; the fractional view values are truncated to int.
                    GainSearchArgs args = new GainSearchArgs();
                    args.Start = (int)tp.ViewPos.Start;
                    args.Width = (int)tp.ViewPos.Width;
                    args.TestLeadCalibrate = true;
                    Calibration.getInstance().GsArgs = args;
                    Calibration.getInstance().calGainStart();
                    return Transition.TransitionState.NEXT;
                },
                delegate(InStateArgs isa)
                {
                    // Polled on each state-engine check: the state stays here until calibration
                    // reports it has finished, then advances through the NEXT transition below.
                    if (Calibration.getInstance().calGainFinished())
                    {
                        stateEngine.performTo(ForwardState.NEXT);
                    }
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lsa)
                {
                    // The callback is detached before the progress bar is hidden, so later
                    // messages no longer reach apb. The found gain index is copied into _gain as
                    // the starting point for the manual gain step.
                    Calibration.getInstance().MessageCallback = null;
                    apb.EnableTimer = false;
                    apb.Visible = false;
                    descriptionLabel.Text = "";
                    _gain.Index = (byte)Calibration.getInstance().GainResult.GainIndex;
                    return Transition.TransitionState.NEXT;
                }
            );

            // The gain step reuses FUNC_GAIN's behaviour through a clone; the transitions added
            // below are attached to the clone, not to FUNC_GAIN.
            SETUP_STARTMARKER_TDR_TRACE_GAIN = FUNC_GAIN.clone();

            // Prompt to short the test lead. While this state is active, processCanMessage
            // compares each new capture with the stored reference and advances by itself; the
            // buttons only offer CANCEL or going back.
            SETUP_STARTMARKER_DESC_CABLE_SHORT = new State("DESC_CABLE_SHORT",
                 delegate(EnterStateArgs esa)
                 {
                     CaptionLabel.Text = getCaptionLabelMessage();
                     InformationLabel.Text = Screen.getMessage("SetupStartMarker.MsgShortTestLead.First");
                     InformationLabel.Visible = true;
                     setupCurrentNavigation((long)(DynamicStateSupportScreen.Button.CANCEL | DynamicStateSupportScreen.Button.STEPBYSTEP_BACK), DynamicStateSupportScreen.Button.CANCEL);
                     return Transition.TransitionState.NEXT;
                 },
                 delegate(LeaveStateArgs lsa)
                 {
                     InformationLabel.Visible = false;
                     InformationSecondLabel.Visible = false;
                     return Transition.TransitionState.NEXT;
                 }
            );

            // Places cursor one for the user to refine. The analyzer compares the reference trace
            // at index 0 with the latest capture in PrimaryWellTrace and looks for a splice
            // position starting at index 0.
            SETUP_STARTMARKER_CURSOR = new CursorFunctionState("SETUP_STARTMARKER_CURSOR",
                 delegate(EnterStateArgs esa)
                 {
                     setupCurrentNavigation(BUTTON_DISABLE_ALL);
                     ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Fine;
                     int startOfFault;
                     int endOfFault;

                     var analyzer = AnalyzerFactory.newAnalyzer();
                     analyzer.SetTrace(this.traceContainer.TraceList[0].asNormalizedAnalyzeArray());
                     analyzer.SetFaultTrace(this.traceContainer.PrimaryWellTrace.asNormalizedAnalyzeArray());
                     var cause = analyzer.DetermineSplicePosition(0, out startOfFault, out endOfFault, true);
                     
                     // On success the returned start-of-fault buffer index becomes the cursor
                     // time. Otherwise the cursor is centred in the view: a view from 10 to 50
                     // gives 10 + (50 - 10) / 2 = 30.
                     if (cause == SplicePosition.Ok)
                     {
                         tp.CursorOnePosForce = tp.ConvertBufIdxInTime(startOfFault);
                     }
                     else
                     {
                         tp.CursorOnePosForce = (tp.ViewStartAtTime() + (tp.ViewEndAtTime() - tp.ViewStartAtTime()) / 2);
                     }
                     
                     // The caption shows the cursor distance from the zero point for the current
                     // resolution, which was set to Fine just above.
                     CaptionLabel.Text = txtCaptionCursorOne(((CursorFunctionState)stateEngine.CurrentState).CurRes);
                     tp.CursorOneMoving = true;
                     tp.Visible = true;
                     tp.TraceBufferUpdated();
                     
                     etrayScreen.turnNavigationLabelOn();
                     getNavigationLabel().EnableOkLabel = true;
                     // Down moves the cursor left and up moves it right, so each arrow label is
                     // enabled only when the cursor can move that way.
                     getNavigationLabel().EnableDownLabel = tp.CursorOneMoveLeftPossible;
                     getNavigationLabel().EnableUpLabel = tp.CursorOneMoveRightPossible;
                     return Transition.TransitionState.NEXT;
                 },
                 delegate(LeaveStateArgs lsa)
                 {
                     etrayScreen.turnNavigationLabelOff();
                     tp.CursorOneMoving = false;
                     descriptionLabel.Text = "";
                     selectAutomaticStart = true;
                     return Transition.TransitionState.NEXT;
                 }
            );
            // Gives the cursor state a CursorOneAccessWrapper with SuperFine set, as the plotter
            // accessor used while this state is active.
            functionTPAccessWrapper.Add(SETUP_STARTMARKER_CURSOR,
                 new CursorOneAccessWrapper(tp) { SuperFine = true });

            // Confirmation prompt after the cursor has been placed: only OK, preselected, and
            // SMALL_CANCEL are offered. The value is written only when OK is pressed in
            // okReleaseEvent.
            SETUP_STARTMARKER_VALUE_CHANGED = new State("SETUP_STARTMARKER_VALUE_CHANGED",
                 delegate(EnterStateArgs esa)
                 {
                     tp.Visible = false;
                     CaptionLabel.Text = getCaptionLabelMessage();
                     InformationLabel.Text = Screen.getMessage("SetupStartMarker.MsgFinish.First");
                     InformationSecondLabel.Text = Screen.getMessage("SetupStartMarker.MsgFinish.Second");
                     InformationLabel.Visible = true;
                     InformationSecondLabel.Visible = true;
                     this.setupCurrentNavigation((long)(DynamicStateSupportScreen.Button.OK | DynamicStateSupportScreen.Button.SMALL_CANCEL), DynamicStateSupportScreen.Button.OK);
                     return Transition.TransitionState.NEXT;
                 },
                 delegate(LeaveStateArgs lsa)
                 {
                     InformationLabel.Visible = false;
                     InformationSecondLabel.Visible = false;
                     return Transition.TransitionState.NEXT;
                 }
            );

            SETUP_STARTMARKER_INIT.addNextState(new ForwardState(ForwardState.NEXT, ARM_START));
            
            // The base successor of ARM_FINSIHED is removed first, so arming now leads only to the
            // open-lead prompt.
            ARM_FINSIHED.removeTransition();
            ARM_FINSIHED.addNextState(new ForwardState(ForwardState.NEXT, SETUP_STARTMARKER_DESC_CABLE_OPEN));
            SETUP_STARTMARKER_DESC_CABLE_OPEN.addNextState(new ForwardState(ForwardState.NEXT, SETUP_STARTMARKER_OPTGAIN));
            SETUP_STARTMARKER_DESC_CABLE_OPEN.addNextState(new ForwardState(ForwardState.CANCEL, SETUP_CANCEL));

            // NEXT from the gain search goes to the manual gain state. The transition handler
            // sends a live-update TDR capture command, built for the configured capture board and
            // unit type, so traces keep arriving while the gain is adjusted.
            ForwardState nextState = new ForwardState(ForwardState.NEXT, null);
            nextState.addNextState(SETUP_STARTMARKER_TDR_TRACE_GAIN,
                null,
                 delegate(TransitionArgs ta)
                 {
                     var captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                     var unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                     var captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);

                     this.sendCaptureCMD(captureConfigBuilder.TDRLiveUpdate());
                     return Transition.TransitionState.NEXT;
                 },
                 null
            );
            SETUP_STARTMARKER_OPTGAIN.addNextState(nextState);

            // Leaving the gain step appends a clone of the current capture to TraceList. This
            // open-lead trace is the reference that later captures are compared with.
            SETUP_STARTMARKER_TDR_TRACE_GAIN.addNextState(SETUP_STARTMARKER_DESC_CABLE_SHORT,
                null,
                delegate(TransitionArgs ta)
                {
                    tp.Visible = false;
                    tp.TraceContainer.TraceList.Add(tp.TraceContainer.PrimaryWellTrace.clone());
                    return Transition.TransitionState.NEXT;
                },
                null
            );

            SETUP_STARTMARKER_DESC_CABLE_SHORT.addNextState(new ForwardState(ForwardState.NEXT, SETUP_STARTMARKER_CURSOR));
            SETUP_STARTMARKER_DESC_CABLE_SHORT.addNextState(new ForwardState(ForwardState.CANCEL, SETUP_CANCEL));
            // BACK goes to SETUP_STARTMARKER_INIT, which repeats arming, the gain search and the
            // reference capture.
            SETUP_STARTMARKER_DESC_CABLE_SHORT.addNextState(new ForwardState(ForwardState.BACK, SETUP_STARTMARKER_INIT));
            // Also registered as a direct successor, so the cursor state can be reached by naming
            // it as well as through NEXT.
            SETUP_STARTMARKER_DESC_CABLE_SHORT.addNextState(SETUP_STARTMARKER_CURSOR);

            SETUP_STARTMARKER_CURSOR.addNextState(new ForwardState(ForwardState.NEXT, SETUP_STARTMARKER_VALUE_CHANGED));
            
            SETUP_STARTMARKER_VALUE_CHANGED.addNextState(new ForwardState(ForwardState.CANCEL, SETUP_CANCEL));
            SETUP_STARTMARKER_VALUE_CHANGED.addNextState(new ForwardState(ForwardState.NEXT, SETUP_FINISH));
            // RETRY restarts the whole sequence from SETUP_STARTMARKER_INIT.
            SETUP_STARTMARKER_VALUE_CHANGED.addNextState(new ForwardState(ForwardState.RETRY, SETUP_STARTMARKER_INIT));
            
            SETUP_CANCEL.addNextState(new ForwardState(ForwardState.NEXT, SETUP_FINISH));
            SETUP_FINISH.addNextState(new ForwardState(ForwardState.NEXT, FINISH));
            // Replaces the base In handler of FINISH so that reaching FINISH leaves this screen.
            FINISH.In = delegate(InStateArgs isa)
            {
                leaveScreenEvent(new ScreenEventArgs());
                return Transition.TransitionState.NEXT;
            };
            // The base successor of START is removed first, so the screen always begins with
            // SETUP_STARTMARKER_INIT.
            START.removeTransition();
            START.addNextState(new ForwardState(ForwardState.NEXT, SETUP_STARTMARKER_INIT));
        }

        /// <summary>
        /// Texts for the prompt states, chosen by the currently highlighted button rather than by
        /// the button argument; any other combination falls back to the base descriptions.
        /// </summary>
        protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
        {
            if (stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_OPEN ||
                stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_SHORT)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.NEXT:
                        return Screen.getMessage("General.Continue");
                    case DynamicStateSupportScreen.Button.CANCEL:
                    case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                        return Screen.getMessage("General.Cancel");
                    case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                        return Screen.getMessage("General.Back");
                }
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_VALUE_CHANGED)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.OK:
                        return Screen.getMessage("SetupStartMarker.MsgFinish.Button.Confirm.Description");
                    case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                        return Screen.getMessage("General.Cancel");
                }
            }
            return base.getButtonDescription(state, button);
        }

        /// <summary>
        /// Both resolutions show the cursor position relative to the zero point. For example,
        /// CursorOnePos 120 with ZeroPointPos 20 formats 100 through lengthConverter. Other
        /// resolutions get an empty caption.
        /// </summary>
        protected override string txtCaptionCursorOne(CursorFunctionState.Resolution rs)
        {
            switch (rs)
            {
                case CursorFunctionState.Resolution.Large:
                    return String.Format(Screen.getMessage("Locate.Function.Startmarker.Caption.Coarse"), lengthConverter.valueToString(tp.CursorOnePos - tp.ZeroPointPos));
                case CursorFunctionState.Resolution.Fine:
                    return String.Format(Screen.getMessage("Locate.Function.Startmarker.Caption.Fine"), lengthConverter.valueToString(tp.CursorOnePos - tp.ZeroPointPos));
            }
            return "";
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == SETUP_STARTMARKER_CURSOR)
            {
                // In Large resolution, OK only switches to Fine. It zooms to the last entry of
                // Util.getZoomValues when zooming in is possible and redraws, and it returns
                // without advancing. In Fine resolution, OK confirms the position.
                if (((stateEngine.CurrentState as CursorFunctionState).CurRes) == CursorFunctionState.Resolution.Large)
                {
                    ((stateEngine.CurrentState as CursorFunctionState).CurRes) = CursorFunctionState.Resolution.Fine;
                    CaptionLabel.Text = txtCaptionCursorOne(((stateEngine.CurrentState as CursorFunctionState).CurRes));
                    if (tp.ZoomInPossible)
                    {
                        var zoomValues = Util.getZoomValues();
                        tp.setZoomFactorWithoutChangeEvent(zoomValues[zoomValues.Length - 1]);
                    }
                    tp.TraceBufferUpdated(true);
                    return;
                }
                else
                {
                    stateEngine.performTo(ForwardState.NEXT);
                }
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_OPEN ||
                stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_SHORT)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.NEXT:
                        stateEngine.performTo(ForwardState.NEXT);
                        break;
                    case DynamicStateSupportScreen.Button.CANCEL:
                    case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                        stateEngine.performTo(ForwardState.CANCEL);
                        break;
                    case DynamicStateSupportScreen.Button.STEPBYSTEP_BACK:
                        stateEngine.performTo(ForwardState.BACK);
                        break;
                }
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_TDR_TRACE_GAIN)
            {
                // OK during the manual gain step targets the short-lead prompt directly, which
                // also runs the transition that stores the open-lead reference trace.
                stateEngine.performTo(SETUP_STARTMARKER_DESC_CABLE_SHORT);
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_VALUE_CHANGED)
            {
                switch (navigation.Current)
                {
                    case DynamicStateSupportScreen.Button.SMALL_RETRY:
                        stateEngine.performTo(ForwardState.RETRY);
                        break;
                    case DynamicStateSupportScreen.Button.OK:
                        // Writes only when the cursor differs from the zero point held in memory.
                        // The new value is saved to the settings and persisted, and the memory
                        // entry is then removed, so later reads are not served from memory with
                        // the old value.
                        if (getMemory().ZeroPoint != tp.CursorOnePos)
                        {
                            Screen.getSettings().ZeroPoint = tp.CursorOnePos;
                            Screen.getSettings().store();
                            getMemory().remove(Memory.KEY_ZEROPOINT);
                        }
                        stateEngine.performTo(ForwardState.NEXT);
                        break;
                    case DynamicStateSupportScreen.Button.SMALL_CANCEL:
                        stateEngine.performTo(ForwardState.CANCEL);
                        break;
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        /// <summary>
        /// Down moves cursor one by a negative step (-3.0 in Large, -2.0 in Fine), cycles to the
        /// previous button in the prompt states, and in the gain state increments the gain index
        /// while a next index exists. changeGain is called even when the index is already at its
        /// end.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == SETUP_STARTMARKER_CURSOR)
            {
                switch ((stateEngine.CurrentState as CursorFunctionState).CurRes)
                {
                    case CursorFunctionState.Resolution.Large:
                        posCursor(-3.0);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(-2.0);
                        break;
                }
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_OPEN ||
                stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_SHORT ||
                stateEngine.CurrentState == SETUP_STARTMARKER_VALUE_CHANGED)
            {
                navigation.prev();
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_TDR_TRACE_GAIN)
            {
                if (_gain.hasNext()) _gain.increment();
                changeGain();
            }
            else
            {
                base.downPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Mirrors downPressEvent: up moves the cursor by a positive step, cycles to the next
        /// button, or decrements the gain index while a previous index exists.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == SETUP_STARTMARKER_CURSOR)
            {
                switch ((stateEngine.CurrentState as CursorFunctionState).CurRes)
                {
                    case CursorFunctionState.Resolution.Large:
                        posCursor(3.0);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(2.0);
                        break;
                }
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_OPEN ||
                stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_SHORT ||
                stateEngine.CurrentState == SETUP_STARTMARKER_VALUE_CHANGED)
            {
                navigation.next();
            }
            else if (stateEngine.CurrentState == SETUP_STARTMARKER_TDR_TRACE_GAIN)
            {
                if (_gain.hasPrev()) _gain.decrement();
                changeGain();
            }
            else
            {
                base.upPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Only a TDR sync-buffer signal received while the short-lead prompt is shown is handled
        /// here; every other signal and state goes to the base handler.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            if (signal.SignalTyp == Const.Signal.SI_TDR_SYNCBUF)
            {
                if (stateEngine.CurrentState == SETUP_STARTMARKER_DESC_CABLE_SHORT)
                {
                    // Each new capture replaces PrimaryWellTrace and is compared with the
                    // reference at index 0. Once the analyzer reports a significant change, which
                    // is taken as the short, capturing stops so the trace stays frozen, and the
                    // state moves on to the cursor.
                    tp.TraceContainer.PrimaryWellTrace = traceDataSource.CloneTraceData();
                    var analyzer = AnalyzerFactory.newAnalyzer();
                    analyzer.SetTrace(this.traceContainer.TraceList[0].asNormalizedAnalyzeArray());
                    analyzer.SetFaultTrace(tp.TraceContainer.PrimaryWellTrace.asNormalizedAnalyzeArray());
                    if (analyzer.SignificantChange())
                    {
                        disableCapturing(false);
                        stateEngine.performTo(ForwardState.NEXT);
                    }
                }
                else
                {
                    base.processCanMessage(signal);
                }
            }
            else
            {
                base.processCanMessage(signal);
            }
        }

        protected override string getCaptionLabelMessage()
        {
            return Screen.getMessage("SetupStartMarker.Caption");
        }

        /// <summary>
        /// The base update runs first, then stateEngine.check(), which lets polling In handlers
        /// such as the gain-search wait advance.
        /// </summary>
        public override void update()
        {
            base.update();
            stateEngine.check();
        }
    }
}
