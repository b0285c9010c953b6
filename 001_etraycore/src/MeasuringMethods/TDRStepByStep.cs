/*
 * Runs a guided TDR measurement screen by rewiring the inherited state machine for one selected
 * mode ("sectionalizing", "locate", "tdr" or "ice") and splicing in action states described in the
 * instruction file. selectedMode comes from the persisted screen values in initializeScreen, and
 * setupMeasuringMethod, the captions, the button sets and the instruction lookups all depend on
 * it. Each action state, such as adjust, shoot or hvoff, calls createAndStartActionStates on
 * entry; that call looks up the action by key, builds its states, jumps into them and returns to a
 * given end state afterwards. processCanMessage stores the fault traces after a shot, and
 * okReleaseEvent maps the pressed button on the trace view to named transitions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using etray_analyze;
using etray_core.Capture;

namespace etray_core.MeasuringMethods
{
    class TDRStepByStep : DynamicInstructionSupportMethodScreen
    {
	    /// <summary>
	    /// Key under which the mode string sits in the screen persistence map; initializeScreen
	    /// requires it and persistant writes it back.
	    /// </summary>
	    public static string KEY_MODE = "TDRStepByStep.Mode";

	    /// <summary>
	    /// Kept as a field because okReleaseEvent can jump here directly from the calibration
	    /// result.
	    /// </summary>
	    protected State adjust;
	    /// <summary>
	    /// Shows the TDR options panel; it is wired in only for MULTISHOT boards in Manual mode.
	    /// </summary>
	    private State PREPARE_TDR_OPTIONS_PANEL;
	    private string selectedMode;

	    public TDRStepByStep (Size size, EtrayScreen etrayScreen) : base(ScreenKey.TDRStepByStep, size, etrayScreen) {

	    }

	    public TDRStepByStep (ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base (screenKey, size, etrayScreen)
	    {}

	    /// <summary>
	    /// A missing mode is a hard error. With a charged-up flag the base initialization is
	    /// skipped and the machine starts at the HV release state.
	    /// </summary>
	    public override void initializeScreen (ScreenStatePersistenz sea) {
		    ScreenKeyValueMap skvm = (ScreenKeyValueMap) sea;
		    if (!skvm.ContainsKey(KEY_MODE)) {
			    throw new Exception ("Mode for StepByStep not set!");
		    }
		    // The stored value must be a string or the cast throws.
		    selectedMode = (string) skvm.Value(KEY_MODE);
		    if (skvm.ContainsKey(MeasuringMethodScreen.KEY_CHARGED_UP) &&
		        (bool) skvm.Value(MeasuringMethodScreen.KEY_CHARGED_UP)) {
			    // if charged up, go straight to HvRelease
			    stateEngine.setStartState(MEASUREMENT_HV_RELEASE_START);
		    } else {
			    base.initializeScreen (sea);
		    }
	    }

	    /// <summary>
	    /// Adds the mode to the base values so a reopened screen, such as the one left via
	    /// FINISH_OPEN_TRACE_MEMORY, comes back in the same mode.
	    /// </summary>
	    protected override void persistant(ScreenKeyValueMap valueMap) {
		    base.persistant (valueMap);
		    valueMap.Add (KEY_MODE, selectedMode);
	    }

	    /// <summary>
	    /// Maps the mode to its caption; a null or unknown mode falls back to the base name.
	    /// </summary>
	    protected override string getDefaultMethodName () {
		    string methodName;
		    if ((methodName = selectedMode) != null) {
			    switch (methodName) {
			    case "sectionalizing":
				    return Screen.getMessage ("Locate.Sectionalizing.Caption");
			    case "locate":
				    return Screen.getMessage ("Locate.Locate.Caption");
			    case "tdr":
				    return Screen.getMessage ("MainScreen.Navigation.Measurement.TDR");
			    case "ice":
				    return Screen.getMessage ("ICE.Caption");
			    default:
				    break;
			    }
		    }
		    return base.getDefaultMethodName ();
	    }

	    /// <summary>
	    /// Runs the same lookup as createAndStartActionStates without changing anything, and is
	    /// true only when the action has a non-empty new-style state list for the current step
	    /// mode. An InstructionConfigException from getModeFromInstructionFile is not caught here.
	    /// </summary>
	    private bool checkForAdjustStates() {
		    Mode mode = getModeFromInstructionFile ();
		    string actionKey = "adjust";
		    if (mode == null) {
			    return false;
		    }
		    Action action = null;
		    action = mode.getActionByKey (actionKey);
		    if (action == null) {
			    // Fallback key example: in QuickStep mode "adjust" becomes "adjust-quickstep".
			    action = mode.getActionByKey (actionKey + ((this.mode == StepMode.QuickStep) ? "-quickstep" : "-stepbystep"));
		    }
		    if (action == null) {
			    return false;
		    }
		    List<StateDefinition> stateList = ((this.mode == StepMode.QuickStep) ?
			    action.QuickStepStateDefinitionList : action.StepByStepStateDefinitionList);
		    if (stateList != null && stateList.Count > 0) {
			    // action states found
			    return true;
		    }
		    return false;
	    }

	    /// <summary>
	    /// Redirects the running state into the action named by key. The default target is
	    /// endState. A new-style state list becomes a chain whose last state forwards NEXT to
	    /// endState. An old-style action becomes a single step state that forwards
	    /// AFTER_ACTION_DIALOG to endState. If no action is found, the jump goes straight to
	    /// endState. prevState and finishState are only passed on to createStateChain or
	    /// createStepState. On an InstructionConfigException the handler runs and the returned
	    /// state may be endState.
	    /// </summary>
	    private State createAndStartActionStates(InStateArgs isa, State prevState, State endState, State finishState, string key) {
		    State redirectedState = endState;
		    try {
			    Mode mode = getModeFromInstructionFile ();
			    Action action = null;
			    if (mode != null) {
				    action = mode.getActionByKey (key);
				    if (action == null) {
					    action = mode.getActionByKey (key + ((this.mode == StepMode.QuickStep) ?
						    "-quickstep" : "-stepbystep"));
				    }
			    }
			    // The current state's transition is removed before the redirect is added, so the
			    // state being left points only at the new target.
			    isa.State.removeTransition ();
			    if (action != null) {
				    List<StateDefinition> stateList = ((this.mode == StepMode.QuickStep) ? action.QuickStepStateDefinitionList : action.StepByStepStateDefinitionList);
				    if (stateList != null && stateList.Count > 0) {
					    // action states found
					    State lastState = null;
					    createStateChain (stateList, prevState, finishState, out redirectedState, out lastState);
					    // lastState is filled by createStateChain; its NEXT leads back into the
					    // main flow.
					    lastState.addNextState (new ForwardState (ForwardState.NEXT, endState));
				    } else if (action.InstructionScreen != null || (this.mode == StepMode.StepByStep && action.StepByStepList != null && action.StepByStepList.Count > 0) ||
				               (this.mode == StepMode.QuickStep && action.QuickStepList != null && action.QuickStepList.Count > 0)) {
					    // outdated setup: old style action setup
					    redirectedState = createStepState(action, this.mode == StepMode.StepByStep, prevState, finishState, true);
					    redirectedState.addNextState (new ForwardState ("AFTER_ACTION_DIALOG", endState));
				    }
			    }
			    // Adding the transition and then calling performTo makes the engine move at once
			    // instead of waiting for a button.
			    isa.State.addNextState(redirectedState);
			    isa.StateEngine.printStateMachine(null, "Redirect to " + redirectedState.Id);
			    isa.StateEngine.performTo(redirectedState);
		    } catch (InstructionConfigException ice) {
			    instructionConfigExceptionHaendler (isa, ice);
		    }
		    return redirectedState;
	    }

	    /// <summary>
	    /// Base wiring runs first; everything below replaces or adds to the base states and
	    /// transitions.
	    /// </summary>
	    public override void setupMeasuringMethod () {
		    base.setupMeasuringMethod ();

            // Saves the screen settings and the mode into a fresh map and leaves the screen with
            // NEXT, which keeps the mode when the trace memory is opened.
            FINISH_OPEN_TRACE_MEMORY.In = delegate(InStateArgs isa)
            {
                ScreenKeyValueMap persistenz = new ScreenKeyValueMap();
                persistenz.Add (MeasuringMethodScreen.KEY_MEASURING_SETTINGS, getScreenState ());
                persistant (persistenz);
                persistenz.ScreenKey = screenKey;
                MeasuringMethodScreen.MeasurmentScreenEventArgs sea = new MeasuringMethodScreen.MeasurmentScreenEventArgs (Button.NEXT, FINISH_OPEN_TRACE_MEMORY);
                sea.StatePersistenz = persistenz;
                leaveScreenEvent (sea);
                return Transition.TransitionState.NEXT;
            };

		    // The action states are built anew on every setup; only adjust is kept in a field.
		    adjust = new State ("adjust");
		    State shoot = new State ("shoot");
		    State resultOkActionState = new State ("resultOK");
		    State resultFailedActionState = new State ("resultFailed");
		    State hvoffAfterShoot = new State ("hvoffAfterShoot");
		    State hvoffActionState = new State ("hvoff");
		    State doneActionState = new State ("DONE");

		    // avoid update fault position so end measurement at right position
		    if (Memory.getInstance ().getKeyValueMap ().ContainsKey ("LastFaultDistance"))
			    Memory.getInstance ().getKeyValueMap ().Remove ("LastFaultDistance");

		    // Sectionalizing adds a path from the trace to the transformer search. With setting 1,
		    // CALIBRATED_NEXT jumps straight to the search and that becomes its only transition.
		    if (selectedMode == "sectionalizing") {
			    // sectionalizing
			    TDR_TRACE.addNextState(CALIBRATED_FINDTRANSFORMERS);

			    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 1) {
				    // recharge is true
				    CALIBRATED_NEXT.In = delegate(InStateArgs isa) {
					    stateEngine.performTo(CALIBRATED_FINDTRANSFORMERS);
					    return Transition.TransitionState.NEXT;
				    };
				    CALIBRATED_NEXT.removeTransition();
				    CALIBRATED_NEXT.addNextState(CALIBRATED_FINDTRANSFORMERS);
			    }
		    }

		    FINISH.In = delegate
            {
			    leaveScreenEvent (new OkScreenEventArgs());
			    return Transition.TransitionState.NEXT;
		    };

		    // Shows the options panel, updates the zoom and moves straight on.
		    PREPARE_TDR_OPTIONS_PANEL = new State ("PREPARE_TDR_OPTIONS_PANEL", delegate (InStateArgs isa) {
			    tp.Visible = true;
			    updateZoomfactor ();
			    this.stateEngine.performNext ();
			    return Transition.TransitionState.NEXT;
		    });
		    
		    try {
			    // A null result means no prepare step; in that case the calibration starts
			    // directly and the screen is forced into QuickStep further down.
			    etray_core.gui.screen.DefaultStepByStepScreen.ActionStepState prepare = createStepState(getModeFromInstructionFile ().getActionByKey ("prepare"), (mode == StepMode.StepByStep), INITIALIZED, FINISH, true);
                if (prepare != null)
                {
                    // MULTISHOT in Manual goes to the options panel, in Auto to prepare and then
                    // calibration. Any other mode adds no transition from INITIALIZED here.
                    if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                    {
                        if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                        {
                            INITIALIZED.addNextState(PREPARE_TDR_OPTIONS_PANEL);
                            PREPARE_TDR_OPTIONS_PANEL.addNextState(SELECT_OPTION_PANEL);
                        }
                        else if (Settings.TDRMode.Auto == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                        {
                            INITIALIZED.addNextState(prepare);
                            prepare.addNextState(new ForwardState("AFTER_ACTION_DIALOG", CALIBRATEN_START));
                        }
                    }
                    else
                    {
                        INITIALIZED.addNextState(prepare);
                        prepare.addNextState(new ForwardState("AFTER_ACTION_DIALOG", CALIBRATEN_START));
                    }
                }
                else
                {
                    if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                    {
                        if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                        {
                            INITIALIZED.addNextState(PREPARE_TDR_OPTIONS_PANEL);
                            PREPARE_TDR_OPTIONS_PANEL.addNextState(SELECT_OPTION_PANEL);
                        }
                        else if (Settings.TDRMode.Auto == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                        {
                            INITIALIZED.addNextState(CALIBRATEN_START);
                        }
                    }
                    else
                    {
                        INITIALIZED.addNextState(CALIBRATEN_START);
                    }
                        
				    // Without a prepare step the screen always runs in QuickStep, which also
				    // changes which action keys and state lists are used later.
				    mode = StepMode.QuickStep;
			    }

			    // Adjust goes back to the trace when it is done, uses prepare as the previous
			    // state and FINISH as the finish state.
			    adjust.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, prepare, TDR_TRACE, FINISH, "adjust");
				    return Transition.TransitionState.NEXT;
			    };
			    TDR_TRACE.addNextState(adjust);
			    // The adjust state can be reached both from the live trace and from the
			    // calibration result.
			    TDR_TRACE_CALIBRATION_RESULT.addNextState(adjust);

                // Modes other than "tdr" get a NEXT transition to shoot guarded by this delegate,
                // while "tdr" goes directly to hvoff. On the first run it hides the panels, shows
                // a progress bar, keeps a copy of the current trace as the secondary trace and
                // arms the capture. It then keeps returning AGAIN until more than 5 checks have
                // passed and Util.lastEventOlderThan(ta.Since, 3000) holds.
                if (selectedMode != "tdr")
				    TDR_TRACE.addNextState(new ForwardState("NEXT", shoot), delegate(TransitionArgs ta) {
					    if (ta.isFirstRun) {
						    tp.Visible = false;
						    InformationBox.Text = "";
						    InformationBox.Visible = false;
						    apb.Text = Screen.getMessage ("General.Processing");
						    apb.Visible = true;
						    apb.EnableTimer = true;
						    traceContainer.SecondaryWellTrace = traceDataSource.CloneTraceData ();
						    Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
						    Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
						    etray_core.Capture.ICaptureConfigBuilder ccb = etray_core.Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
						    sendCaptureCMD(ccb.ARM());
						    if (Screen.getSettings().UnitSettings.Thumping) {
							    // With thumping, the first-run flag is cleared as soon as the
							    // capture is armed.
							    firstMeasurementRun = false;
						    }
					    }
					    if (ta.Run > 5 && Util.lastEventOlderThan(ta.Since, 3000L)) {
						    apb.Visible = false;
						    apb.EnableTimer = false;
						    return Transition.TransitionState.NEXT;
					    }
					    return Transition.TransitionState.AGAIN;
				    });
                else
                    TDR_TRACE.addNextState(new ForwardState("NEXT", hvoffActionState));

			    // The redirect target is stored in SHOOT_ACTION_STATE, which processCanMessage
			    // compares against to tell that a sync buffer belongs to a shot. If there is no
			    // shoot action, the stored state is hvoffAfterShoot.
			    shoot.In = delegate(InStateArgs isa) {
				    SHOOT_ACTION_STATE = createAndStartActionStates(isa, TDR_TRACE, hvoffAfterShoot, hvoffAfterShoot, "shoot");
				    return Transition.TransitionState.NEXT;
			    };

			    // After the HV-off action that follows a shot, the flow returns to the live trace.
			    hvoffAfterShoot.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, shoot, TDR_TRACE, FINISH, "hvoffAfterShoot");
				    return Transition.TransitionState.NEXT;
			    };

			    // Result actions get no previous or finish state and return to the trace when they
			    // are done.
			    resultOkActionState.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, null, TDR_TRACE, null, "resultOK");
				    return Transition.TransitionState.NEXT;
			    };

			    resultFailedActionState.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, null, TDR_TRACE, null, "resultFailed");
				    return Transition.TransitionState.NEXT;
			    };

			    // hvoff leads to done, and done leads to FINISH, so leaving the test runs both
			    // actions in order.
			    hvoffActionState.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, TDR_TRACE, doneActionState, FINISH, "hvoff");
				    return Transition.TransitionState.NEXT;
			    };

			    doneActionState.In = delegate(InStateArgs isa) {
				    createAndStartActionStates(isa, hvoffActionState, FINISH, FINISH, "done");
				    return Transition.TransitionState.NEXT;
			    };

                // Named HVOFF transition used by okReleaseEvent; it hides the options panel and
                // the information box before leaving.
                TDR_TRACE.addNextState(new ForwardState("HVOFF", hvoffActionState), delegate(TransitionArgs ta) {
				    tp.Visible = false;
				    InformationBox.Text = "";
				    InformationBox.Visible = false;
				    return Transition.TransitionState.NEXT;
			    });

			    // Without a trigger, the result is still evaluated, so HV is switched off on both
			    // paths.
			    MEASUREMENT_NO_TRIGGER_RECIEVED.removeTransition ();
			    MEASUREMENT_NO_TRIGGER_RECIEVED.addNextState (MEASUREMENT_SHOOTING_RESULT);

			    // Both a named AFTER_MEASUREMENT transition and a plain one lead to the shooting
			    // result.
			    MEASUREMENT_TRIGGER_RECEIVED.removeTransition ();
			    MEASUREMENT_TRIGGER_RECEIVED.addNextState (
				    new ForwardState ("AFTER_MEASUREMENT", MEASUREMENT_SHOOTING_RESULT));
			    MEASUREMENT_TRIGGER_RECEIVED.addNextState (MEASUREMENT_SHOOTING_RESULT);

			    // The base Enter handler is cleared so that only this In handler runs.
			    MEASUREMENT_SHOOTING_RESULT.Enter = null;
			    // Switches HV off if it is still on and clears the first-run flag. It then picks
			    // an end state from lastFaultPosition: Unknown, NoMatch and NoBreakdown go to the
			    // failed action, Ok goes to the ok action, and anything else goes back to the
			    // trace. The hvoffAfterShoot action runs first and then leads there.
			    MEASUREMENT_SHOOTING_RESULT.In = delegate(InStateArgs esa) {
				    if (hw.State.HVState != Const.HVState.ST_HVOFF) {
					    hw.HVOff ();
				    }
				    firstMeasurementRun = false;
				    State target;
				    switch (this.lastFaultPosition) {
				    case FaultPosition.Unknown:
				    case FaultPosition.NoMatch:
				    case FaultPosition.NoBreakdown:
					    target = resultFailedActionState;
					    break;
				    case FaultPosition.Ok:
					    // Removed first so that Add does not meet an existing key; afterwards
					    // FAILER_FOUND is true.
					    if (Memory.getInstance ().getKeyValueMap ().ContainsKey ("FAILER_FOUND")) {
						    Memory.getInstance ().getKeyValueMap ().Remove ("FAILER_FOUND");
					    }
					    Memory.getInstance ().getKeyValueMap ().Add ("FAILER_FOUND", true);
					    target = resultOkActionState;
					    break;
				    default:
					    target = TDR_TRACE;
					    break;
				    }
				    createAndStartActionStates (esa, MEASUREMENT_SHOOTING_RESULT, target, TDR_TRACE, "hvoffAfterShoot");
				    return Transition.TransitionState.NEXT;
			    };

			    // Entering either result state turns live capture back on and sends the live
			    // update command built for the current board and unit type.
			    MEASUREMENT_SHOOTING_RESULT.addNextState (
				    resultFailedActionState, delegate(TransitionArgs ta) {
					    liveCaptureEnabled = true;
                        Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                        Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                        etray_core.Capture.ICaptureConfigBuilder ccb = etray_core.Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
                        sendCaptureCMD(ccb.TDRLiveUpdate());
					    return Transition.TransitionState.NEXT;
				    });

			    MEASUREMENT_SHOOTING_RESULT.addNextState (
				    resultOkActionState, delegate(TransitionArgs ta) {
					    liveCaptureEnabled = true;
                        Const.CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                        Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                        etray_core.Capture.ICaptureConfigBuilder ccb = etray_core.Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(captureBoardType, unitType);
                        sendCaptureCMD(ccb.TDRLiveUpdate());
					    return Transition.TransitionState.NEXT;
				    });

			    // Once HV is released the flow simply continues.
			    MEASUREMENT_HV_RELEASED.In = delegate {
				    return Transition.TransitionState.NEXT;
			    };
		    } catch (InstructionConfigException ice) {
			    // Instruction file errors during wiring go to the handler instead of aborting
			    // setup.
			    instructionConfigExceptionHaendler (ice);
		    }
	    }


	    /// <summary>
	    /// Custom button sets apply only when TDR_TRACE is entered; every other case uses the base.
	    /// Worked values: the first run (or sectionalizing before the transformer search) gives
	    /// 8|129 = 137 with select 1, later runs give 8|96 = 104 with select 64, and "tdr" gives
	    /// 8|64 = 72 with select 64. Sectionalizing yields the same result for any Sectionalizing
	    /// setting, and other modes such as "ice" fall through to the base.
	    /// </summary>
	    protected override long getButtonConfig(ChangeArgs ca, out long overrideSelect) {
		    overrideSelect = 0L;
		    if (ca is EnterStateArgs && ((EnterStateArgs)ca).EnteringState == TDR_TRACE) {
			    long buttonConfig = 8L;
			    string methodName;
			    if ((methodName = selectedMode) != null) {
				    if (methodName == "sectionalizing") {
					    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 1) {
						    if (firstMeasurementRun || !transformerSearchRealized) {
							    buttonConfig |= 129L;
							    overrideSelect = 1L;
						    } else {
							    buttonConfig |= 96L;
							    overrideSelect = 64L;
						    }
					    } else {
						    if (firstMeasurementRun || !transformerSearchRealized) {
							    buttonConfig |= 129L;
							    overrideSelect = 1L;
						    } else {
							    buttonConfig |= 96L;
							    overrideSelect = 64L;
						    }
					    }
					    return buttonConfig;
				    }
				    if (methodName == "locate") {
					    if (this.firstMeasurementRun) {
						    buttonConfig |= 129L;
						    overrideSelect = 1L;
					    } else {
						    buttonConfig |= 96L;
						    overrideSelect = 64L;
					    }
					    return buttonConfig;
				    }
				    if (methodName == "tdr") {
					    buttonConfig |= 64L;
					    overrideSelect = 64L;
					    return buttonConfig;
				    }
			    }
		    }

		    return base.getButtonConfig (ca, out overrideSelect);
	    }

	    public override void processCanMessage (IOBoard.Signal signal)
	    {
		    // Calibration sees every signal before the screen handles it.
		    Calibration.getInstance ().processCanMessage (signal);
		    if (signal.SignalTyp == Const.Signal.SI_TDR_SYNCBUF) {
			    traceContainer.SWVersion = Const.SW_VERSION;
                traceContainer.PulseBoardType = Screen.getSettings().UnitSettings.CaptureBoardType;
                // A sync buffer counts as a shot result only while the shoot action state is
                // current; otherwise the base handles it.
                if (stateEngine.CurrentState == SHOOT_ACTION_STATE)
			    {
				    // The fault traces are cloned so that later captures do not change the stored
				    // shot.
				    traceContainer.RawFaultTraceList = faultTraceSource.CloneTraceDataList ();
                    // MULTITRACE shot retrieval
                    if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                    {
                        // get tdr mode
                        Settings.TDRMode tdrMode = Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);
                        // get capturee board type
                        Const.CaptureBoardType captureBoardType = Screen.getSettings().UnitSettings.CaptureBoardType;
                        // MULTISHOT: a visitor groups and bins the raw traces for the current TDR
                        // mode and range, each trace then gets a vertical display offset, and an
                        // iterator strategy is built over the container.
                        TraceContainerVisitor tCv = TraceContainerVisitorFactory.createMultishotTraceContainerVisitor(tdrMode, TraceContainerVisitorFactory.FaultSelectionAlgo.GroupedThenBinned, _range);
                        traceContainer.accept(tCv);

                        ITraceOffsetCalculator toc = new MultishotDisplayTraceOffsetCalculator();
                        for (int tIdx = 0; tIdx < traceContainer.RawFaultTraceList.Count; ++tIdx)
                        {
                            traceContainer.RawFaultTraceList[tIdx].VerticalOffset = toc.calculateOffset(traceContainer.RawFaultTraceList[tIdx]);
                        }

                        Settings.TDRMode selectedItertatorStrategie = Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode);
                        FaultTraceIteratorStrategyArgs ftisa = new FaultTraceIteratorStrategyArgs(selectedItertatorStrategie, traceContainer, _range, FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace, false);
                        faultTraceIteratorStrategy = FaultTraceIteratorStrategyFactory.createMultishotFaultTraceIteratorStrategy(ftisa);

                        // copy the tdr mode into trace container
                        traceContainer.TDRMode = Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode);

                        // Manual mode restarts at the fault trace options panel, Auto at the
                        // trigger received state.
                        if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                        {
                            stateEngine.setStartState(PREPARE_FAULT_TRACE_OPTIONS_PANEL);
                        }
                        else
                        {
                            stateEngine.setStartState(MEASUREMENT_TRIGGER_RECEIVED);
                        }
                    }
                    else
                    {
                        // Other boards store a single cloned fault trace.
                        traceContainer.FaultTrace = traceDataSource.CloneTraceData();
					    stateEngine.setStartState (MEASUREMENT_TRIGGER_RECEIVED);
                    }
			    } else {
				    base.processCanMessage (signal);
			    }
		    } else {
			    base.processCanMessage (signal);
		    }
	    }

	    /// <summary>
	    /// Labels for the trace view: NEXT and OPTION_SIMPLE continue, SMALL_RETRY retries, OK
	    /// leaves the test.
	    /// </summary>
	    protected override string getButtonDescription (State state, Button button) {
		    if (state == TDR_TRACE) {
			    switch (button) {
			    case Button.NEXT:
			    case Button.OPTION_SIMPLE:
				    return Screen.getMessage ("General.Continue");
			    case Button.SMALL_RETRY:
				    return Screen.getMessage ("General.Retry");
			    case Button.OK:
				    return Screen.getMessage ("General.LeaveTest");
			    }
		    }
		    return base.getButtonDescription (state, button);
	    }

	    /// <summary>
	    /// Does nothing while a release is marked invalid. Adjust is offered only from the
	    /// calibration result in StepByStep mode with OPTION_SIMPLE selected and a new-style adjust
	    /// state list present.
	    /// </summary>
	    public override void okReleaseEvent (object sender, EventArgs ea) {

		    if (currentlyReleaseInvalid) {
			    return;
		    }
		    currentlyPressed = false;
		    if (stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT && navigation.Current == Button.OPTION_SIMPLE && mode == StepMode.StepByStep && checkForAdjustStates ()) {
			    stateEngine.performTo (adjust);
		    } else if (stateEngine.CurrentState == TDR_TRACE) {
			    switch (navigation.Current) {
			    case Button.NEXT:
			    case Button.OPTION_SIMPLE:
				    // "tdr" has no shot here, so continuing switches HV off.
				    if (selectedMode == "tdr") {
					    stateEngine.performTo ("HVOFF");
				    } else if (selectedMode == "sectionalizing" && !transformerSearchRealized) {
					    // Setting 1 always starts the transformer search.
					    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 1) {
						    stateEngine.performTo (CALIBRATED_FINDTRANSFORMERS);
					    } else {
						    // Setting 2 after the first run also starts the search; any other case
						    // takes NEXT (the shot) on the first run and HVOFF after it.
						    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 1 ||
						        (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 2 && !firstMeasurementRun)) {
							    stateEngine.performTo (CALIBRATED_FINDTRANSFORMERS);
						    } else {
							    stateEngine.performTo (firstMeasurementRun ? "NEXT" : "HVOFF");
						    }
					    }
				    } else {
					    stateEngine.performTo (firstMeasurementRun ? "NEXT" : "HVOFF");
				    }
				    break;
			    case Button.SMALL_RETRY:
				    // Retry always takes NEXT, which in non-tdr modes leads to another shot.
				    stateEngine.performTo ("NEXT");
				    break;
			    case Button.OK:
			    case Button.SMALL_CANCEL:
				    stateEngine.performTo ("HVOFF");
				    break;
			    default:
				    base.okReleaseEvent (sender, ea);
				    break;
			    }
		    } else if (ERROR_INSTRUCTION_MSG != null && stateEngine.CurrentState == ERROR_INSTRUCTION_MSG) {
			    stateEngine.performNext ();
		    } else {
			    base.okReleaseEvent (sender, ea);
		    }
	    }

	    /// <summary>
	    /// Looks up the instruction mode by selectedMode, with "locate" as the fallback for
	    /// sectionalizing. It never returns null: a missing mode throws InstructionConfigException
	    /// naming selectedMode.
	    /// </summary>
	    public Mode getModeFromInstructionFile () {
		    Mode mode = null;
		    mode = Instructions.getInstance ().Instruction.getModeByKey(selectedMode);
		    // hack to get rid of some old instruction files
		    if (mode == null && selectedMode == "sectionalizing") {
			    mode = Instructions.getInstance ().Instruction.getModeByKey ("locate");
		    }
		    if (mode == null) {
			    throw new InstructionConfigException (new InstructionConfigException.ModeName(selectedMode), null);
		    }
		    return mode;
	    }

	    public override void update() {
		    base.update ();
		    // The state engine is checked after every base update.
		    this.stateEngine.check ();
	    }
    }
}
