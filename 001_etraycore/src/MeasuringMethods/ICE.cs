/*
 * Runs the ICE measurement as a set of states on the inherited state engine. It releases high
 * voltage by button or automatically, sends the ICE capture configuration, fires the shot and
 * waits for a trigger, then shows the captured trace for trace shift, gain, zoom, cursor and
 * automatic gain/range functions. Abort paths wait until HV is neither discharging nor on, then
 * show a reason-specific message. initializeScreen reads a key/value map to decide which chain
 * follows INITIALIZED, and getScreenState packs the flags that a restart with different parameters
 * carries back. Button handlers and processCanMessage dispatch on the engine's current state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using etray_core.Capture;


using etray_analyze;
using System.Diagnostics.CodeAnalysis;

namespace etray_core.MeasuringMethods
{
    /// <summary>
    /// Construction sets Memory's IsIceMode flag and Dispose clears it, so the flag is true while
    /// an instance is alive and not disposed.
    /// </summary>
    public class ICE : MeasuringMethodScreen
    {
        public static string KEY_CALLED_FROM_STATE = "ice.calledfromstate";
        /// <summary>
        /// Built in setupMeasuringMethod. CHARGING_ABORTED moves on to CHARGING_ABORTED_DISCHARGED
        /// only once HV is neither discharging nor on.
        /// </summary>
        protected State CHARGING_ABORTED, CHARGING_ABORTED_DISCHARGED;
        /// <summary>
        /// Cursor-style state in which up/down shift the trace by TraceOffset. OK first switches to
        /// fine resolution and then returns to the option panel.
        /// </summary>
        protected State FUNC_TRACE_MOVE;
        /// <summary>
        /// Zoom factor saved when cursor one is entered and restored when it is left.
        /// </summary>
        private double OriginalZoomFactor;
        /// <summary>
        /// Shows the apb control for a fixed time and then goes back to TDR_TRACE. Entering it
        /// marks the trace as modified.
        /// </summary>
        protected State FUNC_AUTOMATIC_GAIN_RANGE;
        /// <summary>
        /// Entering this state hands the screen state to leaveScreenEvent with Button.START, so the
        /// screen is left and restarted with the saved settings.
        /// </summary>
        protected State RESTART_WITH_DIFFRENT_PARAMS;
        /// <summary>
        /// Reached from INITIALIZED only when the restore map holds KEY_HVPS_ABORTED. Its
        /// discharged follower shows the message that matches _HvpsAbortReason.
        /// </summary>
        protected State CHARGING_ABORTED_BY_HVPS_DISCHARGED;
        protected State CHARGING_ABORTED_BY_HVPS;

        /// <summary>
        /// Set to true after leaving gain, zoom or automatic gain/range for TDR_TRACE. TDR_TRACE
        /// then preselects SMALL_RETRY instead of SMALL_AUTOMATIC.
        /// </summary>
        private bool selectRetry;
        /// <summary>
        /// True once gain, zoom or automatic gain/range has changed the display. When trace move is
        /// left, it picks which trace is drawn filled. Each new shooting result clears it, and it
        /// survives a restart through ICEScreenState.
        /// </summary>
        private bool traceModified;
        /// <summary>
        /// Set only by initializeScreen(sea) when the charged-up abort was flagged as low battery.
        /// CHARGING_ABORTED_DISCHARGED then offers cancel only.
        /// </summary>
        private bool DisableHVTests { get; set; }

        /// <summary>
        /// Taken from KEY_CHARGED_UP_ABORTED_BY in initializeScreen. It selects the second-line
        /// message in CHARGING_ABORTED_DISCHARGED.
        /// </summary>
        protected Const.AbortedBy abortedBy;
        /// <summary>
        /// Taken from KEY_HVPS_ABORTED in initializeScreen. It selects the text in
        /// CHARGING_ABORTED_BY_HVPS_DISCHARGED.
        /// </summary>
        protected HVPSAbortReason _HvpsAbortReason;

        /// <summary>
        /// Remeasuring is switched off and the ICE mode flag is set before any state setup runs.
        /// </summary>
        public ICE(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ICEScreen, size, etrayScreen)
        {

            this.canRemeasure = false;
            Memory.getInstance().IsIceMode = true;
        }

        /* Gives client way to create subclasses */
        public ICE(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
            this.canRemeasure = false;
            Memory.getInstance().IsIceMode = true;

        }
  
        /// <summary>
        /// The base is disposed first, and only then is the ICE mode flag cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Memory.getInstance().IsIceMode = false;
        }       

        /// <summary>
        /// The base setup must run first. This method then replaces handlers on base states such as
        /// MEASUREMENT_HV_RELEASE_START, TDR_TRACE and MEASUREMENT_SHOOTING_RESULT, and links them
        /// to the ICE-specific states created here.
        /// </summary>
        public override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();

            //Add CHARGING_ABORTED, CHARGING_ABORTED_BY_HVPS and their discharged states
            CHARGING_ABORTED = new State("CHARGING_ABORTED",
                        esa =>
                        {
                            // Only the caption and a red "stopped" text are shown, with no
                            // buttons. The In handler moves straight on to the discharged
                            // follower.
                            CaptionLabel.Text = getCaptionLabelMessage();
                            InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                            InformationLabel.Text = Screen.getMessage("General.TestStopped");
                            setupCurrentNavigation((long)Button.NONE);
                            return Transition.TransitionState.NEXT;
                        },
                        (InStateArgs isa) => { stateEngine.performNext(); return Transition.TransitionState.NEXT; }
                        );
            // Its enter step is identical to CHARGING_ABORTED, but its follower shows the HVPS
            // reason instead of the charged-up abort reason.
            CHARGING_ABORTED_BY_HVPS = new State("CHARGING_ABORTED_BY_HVPS",
                        esa =>
                        {
                            CaptionLabel.Text = getCaptionLabelMessage();
                            InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                            InformationLabel.Text = Screen.getMessage("General.TestStopped");
                            setupCurrentNavigation((long)Button.NONE);
                            return Transition.TransitionState.NEXT;
                        },
                        (InStateArgs isa) => { stateEngine.performNext(); return Transition.TransitionState.NEXT; }
                        );
            // Both labels are red, and cancel is the only button, preselected. Leaving this state
            // is only possible through okReleaseEvent raising a leave event.
            CHARGING_ABORTED_BY_HVPS_DISCHARGED = new State("CHARGING_ABORTED_BY_HVPS_DISCHARGED",
                (EnterStateArgs esa) =>
                {
                    InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                    setupCurrentNavigation(Button.CANCEL_CHARGED_UP_MEASUREMENT, Button.CANCEL_CHARGED_UP_MEASUREMENT);

                    // Only HVPSOvertemp sets texts. Any other reason leaves both labels with
                    // whatever text they held before.
                    switch (_HvpsAbortReason)
                    {
                        case HVPSAbortReason.HVPSOvertemp:
                            InformationLabel.Text = Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel");
                            InformationSecondLabel.Text = Screen.getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
                            break;
                    }

                    return Transition.TransitionState.NEXT;
                },
                (LeaveStateArgs lsa) => { return Transition.TransitionState.NEXT; }
                );
             
             // While HV is discharging or on, the first delegate shows a discharging note and the
             // second keeps returning AGAIN. The discharged state is therefore entered only after
             // HV reports a state other than those two.
             CHARGING_ABORTED_BY_HVPS.addNextState(CHARGING_ABORTED_BY_HVPS_DISCHARGED,
                ta =>  { 
                            if ((hw.State.HVState == Const.HVState.ST_DISCHARGING) || 
                                (hw.State.HVState == Const.HVState.ST_HVON)) 
                            {
                                InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                                InformationSecondLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                             }

                             return Transition.TransitionState.NEXT; },
                ta =>  { return ((hw.State.HVState == Const.HVState.ST_DISCHARGING) || 
                                 (hw.State.HVState == Const.HVState.ST_HVON))  
                                    ? Transition.TransitionState.AGAIN : Transition.TransitionState.NEXT; }, 
                ta => { return Transition.TransitionState.NEXT; });
               

            // This state has only an enter handler. From here okReleaseEvent decides among leave,
            // retry and OK, and up/down step through the navigation.
            CHARGING_ABORTED_DISCHARGED = new State("CHARGING_ABORTED_DISCHARGED",
                            (EnterStateArgs esa) =>
                            {
                                // HV on and HV off aborts share one message. Any value not listed,
                                // including a plain cancel, falls through to the generic cancel
                                // text.
                                switch (abortedBy)
                                {
                                    case Const.AbortedBy.TIMEOUT:
                                        InformationSecondLabel.Text = Screen.getMessage("ErrorMSG.Pinpointing.HVON.NoUserAction");
                                        break;
                                    case Const.AbortedBy.SC_EMERG:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.EmergencyButton");
                                        break;
                                    case Const.AbortedBy.SC_HVOFF:
                                    case Const.AbortedBy.SC_HVON:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.HVOff");
                                        break;
                                    case Const.AbortedBy.SC_KEYSW:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.Key");
                                        break;
                                    case Const.AbortedBy.SC_FOHM:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.Fohm");
                                        break;
                                    case Const.AbortedBy.SC_EXTKEYSW:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.External");
                                        break;
                                    default:
                                        InformationSecondLabel.Text = Screen.getMessage("General.AbortBy.Cancel");
                                        break;
                                }
                                // With low battery the first label is replaced by a battery
                                // message, the reason line is hidden, and only cancel is offered.
                                // Otherwise OK and retry are offered with OK preselected.
                                if (DisableHVTests)
                                {
                                    InformationLabel.Text = Screen.getMessage("Battery.TooLowForHVPS");
                                    InformationSecondLabel.Visible = false;
                                    setupCurrentNavigation(Button.CANCEL_CHARGED_UP_MEASUREMENT, Button.CANCEL_CHARGED_UP_MEASUREMENT);
                                }
                                else
                                {
                                    InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                                    setupCurrentNavigation(Button.OK | Button.CHARGED_UP_RETRY, Button.OK);
                                }

                                return Transition.TransitionState.NEXT;
                            }
                );
            
            // Same discharge wait as the HVPS path: the transition repeats with AGAIN until the HV
            // state leaves discharging and on.
            CHARGING_ABORTED.addNextState(CHARGING_ABORTED_DISCHARGED,
                            ta => { 
                            if ((hw.State.HVState == Const.HVState.ST_DISCHARGING) || 
                                (hw.State.HVState == Const.HVState.ST_HVON) )
                            {
                                InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                                InformationSecondLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                            }

                            return Transition.TransitionState.NEXT; }, 

                            ta => { return ((hw.State.HVState == Const.HVState.ST_DISCHARGING) || 
                                (hw.State.HVState == Const.HVState.ST_HVON))   
                                    ? Transition.TransitionState.AGAIN : Transition.TransitionState.NEXT; }, 
                            
                            ta => { return Transition.TransitionState.NEXT; });            

            //Set leaveState on LocateScreen.MEASUREMENT_HV_RELEASE_START to use own captureBoardConfig 
            MEASUREMENT_HV_RELEASE_START.In = isa =>
            {
                // This replaces the base In handler. The caption is reset and all buttons are
                // disabled while the release path is chosen.
                CaptionLabel.Text = getCaptionLabelMessage();
                setupCurrentNavigation(BUTTON_DISABLE_ALL);

                // The unit setting MeasurementStartAutomatic decides whether HV is released
                // without user action or waits for the START button.
                stateEngine.performTo(
                    Screen.getSettings().MeasurementStartAutomatic ?
                        MEASUREMENT_HV_RELEASE_BY_AUTOMATIC : MEASUREMENT_HV_RELEASE_BY_USER);
                return Transition.TransitionState.NEXT;
            };

            MEASUREMENT_HV_RELEASE_START.Leave = lsa =>
            {
                // With thumping enabled the run does not count as a first run. Otherwise
                // firstMeasurementRun is set to true.
                if (Screen.getSettings().UnitSettings.Thumping)
                {
                    firstMeasurementRun = false;
                }
                else
                {
                    firstMeasurementRun = true;
                }

                lastMeasurementRunNoTrigger = false;

                //If the last ViewPos is not available, the default ICE view width is used.
                if (locateScreenState == null || locateScreenState.TracePlotterSetup == null)
                {
                    // Start 0 with a width from a strategy chosen by capture board type and
                    // extended range gives the default ICE window.
                    tp.ViewPos.Start = 0;
                    Const.CaptureBoardType capture = Screen.getSettings().UnitSettings.CaptureBoardType;
                    bool extendedRange = Screen.getSettings().UnitSettings.ExtendedRange;
                    IDefaultICEViewPosWidthStrategy widthStrategy = DefaultICEViewPosWidthStrategyFactory.createICEViewPosWidthStrategy(capture, extendedRange);
                    tp.ViewPos.Width = widthStrategy.calculateDefaultICEViewPosWidth();
                }
                else
                {
                    // A restored screen state reuses the previous view window unchanged.
                    tp.ViewPos.Start = locateScreenState.TracePlotterSetup.ViewPos.Start;
                    tp.ViewPos.Width = locateScreenState.TracePlotterSetup.ViewPos.Width;
                }

                // The capture config is built for this board type and unit type, and sent while
                // leaving the release-start state, so the board is configured before the shot is
                // released.
                var capBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                var unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                var captureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(capBoardType, unitType);
                sendCaptureCMD(captureConfigBuilder.ICE());

                return Transition.TransitionState.NEXT;
            };

            // START is preselected, so a single OK release goes on to HV release. SMALL_CANCEL is
            // the only other button.
            MEASUREMENT_HV_RELEASE_BY_USER.Enter = esa =>
            {
                setupCurrentNavigation((long)(Button.SMALL_CANCEL | Button.START));

                navigation.Current = Button.START;
                InformationLabel.Text = Screen.getMessage("General.ReleaseHV");
                InformationSecondLabel.Text = "";
                descriptionLabel.Text = Screen.getMessage("General.ReleaseHV.ByButton");

                return Transition.TransitionState.NEXT;
            };


            // Going from the by-user release to CHARGING_ABORTED switches HV off on the way.
            // okReleaseEvent triggers this on SMALL_CANCEL.
            MEASUREMENT_HV_RELEASE_BY_USER.addNextState(CHARGING_ABORTED,
                        null,
                        ta =>
                        {
                            hw.HVOff();

                            return Transition.TransitionState.NEXT;
                        },
                        null);

            MEASUREMENT_HV_RELEASED.Enter = esa =>
            {
                // Labels and buttons are set only on the first run of this enter handler, because
                // the handler repeats while it returns AGAIN.
                if (esa.isFirstRun)
                {
                    setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    InformationLabel.Text = Screen.getMessage("Locate.Message.Shooting");
                    InformationSecondLabel.Visible = false;
                }

                //Start measurement some time after the HV is released
                if (Util.lastEventOlderThan(esa.Since, 200) == false)
                {
                    // The enter handler keeps repeating until lastEventOlderThan reports that 200
                    // has passed since entry. Only then is the release-shoot message sent, once.
                    return Transition.TransitionState.AGAIN;
                }

                // This send is reached once per entry, because the handler returns NEXT right
                // after it.
                hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_ReleaseShoot));

                InformationSecondLabel.SolidBrush = Const.SolidBrush.Text;
                InformationSecondLabel.Text = Screen.getMessage("General.WaitingForTrigger");

                return Transition.TransitionState.NEXT;
            };

            // Waits for a trigger. If lastEventOlderThan reports 50000 passed on WinCE, or 30000
            // elsewhere, the run is flagged as no-trigger, capture is stopped, and the engine
            // jumps to the no-trigger state. A trigger arrives instead through processCanMessage.
            MEASUREMENT_HV_RELEASED.In = isa =>
            {
                shootReleased = true;

                if (Util.lastEventOlderThan(isa.Since, Util.isWinCEDevice() ? 50000 : 30000))
                {
                    InformationLabel.Visible = false;
                    lastMeasurementRunNoTrigger = true;

                    /* Oszbox: no trigger leads to continious showing EndScreen  */
                    hw.captureStop(true);

                    stateEngine.performTo(MEASUREMENT_NO_TRIGGER_RECIEVED);
                }
                // Returning NONE leaves the state in place, so the wait continues on the next
                // check.
                return Transition.TransitionState.NONE;
            };

            TDR_TRACE.Enter = esa =>
            {
                #region TRIGGER RECEIVED
                // The shared ICE trace setup runs first. Then the navigation preselects retry or
                // automatic according to selectRetry.
                initializeICETraceScreen();
                setupCurrentNavigation(Button.MOVE_TRACE | Button.SMALL_MORE | Button.SMALL_SET_RETRY | Button.OK,
                    selectRetry ? Button.SMALL_RETRY : Button.SMALL_AUTOMATIC);

                return Transition.TransitionState.NEXT;
                #endregion
            };

            TDR_TRACE.Leave = esa =>
            {
                // All buttons are disabled when leaving the trace view, so stale buttons do not
                // act during the following state's setup.
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                return Transition.TransitionState.NEXT;
            };

            //Attach MEASUREMENT_TRIGGER_RECEIVED.In and SELECT_OPTION_PANEL.Enter state
            //Reset LocateScreen.SELECT_OPTION_PANEL.Enter State
            #region SELECT_OPTION_PANEL.Enter
            if (SELECT_OPTION_PANEL != null)
                SELECT_OPTION_PANEL.Enter = esa =>
                {
                    // This replaces the base Enter handler. The trace screen is set up and the
                    // navigation is rebuilt from the option list, which is re-initialised on every
                    // entry.
                    initializeICETraceScreen();

                    ((SelectOptionState)SELECT_OPTION_PANEL).initOptionList();
                    setupCurrentNavigation(((SelectOptionState)SELECT_OPTION_PANEL).OptionList);


                    // The stored selection index is clamped to the current list. For example, with
                    // 3 entries and a stored index of 5, the index becomes 0.
                    if (navigation == null || indexSelectOptionPanelSelectedOption > navigation.asList().Count - 1)
                    {
                        indexSelectOptionPanelSelectedOption = 0;
                    }
                    // OK is preselected regardless of the stored index.
                    navigation.Current = Button.OK;

                    CaptionLabel.Text = getCaptionLabelMessage();
                    return Transition.TransitionState.NEXT;
                };
            #endregion

            // A trigger arrived, so the no-trigger flag is cleared and the status labels are
            // hidden before the jump to the shooting result.
            MEASUREMENT_TRIGGER_RECEIVED.In = isa =>
            {
                lastMeasurementRunNoTrigger = false;
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;

                stateEngine.performTo(MEASUREMENT_SHOOTING_RESULT);


                return Transition.TransitionState.NEXT;
            };

            RESTART_WITH_DIFFRENT_PARAMS = new State("RESTART_WITH_DIFFRENT_PARAMS",
                    (EnterStateArgs esa) =>
                    {
                        // The current ICE state is stored under KEY_MEASURING_SETTINGS with this
                        // screen's key. initializeScreen(sea) on the restarted screen reads back
                        // TraceModified and TriggerReceived from it.
                        var keyValues = new ScreenKeyValueMap();
                        keyValues.Add(KEY_MEASURING_SETTINGS, getScreenState());
                        keyValues.ScreenKey = this.screenKey;
                        MeasurmentScreenEventArgs restartEventArgs = new MeasurmentScreenEventArgs(Button.START, RESTART_WITH_DIFFRENT_PARAMS);
                        restartEventArgs.StatePersistenz = keyValues;
                        leaveScreenEvent(restartEventArgs);

                        return Transition.TransitionState.NEXT;
                    }
            );

            FUNC_TRACE_MOVE = new CursorFunctionState("FUNC_TRACE_MOVE",
                                esa =>
                                {
                                    // The caption starts at large resolution, matching the CurRes
                                    // set just below.
                                    CaptionLabel.Text = txtCaptionShiftTrace(CursorFunctionState.Resolution.Large);
                                    // On the first shift, the capture is copied into
                                    // PrimaryWellTrace; the capture itself stays in FaultTrace
                                    // with its gain index. TraceOffset is reset to 0 each time.
                                    if (tp.TraceContainer.PrimaryWellTrace == null)
                                    {
                                        tp.TraceContainer.PrimaryWellTrace = tp.TraceContainer.FaultTrace.clone();
                                    }
                                    tp.TraceOffset = 0d;
                                    // TraceMoving is cleared again in the leave handler. Both
                                    // traces are drawn filled while shifting.
                                    tp.TraceMoving = true;
                                    tp.Visible = true;
                                    tp.TraceBufferUpdated();
                                    tp.TraceContainer.PrimaryWellTrace.Filled = true;
                                    tp.TraceContainer.FaultTrace.Filled = true;
                                    // No navigation buttons are shown here. Up, down and OK are
                                    // handled by upPressEvent, downPressEvent and okReleaseEvent
                                    // while this is the current state.
                                    setupCurrentNavigation((long)Button.NONE);

                                    etrayScreen.turnNavigationLabelOn();
                                    getNavigationLabel().EnableOkLabel = true;
                                    getNavigationLabel().EnableDownLabel = true;
                                    getNavigationLabel().EnableUpLabel = true;

                                    ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;

                                    return Transition.TransitionState.NEXT;
                                },
                                lsa =>
                                {
                                    // The TraceOffset reached here is kept; only the next entry
                                    // resets it to 0.
                                    tp.TraceMoving = false;

                                    // If gain, zoom or automatic gain/range changed the display,
                                    // only PrimaryWellTrace stays filled. Otherwise only the raw
                                    // FaultTrace is filled.
                                    if (traceModified)
                                    {
                                        tp.TraceContainer.FaultTrace.Filled = false;
                                        tp.TraceContainer.PrimaryWellTrace.Filled = true;
                                    }
                                    else
                                    {
                                        tp.TraceContainer.FaultTrace.Filled = true;
                                        tp.TraceContainer.PrimaryWellTrace.Filled = false;
                                    }

                                    etrayScreen.turnNavigationLabelOff();
                                    descriptionLabel.Text = "";
                                    // selectAutomaticStart is set back to true, which
                                    // initializeICETraceScreen cleared.
                                    selectAutomaticStart = true;

                                    return Transition.TransitionState.NEXT;
                                }
            );

            FUNC_AUTOMATIC_GAIN_RANGE = new State("FUNC_AUTOMATIC_GAIN_RANGE",
                        esa =>
                        {
                            // The trace plotter is hidden while the apb control with its timer is
                            // shown. The run counts as a modification.
                            setupCurrentNavigation((long)Button.NONE);
                            tp.Visible = false;
                            apb.Visible = true;
                            apb.EnableTimer = true;
                            traceModified = true;

                            return Transition.TransitionState.NEXT;
                        },
                        isa =>
                        {
                            // Run counts the passes through this handler. The text changes on pass
                            // 1 and on pass 10.
                            if (isa.Run == 1)
                            {
                                //calculate gain in firstrun
                                apb.Text = "calculate gain";
                            }
                            if (isa.Run == 10)
                            {
                                apb.Text = "calculate range";
                            }
                            // After 2000 has passed the engine jumps to TDR_TRACE. The handler
                            // itself always returns AGAIN and relies on that jump to end the
                            // state.
                            if (Util.lastEventOlderThan(isa.Since, 2000))
                            {
                                stateEngine.performTo(TDR_TRACE);
                            }
                            return Transition.TransitionState.AGAIN;
                        },
                        lsa =>
                        {
                            apb.EnableTimer = false;
                            apb.Visible = false;
                            // PrimaryWellTrace is created from the capture if needed, because it
                            // is drawn filled afterwards.
                            if (tp.TraceContainer.PrimaryWellTrace == null)
                            {
                                tp.TraceContainer.PrimaryWellTrace = tp.TraceContainer.FaultTrace.clone();
                            }
                            tp.TraceContainer.PrimaryWellTrace.Filled = true;
                            // Coming back from automatic makes TDR_TRACE preselect retry next
                            // time.
                            selectRetry = true;
                            tp.Visible = true;
                            tp.TraceBufferUpdated(true);
                            return Transition.TransitionState.NEXT;
                        }
            );

            FUNC_CURSOR_ONE.Enter = esa =>
            {
                // The zoom factor is saved here and restored in the Leave handler.
                OriginalZoomFactor = tp.ZoomFactor;

                ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;
                CaptionLabel.Text = txtCaptionCursorOne(((CursorFunctionState)stateEngine.CurrentState).CurRes);
                etrayScreen.turnNavigationLabelOn();
                getNavigationLabel().EnableOkLabel = true;
                // The down/up navigation labels are enabled only where the plotter reports that
                // cursor one can still move left or right.
                getNavigationLabel().EnableDownLabel = tp.CursorOneMoveLeftPossible;
                getNavigationLabel().EnableUpLabel = tp.CursorOneMoveRightPossible;

                if (tp.CursorOneEnabled == false)
                {
                    // A cursor not yet enabled is placed in the middle of the view. For example, a
                    // start that converts to 100 and a width that converts to 400 give 100 + 400/2
                    // = 300.
                    tp.CursorOnePosForce = tp.ConvertBufIdxInTime(tp.ViewPos.Start)
                        + (tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2.0d);
                }

                tp.CursorOneMoving = true;
                tp.Visible = true;
                tp.TraceBufferUpdated();

                return Transition.TransitionState.NEXT;
            };

            FUNC_CURSOR_ONE.Leave = lsa =>
            {
                // Whatever zoom the cursor function changed is undone on leave.
                tp.ZoomFactor = OriginalZoomFactor;
                etrayScreen.turnNavigationLabelOff();
                tp.CursorOneMoving = false;
                descriptionLabel.Text = "";
                selectAutomaticStart = true;

                return Transition.TransitionState.NEXT;
            };

            FUNC_GAIN.Enter = esa =>
            {
                etrayScreen.turnNavigationLabelOn();

                // changeGain reads StepWidth from PrimaryWellTrace and sets its Filled flag, so
                // the trace is cloned from the capture first when absent.
                if (tp.TraceContainer.PrimaryWellTrace == null)
                {
                    traceContainer.PrimaryWellTrace = traceContainer.FaultTrace.clone();
                }
                traceContainer.FaultTrace.Filled = false;
                traceContainer.PrimaryWellTrace.Filled = true;
                traceModified = true;

                // The trace is recomputed for the current gain index as soon as the function is
                // entered.
                changeGain();
                tp.TraceBufferUpdated(true);

                //Because, resize event is not called at the first attempt to enter this state 
                //(on the test-device), the tracePlotter should become visible here.
                tp.Visible = true;
                return Transition.TransitionState.NEXT;
            };


            FUNC_GAIN.getTransition(TDR_TRACE).Execute = ta =>
            {
                // Returning from gain to the trace view switches its default button to retry.
                selectRetry = true;

                return Transition.TransitionState.NEXT;
            };

            FUNC_ZOOM_IN_OUT.Enter = esa =>
            {
                CaptionLabel.Text = Screen.getMessage("Locate.Function.Zoom.Caption");

                // Each step is null-guarded, so zoom can be entered even before any capture
                // exists.
                if (tp.TraceContainer.PrimaryWellTrace == null && traceContainer.FaultTrace != null)
                {
                    traceContainer.PrimaryWellTrace = traceContainer.FaultTrace.clone();
                }

                if (traceContainer.FaultTrace != null)
                {
                    traceContainer.FaultTrace.Filled = false;
                }

                if (traceContainer.PrimaryWellTrace != null)
                {
                    traceContainer.PrimaryWellTrace.Filled = true;
                }

                // The plotter is refreshed with the filled PrimaryWellTrace before its
                // zoom-in/zoom-out availability is read for the labels.
                tp.TraceBufferUpdated(true);
                tp.Visible = true;
                etrayScreen.turnNavigationLabelOn();
                getNavigationLabel().EnableOkLabel = true;
                getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
                getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;

                return Transition.TransitionState.NEXT;
            };

            FUNC_ZOOM_IN_OUT.Leave = lsa =>
            {
                etrayScreen.turnNavigationLabelOff();
                // Leaving zoom counts as a modification, so trace move later fills only
                // PrimaryWellTrace.
                traceModified = true;

                return Transition.TransitionState.NEXT;
            };

            FUNC_ZOOM_IN_OUT.getTransition(TDR_TRACE).Execute = ta =>
            {
                // Same as leaving gain: TDR_TRACE will preselect retry.
                selectRetry = true;

                return Transition.TransitionState.NEXT;
            };


            // Trace move can be reached from the trace view and the option panel, and can go back
            // to both. okReleaseEvent in trace move uses the option panel link.
            TDR_TRACE.addNextState(FUNC_TRACE_MOVE);
            FUNC_TRACE_MOVE.addNextState(TDR_TRACE);

            SELECT_OPTION_PANEL.addNextState(FUNC_TRACE_MOVE);
            FUNC_TRACE_MOVE.addNextState(SELECT_OPTION_PANEL);

            // The transition back sets selectRetry, just as the Leave handler does.
            TDR_TRACE.addNextState(FUNC_AUTOMATIC_GAIN_RANGE);
            FUNC_AUTOMATIC_GAIN_RANGE.addNextState(TDR_TRACE, null,
                ta => { selectRetry = true; return Transition.TransitionState.NEXT; });

            // Retry from the trace view leaves and restarts the screen through
            // RESTART_WITH_DIFFRENT_PARAMS.
            TDR_TRACE.addNextState(RESTART_WITH_DIFFRENT_PARAMS);

            // Enter is cleared, so only the In handler below runs for the shooting result.
            MEASUREMENT_SHOOTING_RESULT.Enter = null;
            MEASUREMENT_SHOOTING_RESULT.In = isa =>
            {
                // Cable end display is turned off for every ICE result.
                tp.CableEndEnabled = false;

                // Multishot boards show the option panel first. Other boards go straight to the
                // trace view.
                if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                {
                    stateEngine.performTo(SELECT_OPTION_PANEL);
                }
                else
                {
                    stateEngine.performTo(TDR_TRACE);
                }
                // Each new result starts unmodified, so trace move fills the raw capture until a
                // gain, zoom or automatic step happens.
                traceModified = false;

                //Only save trace for debug, when logged in user is partner.
                if (SettingsSingleton.getInstance().LoggedInUser >= UserType.Pfoertner)
                {
                    // The raw analyzer buffer is saved only when the logged-in user type ranks at
                    // or above Pfoertner.
                    Util.saveTraceForDebug(analyzer.getBuffer(), "ICE");
                }

                return Transition.TransitionState.NEXT;
            };


            MEASUREMENT_SHOOTING_RESULT.addNextState(SELECT_OPTION_PANEL, null,
                ta =>
                {
                    // HVOff is requested once, on the first run, and only if HV is neither off nor
                    // already discharging. The transition then polls the HV state.
                    if ((hw.State.HVState != Const.HVState.ST_HVOFF) && (hw.State.HVState != Const.HVState.ST_DISCHARGING))
                    {
                        if (ta.isFirstRun)
                        {
                            hw.HVOff();
                        }
                    }

                    if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
                    {
                        shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                    }

                    if (hw.State.HVState == Const.HVState.ST_HVOFF)
                    {
                        shootingLabel.Visible = false;
                        return Transition.TransitionState.NEXT;
                    }
                    // If HV is still not off after Const.HVOFF_DISCHARGE_TIMEOUT, an exception is
                    // thrown instead of waiting further.
                    if (Util.lastEventOlderThan(ta.Since, Const.HVOFF_DISCHARGE_TIMEOUT))
                    {
                        throw new Exception("Timeout for waiting HVOFF!");
                    }
                    return Transition.TransitionState.AGAIN;
                }
                ,
                ta => { return ta.isFirstRun ? Transition.TransitionState.AGAIN : Transition.TransitionState.NEXT; });


            // Add retry behaviour for multishot capture boards
            if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
            {
                // Only multishot boards can restart with different parameters from the option
                // panel. Other boards do it from TDR_TRACE.
                SELECT_OPTION_PANEL.addNextState(RESTART_WITH_DIFFRENT_PARAMS);
            }
        } // setupMeasuringMethod()


        /// <summary>
        /// Shared setup for TDR_TRACE and the option panel. It hides the status labels, forces
        /// extended range on both length converters, and puts the plotter into ICE mode.
        /// </summary>
        protected void initializeICETraceScreen()
        {
            //Disable cable end when we have no trigger
            if (lastMeasurementRunNoTrigger)
            {
                // After a run with no trigger the cable end marker is switched off. Otherwise its
                // setting is left as it is.
                tp.CableEndEnabled = false;
            }
            currentlyPressed = false;
            etrayScreen.turnNavigationLabelOff();
            CaptionLabel.Text = getCaptionLabelMessage();
            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;

            //ICE always in extended range
            lengthConverter.ExtendedRangeMode = true;
            tp.LengthConverter.ExtendedRangeMode = true;

            tp.ICEMode = true;
            tp.Visible = true;
            tp.TraceBufferUpdated();

            // Cleared here and set again when trace move or cursor one is left.
            selectAutomaticStart = false;
        }

        /// <summary>
        /// Only MOVE_TRACE_Y and MOVE_TRACE are mapped here. Every other option goes to the base
        /// mapping.
        /// </summary>
        protected override State func2State(Const.Option function)
        {
            switch (function)
            {
                case Const.Option.MOVE_TRACE_Y:
                    return FUNC_MOVE_TRACE_Y;

                case Const.Option.MOVE_TRACE:
                    return FUNC_TRACE_MOVE;
                    
                default:
                    return base.func2State(function);
            }
        }

        /// <summary>
        /// The gain is always recomputed from the raw FaultTrace and its recorded GainIndex to the
        /// current _gain index, so repeated changes do not build on one another. PrimaryWellTrace
        /// must already exist; FUNC_GAIN.Enter makes sure of that.
        /// </summary>
        protected override void changeGain()
        {
            tp.TraceContainer.PrimaryWellTrace.Filled = false;
            var traceBuffer = this.analyzer.recalculateTraceWithGain(
                        tp.TraceContainer.FaultTrace.TraceBuffer,
                        (int)tp.TraceContainer.FaultTrace.GainIndex,
                        (int)_gain.Index);
            // Only every StepWidth-th sample is copied. For example, 1000 samples with StepWidth 4
            // fill indices 0, 4, …, 996 and give Count 250; the other positions keep their default
            // value.
            Util.TraceData td = new Util.TraceData(tp.TraceContainer.FaultTrace.TraceBuffer.Length);            
            td.StepWidth = tp.TraceContainer.PrimaryWellTrace.StepWidth;
            td.Filled = true;
            for (int i = 0; i < traceBuffer.Length; i += td.StepWidth)
            {
                td.TraceBuffer[i] = traceBuffer[i];
                td.Count++;
            }

            // A clone of the rebuilt data replaces PrimaryWellTrace, and FaultTrace stays
            // untouched as the source for the next change.
            tp.TraceContainer.PrimaryWellTrace = td.clone();
            tp.TraceContainer.PrimaryWellTrace.Filled = true;
            tp.TraceBufferUpdated();
            // The gain index number is appended to the caption only for users ranked at or above
            // Pfoertner.
            CaptionLabel.Text = String.Format(Screen.getMessage("Locate.Function.Gain.Caption"), _gain.ToString()) +
                (Screen.getSettings().LoggedInUser >= UserType.Pfoertner ? " " + _gain.Index : "");
            getNavigationLabel().EnableDownLabel = _gain.hasPrev();
            getNavigationLabel().EnableUpLabel = _gain.hasNext();
        }

        protected override void zoomAutomaticToRange(int width)
        {

            // Without a plotter there is nothing to zoom, so the method returns silently.
            if (tp == null)
            {
                return;
            }
            // The width goes through time so that a minimum of 2.0 in time applies. For example, a
            // width that converts to 1.5 is widened to 2.0, then converted back to buffer indices.
            double newWidth = tp.ConvertBufIdxInTime(width);
            if (newWidth < 2.0)
            {
                newWidth = 2.0;
            }
            double newWidthInBufIdexNew = tp.ConvertTimeInBufIdx(newWidth);

            // The zoom factor is derived from how much smaller the new width is than TdrRangeSize,
            // scaled by ZOOM_VALUE. It is set without raising a change event, and the view then
            // starts at index 0.
            tp.setZoomFactorWithoutChangeEvent(((SettingsSingleton.getInstance().TdrRangeSize - newWidthInBufIdexNew) / Const.ZOOM_VALUE));
            tp.ViewPos.Start = 0;
            tp.ViewPos.Width = newWidthInBufIdexNew;
                        
            tp.Invalidate();
        }

        protected override OptionAccessConfig getOptionConfig()
        {
            return new ICEOptionAccessConfig();
        }

        protected override OptionAccessConfig.OptionContext getLocateContext(Const.OptionType optionTyp)
        {
            var optContext = base.getLocateContext(optionTyp);
            // The base option context is reused, with the ICE flag added so option access can tell
            // the modes apart.
            optContext.InICEMode = true;
            return optContext;
        }

        protected override LocateScreenState getScreenState()
        {
            // The base state is copied field by field into an ICEScreenState, which adds the ICE
            // flags read back by initializeScreen(sea).
            LocateScreenState screenState = base.getScreenState();

            // Live capturing is always stored as disabled. TriggerReceived is the inverse of the
            // no-trigger flag.
            return new ICEScreenState()
            {
                FirstMeasurementRun = screenState.FirstMeasurementRun,
                GainIndex = screenState.GainIndex,
                HipotResult = screenState.HipotResult,
                InSectionalizingMode = screenState.InSectionalizingMode,
                LiveCapteringEnabled = false,
                NoTriggerLastRun = screenState.NoTriggerLastRun,
                ReopendTrace = screenState.ReopendTrace,
                ScreenKey = this.screenKey,
                TracePlotterSetup = screenState.TracePlotterSetup,
                TraceContainer = screenState.TraceContainer,
                TraceModified = traceModified,
                TriggerReceived = !lastMeasurementRunNoTrigger,
                TransformerSearchRealized = screenState.TransformerSearchRealized,
                TransformerSensibility = screenState.TransformerSensibility,
                WorkingOnReopendTrace = screenState.WorkingOnReopendTrace
            };
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            // The cast needs the argument to be a ScreenKeyValueMap or null. The null checks below
            // then skip every branch.
            var map = (ScreenKeyValueMap)sea;

            base.initializeScreen(sea);

            // An HVPS abort takes priority over a charged-up abort, which in turn takes priority
            // over a plain charged-up start. Each call adds at most one follower to INITIALIZED.
            if (map != null && map.ContainsKey(KEY_HVPS_ABORTED))
            {
                _HvpsAbortReason = (HVPSAbortReason) map.Value(KEY_HVPS_ABORTED);
                INITIALIZED.addNextState(CHARGING_ABORTED_BY_HVPS);
            }
            else
            {
                // The abort branch needs the key to be present and its value to be true. The
                // low-battery flag is checked the same way before HV tests are disabled.
                if (map != null && map.ContainsKey(KEY_CHARGED_UP_ABORTED) && (bool)map.Value(KEY_CHARGED_UP_ABORTED))
                {
                    abortedBy = (Const.AbortedBy)map.Value(KEY_CHARGED_UP_ABORTED_BY);
                    if(map.ContainsKey(KEY_ABORTED_LOW_BATTERY) && (bool) map.Value(KEY_ABORTED_LOW_BATTERY))
                    {
                        DisableHVTests = true;
                    }

                    INITIALIZED.addNextState(CHARGING_ABORTED);
                }
                else if (map != null && map.ContainsKey(KEY_CHARGED_UP) && (bool)map.Value(KEY_CHARGED_UP))
                {
                    // A charged-up start goes straight into the HV release chain, which configures
                    // capture and waits for release.
                    INITIALIZED.addNextState(MEASUREMENT_HV_RELEASE_START);
                }
            }

            // Stored settings must be an ICEScreenState. They restore the modified flag and,
            // inverted, the trigger flag.
            var locSS = map != null && map.ContainsKey(KEY_MEASURING_SETTINGS) ?
                                    (ICEScreenState)map.Value(KEY_MEASURING_SETTINGS) : null;

            if (locSS != null)
            {
                traceModified = locSS.TraceModified;
                lastMeasurementRunNoTrigger = !locSS.TriggerReceived;
            }
        }

        //Initialize Screen when this Screen is deactivated cancel and through 
        //polling the Screen is activated again.
        public override void initializeScreen()
        {
            // The retry label goes into the option label's slot on multishot boards. Otherwise it
            // sits near the bottom left: a 80×40 label on a 480-high display lands at (20, 430).
            // It starts hidden either way.
            base.initializeScreen();

            //Set position of small retry navigation button to bottom left corner
            if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
            {
                smallRetryLabel.Location = smallOptionSimpleLabel.Location;
                smallRetryLabel.Visible = false;
            }
            else
            {
                smallRetryLabel.Location = new Point(smallRetryLabel.Size.Width / 4,
                   Screen.getSettings().DisplaySize.Height - smallRetryLabel.Height - smallRetryLabel.Height / 4);
                smallRetryLabel.Visible = false;
            }

            // Clearing PrimaryWellTrace makes the next gain, zoom, trace move or automatic step
            // clone it again from the capture.
            traceContainer.PrimaryWellTrace = null;
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            // A release marked invalid is ignored entirely, and currentlyPressed keeps its value.
            if (currentlyReleaseInvalid)
            {
                return;
            }
            currentlyPressed = false;

            // After an HVPS abort, only the cancel button does anything: it leaves the
            // measurement.
            if (stateEngine.CurrentState == CHARGING_ABORTED_BY_HVPS_DISCHARGED)
            {
                switch (navigation.Current)
                {
                    case Button.CANCEL_CHARGED_UP_MEASUREMENT:
                        this.leaveScreenEvent(new LeaveMeasurmentEventArgs());
                        break;
                }
            }
            else if (stateEngine.CurrentState == CHARGING_ABORTED_DISCHARGED)
            {
                // Cancel leaves the measurement, retry raises RetryScreenEventArgs, and OK raises
                // OkScreenEventArgs. Any other selection does nothing.
                switch (navigation.Current)
                {
                    case Button.CANCEL_CHARGED_UP_MEASUREMENT:
                        this.leaveScreenEvent(new LeaveMeasurmentEventArgs());
                        break;
                    case Button.CHARGED_UP_RETRY:
                        this.leaveScreenEvent(new RetryScreenEventArgs());
                        break;
                    case Button.OK:
                        this.leaveScreenEvent(new OkScreenEventArgs());
                        break;
                }
            }
            else if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASE_BY_USER)
            {
                switch (navigation.Current)
                {
                    // Cancel goes through the transition to CHARGING_ABORTED, which switches HV
                    // off. START and the other buttons are left to the base handler.
                    case Button.SMALL_CANCEL:
                        stateEngine.performTo(CHARGING_ABORTED);
                        break;
                    default:
                        base.okReleaseEvent(sender, ea);
                        break;
                }
            }
            else if (stateEngine.CurrentState == TDR_TRACE)
            {
                switch (navigation.Current)
                {
                    case Button.OK:
                        // Capturing is disabled before the screen is left with OK.
                        disableCapturing(false);
                        this.leaveScreenEvent(new OkScreenEventArgs());
                        break;

                    case Button.SMALL_RETRY:
                        stateEngine.performTo(RESTART_WITH_DIFFRENT_PARAMS);
                        break;

                    case Button.SMALL_AUTOMATIC:
                        stateEngine.performTo(FUNC_AUTOMATIC_GAIN_RANGE);
                        break;

                    default:
                        base.okReleaseEvent(sender, ea);
                        break;
                }
            }

            else if (stateEngine.CurrentState == FUNC_TRACE_MOVE)
            {
                // The first OK in trace move switches from large to fine steps. A second OK
                // returns to the option panel.
                if (CursorFunctionState.Resolution.Large == ((CursorFunctionState)stateEngine.CurrentState).CurRes)
                {
                    ((CursorFunctionState)stateEngine.CurrentState).CurRes = CursorFunctionState.Resolution.Fine;
                    CaptionLabel.Text = txtCaptionShiftTrace(((CursorFunctionState)stateEngine.CurrentState).CurRes);
                }
                else
                {
                    stateEngine.performTo(SELECT_OPTION_PANEL);
                }
            }
            else if (stateEngine.CurrentState == SELECT_OPTION_PANEL)
            {
                // Set for every OK release in the option panel, before the button is dispatched.
                fromSelectOptionPanel = true;
                if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                {
                    switch (navigation.Current)
                    {
                        case Button.SMALL_RETRY:
                            stateEngine.performTo(RESTART_WITH_DIFFRENT_PARAMS);
                            break;

                        case Button.MOVE_TRACE:
                            stateEngine.performTo(FUNC_TRACE_MOVE);
                            break;

                        case Button.OK:
                            disableCapturing(false);
                            this.leaveScreenEvent(new OkScreenEventArgs());
                            break;

                        default:
                            base.okReleaseEvent(sender, ea);
                            break;
                    }
                }
                else
                {
                    // On non-multishot boards only MOVE_TRACE is handled here. Retry and OK are
                    // left to the base.
                    switch (navigation.Current)
                    {
                        case Button.MOVE_TRACE:
                            stateEngine.performTo(FUNC_TRACE_MOVE);
                            break;

                        default:
                            base.okReleaseEvent(sender, ea);
                            break;
                    }
                }
            }
            else if (stateEngine.CurrentState == MEASUREMENT_NO_TRIGGER_RECIEVED)
            {
                // Even without a trigger, OK goes on to the same view that a received trigger
                // would lead to.
                if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                {
                    stateEngine.performTo(SELECT_OPTION_PANEL);
                }
                else
                {
                    stateEngine.performTo(TDR_TRACE);
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        protected override double getZeroPoint()
        {
            // ICE traces use 0 as the zero point.
            return 0;
        }

        public override void downPressEvent(Object sender, EventArgs ea)
        {
            // In the aborted-discharged state, down steps the selection back and up steps it
            // forward, with no base handling.
            if (stateEngine.CurrentState == CHARGING_ABORTED_DISCHARGED)
            {
                this.navigation.prev();
                return;
            }
            else if (stateEngine.CurrentState == FUNC_TRACE_MOVE)
            {
                // Down shifts the trace by −0.1, or by −0.01 in fine mode.
                moveTrace(-1);
               
            }
            else if (stateEngine.CurrentState is ShowListState) {
                ((ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
            }
            else
            {
                base.downPressEvent(sender, ea);
            }
        }

        public override void upPressEvent(Object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == CHARGING_ABORTED_DISCHARGED)
            {
                this.navigation.next();
                return;
            }
            else if (stateEngine.CurrentState == FUNC_TRACE_MOVE)
            {
                moveTrace(+1);
            }
            else if (stateEngine.CurrentState is ShowListState)
            {
                ((ShowListState)stateEngine.CurrentState).upPressEvent(sender, ea);
            }
            else
            {
                base.upPressEvent(sender, ea);
            }
        }

        private void moveTrace(int v)
        {
            // The step is 0.1 per press, divided by 10 in fine mode. For example, v = −1 in fine
            // mode gives −0.01. Offsets add up until the next entry into trace move resets them to
            // 0.
            double shiftStep = .1 * v;

            if (CursorFunctionState.Resolution.Fine == ((CursorFunctionState) stateEngine.CurrentState).CurRes)
                shiftStep /= 10;

            tp.TraceOffset += shiftStep;
            tp.TraceBufferUpdated(true);
            // The caption shows the accumulated offset through the plotter's length converter.
            CaptionLabel.Text = txtCaptionShiftTrace(((CursorFunctionState)stateEngine.CurrentState).CurRes);
        }

        public override void update()
        {
            // Every update also runs a state engine check, which drives the AGAIN polling used by
            // the waits in this class.
            base.update();
            stateEngine.check();
        }

        protected override string txtCaptionCursorOne(CursorFunctionState.Resolution rs)
        {
            switch (rs)
            {
                case CursorFunctionState.Resolution.Large:
                    // Both resolutions show the distance from cursor two to cursor one as a signed
                    // difference and differ only in the message key.
                    return String.Format(Screen.getMessage("ICE.Function.Cursor.Caption.Large"),
                                lengthConverter.valueToString(tp.CursorOnePos - tp.CursorTwoPos));
                case CursorFunctionState.Resolution.Fine:
                    return String.Format(Screen.getMessage("ICE.Function.Cursor.Caption.Fine"),
                                lengthConverter.valueToString(tp.CursorOnePos - tp.CursorTwoPos));
                default:
                    break;
            }
            return "";
        }

        protected virtual string txtCaptionShiftTrace(CursorFunctionState.Resolution rs)
        {
            switch (rs)
            {
                case CursorFunctionState.Resolution.Large:
                    // The text is formatted from the current TraceOffset, so it has to be
                    // refreshed after each shift.
                    return String.Format(Screen.getMessage("ICE.Function.MoveTrace"),
                                tp.LengthConverter.valueToString(tp.TraceOffset));
                case CursorFunctionState.Resolution.Fine:
                    return String.Format(Screen.getMessage("ICE.Function.MoveTrace.Fine"),
                                tp.LengthConverter.valueToString(tp.TraceOffset));
                default:
                    break;
            }
            return "";
        }

        protected override String getCaptionLabelMessage()
        {
            return Screen.getMessage("ICE.Caption");
        }

        protected override String getButtonDescription(State state, Button button)
        {
            // Descriptions are overridden for a few states and buttons. Everything else goes to
            // the base.
            if (state == MEASUREMENT_HV_RELEASE_BY_USER)
            {
                if (button == Button.START)
                    return Screen.getMessage("General.ReleaseHV");

                return base.getButtonDescription(state, button);
            }

            if (state == TDR_TRACE)
            {
                if (button == Button.OK)
                    return Screen.getMessage("General.LeaveTest");
                if (button == Button.SMALL_RETRY)
                    return Screen.getMessage("General.Retry");
                if (button == Button.SMALL_AUTOMATIC)
                    return Screen.getMessage("ICE.adjustbyautomatic");

                return base.getButtonDescription(state, button);
            }

            if (state == CHARGING_ABORTED_DISCHARGED)
            {
                if (button == Button.OK)
                    return Screen.getMessage("General.LeaveTest");
                if (button == Button.SMALL_RETRY)
                    return Screen.getMessage("General.Retry");

                return base.getButtonDescription(state, button);

            }

            if (state == SELECT_OPTION_PANEL)
            {

                // In the option panel, OK and retry get leave and retry texts only on multishot
                // boards, the only case where the panel offers them.
                if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                {
                    if (button == Button.OK)
                        return Screen.getMessage("General.LeaveTest");
                    if (button == Button.SMALL_RETRY)
                        return Screen.getMessage("General.Retry");
                }

                return base.getButtonDescription(state, button);
            }

            return base.getButtonDescription(state, button);
        }

        public override void processCanMessage(IOBoard.Signal signal)
        {
            // Sync-buffer signals are never passed to the base, whatever the state. Every one
            // stamps the container with software version and board type.
            if (signal.SignalTyp == Const.Signal.SI_TDR_SYNCBUF)
            {
                traceContainer.SWVersion = Const.SW_VERSION;
                traceContainer.PulseBoardType = Screen.getSettings().UnitSettings.CaptureBoardType;

                // The capture is stored only while waiting for the trigger. It records the current
                // gain index as the source gain for changeGain, clears any derived trace, and
                // restarts the engine at the trigger-received state.
                if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASED)
                {
                    traceContainer.FaultTrace = traceDataSource.CloneTraceData();

                    traceContainer.FaultTrace.GainIndex = _gain.Index;
                    traceContainer.PrimaryWellTrace = null;
                    stateEngine.setStartState(MEASUREMENT_TRIGGER_RECEIVED);
                    return;
                }
            }
            else
            {
                base.processCanMessage(signal);
            }
        }

        /// <summary>
        /// Raised by the CHARGED_UP_RETRY button in CHARGING_ABORTED_DISCHARGED. As a separate type
        /// it adds nothing to OkScreenEventArgs.
        /// </summary>
        public class RetryScreenEventArgs : OkScreenEventArgs
        {
            public RetryScreenEventArgs()
            {
            }
        }
    }
}
