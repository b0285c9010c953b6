/*
 * Drives guided measurement screens built from instruction data. Each action becomes an
 * ActionStepState, and each list of step definitions becomes a linear chain of text, trace and
 * function states joined by ForwardState links. The enter, in and leave handlers of those states
 * share the screen's InformationBox, trace panel tp and navigation buttons. inStepAction turns the
 * last pressed button into a move among an action's sub-screens or into a named transition such as
 * AFTER_ACTION_DIALOG, CANCEL_ACTION_DIALOG, PREV_ACTION_DIALOG or PREV_STEP. The shared mode
 * field records quick or step-by-step navigation and decides which forward button later screens
 * offer, while the OK, up and down overrides act on whichever cloned function state is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using etray_core.gui.screen;
using static etray_core.gui.screen.DefaultStepByStepScreen;

using structSendData = etray_core.Capture.CaptureConfig;
using etray_core.gui;
using static etray_core.Util;

namespace etray_core.MeasuringMethods
{
    public abstract class DynamicInstructionSupportMethodScreen : MeasuringMethodScreen
    {
        /// <summary>
        /// Navigation style chosen on the prepare action: inStepAction sets mode to QuickStep when
        /// NEXT is pressed on a ChoiceStepModeStepState and to StepByStep on any NEXTSTEP press,
        /// and getNextButton reads it to pick the forward button of sub-screens.
        /// </summary>
        protected enum StepMode
        {
            QuickStep,
            StepByStep
        }

        /// <summary>
        /// Navigation flags of the instruction screens, one bit per step-by-step button; the
        /// values are those of ActionStepState.Button, so a button can be added to the flags
        /// directly. setupCurrentNavigation(long, ActionStepState.Button) turns them into
        /// screen buttons.
        /// </summary>
        protected static class NAVIGATION
        {
            public const long CANCEL = (long)ActionStepState.Button.CANCEL;
            public const long NEXT = (long)ActionStepState.Button.NEXT;
            public const long STEP_BY_STEP = (long)ActionStepState.Button.NEXTSTEP;
            public const long PREVIOUS = (long)ActionStepState.Button.BACK;
            public const long CANCEL_SHOOT = (long)ActionStepState.Button.CANCEL_SHOOT;
            /// <summary>
            /// Quick step mode goes on with next.
            /// </summary>
            public const long BASE = NEXT;
            /// <summary>
            /// Step-by-step mode goes on with next step.
            /// </summary>
            public const long BASE_STEPBYSTEP = STEP_BY_STEP;
        }

        //STATES
        protected State STEP_STATE_FUNC_ZOOM_IN_OUT;
        /// <summary>
        /// Per-chain copies of the function states, filled by createStateChain when a definition
        /// names that function. The key handlers compare stateEngine.CurrentState against these
        /// fields by reference, so only the most recently built clone of each function gets the OK,
        /// up and down behaviour below.
        /// </summary>
        protected State STEP_STATE_FUNC_HOLD_TRACE;
        protected State STEP_STATE_FUNC_GAIN;
        protected State STEP_STATE_FUNC_CHANGE_RATE_FACTOR;
        protected State STEP_STATE_FUNC_MOVE_CABLE_END;
        protected State STEP_STATE_FUNC_FIND_TRANSFORMERS;
        protected State STEP_STATE_FUNC_CHANGE_RATE_FACTOR_FROMCABLELIST;
        /// <summary>
        /// Created by the instructionConfigExceptionHaendler overloads; it shows which
        /// configuration element was not found and then forwards to FINISH.
        /// </summary>
        protected State ERROR_INSTRUCTION_MSG;
        protected State SHOOT_ACTION_STATE;

        /// <summary>
        /// Carries the mode and step names of an instruction configuration element; the error
        /// screen built by instructionConfigExceptionHaendler shows getKey() as the element that
        /// was not found.
        /// </summary>
        public class InstructionConfigException : Exception
        {
            /// <summary>
            /// ModeName and StepName each wrap one string, giving the constructor two distinct
            /// parameter types; either wrapper may be passed as null.
            /// </summary>
            public class ModeName
            {
                public ModeName(string name)
                {
                    Name = name;
                }

                public string Name
                {
                    get;
                    set;
                }
            }

            public class StepName
            {
                public StepName(string name)
                {
                    Name = name;
                }

                public string Name
                {
                    get;
                    set;
                }
            }

            public InstructionConfigException(ModeName modeName, StepName stepName)
            {
                Mode = modeName;
                Step = stepName;
            }

            public ModeName Mode
            {
                get;
                set;
            }

            public StepName Step
            {
                get;
                set;
            }

            /// <summary>
            /// Builds the key from whichever names are set. Both null gives "unknown", one set
            /// gives that name alone, and both set give "mode/step"; for example, Mode "cable" and
            /// Step "shoot" give "cable/shoot".
            /// </summary>
            public string getKey()
            {
                if (Mode == null && Step == null)
                {
                    return "unknown";
                }
                else if (Mode != null && Step == null)
                {
                    return Mode.Name;
                }
                else if (Mode == null && Step != null)
                {
                    return Step.Name;
                }
                else
                {
                    return Mode.Name + "/" + Step.Name;
                }
            }
        }

        /// <summary>
        /// Starts in quick mode; nothing in this class sets it back to QuickStep except a NEXT
        /// press on a ChoiceStepModeStepState, so a step-by-step choice stays in force for later
        /// actions.
        /// </summary>
        protected StepMode mode = StepMode.QuickStep;

        public DynamicInstructionSupportMethodScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        /// <summary>
        /// Wraps one instruction action in a state. A null action returns null. The action keyed
        /// "prepare" gets a ChoiceStepModeStepState, where the navigation mode is chosen, and every
        /// other action gets a plain ActionStepState named "actionStep-" plus its key. All three
        /// handlers are the shared enterStepAction, inStepAction and leaveStepAction, so behaviour
        /// comes from the action data stored on the state.
        /// </summary>
        public ActionStepState createStepState(Action action, bool stepByStep, State prevState, State finishState, bool withSteps)
        {
            if (action == null)
            {
                return null;
            }

            ActionStepState actionStepState = null;
            if (action.Key.Equals("prepare"))
            {
                actionStepState = new ChoiceStepModeStepState("actionStep-" + action.Key);
            }
            else
            {
                actionStepState = new ActionStepState("actionStep-" + action.Key);
            }

            actionStepState.Enter = delegate(EnterStateArgs esa)
            {
                return enterStepAction(esa);
            };

            actionStepState.In = delegate(InStateArgs isa)
            {
                return inStepAction(isa);
            };

            actionStepState.Leave = delegate(LeaveStateArgs lea)
            {
                return leaveStepAction(lea);
            };

            // These named forward states are the targets of performTo("CANCEL_ACTION_DIALOG") and
            // performTo("PREV_ACTION_DIALOG") in inStepAction: cancel leads to finishState and
            // back leads to prevState.
            actionStepState.addNextState(new ForwardState("CANCEL_ACTION_DIALOG", finishState));
            actionStepState.addNextState(new ForwardState("PREV_ACTION_DIALOG", prevState));

            actionStepState.action = action;
            // StepByStep is rewritten later by inStepAction whenever NEXT on the choice state or
            // NEXTSTEP is pressed.
            actionStepState.StepByStep = stepByStep;

            return actionStepState;
        }


        /// <summary>
        /// Turns an ordered list of step definitions into a chain, linking each new state from the
        /// previous list entry with a ForwardState named ForwardState.NEXT. Text definitions become
        /// ActionTextScreenState screens, and method definitions select or clone a state by name.
        /// Back links go to an earlier state named by GoBackId, or to prevState when the definition
        /// only allows going back, and cancel links go to finishState. Returns the number of chain
        /// entries and sets first and last to its ends, or both to null when nothing was built.
        /// </summary>
        public int createStateChain(List<StateDefinition> sdl, State prevState, State finishState,
                                    out State first, out State last)
        {
            List<State> allStateList = new List<State>();

            // Maps definition Ids to built states so GoBackId can point back to a step at or
            // before the current one; Dictionary.Add throws when an Id repeats.
            Dictionary<string, State> stateMap = new Dictionary<string, State>();

            foreach (StateDefinition stateDefinition in sdl)
            {
                if (stateDefinition is TextScreenState)
                {
                    TextScreenState tss = (TextScreenState)stateDefinition;
                    // Enter hides the trace panel, sets the caption and filtered message, and
                    // always offers the step-by-step next button, adding back and cancel only when
                    // the definition allows them. In reuses inStepAction, so a NEXTSTEP press
                    // moves to ForwardState.NEXT and BACK follows PREV_STEP.
                    ActionTextScreenState state = new ActionTextScreenState(tss.Id, delegate(EnterStateArgs esa)
                        {
                            tp.Visible = false;
                            CaptionLabel.Text = getCaptionLabelMessage();
                            setupCurrentNavigation((tss.CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                                                             (tss.CanCancel ? NAVIGATION.CANCEL : 0) |
                                                  NAVIGATION.BASE_STEPBYSTEP,
                                                  ActionStepState.Button.NEXTSTEP);
                            InformationBox.Text = filter(tss.Message);
                            return Transition.TransitionState.NEXT;
                        },
                        delegate(InStateArgs isa)
                        {
                            return inStepAction(isa);
                        },
                        delegate(LeaveStateArgs lsa)
                        {
                            InformationBox.Visible = false;
                            return Transition.TransitionState.NEXT;
                        });
                    state.Message = tss.Message;

                    // Text screens are linked straight from the previous entry, without the
                    // capture-command ForwardState that method states get below.
                    if (allStateList.Count > 0)
                    {
                        allStateList[allStateList.Count - 1].addNextState(new ForwardState(ForwardState.NEXT, state));
                    }

                    if (stateDefinition.Id != null)
                    {
                        stateMap.Add(stateDefinition.Id, state);
                    }

                    // GoBackId takes precedence over CanGoBack. If GoBackId names an Id not yet in
                    // stateMap, the code falls back to prevState only when CanGoBack is set, and
                    // otherwise adds no back link.
                    if ((stateDefinition.GoBackId != null) && (stateMap.ContainsKey(stateDefinition.GoBackId)))
                    {
                        state.addNextState(new ForwardState("PREV_STEP", stateMap[stateDefinition.GoBackId]));
                    }
                    else
                        if (stateDefinition.CanGoBack)
                        {
                            state.addNextState(new ForwardState("PREV_STEP", prevState));
                        }

                    state.addNextState(new ForwardState("CANCEL_ACTION_DIALOG", finishState));

                    allStateList.Add(state);
                }
                else
                {
                    if (stateDefinition is MethodState)
                    {
                        State.enterState enterHandler = null;

                        MethodState ms = (MethodState)stateDefinition;

                        State state = null;
                        // Each recognised name picks one state. Function states are cloned from
                        // the screen's templates, stored in the matching STEP_STATE_ field,
                        // stripped with removeTransition so the chain supplies their exits, and
                        // given the definition Id as Alias. A name matching no branch leaves state
                        // null, and that definition is skipped.
                        if (ms.Name.Equals("calibrate"))
                        {
                            // Calibration reuses CALIBRATEN_START itself rather than a clone; a
                            // placeholder is appended after it further down.
                            state = CALIBRATEN_START;
                        }
                        else if (ms.Name.Equals("zoom"))
                        {
                            STEP_STATE_FUNC_ZOOM_IN_OUT = FUNC_ZOOM_IN_OUT.clone();

                            state = STEP_STATE_FUNC_ZOOM_IN_OUT;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("gain"))
                        {
                            STEP_STATE_FUNC_GAIN = FUNC_GAIN.clone();

                            state = STEP_STATE_FUNC_GAIN;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("zoomautomatic"))
                        {
                            String name = "zoomautomatic";
                            // Does nothing until inStateArgs.Run equals 3, then zooms to the cable
                            // end and moves on by itself, so this step needs no key press.
                            State.inState isa = delegate(InStateArgs inStateArgs)
                            {
                                if (inStateArgs.Run == 3)
                                {
                                    zoomAutomaticToCableend();
                                    inStateArgs.StateEngine.performTo(ForwardState.NEXT);
                                }
                                return Transition.TransitionState.NEXT;
                            };

                            state = new State(name, isa);
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("identifytransformers"))
                        {
                            STEP_STATE_FUNC_FIND_TRANSFORMERS = FUNC_FIND_TRANSFORMERS.clone();

                            state = STEP_STATE_FUNC_FIND_TRANSFORMERS;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("holdtrace"))
                        {
                            STEP_STATE_FUNC_HOLD_TRACE = FUNC_HOLD_TRACE.clone();

                            state = STEP_STATE_FUNC_HOLD_TRACE;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("tdrtrace"))
                        {
                            // Builds a trace screen rather than a function state. Enter shows the
                            // trace panel in place of the InformationBox, with the same button
                            // rules as text screens, and Leave swaps the two back. The state is
                            // named by the definition Id and gets the same GoBackId/CanGoBack and
                            // cancel links as a text screen.
                            String id = ms.Id;
                            
                            if(enterHandler == null)
                            {
                                enterHandler = delegate(EnterStateArgs inStateArgs)
                                    {
                                        CaptionLabel.Text = getCaptionLabelMessage();
                                        setupCurrentNavigation((ms.CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                                                                (ms.CanCancel ? NAVIGATION.CANCEL : 0) |
                                                           NAVIGATION.BASE_STEPBYSTEP,
                                                           ActionStepState.Button.NEXTSTEP);
                                        InformationBox.Visible = false;
                                        tp.Visible = true;
                                        return Transition.TransitionState.NEXT;
                                    };
                            }

                            State.inState inHandler = delegate(InStateArgs isa)
                            {
                                return inStepAction(isa);
                            };

                            State.leaveState leaveHandler = delegate(LeaveStateArgs isa)
                                    {
                                        tp.Visible = false;
                                        InformationBox.Visible = true;
                                        return Transition.TransitionState.NEXT;
                                    };

                            state = new ActionTextScreenState(id, enterHandler, inHandler, leaveHandler);

                            if ((ms.GoBackId != null) && (stateMap.ContainsKey(ms.GoBackId)))
                            {
                                state.addNextState(new ForwardState("PREV_STEP", stateMap[ms.GoBackId]));
                            }
                            else
                            if (ms.CanGoBack)
                            {
                                state.addNextState(new ForwardState("PREV_STEP", prevState));
                            }

                            state.addNextState(new ForwardState("CANCEL_ACTION_DIALOG", finishState));
                        }
                        else if (ms.Name.Equals("velocity-byhand"))
                        {
                            // With METER as the length unit, the hand-entered rate factor step
                            // becomes a bare ForwardState(NEXT, null) instead of the up/down rate
                            // factor function.
                            if (SettingsSingleton.getInstance().MeasuringUnitLength == SettingsSingleton.enumMeasuringUnitLength.METER)
                            {
                                STEP_STATE_FUNC_CHANGE_RATE_FACTOR = new ForwardState(ForwardState.NEXT, null);
                            }
                            else
                            {
                                STEP_STATE_FUNC_CHANGE_RATE_FACTOR = FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN.clone();
                            }

                            state = STEP_STATE_FUNC_CHANGE_RATE_FACTOR;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("velocity-fromcablelist"))
                        {
                            // Same unit switch as velocity-byhand, but the non-meter case shows
                            // the list built by initShowListState, whose up and down keys are
                            // forwarded by the key handlers below.
                            if (SettingsSingleton.getInstance().MeasuringUnitLength == SettingsSingleton.enumMeasuringUnitLength.METER)
                            {
                                STEP_STATE_FUNC_CHANGE_RATE_FACTOR_FROMCABLELIST = new ForwardState(ForwardState.NEXT, null);
                            }
                            else
                            {
                                STEP_STATE_FUNC_CHANGE_RATE_FACTOR_FROMCABLELIST = initShowListState();
                            }

                            state = STEP_STATE_FUNC_CHANGE_RATE_FACTOR_FROMCABLELIST;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("endmarker"))
                        {
                            // The cable end marker step replaces the clone's Enter and Leave
                            // handlers and registers a CableEndAccessWrapper for this clone in
                            // functionTPAccessWrapper.
                            STEP_STATE_FUNC_MOVE_CABLE_END = FUNC_MOVE_CABLE_END.clone();

                            State theState = STEP_STATE_FUNC_MOVE_CABLE_END;
                            // Enter starts in Large resolution and shows the trace. Up and down
                            // are enabled only where the marker can still move right or left, and
                            // a full TDR trace capture is requested.
                            theState.Enter = delegate(EnterStateArgs esa)
                            {
                                ((CursorFunctionState)stateEngine.CurrentState).CurRes = CursorFunctionState.Resolution.Large;

                                CaptionLabel.Text = txtCaptionCableEnd(CursorFunctionState.Resolution.Large);
                                etrayScreen.turnNavigationLabelOff();

                                tp.Visible = true;
                                tp.TraceBufferUpdated();

                                etrayScreen.turnNavigationLabelOn();

                                getNavigationLabel().EnableOkLabel = true;
                                getNavigationLabel().EnableDownLabel = tp.CableendMoveLeftPossible;
                                getNavigationLabel().EnableUpLabel = tp.CableendMoveRightPossible;

                                // When the cable end lies right of the visible window, the window
                                // start moves to CableEndPos minus 90% of the visible span. A view
                                // of 0..100 with the cable end at 150 gives a start at time 60, so
                                // the marker sits at 90% of a window of unchanged width. A start
                                // that was not left of the zero point is kept from moving left of
                                // it, and a negative buffer index is clamped to 0.
                                if (tp.ViewEndAtTime() < tp.CableEndPos)
                                {
                                    bool tmp = (tp.ViewStartAtTime() < tp.ZeroPointPos);

                                    double diff = (tp.ViewEndAtTime() - tp.ViewStartAtTime()) * 0.9;
                                    tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.CableEndPos - diff);

                                    if ((!tmp) && (tp.ViewStartAtTime() < tp.ZeroPointPos))
                                    {
                                        tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                                    }

                                    if (tp.ViewPos.Start < 0.0)
                                    {
                                        tp.ViewPos.Start = 0.0;
                                    }
                                }

                                tp.CableEndMoving = true;

                                // The capture builder is chosen from the board and unit type in
                                // the settings; this step asks it for a full trace, while the
                                // forward link into method states asks for a live update.
                                var input = etray_core.Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(SettingsSingleton.getInstance().UnitSettings.CaptureBoardType, SettingsSingleton.getInstance().UnitSettings.UnitType);
                                this.sendCaptureCMD((structSendData)input.TDRFullTrace());

                                descriptionLabel.Text = getButtonDescription(esa.EnteringState, DynamicStateSupportScreen.Button.OK);

                                return Transition.TransitionState.NEXT;
                            };

                            theState.Leave = delegate(LeaveStateArgs isa)
                            {
                                removeInvalidTraces();

                                etrayScreen.turnNavigationLabelOff();
                                descriptionLabel.Text = "";

                                tp.CableEndMoving = false;

                                zoomAutomaticToCableend();

                                this.selectAutomaticStart = true;

                                return Transition.TransitionState.NEXT;
                            };

                            functionTPAccessWrapper.Add(STEP_STATE_FUNC_MOVE_CABLE_END,
                                                        new CableEndAccessWrapper(this.tp));

                            state = STEP_STATE_FUNC_MOVE_CABLE_END;
                            state.removeTransition();
                            state.Alias = ms.Id;
                        }
                        else if (ms.Name.Equals("init"))
                        {
                            // Zooms to an eighth of TdrRangeSize, with the int cast truncating (a
                            // range of 1000 or 1001 gives 125), and moves on straight away without
                            // waiting for a key.
                            String name = "INIT";
                            State.inState isa = delegate(InStateArgs inStateArgs)
                            {
                                zoomAutomaticToRange((int) (SettingsSingleton.getInstance().TdrRangeSize/8.0));
                                inStateArgs.StateEngine.performTo(ForwardState.NEXT);

                                return Transition.TransitionState.NEXT;
                            };

                            state = new State(name, isa);
                        }
                        // Method states are linked through an extra ForwardState rather than
                        // directly. Its Leave clears the navigation buttons and sends a TDR
                        // live-update capture command when the chain steps into the method state.
                        // The first entry of a chain gets no such link.
                        if (state != null)
                        {
                            if (allStateList.Count > 0)
                            {
                                ForwardState fs = new ForwardState(ForwardState.NEXT, state);
                                fs.Leave = delegate(LeaveStateArgs lea)
                                               {
                                                   setupCurrentNavigation(0L);

                                                   var input =
                                                       etray_core.Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(SettingsSingleton.getInstance().UnitSettings.CaptureBoardType, SettingsSingleton.getInstance().UnitSettings.UnitType);
                                                   this.sendCaptureCMD((structSendData)input.TDRLiveUpdate());

                                                   return Transition.TransitionState.NEXT;
                                               };

                                State t = fs;

                                // For hold trace, the step into the state returns AGAIN while the
                                // copy from traceDataSource does not have Filled set, and NEXT
                                // once it does.
                                if (state == STEP_STATE_FUNC_HOLD_TRACE)
                                {
                                    Transition tt = fs.getTransition();

                                    tt.Execute = delegate(TransitionArgs transitionArgs)
                                        {
                                            Util.TraceData td = this.traceDataSource.CloneTraceData();
                                            if (!td.Filled)
                                            {
                                                return Transition.TransitionState.AGAIN;
                                            }

                                            return Transition.TransitionState.NEXT;
                                        };
                                }

                                // Before entering the cable end step, a marker that is not yet
                                // enabled is placed at 75% of the visible span and enabled; a view
                                // of 20..100 puts it at 80.
                                if (state == STEP_STATE_FUNC_MOVE_CABLE_END)
                                {
                                    Transition tt = fs.getTransition();

                                    tt.Execute = delegate(TransitionArgs transitionArgs)
                                        {
                                            if (tp.CableEndEnabled == false)
                                            {
                                                tp.CableEndPosForce =
                                                    (tp.ViewEndAtTime() - tp.ViewStartAtTime())*0.75 + tp.ViewStartAtTime();
                                                tp.CableEndEnabled = true;
                                            }
                                            return Transition.TransitionState.NEXT;
                                        };
                                }

                                allStateList[allStateList.Count - 1].addNextState(t);
                            }

                            // Registered under the definition Id so a later GoBackId can return to
                            // this step.
                            stateMap.Add(stateDefinition.Id, state);
                            allStateList.Add(state);

                            // A bare ForwardState(NEXT, null) is appended after calibration, so
                            // the next definition links from this placeholder and not from
                            // CALIBRATEN_START. It also counts in the returned total and can
                            // become last.
                            if (state == CALIBRATEN_START)
                            {
                                ForwardState fs = new ForwardState(ForwardState.NEXT, null);

                                allStateList.Add(fs);
                            }
                        }
                    }
                }
            }

            if (allStateList.Count > 0)
            {
                first = allStateList[0];
                last = allStateList[allStateList.Count - 1];
            }
            else
            {
                first = null;
                last = null;
            }

            // The count is of chain entries, not definitions: unknown names add nothing and each
            // calibrate adds two.
            return allStateList.Count;
        }

        
        /// <summary>
        /// Replaces every [Placeholder:key] token in an instruction message. The key is looked up
        /// first in Memory's key/value map, then in the translator, and an empty string is used
        /// when both give null. For example, "Length [Placeholder:len] m" with len stored as "42"
        /// becomes "Length 42 m". A null message returns null.
        /// </summary>
        protected string filter(string message)
        {
            if(message == null)
            {
                return null;
            }

            // Each pass resolves the first remaining token, and Replace removes all of its copies.
            // The loop ends once no token remains, and a replacement that itself contains a token
            // is resolved on a later pass.
            while (true)
            {
                if (!message.Contains(
                    "[Placeholder:"))
                {
                    break;
                }
                int startIdx = message.IndexOf("[Placeholder:", 0);
                int endIndex = message.IndexOf("]", startIdx);
                // 13 is the length of "[Placeholder:", so the key is the text between that prefix
                // and the next "]".
                String placeholder = message.Substring(startIdx + 13, endIndex - (startIdx + 13));
                String replacementKey = String.Format("[Placeholder:{0}]", placeholder);
                string replacement = null;
                if (replacement == null)
                {
                    if (Memory.getInstance().getKeyValueMap().ContainsKey(placeholder))
                    {
                        replacement = (String)Memory.getInstance().getKeyValueMap()[placeholder];
                    }
                }

                if (replacement == null)
                {
                    replacement = SettingsSingleton.getInstance().Translator.getTranslation(placeholder);
                }

                if (replacement == null)
                {
                    replacement = "";
                }

                message = message.Replace(replacementKey, replacement);
            }

            return message;
        }

        /// <summary>
        /// Forward button for sub-screens: NEXT in quick mode, NEXTSTEP in step-by-step mode.
        /// </summary>
        ActionStepState.Button getNextButton()
        {
            return mode == StepMode.QuickStep ? ActionStepState.Button.NEXT : ActionStepState.Button.NEXTSTEP;
        }
 
        /// <summary>
        /// Shows either the action's own instruction screen, when it has one and no sub-screen is
        /// active, or ScreenList[SubStepIndex], and sets the buttons to match. On the instruction
        /// screen, "shoot" offers cancel-shoot plus optional back. "prepare" offers next, optional
        /// cancel, and the step-by-step button only when StepByStepList has entries. Other actions
        /// offer next with optional back and cancel.
        /// </summary>
        void setupInstructionScreen(ActionStepState ass)
        {
            if (ass.action.InstructionScreen != null && !ass.InSubStep)
            {
                InformationBox.Text = filter(ass.action.InstructionScreen.Message);

                if (ass.action.Key == "shoot")
                {
                    setupCurrentNavigation((ass.action.InstructionScreen.CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                                            NAVIGATION.CANCEL_SHOOT, ActionStepState.Button.CANCEL_SHOOT);
                }
                else if (ass.action.Key == "prepare")
                {
                    setupCurrentNavigation((ass.action.InstructionScreen.CanCancel ? NAVIGATION.CANCEL : 0) |
                                            NAVIGATION.BASE |
                                            ((ass.action.StepByStepList != null && ass.action.StepByStepList.Count > 0) ? NAVIGATION.STEP_BY_STEP : 0),
                                           ActionStepState.Button.NEXT);
                }
                else
                {
                    setupCurrentNavigation((ass.action.InstructionScreen.CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                                            (ass.action.InstructionScreen.CanCancel ? NAVIGATION.CANCEL : 0) |
                                                 NAVIGATION.BASE,
                                                 ActionStepState.Button.NEXT);
                }
            }
            else
            {
                InformationBox.Text = filter(ass.ScreenList[ass.SubStepIndex].Message);

                // Sub-screens use the mode's forward button, except the last sub-screen of
                // "shoot", which offers cancel-shoot instead; with three shoot screens, index 2
                // gets cancel-shoot and indexes 0 and 1 get next.
                if (ass.action.Key == "shoot" && ass.SubStepIndex == (ass.ScreenList.Count - 1))
                {
                    setupCurrentNavigation((ass.ScreenList[ass.SubStepIndex].CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                            NAVIGATION.CANCEL_SHOOT, ActionStepState.Button.CANCEL_SHOOT);
                }
                else
                {
                    setupCurrentNavigation((ass.ScreenList[ass.SubStepIndex].CanCancel ? NAVIGATION.CANCEL : 0) |
                                                 (ass.ScreenList[ass.SubStepIndex].CanGoBack ? NAVIGATION.PREVIOUS : 0) |
                                                 (long)getNextButton(),
                                                 getNextButton());
                }
            }
        }
        
        /// <summary>
        /// Resets the action to its start on every entry. With an instruction screen, that screen
        /// is shown first (InSubStep false); without one, ScreenList[0] is shown at once.
        /// </summary>
        protected Transition.TransitionState enterStepAction(EnterStateArgs esa)
        {
            ActionStepState ass = (ActionStepState)esa.EnteringState;

            ass.SubStepIndex = 0;
            ass.InSubStep = (ass.action.InstructionScreen == null);

            setupInstructionScreen(ass);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// The pressed button is read and cleared to NONE, so one press is acted on once and a
        /// later call with no new press does nothing.
        /// </summary>
        protected Transition.TransitionState inStepAction(InStateArgs isa)
        {
            ActionStepState ass = (ActionStepState)isa.State;
            ActionStepState.Button pressedButton = ass.PressedButton;
            ass.PressedButton = ActionStepState.Button.NONE;

            if (pressedButton != ActionStepState.Button.NONE)
            {
                // Cancel-shoot leaves the action at once through AFTER_ACTION_DIALOG, whatever
                // sub-screen is showing.
                if (pressedButton == ActionStepState.Button.CANCEL_SHOOT)
                {
                    isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                    return Transition.TransitionState.NEXT;
                }

                // NEXT on the prepare choice selects quick mode and leaves the action; NEXT on an
                // action with no sub-screens also leaves it directly.
                if (pressedButton == ActionStepState.Button.NEXT)
                {
                    if (ass is ChoiceStepModeStepState)
                    {
                        mode = StepMode.QuickStep;
                        ass.StepByStep = false;
                        isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                        return Transition.TransitionState.NEXT;
                    }

                    if ((ass.ScreenList == null) || (ass.ScreenList.Count == 0))
                    {
                        isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                        return Transition.TransitionState.NEXT;
                    }
                }

                // NEXTSTEP switches to step-by-step mode and then falls through to the same
                // advancing code as NEXT.
                if (pressedButton == ActionStepState.Button.NEXTSTEP)
                {
                    mode = StepMode.StepByStep;
                    ass.StepByStep = true;
                }

                if ((pressedButton == ActionStepState.Button.NEXT) || (pressedButton == ActionStepState.Button.NEXTSTEP))
                {
                    // Text screens advance along the chain, and other actions step through their
                    // sub-screens. From the instruction screen the first press shows index 0 and
                    // later presses increment. With three sub-screens, presses show 0, 1 and 2,
                    // and the fourth leads to AFTER_ACTION_DIALOG.
                    if (ass is ActionTextScreenState)
                    {
                        isa.StateEngine.performTo(ForwardState.NEXT);
                    }
                    else if ((!ass.InSubStep && ass.ScreenList.Count > 0) || ass.SubStepIndex < ass.ScreenList.Count - 1)
                    {
                        if (ass.InSubStep)
                        {
                            ass.SubStepIndex++;
                        }

                        ass.InSubStep = true;

                        setupInstructionScreen(ass);
                        // A TDR trace sub-screen with no method shows the trace panel in place of
                        // the text; one that names a method only gets a text naming it.
                        if (ass.ScreenList[ass.SubStepIndex] is TdrTraceInstructionScreen)
                        {
                            TdrTraceInstructionScreen it =
                                (TdrTraceInstructionScreen) ass.ScreenList[ass.SubStepIndex];
                            if (it.Method != null)
                            {
                                InformationBox.Text = "TDR anzeigen, Methode: " + it.Method.Name;
                            }
                            else
                            {
                                tp.Visible = true;
                                InformationBox.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                    }
                }
                else if (pressedButton == ActionStepState.Button.CANCEL)
                {
                    isa.StateEngine.performTo("CANCEL_ACTION_DIALOG");
                }
                else if (pressedButton == ActionStepState.Button.BACK)
                {
                    // Back on a text screen follows its PREV_STEP link. Inside sub-screens it
                    // steps one screen back, staying on index 0 rather than returning to the
                    // instruction screen. On the instruction screen it leaves through
                    // PREV_ACTION_DIALOG to prevState.
                    if (ass is ActionTextScreenState)
                    {
                        stateEngine.performTo("PREV_STEP");
                    }
                    else if (ass.InSubStep)
                    {
                        if (ass.SubStepIndex > 0)
                        {
                            ass.SubStepIndex--;
                        }
                        setupInstructionScreen(ass);
                    }
                    else
                    {
                        isa.StateEngine.performTo("PREV_ACTION_DIALOG");
                    }
                }
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Clears the message whenever an action state is left.
        /// </summary>
        protected Transition.TransitionState leaveStepAction(LeaveStateArgs lsa)
        {
            InformationBox.Text = "";
            return Transition.TransitionState.NEXT;
        }
        
        /// <summary>
        /// Translates NAVIGATION flags into DynamicStateSupportScreen button bits and the second
        /// argument into its STEPBYSTEP_ counterpart, then hands both to the screen-level overload.
        /// PREVIOUS maps to BACK and STEP_BY_STEP to NEXTSTEP, while CANCEL and NEXT map to
        /// STEPBYSTEP_CANCEL and STEPBYSTEP_NEXT. Example: PREVIOUS|CANCEL|STEP_BY_STEP with
        /// NEXTSTEP gives BACK|STEPBYSTEP_CANCEL|NEXTSTEP and the target STEPBYSTEP_NEXTSTEP.
        /// </summary>
        protected void setupCurrentNavigation(long flags, ActionStepState.Button button)
        {
            long key = (long)DynamicStateSupportScreen.Button.NONE;

            if ((flags & NAVIGATION.PREVIOUS) == NAVIGATION.PREVIOUS)
            {
                key |= (long)DynamicStateSupportScreen.Button.BACK;
            }

            if ((flags & NAVIGATION.CANCEL) == NAVIGATION.CANCEL)
            {
                key |= (long)DynamicStateSupportScreen.Button.STEPBYSTEP_CANCEL;
            }

            if ((flags & NAVIGATION.NEXT) == NAVIGATION.NEXT)
            {
                key |= (long)DynamicStateSupportScreen.Button.STEPBYSTEP_NEXT;
            }

            if ((flags & NAVIGATION.STEP_BY_STEP) == NAVIGATION.STEP_BY_STEP)
            {
                key |= (long)DynamicStateSupportScreen.Button.NEXTSTEP;
            }

            if ((flags & NAVIGATION.CANCEL_SHOOT) == NAVIGATION.CANCEL_SHOOT)
            {
                key |= (long)DynamicStateSupportScreen.Button.CANCEL_SHOOT;
            }

            // A button with no case below, such as NONE, keeps NEXT as the target.
            DynamicStateSupportScreen.Button target = DynamicStateSupportScreen.Button.NEXT;

            switch (button)
            {
                case ActionStepState.Button.BACK:
                    target = DynamicStateSupportScreen.Button.STEPBYSTEP_BACK;
                    break;
                case ActionStepState.Button.CANCEL:
                    target = DynamicStateSupportScreen.Button.STEPBYSTEP_CANCEL;
                    break;
                case ActionStepState.Button.NEXT:
                    target = DynamicStateSupportScreen.Button.STEPBYSTEP_NEXT;
                    break;
                case ActionStepState.Button.NEXTSTEP:
                    target = DynamicStateSupportScreen.Button.STEPBYSTEP_NEXTSTEP;
                    break;
                case ActionStepState.Button.CANCEL_SHOOT:
                    target = DynamicStateSupportScreen.Button.STEPBYSTEP_CANCEL_SHOT;
                    break;
            }

            setupCurrentNavigation(key, target);
        }

        /// <summary>
        /// In step-by-step mode, states whose Id is one of the four function names are labelled
        /// with the "General.Continue" message; every other state uses the base description.
        /// </summary>
        protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
        {
            if (mode == StepMode.StepByStep)
            {
                if ((state.Id == "FUNC_GAIN") || (state.Id == "FUNC_ZOOM_IN_OUT") ||
                    (state.Id == "FUNC_HOLD_TRACE") || (state.Id == "FUNC_MOVE_CABLE_END"))
                {
                    return Screen.getMessage("General.Continue");
                }
            }

            return base.getButtonDescription(state, button);
        }
        /// <summary>
        /// OK is ignored while currentlyReleaseInvalid is set. In the zoom, gain, hold trace and
        /// rate factor steps it just advances. In the cable end step, the first OK switches from
        /// Large to Fine resolution, and the next one enables the marker and advances.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (this.currentlyReleaseInvalid == true)
            {
                return;
            }

            currentlyPressed = false;

            if (stateEngine.CurrentState == STEP_STATE_FUNC_ZOOM_IN_OUT)
            {
                stateEngine.performTo(ForwardState.NEXT);
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_GAIN)
            {
                stateEngine.performTo(ForwardState.NEXT);
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_HOLD_TRACE)
            {
                stateEngine.performTo(ForwardState.NEXT);
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_CHANGE_RATE_FACTOR)
            {
                stateEngine.performTo(ForwardState.NEXT);
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_MOVE_CABLE_END)
            {
                if (((CursorFunctionState)stateEngine.CurrentState).CurRes == CursorFunctionState.Resolution.Large)
                {
                    ((CursorFunctionState)stateEngine.CurrentState).CurRes = CursorFunctionState.Resolution.Fine;
                    CaptionLabel.Text = txtCaptionCableEnd(((CursorFunctionState)stateEngine.CurrentState).CurRes);

                    // Fine mode zooms to the last entry of Util.getZoomValues and centres the
                    // window on the marker, then pulls it back inside TdrRangeSize; with a
                    // 100-index window and a range of 1000, a start of 950 becomes 900.
                    if (tp.ZoomInPossible)
                    {
                        double[] zoomValues = Util.getZoomValues();
                        tp.setZoomFactorWithoutChangeEvent(zoomValues[zoomValues.Length - 1]);

                        tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.CableEndPos -
                                                                     tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2.0);

                        if ((tp.ViewPos.Start + tp.ViewPos.Width) > SettingsSingleton.getInstance().TdrRangeSize)
                        {
                            tp.ViewPos.Start = SettingsSingleton.getInstance().TdrRangeSize - tp.ViewPos.Width;
                        }

                        tp.TraceBufferUpdated(true);
                    }
                }
                else
                {
                    tp.CableEndEnabled = true;

                    stateEngine.performTo(ForwardState.NEXT);
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        /// <summary>
        /// Depending on the current step, down moves the marker by -1.0 (Large) or -0.05 (Fine),
        /// zooms one step out, lowers the gain while hasPrev allows, or changes the rate factor by
        /// -1. ShowListState steps get the event forwarded, and anything else goes to the base
        /// screen.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == STEP_STATE_FUNC_MOVE_CABLE_END)
            {
                switch (((CursorFunctionState)stateEngine.CurrentState).CurRes)
                {
                    case CursorFunctionState.Resolution.None:
                        break;
                    case CursorFunctionState.Resolution.Large:
                        posCursor(-1.0);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(-0.05);
                        break;
                }
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_ZOOM_IN_OUT)
            {
                if (tp.ZoomOutPossible)
                {
                    tp.setZoomFactorWithoutChangeEvent(Util.getPrevZoomValue(tp.ZoomFactor));
                }

                tp.TraceBufferUpdated();

                getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
                getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_GAIN)
            {
                if (_gain.hasPrev())
                {
                    _gain.decrement();
                }
                // changeGain runs even when the gain was already at its lowest value and nothing
                // changed.
                changeGain();
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_CHANGE_RATE_FACTOR)
            {
                changeRateFactorValue(-1);
            }
            else if (stateEngine.CurrentState is ShowListState)
            {
                ((ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
            }
            else
            {
                base.downPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Mirror of downPressEvent with opposite directions: the marker moves by +1.0 or +0.05,
        /// zoom goes one step in, gain rises while hasNext allows, and the rate factor changes by
        /// +1.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == STEP_STATE_FUNC_MOVE_CABLE_END)
            {
                switch (((CursorFunctionState)stateEngine.CurrentState).CurRes)
                {
                    case CursorFunctionState.Resolution.None:
                        break;
                    case CursorFunctionState.Resolution.Large:
                        posCursor(1.0);
                        break;
                    case CursorFunctionState.Resolution.Fine:
                        posCursor(0.05);
                        break;
                }
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_ZOOM_IN_OUT)
            {
                if (tp.ZoomInPossible)
                {
                    tp.setZoomFactorWithoutChangeEvent(Util.getNextZoomValue(tp.ZoomFactor));
                }

                // TraceBufferUpdated runs whether or not the zoom changed, and both label enables
                // are refreshed afterwards.
                tp.TraceBufferUpdated();


                getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
                getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_GAIN)
            {
                if (_gain.hasNext())
                {
                    _gain.increment();
                }
                changeGain();
            }
            else if (stateEngine.CurrentState == STEP_STATE_FUNC_CHANGE_RATE_FACTOR)
            {
                changeRateFactorValue(1);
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

        /// <summary>
        /// Reroutes start-up to an error screen. INITIALIZED's transitions are removed and replaced
        /// by one forward link to a new ERROR_INSTRUCTION_MSG state, and its In handler calls
        /// performNext so it moves on without input. The error screen shows ice.getKey() in red and
        /// forwards to FINISH.
        /// </summary>
        protected void instructionConfigExceptionHaendler(InstructionConfigException ice)
        {
            INITIALIZED.removeTransition();

            ERROR_INSTRUCTION_MSG = new State("ERROR_INSTRUCTION_MSG", delegate(EnterStateArgs esa) {
                InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                InformationLabel.Text = "Wrong configuration";

                InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                InformationSecondLabel.Text = String.Format("Element {0} not found in instruction file!", ice.getKey());

                // Passing a DynamicStateSupportScreen.Button selects the screen-level overload, so
                // the NAVIGATION value reaches it without the mapping done above.
                setupCurrentNavigation(NAVIGATION.CANCEL_SHOOT, DynamicStateSupportScreen.Button.OK);

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa) {
                return Transition.TransitionState.NEXT;
            });

            INITIALIZED.addNextState(new ForwardState(ForwardState.NEXT, ERROR_INSTRUCTION_MSG));

            INITIALIZED.In = delegate(InStateArgs isa)
            {
                stateEngine.performNext();

                return Transition.TransitionState.NEXT;
            };

            ERROR_INSTRUCTION_MSG.addNextState(new ForwardState(ForwardState.NEXT, FINISH));
        }

        /// <summary>
        /// Same error screen for a failure found while a state is running: the current state loses
        /// its transitions and gets a forward link to the new error state, and performNext is
        /// called right away.
        /// </summary>
        protected void instructionConfigExceptionHaendler(InStateArgs isa, InstructionConfigException ice)
        {
            isa.State.removeTransition();
            
                ERROR_INSTRUCTION_MSG = new State("ERROR_INSTRUCTION_MSG", delegate(EnterStateArgs esa)
                {
                    InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationLabel.Text = "Wrong configuration";

                    InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationSecondLabel.Text = String.Format("Element {0} not found in instruction file!", ice.getKey());

                    setupCurrentNavigation(NAVIGATION.CANCEL_SHOOT, DynamicStateSupportScreen.Button.OK);

                    return Transition.TransitionState.NEXT;
                }, delegate(LeaveStateArgs lsa)
                {
                    return Transition.TransitionState.NEXT;
                });

                isa.State.addNextState(new ForwardState(ForwardState.NEXT, ERROR_INSTRUCTION_MSG));
                ERROR_INSTRUCTION_MSG.addNextState(new ForwardState(ForwardState.NEXT, FINISH));

                isa.StateEngine.performNext();
        }
    }
}
