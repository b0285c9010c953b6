/*
 * Builds the whole state graph of a measuring-method screen: start-up and optional ARM switching,
 * TDR calibration with its cable-end outcome, HV release and shot evaluation, and the trace view
 * with its option panel and function states. Each State gets enter, in and leave delegates, and
 * each addNextState link gets up to three transition delegates. These return NEXT to move on,
 * AGAIN to be polled again (often against isFirstRun, Run or a Since timeout), or NONE to stay
 * put. States share the trace plotter tp, traceContainer, the Calibration singleton and screen
 * fields such as firstMeasurementRun, reopenMode, liveCaptureEnabled, cableEndMoved and
 * selectAutomaticStart. Long jobs (calibration, transformer search, full trace, gain search) are
 * started on enter, polled through the Calibration finished methods, and their MessageCallback is
 * cleared on leave. Every state object is built before any link that names it, and the start state
 * is set last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using etray_analyze;
using etray_core.Capture;

namespace etray_core.MeasuringMethods
{
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        /// <summary>
        /// Builds every state and link of the measuring method and hands START to the engine at the
        /// end, so it must run before the engine is started. The state objects are assigned to
        /// screen fields, which lets function states, option panels and other partial-class code
        /// refer to them by field. Only START and FINISH are registered with addPossibleState here;
        /// every other state is reached through the addNextState links made below.
        /// </summary>
        public virtual void setupMeasuringMethod()
        {
            // START has no enter delegate and moves straight on from its in delegate; its only
            // next state, added near the end, is INITIALIZED. Leaving runs leaveStartState.
            START = new State("START", null
               , delegate(InStateArgs isa)
               {
                   stateEngine.performNext();
                   return Transition.TransitionState.NEXT;
               }
               , new State.leaveState(leaveStartState));
            StateEngine.addPossibleState(START);

            // FINISH only has an enter delegate; nothing in this method links to it, so it is
            // reached by name or field from elsewhere. The TDR_TRACE and calibration-result leave
            // delegates compare GoTo against this field to pick the capture shutdown mode.
            FINISH = new State("FINSIH", new State.enterState(enterFinishState), null, null);
            StateEngine.addPossibleState(FINISH);

            // INITIALIZED only forwards with performNext; it gets no next state in this method, so
            // its successor is whatever is linked to it elsewhere.
            INITIALIZED = new State("INITIALIZED", delegate(InStateArgs isa)
            {
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });

            // Entry of the optional ARM switching step. Units without HasSwitchArmDirect skip the
            // hardware command and jump straight to ARM_FINSIHED; others go through ARM_SETUP.
            ARM_START = new State("ARM_START", delegate(InStateArgs isa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                if (!Screen.getSettings().UnitSettings.HasSwitchArmDirect)
                {
                    stateEngine.performTo(ARM_FINSIHED);
                }
                else
                {
                    stateEngine.performTo(ARM_SETUP);
                }
                return Transition.TransitionState.NEXT;
            });

            // Sends CM_SwitchToARM only while the bit with value 2 in hw.Flags is clear, so
            // re-entering with that bit already set sends nothing and just moves on to
            // ARM_FINSIHED.
            ARM_SETUP = new State("ARM_SETUP", delegate(InStateArgs isa)
            {
                if ((hw.Flags & 2) != 2)
                {
                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToARM));
                }
                stateEngine.performTo(ARM_FINSIHED);
                return Transition.TransitionState.NEXT;
            });

            // Common exit of the ARM branch; it only advances with performNext.
            ARM_FINSIHED = new State("ARM_FINSIHED", delegate(InStateArgs isa)
            {
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });

            ARM_START.addNextState(ARM_FINSIHED);
            // The switch to ARM_SETUP is held back while the hardware is busy: any action other
            // than AC_NOTHING or AC_WaitingForNominal returns AGAIN and shows the matching
            // switching text, so ARM_SETUP never sends its command over an action that is still
            // running.
            ARM_START.addNextState(ARM_SETUP,
                null,
                delegate(TransitionArgs ta)
                {
                    if (hw.State.Action == Const.Action.AC_NOTHING
                        || hw.State.Action == Const.Action.AC_WaitingForNominal)
                    {
                        return Transition.TransitionState.NEXT;
                    }
                    InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
                    return Transition.TransitionState.AGAIN;
                }, null);

            // Polls after the switch command: the transition completes only when the bit with
            // value 2 in hw.Flags is set. Until then it shows the switching message while the
            // action is AC_SwitchingToARM and clears the label otherwise; it has no timeout, so a
            // unit that never sets the bit keeps the screen here.
            ARM_SETUP.addNextState(ARM_FINSIHED,
                null,
                delegate(TransitionArgs ta)
                {
                    if ((hw.Flags & 2) == 2)
                    {
                        return Transition.TransitionState.NEXT;
                    }
                    else
                    {
                        if (hw.State.Action == Const.Action.AC_SwitchingToARM)
                        {
                            InformationLabel.Text = Util.getSwitchingToMsg(Const.Action.AC_SwitchingToARM);
                        }
                        else
                        {
                            InformationLabel.Text = "";
                        }
                    }
                    return Transition.TransitionState.AGAIN;
                }, null);

            // Prepares the panel shown after a fault shot: it marks the shot as released, swaps
            // the information box for the trace plotter and redraws the trace buffer before moving
            // on. Its only link, added further down, is the AFTER_MEASUREMENT forward to
            // SELECT_OPTION_PANEL, which waits for HV off first.
            PREPARE_FAULT_TRACE_OPTIONS_PANEL = new State("PREPARE_FAULT_TRACE_OPTIONS_PANEL", delegate(InStateArgs isa)
            {
                shootReleased = true;

                this.InformationBox.Visible = false;
                this.tp.Visible = true;
                tp.TraceBufferUpdated(true);
                firstMeasurementRun = false;
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });

            // Resets the plotter for the option screen: ICE mode off, FirstDraw set so the next
            // paint starts fresh, and the zoom factor derived from the current view width without
            // raising a zoom-change event.
            PREPARE_SELECT_OPTIONS_SCREEN = new State("PREPARE_SELECT_OPTIONS_SCREEN", delegate(InStateArgs isa)
            {
                this.InformationBox.Text = "";
                this.InformationBox.Visible = false;
                CaptionLabel.Text = getCaptionLabelMessage();

                this.tp.ICEMode = false;
                this.tp.FirstDraw = true;
                this.tp.Visible = true;
                this.tp.BringToFront();
                this.tp.setZoomFactorWithoutChangeEvent(Util.getZoomfactorByWidth(this.tp.ViewPos.Width));

                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });

            // Result page for a cable end found shorted: the busy bar and its timer stop,
            // navigation is reduced to the set 64 with OK focused, and two message keys fill the
            // labels. Leaving hides both labels again; the link to TDR_TRACE, added below, resets
            // the view first.
            SHORT_CABLE = new State("SHORT_CABLE", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                this.apb.Visible = false;
                apb.EnableTimer = false;
                GC.Collect();
                this.setupCurrentNavigation(64L);
                navigation.Current = Button.OK;

                InformationLabel.Text = Screen.getMessage("Locate.ShortCableEnd.Description");
                InformationSecondLabel.Text = Screen.getMessage("Locate.ShortCableEnd.Second.Description");
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });

            // Same layout as SHORT_CABLE with the open-cable-end texts.
            OPEN_CABLE = new State("OPEN_CABLE", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                this.apb.Visible = false;
                apb.EnableTimer = false;
                GC.Collect();
                this.setupCurrentNavigation(64L);
                navigation.Current = Button.OK;

                InformationLabel.Text = Screen.getMessage("Locate.OpenCableEnd.Description");
                InformationSecondLabel.Text = Screen.getMessage("Locate.OpenCableEnd.Second.Description");
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });

            // Same layout as SHORT_CABLE with the texts for a cable end that could not be
            // classified.
            UNKNOWN_CABLE = new State("UNKNOWN_CABLE", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                this.apb.Visible = false;
                apb.EnableTimer = false;
                GC.Collect();
                this.setupCurrentNavigation(64L);
                navigation.Current = Button.OK;

                InformationLabel.Text = Screen.getMessage("Locate.UnknownCableEnd.Description");
                InformationSecondLabel.Text = Screen.getMessage("Locate.UnknownCableEnd.Second.Description");
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });

            // Entry of calibration; it only refreshes the caption. The real work runs in the three
            // delegates of the link to CALIBRATED below.
            CALIBRATEN_START = new State("CALIBRATEN_START", delegate(InStateArgs isa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });

            // CALIBRATED has no enter delegate; its in delegate reads the finished calibration
            // result, and cableEndMoved is cleared here so that the button choice in
            // TDR_TRACE_CALIBRATION_RESULT reflects this calibration only.
            CALIBRATED = new State("CALIBRATED", null, delegate(InStateArgs isa)
            {
                // Every branch goes to TDR_TRACE_CALIBRATION_RESULT. Only a cable end found open
                // or short additionally sets the cable end cursor from the result.
                this.calibrationResult = Calibration.getInstance().CalResult;
                cableEndMoved = false;
                if (this.calibrationResult == null)
                {
                    this.stateEngine.performTo(this.TDR_TRACE_CALIBRATION_RESULT);
                    return Transition.TransitionState.NEXT;
                }
                else if (this.calibrationResult.CableEnd == CableEnd.NoCable)
                {
                    this.stateEngine.performTo(this.TDR_TRACE_CALIBRATION_RESULT);
                    return Transition.TransitionState.NEXT;
                }
                else if (this.calibrationResult.CableEnd == CableEnd.OnGround)
                {
                    this.stateEngine.performTo(this.TDR_TRACE_CALIBRATION_RESULT);
                    return Transition.TransitionState.NEXT;
                }
                else if (this.calibrationResult.CableEnd == CableEnd.Open
                        || this.calibrationResult.CableEnd == CableEnd.Short)
                {
                    // CableEndPos in the result is a buffer index, so it is converted to the
                    // plotter's time axis. The Force setter is used here and the marker is enabled
                    // so it is drawn at once.
                    this.tp.CableEndPosForce = this.tp.ConvertBufIdxInTime(calibrationResult.CableEndPos);
                    this.tp.CableEndEnabled = true;
                    this.stateEngine.performTo(this.TDR_TRACE_CALIBRATION_RESULT);
                    return Transition.TransitionState.NEXT;
                }
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                // On leaving, the plot zooms to the range the calibration settled on; with no
                // result the current zoom stays.
                if (this.calibrationResult != null)
                {
                    zoomAutomaticToRange(this.calibrationResult.Range);
                }
                return Transition.TransitionState.NEXT;
            });


            // First delegate of the calibration link: it switches the unit to TDR, prepares the
            // display for the user's level and starts the calibration job. It returns AGAIN while
            // the unit is not yet in ST_HVOFF_TDR, so everything below the wait runs only once
            // that state is reached.
            CALIBRATEN_START.addNextState(CALIBRATED, delegate(TransitionArgs ta)
            {
                CaptionLabel.Text = getCaptionLabelMessage();

                // The CM_TDR command is sent on the first run only; later polls just wait for the
                // state change rather than resending it.
                if (ta.isFirstRun)
                {
                    if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                    {
                        hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                    }
                }

                // Timeout: if ST_HVOFF_TDR is not reached within 2000 ms of the transition start,
                // an exception is thrown instead of waiting for good.
                if (Util.lastEventOlderThan(ta.Since, 2000))
                {
                    throw new Exception("Timeout for waiting HVOFF_TDR!");
                }
                if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                {
                    return Transition.TransitionState.AGAIN;
                }

                InformationLabel.Visible = false;
                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);

                // Users below LOCATE_OPERATOR see only a busy bar fed with calibration messages;
                // operators and above see the live trace and the two status lines used for
                // step-by-step confirmation.
                if (LoginScreen.LoginType.LOCATE_OPERATOR > Screen.getSettings().LoggedInUser)
                {
                    tp.Visible = false;
                    apb.Visible = true;
                    apb.EnableTimer = true;
                    apb.Text = "";

                    Calibration ca = Calibration.getInstance();
                    // The callback is invoked from the calibration job; Control.Invoke runs
                    // setText on the thread that owns the busy bar, so the update is safe to call
                    // from another thread.
                    ca.MessageCallback = delegate(String text)
                    {
                        this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                    };
                }
                else
                {
                    this.tp.Visible = true;
                    apb.EnableTimer = false;
                    apb.Visible = false;
                    lastItermRange = 0;
                    // Operator view: lastItermRange is reset to 0 so that the first range reported
                    // by the calibration always differs and triggers a zoom in the polling
                    // delegate.
                    if (this.IntermStatus1st == null)
                    {
                        // The status labels are created once and reused on later calibrations; the
                        // message callback is attached on every calibration, as it is detached
                        // when the calibration ends.
                        IntermStatus1st = new TextLabel();
                        this.IntermStatus1st.Font = Screen.getSettings().getSmallFont;
                        this.IntermStatus1st.Size = new System.Drawing.Size(SettingsSingleton.getInstance().DisplaySize.Width, 25);
                        IntermStatus1st.Location = new System.Drawing.Point(5, (Screen.getSettings().DisplaySize.Height - 2 * this.IntermStatus1st.Size.Height));

                        etrayScreen.Controls.Add(IntermStatus1st);
                    }
                    Calibration ca = Calibration.getInstance();
                    ca.MessageCallback = delegate(String text)
                    {
                        this.IntermStatus1st.Invoke(new Screen.UpdateTextCallback(IntermStatus1st.setText), new object[] { text });
                    };
                    IntermStatus1st.Text = "";
                    this.IntermStatus1st.Visible = true;
                    this.IntermStatus1st.BringToFront();



                    if (this.IntermStatus2nd == null)
                    {
                        IntermStatus2nd = new TextLabel();
                        this.IntermStatus2nd.Font = Screen.getSettings().getSmallFont;
                        this.IntermStatus2nd.Size = new System.Drawing.Size(SettingsSingleton.getInstance().DisplaySize.Width, 25);
                        IntermStatus2nd.Location = new System.Drawing.Point(4, iconSpace);
                        IntermStatus2nd.Location = new System.Drawing.Point(5, (Screen.getSettings().DisplaySize.Height - this.IntermStatus2nd.Size.Height));
                        etrayScreen.Controls.Add(IntermStatus2nd);
                    }
                    IntermStatus2nd.Text = "";
                    this.IntermStatus2nd.Visible = true;
                    this.IntermStatus2nd.BringToFront();


                }

                // The calibration receives the zero point as a buffer index, converted with the
                // new-range conversion, as the end of the start impulse. Step confirmation is
                // requested only when confirmEverySingleStep is set and the user is at least
                // LOCATE_OPERATOR, matching the view built above.
                CalibrationArgs lCalArgs = new CalibrationArgs();
                lCalArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdxNewRange(tp.ZeroPointPos);
                Calibration.getInstance().CalArgs = lCalArgs;
                Calibration.getInstance().calStart(this.confirmEverySingleStep && LoginScreen.LoginType.LOCATE_OPERATOR <= Screen.getSettings().LoggedInUser);
                return Transition.TransitionState.NEXT;
            }, delegate(TransitionArgs ta)
            {
                // Second delegate, polled until the calibration reports finished. For operators it
                // mirrors the job's progress: range changes re-zoom the plot, the reported cursor
                // index moves cursor one, and confirmation prompts enable OK.
                if (LoginScreen.LoginType.LOCATE_OPERATOR <= Screen.getSettings().LoggedInUser)
                {
                    // Zooms only when the range changes, so a range that stays the same across
                    // many polls does not redraw the view every time.
                    if (Calibration.Range != lastItermRange)
                    {
                        lastItermRange = Calibration.Range;
                        zoomAutomaticToRange(lastItermRange);
                    }

                    // A cursor of 0 means no position is reported. A non-zero index is converted
                    // to time and the plot is resized only if the cursor actually moved; otherwise
                    // a shown cursor is cleared and the cable-end marker hidden.
                    if (Calibration.cursor != 0)
                    {
                        if (this.tp.CursorOnePos != this.tp.ConvertBufIdxInTime(Calibration.cursor))
                        {
                            this.tp.CableEndEnabled = true;
                            this.tp.CursorOnePos = this.tp.ConvertBufIdxInTime(Calibration.cursor);
                            this.tp.TracePlotterPictureBox_Resize(null, null);
                        }
                    }
                    else if (this.tp.CursorOneEnabled == true)
                    {
                        this.tp.CursorOnePos = 0;
                        this.tp.CableEndEnabled = false;
                    }

                    // While the job waits for confirmation, OK is enabled only if its label is not
                    // already visible, and the two status labels are updated only when their text
                    // changed, which avoids flicker on every poll.
                    if (Calibration.getInstance().calWaitForConfirmation())
                    {
                        Intermediate lIntermed = Calibration.getInstance().interm;
                        if (!okLabel.Visible)
                        {
                            this.setupCurrentNavigation(64L);
                            navigation.Current = Button.OK;
                        }

                        if (this.IntermStatus1st.Text != lIntermed.info1st)
                        {
                            this.IntermStatus1st.Text = lIntermed.info1st;
                        }


                        if (this.IntermStatus2nd.Text != lIntermed.info2nd)
                        {
                            this.IntermStatus2nd.Text = lIntermed.info2nd;
                        }
                    }
                    else
                    {
                        this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                        IntermStatus2nd.Text = "";
                    }
                }
                // AGAIN keeps this delegate polled until the calibration job reports finished; for
                // lower user levels the poll does nothing but wait here.
                if (!Calibration.getInstance().calFinished())
                {
                    return Transition.TransitionState.AGAIN;
                }

                return Transition.TransitionState.NEXT;
            }, delegate(TransitionArgs ta)
            {
                // Third delegate: tears down the calibration display. The status labels are only
                // hidden, not removed, since they are reused on the next calibration.
                if (this.IntermStatus1st != null)
                {
                    this.IntermStatus1st.Visible = false;
                }
                if (this.IntermStatus2nd != null)
                {
                    this.IntermStatus2nd.Visible = false;
                }
                this.tp.CursorOnePos = 0;
                this.tp.CursorOneEnabled = false;

                // The message callback is detached before the result is read, so no late message
                // can reach the hidden labels.
                Calibration.getInstance().MessageCallback = null;
                CalibrationResult lCalResult = Calibration.getInstance().CalResult;
                // Gain index and cable end type are taken over only when the result exists and its
                // ErrorNr equals CALIBRATION_OK; on failure the previous gain stays.
                if (lCalResult != null
                    && Calibration.CALIBRATION_OK == lCalResult.ErrorNr)
                {
                    this._gain.Index = lCalResult.GainIndex;
                    tp.CableEndTyp = lCalResult.CableEnd;
                }
                apb.Visible = false;
                apb.EnableTimer = false;
                return Transition.TransitionState.NEXT;
            });

            // Pass-through that always continues to TDR_TRACE, reached from CALIBRATED or from the
            // calibration result page.
            CALIBRATED_NEXT = new State("CALIBRATED_NEXT", delegate(EnterStateArgs esa)
            {
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                stateEngine.performTo(TDR_TRACE);
                return Transition.TransitionState.NEXT;
            });

            // Runs the transformer search straight after calibration. The plotter is hidden behind
            // the busy bar, which receives the search messages through the calibration message
            // callback.
            CALIBRATED_FINDTRANSFORMERS = new State("CALIBRATEN_FINDTRANSFORMERS", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Visible = false;
                apb.Text = Screen.getMessage("Locate.Message.SearchTransformers");
                apb.Visible = true;
                apb.EnableTimer = true;

                this.tp.Visible = false;

                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                };
                TransformerSearchArgs lTfsArgs = new TransformerSearchArgs();
                lTfsArgs.SearchSensibility = this.transformerSensibility;
                lTfsArgs.CableEnd = (int)tp.ConvertTimeInBufIdx(tp.CableEndPos);

                // In manual TDR mode on a MULTISHOT board the search range is taken from the cable
                // end rather than a calibration result: 100 samples past it, for example cable end
                // at index 900 gives range 1000, and the start impulse ends at the zero point.
                // Other modes reuse the range and impulse end of the last calibration result.
                if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType)
                {
                    lTfsArgs.Range = lTfsArgs.CableEnd + 100;
                    lTfsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                else
                {
                    lTfsArgs.Range = Calibration.getInstance().CalResult.Range;
                    lTfsArgs.EndStartImpulse = Calibration.getInstance().CalResult.EndStartImpulse;
                }


                lTfsArgs.ZeroPoint = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                // The impulse end is raised to at least the zero-point index, so the search never
                // starts inside the part before the zero point; for example 30 with the zero point
                // at 45 becomes 45.
                if (lTfsArgs.EndStartImpulse < tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
                {
                    lTfsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                Calibration.getInstance().TfsArgs = lTfsArgs;

                Calibration.getInstance().tfsStart();

                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                // Polled until the search finishes; performNext then moves on to TDR_TRACE, the
                // only next state of this state.
                if (Calibration.getInstance().tfsFinished())
                {
                    stateEngine.performNext();
                }
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                Calibration.getInstance().MessageCallback = null;
                apb.EnableTimer = false;
                this.apb.Visible = false;
                this.descriptionLabel.Text = "";

                // The transformer list is rebuilt from scratch on every search, with positions
                // converted from buffer indices to plotter time.
                traceContainer.TransformerList.Clear();
                TransformerSearchResult lTfsRes = Calibration.getInstance().TfsResult;
                if (lTfsRes != null
                    && null != lTfsRes.Transformers)
                {
                    // With Sectionalizing set to 2 and a known fault position, every transformer
                    // before the fault is kept plus the first one at or past it. For example, with
                    // the fault at index 500 and transformers at 200, 450, 520 and 700, the first
                    // three are kept.
                    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 2
                        && tp.FaultAtPos > 0)
                    {
                        bool lInside = false;
                        double lFaultBufIdxAtPos = tp.ConvertTimeInBufIdx(tp.FaultAtPos);
                        foreach (etray_analyze.Transformer lTrans in lTfsRes.Transformers)
                        {
                            if (lTrans.position < lFaultBufIdxAtPos)
                            {
                                traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(lTrans.position), lTrans.likelyhood));
                            }
                            else if (lTrans.position >= lFaultBufIdxAtPos
                                && false == lInside)
                            {
                                traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(lTrans.position), lTrans.likelyhood));
                                lInside = true;
                            }

                        }
                        transformerSensibility = lTfsRes.Transformers.Length;
                    }
                    else
                    {
                        foreach (etray_analyze.Transformer lTrans in lTfsRes.Transformers)
                        {
                            traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(lTrans.position), lTrans.likelyhood));
                        }
                    }
                    // The sensitivity is set to the number of transformers now identified, which
                    // is also the upper limit used by FUNC_CHANGE_TRANSFORMER_SENSITIVITY.
                    transformerSensibility = this.countIdentifiedTransformers();
                }
                // Set even when the search gave no result, so the option configuration treats the
                // search as done.
                transformerSearchRealized = true;

                return Transition.TransitionState.NEXT;
            });

            // First step of a fault shot. Its in delegate hides any old fault trace and redraws;
            // its leave delegate sends the capture configuration for the shot.
            MEASUREMENT_HV_RELEASE_START = new State("MEASUREMENT_TDR_TRACE_START", null, delegate(InStateArgs isa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);

                if (traceContainer.FaultTrace != null)
                {
                    traceContainer.FaultTrace.Filled = false;
                    tp.FaultEnabled = false;
                }
                this.tp.Visible = true;
                tp.TraceBufferUpdated();
                locateScreenState.FirstMeasurementRun = false;


                // Automatic start skips the user START button and goes straight to the release; so
                // does burn ARM, whose capture (sent on leaving this state) is answered at once at
                // the burning arc and whose release does nothing a START could wait for.
                stateEngine.performTo(Screen.getSettings().MeasurementStartAutomatic == true || screenKey == etray_core.ScreenKey.BurnARMScreen ? MEASUREMENT_HV_RELEASE_BY_AUTOMATIC : MEASUREMENT_HV_RELEASE_BY_USER);
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                // The capture configuration comes from two factories: the builder depends on
                // capture board and unit type, and the acquisition strategy, chosen by screenKey,
                // decides which shot capture to build. The visible range is handled before sending
                // so that the capture matches the current view.
                firstMeasurementRun = false;
                lastMeasurementRunNoTrigger = false;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                FaultAcquisitionStrategy lFaultAcquStrategy = FaultAcquisitionStrategyFactory.createFaultAcquisitionStrategy(screenKey);
                CaptureConfig lCaptureShootingCMDs = lFaultAcquStrategy.getFaultCommandCaptureConfig(lCaptureConfigBuilder);

                tp.HandleVisibleRange();
                this.sendCaptureCMD(lCaptureShootingCMDs);
                return Transition.TransitionState.NEXT;
            });

            // Automatic start adds nothing of its own and goes straight to the released state.
            MEASUREMENT_HV_RELEASE_BY_AUTOMATIC = new State("MEASUREMENT_HV_RELEASE_BY_AUTOMATIC", delegate(InStateArgs isa)
            {
                stateEngine.performTo(MEASUREMENT_HV_RELEASED);
                return Transition.TransitionState.NEXT;
            });

            // Waits for the user: navigation set 129 with START focused, and an in delegate that
            // returns NEXT without moving, so only a button press leaves this state, either to
            // MEASUREMENT_HV_RELEASED or to MEASUREMENT_ABORTED.
            MEASUREMENT_HV_RELEASE_BY_USER = new State("MEASUREMENT_HV_RELEASE_BY_USER", delegate(EnterStateArgs esa)
            {
                this.setupCurrentNavigation(129L);
                navigation.Current = Button.START;
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                return Transition.TransitionState.NEXT;
            }, null);

            MEASUREMENT_HV_RELEASE_START.addNextState(MEASUREMENT_HV_RELEASE_BY_AUTOMATIC);
            MEASUREMENT_HV_RELEASE_START.addNextState(MEASUREMENT_HV_RELEASE_BY_USER);

            // The enter delegate returns AGAIN for the first 200 ms after entry and only then
            // releases HV. The navigation lock and the shooting label are set on the first run
            // only.
            MEASUREMENT_HV_RELEASED = new State("MEASUREMENT_HV_RELEASED", delegate(EnterStateArgs esa)
            {
                if (esa.isFirstRun)
                {
                    this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    this.shootingLabel.Visible = true;
                }
                if (!Util.lastEventOlderThan(esa.Since, 200))
                {
                    return Transition.TransitionState.AGAIN;
                }

                // How HV is released depends on the screen, through the strategy built from
                // screenKey and the hardware connector.
                IHVReleaseStrategy lHVReleaser = HVReleaseStrategyFactory.createHVReleaseStrategy(screenKey, this.hw.Connector);
                lHVReleaser.releaseHV();

                // On units with Thumping the first-run flag is cleared as soon as HV is released,
                // before any trigger arrives.
                if (Screen.getSettings().UnitSettings.Thumping)
                {
                    firstMeasurementRun = false;
                }
                locateScreenState.NoTriggerLastRun = false;

                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                shootReleased = true;
                // No-trigger timeout: after 5000 ms in this state, capture is stopped, the last
                // run is flagged as without trigger and the state moves to
                // MEASUREMENT_NO_TRIGGER_RECIEVED. Returning NONE leaves the move to a trigger to
                // another path, through the link to MEASUREMENT_TRIGGER_RECEIVED.
                if (Util.lastEventOlderThan(isa.Since, 5000))
                {
                    this.shootingLabel.Visible = false;
                    lastMeasurementRunNoTrigger = true;
                    hw.captureStop(true);
                    stateEngine.performTo(MEASUREMENT_NO_TRIGGER_RECIEVED);
                }
                return Transition.TransitionState.NONE;
            }, null);

            MEASUREMENT_HV_RELEASE_BY_AUTOMATIC.addNextState(MEASUREMENT_HV_RELEASED);
            MEASUREMENT_HV_RELEASE_BY_USER.addNextState(MEASUREMENT_HV_RELEASED);

            // Stamps the current gain index on the captured fault trace on entry, so the saved
            // trace records the gain it was shot with.
            MEASUREMENT_TRIGGER_RECEIVED = new State("MEASUREMENT_TRIGGER_RECEIVED", delegate(EnterStateArgs esa)
            {
                this.traceContainer.FaultTrace.GainIndex = _gain.Index;
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                this.shootingLabel.Visible = false;

                liveCaptureEnabled = true;
                // Analysis needs both the secondary well trace, used as reference, and the fault
                // trace; without either, only the AFTER_MEASUREMENT move at the end of the
                // delegate runs.
                if (traceContainer != null
                    && traceContainer.SecondaryWellTrace != null
                    && traceContainer.FaultTrace != null)
                {
                    IAnalyzer lAna = AnalyzerFactory.newAnalyzer();
                    lAna.SetTrace(traceContainer.SecondaryWellTrace.asNormalizedAnalyzeArray());
                    lAna.SetFaultTrace(traceContainer.FaultTrace.asNormalizedAnalyzeArray());

                    lAna.Prepare();

                    // Start of the fault search: the calibration's impulse end, or 40 without a
                    // calibration result, raised to at least the zero-point index and then shifted
                    // by FaultDelaySamples. For example, 30 with the zero point at 45 and a delay
                    // of 10 gives 55.
                    int lStartImpulse = Calibration.getInstance().CalResult != null ? Calibration.getInstance().CalResult.EndStartImpulse : 40;
                    if (lStartImpulse < tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
                    {
                        lStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                    }

                    // Without an enabled cable-end marker the whole TDR range size counts as the
                    // cable end.
                    int lCableEndInBuf = this.tp.CableEndEnabled ? (int)tp.ConvertTimeInBufIdx(tp.CableEndPos) : SettingsSingleton.getInstance().TdrRangeSize;
                    int lPos = -1;
                    int lOffset = -1;
                    lStartImpulse += SettingsSingleton.getInstance().FaultDelaySamples;
                    lastFaultPosition = lAna.DetermineFaultPosition(lStartImpulse, out lPos, out lOffset, false);
                    TraceMonitor.Debug(String.Format("Returnvalue DetermineFaultPosition: {0}, faultPos: {1}, offset: {2}",
                        lastFaultPosition.ToString(), lPos, lOffset));

                    // A fault found just past the cable end, less than 300 samples beyond it, is
                    // snapped to the cable end. With the end at 1000, a position of 1150 becomes
                    // 1000 while 1300 stays unchanged.
                    if (lPos > lCableEndInBuf && lPos < lCableEndInBuf + 300)
                    {
                        lPos = lCableEndInBuf;
                    }

                    // For LOCATE_OPERATOR and above, both traces are written as debug files named
                    // after the found position.
                    if (Screen.getSettings().LoggedInUser >= LoginScreen.LoginType.LOCATE_OPERATOR)
                    {
                        Util.saveTraceForDebug(traceContainer.SecondaryWellTrace.asNormalizedAnalyzeArray(), "WellTrace_" + lPos.ToString());
                        Util.saveTraceForDebug(traceContainer.FaultTrace.asNormalizedAnalyzeArray(), "DetermineFaultPosition_" + lPos.ToString());
                    }
                    // The analyzer reports how far the fault trace must be shifted to line up with
                    // the reference; a zero offset leaves the trace unchanged.
                    if (lOffset != 0)
                    {
                        traceContainer.FaultTrace.offset(lOffset);
                    }

                    // Debug curves from the analyzer replace the previous ones in the trace list;
                    // only LOCATE_OPERATOR and above see them.
                    if (Screen.getSettings().LoggedInUser >= LoginScreen.LoginType.LOCATE_OPERATOR)
                    {
                        traceContainer.ClearDebugTraceData();

                        DebugLines[] lDebugDataSet = lAna.DataRowsToDraw();
                        if (lDebugDataSet != null && lDebugDataSet.Length > 0)
                        {
                            foreach (DebugLines lDebugData in lDebugDataSet)
                            {
                                Util.DebugTraceData lTrace = new Util.DebugTraceData();
                                for (int lIndex = 0; lIndex < lDebugData.dataPoints.Count(); lIndex++)
                                {
                                    // Each debug point is shifted by 128 into the byte range of a
                                    // trace buffer, so 0 is drawn at 128 and -5 at 123.
                                    lTrace.TraceBuffer[lIndex] = (byte)(lDebugData.dataPoints[lIndex] + 128);
                                }
                                lTrace.DrawingColor = lDebugData.drawingColor;
                                lTrace.StepWidth = 1;
                                lTrace.Filled = true;
                                lTrace.Count = lDebugData.dataPoints.Count();
                                traceContainer.TraceList.Add(lTrace);
                            }
                        }
                    }
                    // NoBreakdown and NoMatch or Unknown only set a background message and store
                    // the trace. Ok and ProbableFailureFound place the fault cursor; only
                    // ProbableFailureFound shows the result page, and every other case goes to
                    // AFTER_MEASUREMENT.
                    switch (lastFaultPosition)
                    {
                        case FaultPosition.NoBreakdown:
                            tp.FaultEnabled = false;

                            tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.AdjustManually");
                            this.startSaveTraceAutomatically();

                            // The state is named by string, picking the AFTER_MEASUREMENT forward
                            // that this state gets further down, which leads to TDR_TRACE with HV
                            // discharge in between.
                            stateEngine.performTo("AFTER_MEASUREMENT");
                            return Transition.TransitionState.NONE;
                        case FaultPosition.Unknown:
                        case FaultPosition.NoMatch:
                            tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.NoMatch") + " : " + Screen.getMessage("Locate.Message.FaultPosition.NoMatch.Description");

                            this.startSaveTraceAutomatically();
                            stateEngine.performTo("AFTER_MEASUREMENT");
                            return Transition.TransitionState.NONE;
                        case FaultPosition.Ok:
                        case FaultPosition.ProbableFailureFound:
                            // LastFaultDistance is removed first because Add on a key map that
                            // already holds the key would fail; a new value is stored only for a
                            // position of 0 or more.
                            if (Memory.getInstance().getKeyValueMap().ContainsKey("LastFaultDistance"))
                            {
                                Memory.getInstance().getKeyValueMap().Remove("LastFaultDistance");
                            }
                            if (lPos >= 0)
                            {
                                Memory.getInstance().getKeyValueMap().Add("LastFaultDistance", tp.LengthConverter.valueToString(tp.ConvertBufIdxInTime(lPos)));

                                // The Force setter places cursor one at the fault, and FaultAtPos
                                // is read back from the cursor so both hold the same time value.
                                tp.CursorOnePosForce = tp.ConvertBufIdxInTime(lPos);
                                tp.FaultAtPos = tp.CursorOnePos;
                                tp.FaultEnabled = true;
                            }

                            tp.TraceBufferUpdated(true);
                            this.startSaveTraceAutomatically();
                            if (lastFaultPosition == FaultPosition.ProbableFailureFound)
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
                // Reached when a trace was missing or the result matched no case above; the shot
                // still ends through AFTER_MEASUREMENT.
                stateEngine.performTo("AFTER_MEASUREMENT");

                return Transition.TransitionState.NONE;
            });

            // Shows why the measurement stopped. SC_RESERVE4 in measurmentAbortedBy means no cause
            // was recorded on the screen, and the cause reported by the hardware is shown instead.
            MEASUREMENT_ABORTED = new State("MEASUREMENT_ABORTED", delegate(EnterStateArgs esa)
            {
                setupCurrentNavigation(64L, Button.OK);

                Const.Security lOpenCondition = measurmentAbortedBy == Const.Security.SC_RESERVE4
                    ? hw.MeasurmentAbortedBy
                    : measurmentAbortedBy;

                InformationSecondLabel.Text = Screen.getMessage(Util.getKeyForHvOpenSecurity(lOpenCondition));
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                return Transition.TransitionState.NEXT;
            });

            // Aborting while waiting for the user's START: the first delegate hides the trace,
            // shows the stop and discharge texts in red and switches HV off. The second polls
            // until the hardware reports ST_HVOFF; a null hardware state counts as not off.
            MEASUREMENT_HV_RELEASE_BY_USER.addNextState(MEASUREMENT_ABORTED,
                delegate(TransitionArgs ta)
                {
                    tp.Visible = false;
                    this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    InformationLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationLabel.Text = Screen.getMessage("Locate.Message.MeasurementStopped");
                    InformationSecondLabel.SolidBrush = new SolidBrush(Color.Red);
                    InformationSecondLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                    this.hw.HVOff();
                    return Transition.TransitionState.NEXT;
                },
                delegate(TransitionArgs ta)
                {
                    return hw.State != null && hw.State.HVState == Const.HVState.ST_HVOFF
                        ? Transition.TransitionState.NEXT
                        : Transition.TransitionState.AGAIN;
                },
                null);

            // Entered after the 5 s no-trigger timeout. The fault trace and both cursors are
            // dropped so nothing from the failed shot is shown, and HV is switched off with OK as
            // the only button.
            MEASUREMENT_NO_TRIGGER_RECIEVED = new State("MEASUREMENT_NO_TRIGGER_RECIEVED", delegate(EnterStateArgs esa)
            {
                this.tp.Visible = false;

                InformationLabel.Text = Screen.getMessage("Locate.Message.NoTrigger");
                this.InformationBox.Visible = false;
                this.InformationLabel.Visible = true;

                fromSelectOptionPanel = false;
                tp.TraceContainer.FaultTrace = null;
                tp.CursorOneEnabled = false;
                tp.CursorTwoEnabled = false;

                hw.HVOff();

                setupCurrentNavigation(64L, Button.OK);
                return Transition.TransitionState.NEXT;

            }, delegate(InStateArgs isa)
            {
                // While the unit discharges, the second label shows the discharge text in signal
                // red; otherwise it is hidden.
                if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
                {
                    InformationSecondLabel.SolidBrush = Const.SolidBrush.SignalRed;
                    InformationSecondLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                }
                else
                {
                    InformationSecondLabel.Visible = false;
                }

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                // The buttons are locked only on the first leave call; AGAIN then keeps the state
                // from being left while the hardware still reports ST_DISCHARGING, and live
                // capture is enabled again only after that.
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
            });
            // These two links are the exits of MEASUREMENT_HV_RELEASED: a trigger leads to the
            // evaluation, the 5 s timeout to the no-trigger page.
            MEASUREMENT_HV_RELEASED.addNextState(MEASUREMENT_TRIGGER_RECEIVED);
            MEASUREMENT_HV_RELEASED.addNextState(MEASUREMENT_NO_TRIGGER_RECIEVED);

            // Result page for a shot. HV is switched off if it is not already off, the trace is
            // hidden and the texts follow lastFaultPosition. The explicit cast of null chooses the
            // constructor overload whose last parameter is a leave delegate.
            MEASUREMENT_SHOOTING_RESULT = new State("MEASUREMENT_SHOOTING_RESULT", delegate(EnterStateArgs esa)
            {
                if (hw.State.HVState != Const.HVState.ST_HVOFF)
                {
                    hw.HVOff();
                }

                this.tp.Visible = false;

                this.setupCurrentNavigation(64L);
                navigation.Current = Button.OK;

                shootingLabel.Visible = false;
                // Ok has no case here, so for it the labels keep their previous text; only
                // ProbableFailureFound leaves the fault marker enabled.
                switch (lastFaultPosition)
                {
                    case FaultPosition.NoBreakdown:
                        InformationLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.NoBreakdown");
                        InformationSecondLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.NoBreakdown.Descripti");

                        tp.FaultEnabled = false;
                        tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.NoBreakdown");
                        break;
                    case FaultPosition.Unknown:
                        InformationLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.Unknown");
                        InformationSecondLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.Unknown.Description");

                        tp.FaultEnabled = false;
                        tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.Unknown");
                        break;
                    case FaultPosition.NoMatch:
                        InformationLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.NoMatch");
                        InformationSecondLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.NoMatch.Description");

                        tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.NoMatch");
                        tp.FaultEnabled = false;
                        break;
                    case FaultPosition.ProbableFailureFound:
                        InformationLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.PFF");
                        InformationSecondLabel.Text = Screen.getMessage("Locate.Message.FaultPosition.PFF.Description");

                        tp.BackgroundMsg = Screen.getMessage("Locate.Message.FaultPosition.PFF");
                        tp.FaultEnabled = true;
                        break;
                }

                return Transition.TransitionState.NEXT;
            }, (State.leaveState)null);

            MEASUREMENT_TRIGGER_RECEIVED.addNextState(MEASUREMENT_SHOOTING_RESULT);

            // Cursor-one function: the down and up labels are enabled only where the cursor can
            // still move left or right, and the resolution starts at Large each time.
            FUNC_CURSOR_ONE = new CursorFunctionState("FUNC_CURSOR_ONE", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = tp.CursorOneMoveLeftPossible;
                this.getNavigationLabel().EnableUpLabel = tp.CursorOneMoveRightPossible;
                ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;
                // A disabled cursor is first placed in the middle of the visible window, computed
                // as the start time plus half the window width in time.
                if (tp.CursorOneEnabled == false)
                {
                    tp.CursorOnePosForce = tp.ConvertBufIdxInTime(tp.ViewPos.Start) + tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2;
                }

                CaptionLabel.Text = this.txtCaptionCursorOne(((CursorFunctionState)stateEngine.CurrentState).CurRes);

                // If the cursor lies past the right edge of the view, the view is moved so that
                // CableEndPos sits at 90 % of the old window span. For example, a view from 100 to
                // 300 gives a gap of 180, so with the cable end at 400 the view starts at 220.
                if (tp.ViewEndAtTime() < tp.CursorOnePos)
                {
                    bool lLower = tp.ViewStartAtTime() < tp.ZeroPointPos;
                    double lGap = ((tp.ViewEndAtTime() - tp.ViewStartAtTime()) * 0.9);
                    tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.CableEndPos - lGap);
                    // The new start is pulled back to the zero point unless the view already began
                    // before it, and never goes below index 0.
                    if (lLower == false
                        && tp.ViewStartAtTime() < tp.ZeroPointPos)
                    {
                        tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                    }
                    if (tp.ViewPos.Start < 0)
                    {
                        tp.ViewPos.Start = 0;
                    }
                }


                // Live update capture is requested so the trace keeps refreshing while the cursor
                // moves.
                tp.CursorOneMoving = true;
                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                tp.HandleVisibleRange();
                sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                // On leave the view returns to the overview and selectAutomaticStart is set, so
                // TDR_TRACE will move the button focus again after its 5 s wait.
                this.zoomToBigPictureView();
                etrayScreen.turnNavigationLabelOff();
                tp.CursorOneMoving = false;
                descriptionLabel.Text = "";
                this.selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Marker function: sets cursor two to cursor one's position, placing cursor one
            // mid-view first if needed, then continues to FUNC_CURSOR_ONE, its only next state, to
            // move cursor one away from the marker.
            FUNC_MARKER = new State("FUNC_MARKER", delegate(InStateArgs ossa)
            {
                if (tp.CursorOneEnabled == false)
                {
                    tp.CursorOnePosForce = tp.ConvertBufIdxInTime(tp.ViewPos.Start) + tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2;
                }
                tp.CursorTwoPosForce = tp.CursorOnePos;
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });
            FUNC_MARKER.addNextState(FUNC_CURSOR_ONE);

            // Cable-end function. OldCursorPos keeps the position on entry, or Double.MinValue
            // when no cable end is shown, and a cable end lying before the zero point is moved
            // onto it.
            FUNC_MOVE_CABLE_END = new CursorFunctionState("FUNC_MOVE_CABLE_END", delegate(EnterStateArgs esa)
            {
                ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;
                ((CursorFunctionState)esa.EnteringState).OldCursorPos = tp.CableEndEnabled == true
                    ? tp.CableEndPos
                    : Double.MinValue;
                if (this.tp.CableEndPos < tp.ZeroPointPos)
                {
                    this.tp.CableEndPos = tp.ZeroPointPos;
                }
                CaptionLabel.Text = this.txtCaptionCableEnd(CursorFunctionState.Resolution.Large);

                // The plotter settings are saved on entry and dropped again on leave.
                this.tracePlotterSetup = tp.PlotterSettings;

                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = tp.CableendMoveLeftPossible;
                this.getNavigationLabel().EnableUpLabel = tp.CableendMoveRightPossible;

                if (tp.ViewEndAtTime() < tp.CableEndPos)
                {
                    bool lLower = tp.ViewStartAtTime() < tp.ZeroPointPos;
                    double lGap = ((tp.ViewEndAtTime() - tp.ViewStartAtTime()) * 0.9);
                    // Same view shift as in FUNC_CURSOR_ONE: the cable end ends up at 90 % of the
                    // window span, kept at or after the zero point unless the view already began
                    // before it, and never below index 0.
                    tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.CableEndPos - lGap);
                    if (lLower == false
                        && tp.ViewStartAtTime() < tp.ZeroPointPos)
                    {
                        tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                    }
                    if (tp.ViewPos.Start < 0)
                    {
                        tp.ViewPos.Start = 0;
                    }
                }


                tp.CableEndMoving = true;
                // Entering this function counts as a moved cable end in manual MULTISHOT mode and
                // during the cable-end confirmation after calibration; TDR_TRACE and the
                // calibration result page read cableEndMoved to choose their buttons.
                if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                    && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType)
                {
                    cableEndMoved = true;
                }
                if (inConfirmCableEndStep == true)
                {
                    cableEndMoved = true;
                }

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                tp.HandleVisibleRange();
                sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                this.descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs isa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                tp.CableEndMoving = false;
                this.zoomToBigPictureView();
                selectAutomaticStart = true;
                tracePlotterSetup = null;
                return Transition.TransitionState.NEXT;
            });

            // Zero-point function: the old zero point is kept in OldCursorPos and the view jumps
            // to the first 200 samples, where the zero point lies, with a full-trace capture
            // rather than the live update.
            FUNC_MOVE_ZERO_POINT = new CursorFunctionState("FUNC_MOVE_ZERO_POINT", delegate(EnterStateArgs esa)
            {
                ((CursorFunctionState)esa.EnteringState).CurRes = CursorFunctionState.Resolution.Large;
                ((CursorFunctionState)esa.EnteringState).OldCursorPos = tp.ZeroPointPos;
                CaptionLabel.Text = this.txtCaptionZeroPoint(CursorFunctionState.Resolution.Large);
                this.tracePlotterSetup = tp.PlotterSettings;


                tp.ViewPos.Start = 0;
                tp.ViewPos.Width = 200;
                tp.ZeroPointMoving = true;
                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = tp.ZeroPointMoveLeftPossible;
                this.getNavigationLabel().EnableUpLabel = tp.ZeroPointMoveRightPossible;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                sendCaptureCMD(lCaptureConfigBuilder.TDRFullTrace());
                return Transition.TransitionState.NEXT;

            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                tp.ZeroPointMoving = false;
                // The new zero point is written to the screen memory on leave, whether or not it
                // was changed.
                this.getMemory().ZeroPoint = tp.ZeroPointPos;
                // With a cable end shown and a changed zero point the view re-zooms to the cable
                // end. Otherwise the saved plotter settings come back with the new zero point and
                // a view starting there, or, without saved settings, the zoom to the cable end is
                // used.
                if (tp.CableEndEnabled == true
                    && ((CursorFunctionState)lsa.LeavingState).OldCursorPos != tp.ZeroPointPos)
                {
                    this.zoomAutomaticToCableend();
                }
                else
                {
                    if (tracePlotterSetup != null)
                    {
                        tracePlotterSetup.ZeroPointPos = tp.ZeroPointPos;
                        tracePlotterSetup.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                        tp.PlotterSettings = tracePlotterSetup;

                        updateZoomfactor();
                    }
                    else
                    {
                        zoomAutomaticToCableend();
                    }
                }
                selectAutomaticStart = true;
                tracePlotterSetup = null;
                return Transition.TransitionState.NEXT;
            });

            // Trace Y shift: up and down are always enabled, the settings are saved for the leave
            // delegate, and a full-trace capture is requested.
            FUNC_MOVE_TRACE_Y = new CursorFunctionState("FUNC_MOVE_TRACE_Y", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = Screen.getMessage("LocateFunction.MoveTraceY");

                this.tracePlotterSetup = tp.PlotterSettings;

                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = true;
                this.getNavigationLabel().EnableUpLabel = true;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                sendCaptureCMD(lCaptureConfigBuilder.TDRFullTrace());
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                this.getMemory().ZeroPoint = tp.ZeroPointPos;
                // Saved settings are restored with the new zero point when no cable end is shown
                // or OldCursorPos differs from the current zero point; in the remaining case the
                // current settings stay.
                if (tp.CableEndEnabled == false
                    || ((CursorFunctionState)lsa.LeavingState).OldCursorPos != tp.ZeroPointPos)
                {
                    if (tracePlotterSetup != null)
                    {
                        tracePlotterSetup.ZeroPointPos = tp.ZeroPointPos;
                        tracePlotterSetup.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                        tp.PlotterSettings = tracePlotterSetup;
                    }
                }
                selectAutomaticStart = true;
                tracePlotterSetup = null;
                return Transition.TransitionState.NEXT;
            });

            // Removing KEY_ZEROPOINT from memory and reading ZeroPoint back applies whatever value
            // memory returns without a stored entry; the caption shows that value as a length.
            FUNC_RESET_ZERO_POINT = new CursorFunctionState("FUNC_RESET_ZERO_POINT", delegate(EnterStateArgs esa)
            {
                this.getMemory().remove(Memory.KEY_ZEROPOINT);
                tp.ZeroPointPosForce = this.getMemory().ZeroPoint;

                CaptionLabel.Text = string.Format(Screen.getMessage("Locate.Function.ZeroPointReset.Caption"), lengthConverter.valueToString(tp.ZeroPointPos));
                this.tracePlotterSetup = tp.PlotterSettings;

                tp.ViewPos.Start = 0;
                tp.ViewPos.Width = 200;
                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);
                // Pending capture jobs are cancelled, so no live update overwrites the view while
                // the reset is shown.
                sendCaptureCMD(lCaptureConfigBuilder.CancelJobs());

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = false;
                this.getNavigationLabel().EnableUpLabel = false;
                return Transition.TransitionState.NEXT;

            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                // On leave the saved settings are restored, and only a view not starting at index
                // 0 triggers the zoom to the cable end.
                tp.PlotterSettings = this.tracePlotterSetup;
                if (tp.ViewPos.Start != 0)
                {
                    this.zoomAutomaticToCableend();
                }
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });


            // Zoom function: down and up are enabled according to whether zooming in or out is
            // still possible, with live update capture while zooming.
            FUNC_ZOOM_IN_OUT = new State("FUNC_ZOOM_IN_OUT", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = Screen.getMessage("Locate.Function.Zoom.Caption");
                this.descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);

                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = tp.ZoomInPossible;
                this.getNavigationLabel().EnableUpLabel = tp.ZoomOutPossible;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);
                tp.HandleVisibleRange();
                sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Fault-trace selection takes the reopened container in reopen mode and the live one
            // otherwise, builds a multishot iterator strategy over it in DualCompoundTrace mode,
            // and shows the trace that strategy selects first.
            FUNC_FAULT_TRACE_SELECTION = new State("FUNC_FAULT_TRACE_SELECTION", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOn();
                TraceContainer lTraceContainer = reopenMode == true ? tp.TraceContainer : traceContainer;

                Settings.TDRMode lMode = Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode);

                FaultTraceIteratorStrategyArgs args
                    = new FaultTraceIteratorStrategyArgs(lMode,
                                                         lTraceContainer,
                                                         _range,
                                                         FaultTraceIteratorStrategyFactory.AutoIteratorMode.DualCompoundTrace,
                                                         reopenMode);
                this.faultTraceIteratorStrategy = FaultTraceIteratorStrategyFactory.createMultishotFaultTraceIteratorStrategy(args);
                lTraceContainer.FaultTrace = faultTraceIteratorStrategy.getSelectedFaultTrace();

                updateRawFaultTraceNavAndCaption();

                tp.Visible = true;
                tp.FaultTraceBufferUpdated(true);

                descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Gain function: changeGain does the work on entry; the leave delegate only restores
            // labels and the focus flag.
            FUNC_GAIN = new State("FUNC_GAIN", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOn();

                this.changeGain();
                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Pulse-width and delay-time functions follow the same pattern, each calling its
            // change method on entry.
            FUNC_PULSEWIDTH = new State("FUNC_PULSEWIDTH", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOn();

                this.changePulsewidth();

                tp.Visible = true;
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            FUNC_DELAYTIME = new State("FUNC_DELAYTIME", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOn();

                this.changeDelaytime();

                tp.Visible = true;

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Rate-factor choice: this state builds its own icon panel.
            // setupChangeRateFactorNavigation marks it while active, and SELECT_OPTION_PANEL reads
            // it to focus OK.
            FUNC_CHANGE_RATE_FACTOR = new SelectOptionState("FUNC_CHANGE_RATE_FACTOR", delegate(EnterStateArgs esa)
            {
                setupChangeRateFactorNavigation = true;

                ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).initOptionList();
                this.setupCurrentNavigation(((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList);

                CaptionLabel.Text = this.txtCaptionChangeRateFactor();

                if (this.CaptionLabel.Visible == false)
                {
                    this.CaptionLabel.Visible = true;
                }

                // A remembered option index beyond the current list is reset to 0, so a shorter
                // list never receives an index outside it.
                if (navigation == null || indexSelectOptionPanelSelectedOption > (navigation.asList().Count - 1))
                {
                    indexSelectOptionPanelSelectedOption = 0;
                }

                if (false == this.tp.Visible)
                {
                    this.tp.Visible = true;
                    tp.TraceBufferUpdated(true);
                }
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                setupChangeRateFactorNavigation = false;
                // The chosen index is saved before the buttons are disabled and the icons are
                // removed from the screen.
                indexSelectOptionPanelSelectedOption = navigation.CurrentIndex;
                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).disposeOptionList();
                return Transition.TransitionState.NEXT;
            });

            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).initOptionList = delegate()
            {
                this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, this.getLocateContext(Const.OptionType.SIMPLE));

                OptionIcon lIcon;
                List<OptionIcon> lIconList = new List<OptionIcon>();

                lIcon = new OptionIcon();
                lIcon.Icon = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CABLE_SPEED);
                lIcon.Description = Screen.getMessage("CableVelocity.ByField.Description");
                lIcon.Button = Button.BUTTON_VAR_01;
                lIconList.Add(lIcon);
                lIcon = new OptionIcon();
                lIcon.Icon = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CABLE_LIST);
                lIcon.Description = Screen.getMessage("CableVelocity.ByCableList.Description");
                lIcon.Button = Button.BUTTON_VAR_02;
                lIconList.Add(lIcon);

                // Centres the icons around OK. If NUM_ICONS_LEFT_OF_OK were 3 and there were two
                // icons, firstUsedPosition = 3 - 1 = 2 and okPosition = 3 - 2 - 1 = 0. Lists
                // longer than both sides together start at position 0.
                this.firstLeftIcon = 0;
                if (lIconList.Count > NUM_ICONS_LEFT_OF_OK + NUM_ICONS_RIGHT_OF_OK)
                {
                    this.firstUsedPosition = 0;
                    okPosition = firstLeftIcon + NUM_ICONS_LEFT_OF_OK - 1;
                }
                else
                {
                    firstUsedPosition = NUM_ICONS_LEFT_OF_OK - (lIconList.Count / 2);
                    okPosition = NUM_ICONS_LEFT_OF_OK - firstUsedPosition - 1;
                }

                // The icons are added to the screen here and removed again by disposeOptionList,
                // so each call must be paired with one dispose.
                for (int i = 0; i < lIconList.Count; i++)
                {
                    this.etrayScreen.Controls.Add(lIconList[i].Icon);
                }

                ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList = lIconList;
            };

            ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).disposeOptionList = delegate()
            {
                // Removes every icon added by initOptionList and empties the list, so the next
                // entry rebuilds it from scratch.
                foreach (OptionIcon lIcon in ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList)
                {
                    etrayScreen.Controls.Remove(lIcon.Icon);
                }
                ((SelectOptionState)FUNC_CHANGE_RATE_FACTOR).OptionList.Clear();
            };

            // Opens the cable list through a ShowListState whose NEXT forwards back to
            // FUNC_CHANGE_RATE_FACTOR, moved to with an empty transition so no transition
            // delegates run.
            FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST = new State("FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST", delegate(InStateArgs isa)
            {
                ShowListState lShowState = initShowListState();
                lShowState.addNextState(new ForwardState(ForwardState.NEXT, FUNC_CHANGE_RATE_FACTOR));

                isa.StateEngine.performToByEmptyTransition(lShowState);

                return Transition.TransitionState.NEXT;
            });

            // Rate factor by up and down: live capture is paused and the plotter is put in
            // rate-factor mode; a change of 0 only shows the current value. The leave delegate
            // turns both back.
            FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN = new State("FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN", delegate(EnterStateArgs esa)
            {
                this.liveCaptureEnabled = false;
                this.tp.ChangeRateFactor = true;
                this.etrayScreen.turnNavigationLabelOn();

                this.changeRateFactorValue(0);

                tp.Visible = true;
                descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                this.liveCaptureEnabled = true;
                this.tp.ChangeRateFactor = false;
                this.etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Disabling and enabling live capture both send a live-update capture command; they
            // differ in liveCaptureEnabled and the caption. States such as SELECT_OPTION_PANEL
            // check that flag before sending further captures.
            FUNC_DISABLE_LIVECAPTURING = new State("FUNC_DISABLE_LIVECAPTURING", delegate(EnterStateArgs esa)
            {
                liveCaptureEnabled = false;
                CaptionLabel.Text = Screen.getMessage("Locate.Function.LivecapteringDisabled.Caption");
                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableDownLabel = false;
                this.getNavigationLabel().EnableUpLabel = false;

                tp.Visible = true;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);
                sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            FUNC_ENABLE_LIVECAPTURING = new State("FUNC_ENABLE_LIVECAPTURING", delegate(EnterStateArgs esa)
            {
                liveCaptureEnabled = true;
                CaptionLabel.Text = Screen.getMessage("Locate.Function.LivecapteringEnabled.Caption");
                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableDownLabel = false;
                this.getNavigationLabel().EnableUpLabel = false;

                tp.Visible = true;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);
                sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            });

            // Hold trace: a clone of the primary well trace is added to the trace list as a
            // comparison trace, and the plotter is given the container again so the copy is drawn.
            FUNC_HOLD_TRACE = new State("FUNC_HOLD_TRACE", delegate(EnterStateArgs esa)
            {
                Util.TraceData lTrace = traceContainer.PrimaryWellTrace.clone();
                lTrace.Typ = Util.TraceData.TraceTyp.COMPARISON_TRACE;
                traceContainer.TraceList.Add(lTrace);
                tp.TraceContainer = traceContainer;
                tp.TraceBufferUpdated(true);

                CaptionLabel.Text = Screen.getMessage("Locate.Function.HoldTrace.Caption.Successfuly");
                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableDownLabel = false;
                this.getNavigationLabel().EnableUpLabel = false;

                tp.Visible = true;

                descriptionLabel.Text = this.getButtonDescription(esa.EnteringState, Button.OK);
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                return Transition.TransitionState.NEXT;
            }
           );

            // Storing runs across several enter calls counted by Run: call 1 prepares the busy
            // bar, call 2 starts the writer thread, and the result is checked only after call 5
            // and 3000 ms since entry.
            FUNC_STORE_CURRENT_TRACE = new WorkerFunctionState("FUNC_STORE_CURRENT_TRACE",
            delegate(EnterStateArgs esa)
            {
                // Returning AGAIN after the UI changes lets the busy bar appear before the save
                // thread starts.
                if (esa.Run == 1)
                {
                    this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    tp.Visible = false;
                    this.CaptionLabel.Text = "";
                    if (this.InformationLabel.Visible)
                    {
                        this.InformationLabel.Visible = false;
                    }
                    if (this.InformationSecondLabel.Visible)
                    {
                        this.InformationSecondLabel.Visible = false;
                    }
                    apb.Text = Screen.getMessage("LocateFunction.StoreTrace.Process");
                    apb.Visible = true;
                    apb.EnableTimer = true;
                    return Transition.TransitionState.AGAIN;
                }
                else if (esa.Run == 2)
                {
                    ((WorkerFunctionState)esa.EnteringState).TraceContainerWriter = new Util.TraceContainerWriter(
                        traceContainer, this._gain.Index, this.getMemory().DelayTime, this.getMemory().PulseWidth.Index, this.getMemory().ZeroPoint,
                        false, tp.PlotterSettings);
                    // The writer saves on a background thread, which does not keep the process
                    // alive on exit. It gets the trace container, the current gain, delay, pulse
                    // width, zero point and plotter settings.
                    Thread lSaveThread = new Thread(new ThreadStart(((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.save));
                    lSaveThread.IsBackground = true;
                    lSaveThread.Start();
                    return Transition.TransitionState.AGAIN;
                }
                else if (esa.Run > 5 && Util.lastEventOlderThan(esa.Since, 3000))
                {
                    // While the writer still reports RUNNING, the state keeps polling.
                    if (((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.CurrentState == Util.TraceContainerWriter.State.RUNNING)
                    {
                        return Transition.TransitionState.AGAIN;
                    }

                    CaptionLabel.Text = getCaptionLabelMessage();
                    apb.EnableTimer = false;
                    this.apb.Visible = false;

                    // FINISH_WITH_ERROR shows the error in red; any other finished state shows the
                    // stored file name.
                    if (((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.CurrentState == Util.TraceContainerWriter.State.FINISH_WITH_ERROR)
                    {
                        InformationLabel.SolidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                        InformationLabel.Text = Screen.getMessage("ErrorMSG.Error");
                        InformationSecondLabel.SolidBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
                        InformationSecondLabel.Text = Screen.getMessage("Locate.Function.StoreTrace.Faild");
                    }
                    else
                    {
                        InformationLabel.Text = Screen.getMessage("Locate.Function.StoreTrace.First");
                        InformationSecondLabel.Text = String.Format(Screen.getMessage("Locate.Function.StoreTrace.Second"), ((WorkerFunctionState)esa.EnteringState).TraceContainerWriter.getTraceInfo().FileName);
                    }

                    etrayScreen.turnNavigationLabelOn();
                    this.getNavigationLabel().EnableDownLabel = false;
                    this.getNavigationLabel().EnableUpLabel = false;
                    return Transition.TransitionState.NEXT;
                }
                return Transition.TransitionState.AGAIN;
            }, delegate(InStateArgs isa)
            {
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                ((WorkerFunctionState)lsa.LeavingState).TraceContainerWriter = null;
                System.GC.Collect();

                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                etrayScreen.turnNavigationLabelOff();
                descriptionLabel.Text = "";
                selectAutomaticStart = true;
                tp.Visible = true;
                tp.TraceBufferUpdated();
                return Transition.TransitionState.NEXT;
            }
           );

            // Transformer search started from the trace view. It differs from
            // CALIBRATED_FINDTRANSFORMERS in that it resets the previous search first and sets
            // transformerSearchRealized on entry rather than on leave.
            FUNC_FIND_TRANSFORMERS = new State("FUNC_FIND_TRANSFORMERS", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOff();
                this.tp.Visible = false;
                InformationLabel.Visible = false;
                CaptionLabel.Text = getCaptionLabelMessage();

                this.apb.Text = Screen.getMessage("Locate.Message.SearchTransformers");
                apb.Visible = true;
                apb.EnableTimer = true;

                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                };
                TransformerSearchArgs lTfsArgs = new TransformerSearchArgs();
                lTfsArgs.SearchSensibility = this.transformerSensibility;
                lTfsArgs.CableEnd = (int)tp.ConvertTimeInBufIdx(tp.CableEndPos);
                lTfsArgs.ZeroPoint = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                // Range and impulse end follow the same rules as in CALIBRATED_FINDTRANSFORMERS:
                // 100 samples past the cable end in manual MULTISHOT mode, else the values of the
                // calibration result, with the impulse end raised to the zero point.
                if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                    && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType)
                {
                    lTfsArgs.Range = lTfsArgs.CableEnd + 100;
                    lTfsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                else
                {
                    lTfsArgs.Range = Calibration.getInstance().CalResult.Range;
                    lTfsArgs.EndStartImpulse = Calibration.getInstance().CalResult.EndStartImpulse;
                }
                if (lTfsArgs.EndStartImpulse < tp.ConvertTimeInBufIdx(tp.ZeroPointPos))
                {
                    lTfsArgs.EndStartImpulse = (int)tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                }
                Calibration.getInstance().TfsArgs = lTfsArgs;

                Calibration.getInstance().tfsReset();
                Calibration.getInstance().tfsStart();
                transformerSearchRealized = true;
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                if (Calibration.getInstance().tfsFinished())
                {
                    stateEngine.performNext();
                }
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                Calibration.getInstance().MessageCallback = null;
                this.apb.Visible = false;
                apb.EnableTimer = false;
                this.descriptionLabel.Text = "";
                // All found transformers are listed; the sensitivity becomes their count, or 0
                // when the result holds no array. A null result leaves the sensitivity unchanged.
                traceContainer.TransformerList.Clear();
                TransformerSearchResult lTfsRes = Calibration.getInstance().TfsResult;
                if (lTfsRes != null)
                {
                    if (null != lTfsRes.Transformers)
                    {
                        foreach (etray_analyze.Transformer lTrans in lTfsRes.Transformers)
                        {
                            traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(lTrans.position), lTrans.likelyhood));
                        }
                        transformerSensibility = lTfsRes.Transformers.Length;
                    }
                    else
                    {
                        transformerSensibility = 0;
                    }
                }
                return Transition.TransitionState.NEXT;
            }
            );

            // The caption shows the negative count of hidden transformers: with 5 identified and a
            // sensitivity of 3 it shows -2. Up is enabled while fewer than all are shown, down
            // while at least one is.
            FUNC_CHANGE_TRANSFORMER_SENSITIVITY = new State("FUNC_CHANGE_TRANSFORMER_SENSITIVITY", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = String.Format(Screen.getMessage("Locate.Function.TransformerSensibility.Caption"), -(this.countIdentifiedTransformers() - transformerSensibility));
                tp.Visible = true;
                this.tp.TraceBufferUpdated();

                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableOkLabel = true;
                this.getNavigationLabel().EnableUpLabel = (transformerSensibility < this.countIdentifiedTransformers());
                this.getNavigationLabel().EnableDownLabel = (transformerSensibility > 0);
                descriptionLabel.Text = this.getButtonDescription(FUNC_GAIN, Button.OK);
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                // Returning NONE keeps this state until a button chooses a link, including the
                // link back to itself below.
                return Transition.TransitionState.NONE;
            }, delegate(LeaveStateArgs lsa)
            {
                return Transition.TransitionState.NEXT;
            });

            // Link from this state to itself: the first delegate hides the trace behind the busy
            // bar, the second holds that for at least 750 ms, the third relists the transformers.
            FUNC_CHANGE_TRANSFORMER_SENSITIVITY.addNextState(FUNC_CHANGE_TRANSFORMER_SENSITIVITY, delegate(TransitionArgs ta)
                    {
                        CaptionLabel.Text = getCaptionLabelMessage();
                        descriptionLabel.Text = "";
                        etrayScreen.turnNavigationLabelOff();
                        tp.Visible = false;
                        this.apb.Text = Screen.getMessage("Locate.Message.SearchTransformers");
                        apb.Visible = true;
                        apb.EnableTimer = true;
                        return Transition.TransitionState.NEXT;
                    }, delegate(TransitionArgs ta)
                    {
                        if (Util.lastEventOlderThan(ta.Since, 750))
                        {
                            return Transition.TransitionState.NEXT;
                        }
                        return Transition.TransitionState.AGAIN;
                    }, delegate(TransitionArgs ta)
                    {
                        Calibration.getInstance().MessageCallback = null;
                        this.apb.Visible = false;
                        apb.EnableTimer = false;
                        this.descriptionLabel.Text = "";
                        traceContainer.TransformerList.Clear();
                        TransformerSearchResult lTfsRes = Calibration.getInstance().TfsResult;
                        if (lTfsRes != null
                            && lTfsRes.Transformers != null)
                        {
                            etray_analyze.Transformer[] lTrans = lTfsRes.Transformers;
                            // Only the first transformerSensibility entries of the last search
                            // result are listed; no new search is started, so the value must not
                            // exceed the number of transformers in that result.
                            for (int i = 0; i < transformerSensibility; i++)
                            {
                                traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(lTrans[i].position), lTrans[i].likelyhood));
                            }
                        }
                        // If the trace data source holds no filled trace, a live update capture is
                        // requested so the view has data again.
                        if (traceDataSource.CloneTraceData().Filled == false)
                        {
                            Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                            Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                            ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                            sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                        }
                        return Transition.TransitionState.NEXT;
                    });

            // Alphanumeric trace view: the view zooms to the cable end, the marker is shown only
            // for a cable end beyond 0.05, and live capture is stopped. NONE in the in delegate
            // keeps the state until a button leaves it.
            FUNC_ENABLE_TEXT_TRACEVIEW = new State("FUNC_ENABLE_TEXT_TRACEVIEW", delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = Screen.getMessage("Locate.Function.TraceView.Caption.AlphaNumeric");

                this.zoomAutomaticToCableend();
                if (tp.CableEndPos > 0.05)
                {
                    this.tp.CableEndEnabled = true;
                }

                tp.Visible = true;
                this.tp.TraceBufferUpdated(true);
                liveCaptureEnabled = false;
                etrayScreen.turnNavigationLabelOn();
                this.getNavigationLabel().EnableDownLabel = false;
                this.getNavigationLabel().EnableUpLabel = false;
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                return Transition.TransitionState.NONE;
            }, delegate(LeaveStateArgs lsa)
            {
                return Transition.TransitionState.NEXT;
            });

            // Full-trace export to USB: the gain and pulse-width index are taken from the screen,
            // and the mode follows the choice stored in the state, with SINGLE for any other
            // choice. The job runs in Calibration and is polled below.
            FUNC_FULLTRACE2USB = new OptionFullTrace2USB("FUNC_FULLTRACE2USB", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOff();
                this.tp.Visible = false;
                apb.Text = "Fulltrace2USB";
                apb.Visible = true;
                apb.EnableTimer = true;
                this.setupCurrentNavigation(4L, Button.CANCEL);
                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                };

                int lNextTraceId = Screen.getSettings().NextTraceId;

                FullTraceArgs lFullTraceArgs = new FullTraceArgs();
                lFullTraceArgs.Gain = this._gain.Index;
                lFullTraceArgs.FullGain = true;

                Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                AbstractPulsewidth lAbstractPulsewidth = PulsewidthFactory.createPulsewidth(lCaptureBoardType);
                lFullTraceArgs.PulsewidthIndex = lAbstractPulsewidth.Index;

                switch (((OptionFullTrace2USB)esa.EnteringState).Choice)
                {
                    case gui.screen.SetupFullTrace2USB.Field.SingleTrace:
                        lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.SINGLE;
                        break;
                    case gui.screen.SetupFullTrace2USB.Field.FullGain:
                        lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN;
                        break;
                    case gui.screen.SetupFullTrace2USB.Field.FullPulse:
                        lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.FULL_PULSE;
                        break;
                    case gui.screen.SetupFullTrace2USB.Field.FullGainPulse:
                        lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN_PULSE;
                        break;
                    default:
                        lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.SINGLE;
                        break;
                }
                Calibration.getInstance().FtArgs = lFullTraceArgs;
                Calibration.getInstance().ftStart();
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                if (Calibration.getInstance().ftFinished())
                {
                    stateEngine.performNext();
                }
                // Progress is shown only once more than two traces are done and at least three are
                // planned. For example, 5 of 20 traces after 30 s gives 25 %, an estimated total
                // of 20 × 30 / 5 = 120 s and 90 s remaining.
                FullTraceInfo lFtInfo = Calibration.getInstance().FtInfo;
                if (lFtInfo != null
                   && lFtInfo.totalNumberOfTraces >= 3
                   && lFtInfo.currentTraceNumber > 2)
                {
                    double lProgressFT = ((double)lFtInfo.currentTraceNumber / (double)lFtInfo.totalNumberOfTraces) * 100;
                    // Since is in ticks; dividing by ticks per millisecond and then 1000 gives
                    // whole seconds, and the estimates use integer division.
                    long lElapsed = (DateTime.Now.Ticks - isa.Since) / Const.TICKS_PER_MILLISECOUND / 1000;
                    long lOverallTime = (lFtInfo.totalNumberOfTraces * lElapsed) / lFtInfo.currentTraceNumber;
                    long lRemaining = lOverallTime - lElapsed;
                    string lRemainingTime = this.convertSecondsToTimeString(lRemaining);

                    descriptionLabel.Text = String.Format("Stop capturing ({0:0}%, {1} remaining)", lProgressFT, lRemainingTime);

                    // The status label is created once on the first progress update, in the lower
                    // right part of the display, and removed and disposed again in the leave
                    // delegate.
                    if (ftBestValuesCapturedMessage == null)
                    {
                        ftBestValuesCapturedMessage = new Label();
                        ftBestValuesCapturedMessage.BackColor = Color.White;
                        ftBestValuesCapturedMessage.Font = Screen.getSettings().getMiniFont;
                        ftBestValuesCapturedMessage.ForeColor = Color.Red;
                        ftBestValuesCapturedMessage.Location = new Point((Screen.getSettings().DisplaySize.Width * 4) / 7,
                                Screen.getSettings().DisplaySize.Height * 5 / 7);
                        ftBestValuesCapturedMessage.TextAlign = ContentAlignment.TopCenter;
                        ftBestValuesCapturedMessage.Size = new Size(Screen.getSettings().DisplaySize.Width - ftBestValuesCapturedMessage.Location.X,
                            Screen.getSettings().DisplaySize.Height - ftBestValuesCapturedMessage.Location.Y);
                        this.etrayScreen.Controls.Add(ftBestValuesCapturedMessage);
                    }

                    // Before the important traces are done, progress and remaining time are
                    // counted against numberOfImportantTraces instead of the total.
                    if (lFtInfo.bestValuesCaptured == true)
                    {
                        ftBestValuesCapturedMessage.ForeColor = Color.Green;
                        ftBestValuesCapturedMessage.Text = "important values done\nsampling additional traces\ncan be canceled";
                    }
                    else
                    {
                        double lProgressFT2 = ((double)lFtInfo.currentTraceNumber / (double)lFtInfo.numberOfImportantTraces) * 100;
                        long lOverallTime2 = (lFtInfo.numberOfImportantTraces * lElapsed) / lFtInfo.currentTraceNumber;
                        long lRemaining2 = lOverallTime2 - lElapsed;
                        string lRemainingTime2 = this.convertSecondsToTimeString(lRemaining2);
                        ftBestValuesCapturedMessage.Text = String.Format("\nsampling important traces\n{0:0}%, {1} remaining", lProgressFT2, lRemainingTime2);
                    }
                }

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                Calibration.getInstance().MessageCallback = null;
                apb.EnableTimer = false;
                apb.Visible = false;
                descriptionLabel.Text = "";

                if (ftBestValuesCapturedMessage != null)
                {
                    etrayScreen.Controls.Remove(ftBestValuesCapturedMessage);
                    ftBestValuesCapturedMessage.Dispose();
                    ftBestValuesCapturedMessage = null;
                }


                return Transition.TransitionState.NEXT;
            }
            );

            // Complete gain and pulse-width export: only the mode is set in the arguments, and
            // this state borrows the polling and clean-up of FUNC_FULLTRACE2USB.
            FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH = new OptionFullTrace2USB("FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOff();
                this.tp.Visible = false;
                apb.Text = "Fulltrace2USB";
                apb.Visible = true;
                apb.EnableTimer = true;
                this.setupCurrentNavigation(4L, Button.CANCEL);
                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                };

                int lNextTraceId = Screen.getSettings().NextTraceId;

                FullTraceArgs lFullTraceArgs = new FullTraceArgs();
                lFullTraceArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN_PULSE;

                Calibration.getInstance().FtArgs = lFullTraceArgs;
                Calibration.getInstance().ftStart();
                return Transition.TransitionState.NEXT;
            });

            // These assignments copy the delegates of FUNC_FULLTRACE2USB, so they must come after
            // that state is built.
            FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH.In = FUNC_FULLTRACE2USB.In;
            FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH.Leave = FUNC_FULLTRACE2USB.Leave;

            // Optimal gain at a point: the gain search runs over 6 samples starting 3 before
            // cursor one, so a cursor at index 250 searches indices 247 to 252.
            FUNC_FIND_OPTGAIN_ATPOINT = new State("FUNC_FIND_OPTGAIN_ATPOINT", delegate(EnterStateArgs esa)
            {
                etrayScreen.turnNavigationLabelOff();
                this.tp.Visible = false;
                apb.Text = "";
                apb.Visible = true;
                apb.EnableTimer = true;
                Calibration.getInstance().MessageCallback = delegate(String text)
                {
                    this.apb.Invoke(new Screen.UpdateTextCallback(apb.setText), new object[] { text });
                };

                GainSearchArgs lGSArgs = new GainSearchArgs();
                lGSArgs.Start = (int)tp.ConvertTimeInBufIdx(tp.CursorOnePos) - 3;
                lGSArgs.Width = 6;
                lGSArgs.TestLeadCalibrate = false;

                Calibration.getInstance().GsArgs = lGSArgs;
                Calibration.getInstance().calGainStart();
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                if (Calibration.getInstance().calGainFinished())
                {
                    stateEngine.performNext();
                }
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                Calibration.getInstance().MessageCallback = null;
                apb.EnableTimer = false;
                apb.Visible = false;
                descriptionLabel.Text = "";
                // On leave the gain found by the search is applied; this reads GainResult without
                // a null check.
                this._gain.Index = (byte)Calibration.getInstance().GainResult.GainIndex;

                return Transition.TransitionState.NEXT;
            });

            FUNC_REOPEN_TRACE = new State("FUNC_REOPEN_TRACE", delegate(InStateArgs isa)
            {
                // The stored trace is shown instead of the live one, which stays in locateScreenState.
                if (locateScreenState != null && locateScreenState.ReopendTrace != null)
                {
                    Util.readTraceData(locateScreenState.ReopendTrace);
                    reopenMode = true;
                    tp.TraceContainer = locateScreenState.ReopendTrace.TraceContainer;
                    // Settings stored with the reopened trace replace the current ones; when none
                    // were stored the current settings stay.
                    tp.PlotterSettings = locateScreenState.ReopendTrace.TracePlotterSetup ?? tp.PlotterSettings;
                }
                // Whether or not a trace was reopened, the view goes to TDR_TRACE, which skips
                // capture in reopen mode.
                stateEngine.performTo(TDR_TRACE);
                return Transition.TransitionState.NEXT;
            });

            // Trace memory goes through FINISH_OPEN_TRACE_MEMORY, named by string.
            FUNC_TRACE_MEMORY = new State("FUNC_TRACE_MEMORY", delegate(InStateArgs isa)
            {
                stateEngine.performTo("FINISH_OPEN_TRACE_MEMORY");
                return Transition.TransitionState.NEXT;
            });

            FINISH_OPEN_TRACE_MEMORY = new State("FINISH_OPEN_TRACE_MEMORY", delegate(InStateArgs isa)
            {
                // HV off is requested on every poll until the hardware reports ST_HVOFF; after
                // 2000 ms an exception is thrown.
                if (hw.State.HVState != Const.HVState.ST_HVOFF)
                {
                    hw.HVOff();
                }
                if (Util.lastEventOlderThan(isa.Since, 2000))
                {
                    throw new Exception("Timeout for waiting HV_OFF");
                }
                if (hw.State.HVState != Const.HVState.ST_HVOFF)
                {
                    return Transition.TransitionState.AGAIN;
                }

                // The screen state is saved under KEY_MEASURING_SETTINGS together with the screen
                // key and handed to the leave event with NEXT, so the measurement can be resumed
                // after the trace memory.
                ScreenKeyValueMap lScreenPersitence = new ScreenKeyValueMap();
                lScreenPersitence.Add(MeasuringMethodScreen.KEY_MEASURING_SETTINGS, this.getScreenState());
                lScreenPersitence.ScreenKey = this.screenKey;
                MeasurmentScreenEventArgs lScreenArgs = new MeasurmentScreenEventArgs(Button.NEXT, FINISH_OPEN_TRACE_MEMORY);
                lScreenArgs.StatePersistenz = lScreenPersitence;
                leaveScreenEvent(lScreenArgs);
                return Transition.TransitionState.NEXT;
            });

            FUNC_REOPEN_TRACE.addNextState(FINISH_OPEN_TRACE_MEMORY);
            FUNC_TRACE_MEMORY.addNextState(FINISH_OPEN_TRACE_MEMORY);

            // Cable-end confirmation after calibration. On the first run it marks the confirmation
            // step and requests TDR mode, then returns AGAIN until the unit reports ST_HVOFF_TDR.
            TDR_TRACE_CALIBRATION_RESULT = new State("TDR_TRACE_CALIBRATION_RESULT", delegate(EnterStateArgs esa)
            {
                this.InformationBox.Text = "";
                this.InformationBox.Visible = false;
                if (esa.isFirstRun)
                {
                    inConfirmCableEndStep = true;
                    this.etrayScreen.turnNavigationLabelOff();

                    if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                    {
                        hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                    }
                }
                if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                {
                    return Transition.TransitionState.AGAIN;
                }

                // Live capture is restarted only when not coming back from the option panel and
                // not in reopen mode.
                if (esa.ComeFrom != SELECT_OPTION_PANEL && !reopenMode)
                {
                    Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                    ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                    sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                }

                // Base button set 136; a detected open or short cable end or a moved cable end
                // adds 64, giving 200, with OK focused. Otherwise OPTION_SIMPLE is focused.
                long lButtons = 136L;

                this.CaptionLabel.Font = Screen.getSettings().getDefaultFont;
                CaptionLabel.Text = getCaptionLabelMessage();

                if ((calibrationResult != null
                        && (calibrationResult.CableEnd == CableEnd.Open
                            || calibrationResult.CableEnd == CableEnd.Short))
                    || cableEndMoved)
                {
                    lButtons |= 64L;
                    this.setupCurrentNavigation(lButtons, Button.OK);
                }
                else
                {
                    this.setupCurrentNavigation(lButtons, Button.OPTION_SIMPLE);
                }

                this.currentlyPressed = false;
                this.tp.ICEMode = false;
                this.tp.FirstDraw = true;
                this.tp.Visible = true;
                this.tp.BringToFront();
                this.tp.TraceBufferUpdated(true);

                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                this.CaptionLabel.Font = Screen.getSettings().getDefaultFont;

                // In reopen mode capture is left alone. Otherwise going to FINISH or to a state
                // with Id HVOFF calls disableCapturing(false), and every other target uses the
                // default call.
                if (reopenMode == false)
                {
                    if (lsa.GoTo == FINISH
                        || lsa.GoTo.Id == "HVOFF")
                    {
                        disableCapturing(false);
                    }
                    else
                    {
                        disableCapturing();
                    }
                }

                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);

                return Transition.TransitionState.NEXT;
            });

            // Main trace view. Like the calibration result page it first waits for ST_HVOFF_TDR;
            // the enter delegate then chooses buttons and the focused one.
            TDR_TRACE = new State("TDR_TRACE", delegate(EnterStateArgs esa)
            {
                this.InformationBox.Text = "";
                this.InformationBox.Visible = false;
                if (esa.isFirstRun)
                {
                    this.etrayScreen.turnNavigationLabelOff();

                    if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                    {
                        hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                    }
                }
                if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                {
                    return Transition.TransitionState.AGAIN;
                }

                if (!reopenMode)
                {
                    Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                    ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                    tp.HandleVisibleRange();
                    sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                }

                CaptionLabel.Text = getCaptionLabelMessage();

                // Reopen mode offers only the set 12 with CANCEL focused, since no live capture
                // runs.
                if (this.reopenMode)
                {
                    this.setupCurrentNavigation(12L, Button.CANCEL);
                }
                else
                {
                    // In manual MULTISHOT mode, before the cable end was moved or a shot released,
                    // only the base set 136 with OPTION_SIMPLE is offered.
                    if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                        && Const.CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType
                        && cableEndMoved == false
                        && shootReleased == false)
                    {
                        long buttonConfig = 136L;
                        setupCurrentNavigation(buttonConfig, Button.OPTION_SIMPLE);
                    }
                    else
                    {
                        // Focus order: coming from cursor or cable-end editing focuses
                        // OPTION_SIMPLE; a first run focuses START; later runs focus OK after a
                        // fault trace and NEXT otherwise. A non-zero button from getButtonConfig
                        // overrides this choice.
                        Button lChoseButton = Button.START;
                        if (esa.ComeFrom == FUNC_CURSOR_ONE
                            || esa.ComeFrom == FUNC_MOVE_CABLE_END)
                        {
                            lChoseButton = Button.OPTION_SIMPLE;
                        }
                        else if (firstMeasurementRun)
                        {
                            lChoseButton = Button.START;
                        }
                        else
                        {
                            if (doneAfterFaultTrace)
                            {
                                lChoseButton = Button.OK;
                            }
                            else
                            {
                                lChoseButton = Button.NEXT;
                            }
                        }

                        long lLocateScreenButton;

                        long buttonConfig = getButtonConfig(esa, out lLocateScreenButton);

                        if (lLocateScreenButton != 0)
                        {
                            lChoseButton = (Button)lLocateScreenButton;
                        }

                        setupCurrentNavigation(buttonConfig, lChoseButton);
                    }
                }
                this.currentlyPressed = false;
                this.tp.ICEMode = false;
                this.tp.FirstDraw = true;
                this.tp.Visible = true;
                this.tp.BringToFront();
                this.tp.TraceBufferUpdated(true);


                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                // After a shot without breakdown and with no cursor shown, the view switches to
                // the cursor function so the fault can be placed by hand.
                if (lastFaultPosition == FaultPosition.NoBreakdown
                    && tp.CursorOneEnabled == false)
                {
                    this.stateEngine.performTo(FUNC_CURSOR_ONE);
                }

                // Five seconds after entry, when selectAutomaticStart is set, the focus moves once
                // to OK, or to START or NEXT if OK is not offered; the flag is then cleared, and
                // the function states set it again when they are left.
                if (selectAutomaticStart == true
                    && Util.lastEventOlderThan(isa.Since, 5000))
                {
                    if (navigation.asList().Contains(Button.OK))
                    {
                        navigation.Current = Button.OK;
                    }
                    else
                    {
                        navigation.Current = firstMeasurementRun ? Button.START : Button.NEXT;
                    }
                    selectAutomaticStart = false;
                }

                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lsa)
            {
                // The first leave call stops capture as on the calibration page and disables the
                // buttons, then returns AGAIN, so the state is left only on the second call.
                if (lsa.isFirstRun)
                {
                    if (reopenMode == false)
                    {
                        if (lsa.GoTo == FINISH
                            || lsa.GoTo.Id == "HVOFF")
                        {
                            disableCapturing(false);
                        }
                        else
                        {
                            disableCapturing();
                        }
                    }

                    this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                    return Transition.TransitionState.AGAIN;
                }
                else
                {
                    return Transition.TransitionState.NEXT;
                }
            });

            // Leaving the test: a MULTISHOT board stops capture on entry, and after 1000 ms HV is
            // switched off and the screen's leave event is raised.
            LEAVE_TEST = new State("LEAVE_TEST", delegate(EnterStateArgs esa)
            {
                if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType)
                {
                    disableCapturing(false);
                }
                return Transition.TransitionState.NEXT;
            }, delegate(InStateArgs isa)
            {
                if (!Util.lastEventOlderThan(isa.Since, 1000))
                {
                    return Transition.TransitionState.AGAIN;
                }
                hw.HVOff();

                leaveScreenEvent(new LeaveMeasurmentEventArgs());

                return Transition.TransitionState.NEXT;
            }, null);
            TDR_TRACE.addNextState(LEAVE_TEST);
            TDR_TRACE.addNextState(TDR_TRACE_CALIBRATION_RESULT);
            TDR_TRACE_CALIBRATION_RESULT.addNextState(LEAVE_TEST);
            TDR_TRACE_CALIBRATION_RESULT.addNextState(CALIBRATED_NEXT);

            MEASUREMENT_ABORTED.addNextState(TDR_TRACE);

            // After calibration any of the cable-end pages can follow; the direct link to
            // TDR_TRACE_CALIBRATION_RESULT is the one chosen by the in delegate of CALIBRATED and
            // completes at once.
            CALIBRATED.addNextState(OPEN_CABLE);
            CALIBRATED.addNextState(SHORT_CABLE);
            CALIBRATED.addNextState(UNKNOWN_CABLE);
            CALIBRATED.addNextState(TDR_TRACE_CALIBRATION_RESULT,
                null,
                delegate(TransitionArgs ta)
                {
                    return Transition.TransitionState.NEXT;
                },
                null);

            // Leaving a cable-end page sets the view to start at the zero point with a width of
            // one sixteenth of MAX_TRACE_TIME_USEC, converted to samples.
            SHORT_CABLE.addNextState(TDR_TRACE, null, delegate(TransitionArgs ta)
            {
                tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);

                return Transition.TransitionState.NEXT;
            }, null);
            OPEN_CABLE.addNextState(TDR_TRACE, null, delegate(TransitionArgs ta)
            {
                tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);
                return Transition.TransitionState.NEXT;
            }, null);
            UNKNOWN_CABLE.addNextState(TDR_TRACE, null, delegate(TransitionArgs ta)
            {
                tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
                tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);
                return Transition.TransitionState.NEXT;
            }, null);

            CALIBRATED.addNextState(CALIBRATED_NEXT);

            CALIBRATED_NEXT.addNextState(TDR_TRACE);

            CALIBRATED_FINDTRANSFORMERS.addNextState(TDR_TRACE);

            // START's only next state; performNext in its in delegate relies on this link.
            START.addNextState(INITIALIZED);

            this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, this.getLocateContext(Const.OptionType.SIMPLE));

            // Central option panel. On the first run TDR mode is requested only while live capture
            // is enabled, and AGAIN holds the state until the unit reports ST_HVOFF_TDR.
            SELECT_OPTION_PANEL = new SelectOptionState("SELECT_OPTION_PANEL", delegate(EnterStateArgs esa)
            {
                this.InformationBox.Text = "";
                this.InformationBox.Visible = false;
                if (esa.isFirstRun)
                {
                    this.etrayScreen.turnNavigationLabelOff();

                    if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR && liveCaptureEnabled)
                    {
                        hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                    }
                }
                if (hw.State.HVState != Const.HVState.ST_HVOFF_TDR)
                {
                    return Transition.TransitionState.AGAIN;
                }

                this.currentlyPressed = false;
                this.tp.ICEMode = false;
                this.tp.FirstDraw = true;
                this.tp.Visible = true;
                this.tp.BringToFront();
                // Coming back to the live view after a reopened trace, when reopen mode is already
                // off, puts the live container and the saved plotter settings back in the plotter.
                if (reopenMode == false && locateScreenState != null && locateScreenState.ReopendTrace != null)
                {
                    this.tp.TraceContainer = traceContainer;
                    this.tp.PlotterSettings = locateScreenState.TracePlotterSetup;
                }
                this.tp.TraceBufferUpdated(true);

                // A capture is sent only when live capture is enabled and the previous state was
                // neither TDR_TRACE nor TDR_TRACE_CALIBRATION_RESULT.
                if (esa.ComeFrom != this.TDR_TRACE
                    && esa.ComeFrom != this.TDR_TRACE_CALIBRATION_RESULT
                    && liveCaptureEnabled == true)
                {
                    Const.CaptureBoardType lCaptureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    Const.UnitType lUnitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
                    ICaptureConfigBuilder lCaptureConfigBuilder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(lCaptureBoardType, lUnitType);

                    tp.HandleVisibleRange();

                    sendCaptureCMD(lCaptureConfigBuilder.TDRLiveUpdate());
                }

                ((SelectOptionState)SELECT_OPTION_PANEL).initOptionList();
                this.setupCurrentNavigation(((SelectOptionState)SELECT_OPTION_PANEL).OptionList);
                // Focus on a MULTISHOT board in manual mode: OK for TDR only, rate-factor
                // navigation or reopen mode; after a shot OK on the burn ARM screen and NEXT
                // otherwise; START before any shot. Every other setup focuses OK.
                if (Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
                {
                    if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
                    {
                        if (tdrOnly || setupChangeRateFactorNavigation || reopenMode)
                        {
                            navigation.Current = Button.OK;
                        }
                        else if (getLocateContext(Const.OptionType.SIMPLE).AfterShoot)
                        {
                            if (screenKey == etray_core.ScreenKey.BurnARMScreen)
                            {
                                navigation.Current = Button.OK;
                            }
                            else
                            {
                                navigation.Current = Button.NEXT;
                            }
                        }
                        else
                        {
                            navigation.Current = Button.START;
                        }
                    }
                    else
                    {
                        navigation.Current = Button.OK;
                    }
                }
                else
                {
                    navigation.Current = Button.OK;
                }
                if (navigation == null || indexSelectOptionPanelSelectedOption > (navigation.asList().Count - 1))
                {
                    indexSelectOptionPanelSelectedOption = 0;
                }
                CaptionLabel.Text = getCaptionLabelMessage();
                return Transition.TransitionState.NEXT;
            }, delegate(LeaveStateArgs lea)
            {
                // The selected index is saved for the next entry; capture is stopped unless the
                // panel returns to TDR_TRACE, which keeps it running.
                indexSelectOptionPanelSelectedOption = navigation.CurrentIndex;
                this.setupCurrentNavigation(BUTTON_DISABLE_ALL);
                ((SelectOptionState)SELECT_OPTION_PANEL).disposeOptionList();
                if (lea.GoTo != TDR_TRACE)
                {
                    disableCapturing(true);
                }
                return Transition.TransitionState.NEXT;
            });

            ((SelectOptionState)SELECT_OPTION_PANEL).initOptionList = delegate()
            {
                // Builds one icon per allowed option. The full trace with complete gain and pulse
                // width uses a fixed description text, all others a message key per option.
                Const.Option[] lAllowedOptions = this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, this.getLocateContext(Const.OptionType.SIMPLE));

                OptionIcon lIcon;
                List<OptionIcon> lIconList = new List<OptionIcon>();
                foreach (Const.Option lOption in lAllowedOptions)
                {
                    if (lAllowedOptions.Contains(lOption))
                    {
                        lIcon = new OptionIcon();
                        lIcon.Icon = getIconForOption(lOption);
                        if (lOption == Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH)
                        {
                            lIcon.Description = "Capture fulltrace to usb (complete gain & pulsewidth)";
                            lIcon.Button = this.getButtonForOption(lOption);
                        }
                        else
                        {
                            lIcon.Description = Screen.getMessage(Util.getKeyForMenuItemDescription(lOption));
                            lIcon.Button = this.getButtonForOption(lOption);
                        }
                        lIconList.Add(lIcon);
                    }
                }
                this.firstLeftIcon = 0;
                if (lIconList.Count > NUM_ICONS_LEFT_OF_OK + NUM_ICONS_RIGHT_OF_OK)
                {
                    this.firstUsedPosition = 0;
                    okPosition = firstLeftIcon + NUM_ICONS_LEFT_OF_OK - 1;
                }
                else
                {
                    // Same centring as for the rate-factor icons, with one icon as a special case:
                    // if NUM_ICONS_LEFT_OF_OK were 3, firstUsedPosition would be 3 - 0 = 3, and
                    // the formula would give okPosition -1, so 0 is used instead.
                    firstUsedPosition = NUM_ICONS_LEFT_OF_OK - (lIconList.Count / 2);
                    if (lIconList.Count == 1)
                    {
                        okPosition = 0;
                    }
                    else
                    {
                        okPosition = NUM_ICONS_LEFT_OF_OK - firstUsedPosition - 1;
                    }
                }

                for (int i = 0; i < lIconList.Count; i++)
                {
                    this.etrayScreen.Controls.Add(lIconList[i].Icon);
                }

                ((SelectOptionState)SELECT_OPTION_PANEL).OptionList = lIconList;
            };

            ((SelectOptionState)SELECT_OPTION_PANEL).disposeOptionList = delegate()
            {
                // Removes the panel's icons from the screen and clears the list, pairing every
                // call of initOptionList.
                foreach (OptionIcon lIcon in ((SelectOptionState)SELECT_OPTION_PANEL).OptionList)
                {
                    etrayScreen.Controls.Remove(lIcon.Icon);
                }
                ((SelectOptionState)SELECT_OPTION_PANEL).OptionList.Clear();
            };

            SELECT_OPTION_PANEL.addNextState(FUNC_CURSOR_ONE);

            // The state used on re-entry is the option panel in manual MULTISHOT mode and
            // TDR_TRACE otherwise, decided once when the graph is built.
            if (Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)
                && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
            {
                STATE_ON_REENTRY = SELECT_OPTION_PANEL;
            }
            else
            {
                STATE_ON_REENTRY = TDR_TRACE;
            }

            // Each function is reachable from both TDR_TRACE and SELECT_OPTION_PANEL. Some return
            // to the panel and others to TDR_TRACE, which sets where OK on a function leads.
            FUNC_CURSOR_ONE.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_MARKER);
            SELECT_OPTION_PANEL.addNextState(FUNC_MOVE_CABLE_END);
            FUNC_MOVE_CABLE_END.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_MOVE_ZERO_POINT);
            SELECT_OPTION_PANEL.addNextState(FUNC_RESET_ZERO_POINT);
            SELECT_OPTION_PANEL.addNextState(FUNC_FULLTRACE2USB);
            SELECT_OPTION_PANEL.addNextState(FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH);
            SELECT_OPTION_PANEL.addNextState(FUNC_MOVE_TRACE_Y);
            SELECT_OPTION_PANEL.addNextState(FUNC_ZOOM_IN_OUT);
            FUNC_ZOOM_IN_OUT.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_FAULT_TRACE_SELECTION);
            FUNC_FAULT_TRACE_SELECTION.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(LEAVE_TEST);
            SELECT_OPTION_PANEL.addNextState(FUNC_GAIN);
            FUNC_GAIN.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_PULSEWIDTH);
            SELECT_OPTION_PANEL.addNextState(FUNC_DELAYTIME);
            SELECT_OPTION_PANEL.addNextState(FUNC_CHANGE_RATE_FACTOR);
            SELECT_OPTION_PANEL.addNextState(FUNC_DISABLE_LIVECAPTURING);
            SELECT_OPTION_PANEL.addNextState(FUNC_ENABLE_LIVECAPTURING);
            FUNC_HOLD_TRACE.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_HOLD_TRACE);
            FUNC_STORE_CURRENT_TRACE.addNextState(SELECT_OPTION_PANEL);
            SELECT_OPTION_PANEL.addNextState(FUNC_STORE_CURRENT_TRACE);
            SELECT_OPTION_PANEL.addNextState(FUNC_TRACE_MEMORY);
            SELECT_OPTION_PANEL.addNextState(FUNC_CHANGE_TRANSFORMER_SENSITIVITY);
            FUNC_CHANGE_TRANSFORMER_SENSITIVITY.addNextState(SELECT_OPTION_PANEL);

            TDR_TRACE.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE_CALIBRATION_RESULT.addNextState(SELECT_OPTION_PANEL);

            SELECT_OPTION_PANEL.addNextState(TDR_TRACE);
            SELECT_OPTION_PANEL.addNextState(TDR_TRACE_CALIBRATION_RESULT);

            SELECT_OPTION_PANEL.addNextState(FUNC_FIND_TRANSFORMERS);

            // AFTER_MEASUREMENT from the fault-trace panel goes to SELECT_OPTION_PANEL. The first
            // delegate asks for HV off once, shows the discharge text while discharging and
            // completes at ST_HVOFF, with no timeout; the second adds a 200 ms pause.
            PREPARE_FAULT_TRACE_OPTIONS_PANEL.addNextState(new ForwardState("AFTER_MEASUREMENT", SELECT_OPTION_PANEL), null,
                delegate(TransitionArgs ta)
                {
                    if (hw.State.HVState != Const.HVState.ST_HVOFF && hw.State.HVState != Const.HVState.ST_DISCHARGING
                        && ta.isFirstRun == true)
                    {
                        hw.HVOff();
                    }

                    this.fromSelectOptionPanel = false;
                    this.currentlyPressed = false;

                    if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
                    {
                        shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                    }
                    if (hw.State.HVState == Const.HVState.ST_HVOFF)
                    {
                        shootingLabel.Visible = false;
                        return Transition.TransitionState.NEXT;
                    }

                    return Transition.TransitionState.AGAIN;
                }, delegate(TransitionArgs ta)
                {
                    if (Util.lastEventOlderThan(ta.Since, 200))
                    {
                        return Transition.TransitionState.NEXT;
                    }
                    else
                    {
                        return Transition.TransitionState.AGAIN;
                    }
                });

            TDR_TRACE.addNextState(FUNC_CURSOR_ONE);
            FUNC_CURSOR_ONE.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_MARKER);
            TDR_TRACE.addNextState(FUNC_MOVE_CABLE_END);
            FUNC_MOVE_CABLE_END.addNextState(TDR_TRACE);
            TDR_TRACE.addNextState(FUNC_MOVE_ZERO_POINT);
            FUNC_MOVE_ZERO_POINT.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_MOVE_TRACE_Y);
            FUNC_MOVE_TRACE_Y.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_RESET_ZERO_POINT);
            FUNC_RESET_ZERO_POINT.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_ZOOM_IN_OUT);
            FUNC_ZOOM_IN_OUT.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_GAIN);
            FUNC_GAIN.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_PULSEWIDTH);
            FUNC_PULSEWIDTH.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_DELAYTIME);
            FUNC_DELAYTIME.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_CHANGE_RATE_FACTOR);
            FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN.addNextState(TDR_TRACE);
            TDR_TRACE.addNextState(FUNC_DISABLE_LIVECAPTURING);
            FUNC_DISABLE_LIVECAPTURING.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_ENABLE_LIVECAPTURING);
            FUNC_ENABLE_LIVECAPTURING.addNextState(SELECT_OPTION_PANEL);

            TDR_TRACE.addNextState(FUNC_HOLD_TRACE);
            FUNC_HOLD_TRACE.addNextState(TDR_TRACE);
            TDR_TRACE.addNextState(FUNC_STORE_CURRENT_TRACE);
            FUNC_STORE_CURRENT_TRACE.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_FIND_TRANSFORMERS);
            FUNC_FIND_TRANSFORMERS.addNextState(SELECT_OPTION_PANEL);
            TDR_TRACE.addNextState(FUNC_CHANGE_TRANSFORMER_SENSITIVITY);
            FUNC_CHANGE_TRANSFORMER_SENSITIVITY.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_ENABLE_TEXT_TRACEVIEW);
            FUNC_ENABLE_TEXT_TRACEVIEW.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_FULLTRACE2USB);
            FUNC_FULLTRACE2USB.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH);
            FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH.addNextState(SELECT_OPTION_PANEL);

            TDR_TRACE.addNextState(FUNC_FIND_OPTGAIN_ATPOINT);
            FUNC_FIND_OPTGAIN_ATPOINT.addNextState(TDR_TRACE);

            TDR_TRACE.addNextState(FUNC_REOPEN_TRACE);
            FUNC_REOPEN_TRACE.addNextState(TDR_TRACE);

            // Reload link from TDR_TRACE to itself: it takes trace container and plotter settings
            // from locateScreenState, keeps the plotter hidden for 100 ms and then shows it again.
            TDR_TRACE.addNextState(TDR_TRACE, delegate(TransitionArgs ta)
            {
                tp.Visible = false;
                tp.PlotterSettings = locateScreenState.TracePlotterSetup;
                this.traceContainer = locateScreenState.TraceContainer;
                tp.TraceContainer = traceContainer;
                tp.FirstDraw = true;
                this.tp.TraceBufferUpdated();
                return Transition.TransitionState.NEXT;
            },

            delegate(TransitionArgs ta)
            {
                if (Util.lastEventOlderThan(ta.Since, 100))
                {
                    return Transition.TransitionState.NEXT;
                }
                return Transition.TransitionState.AGAIN;
            },

            delegate(TransitionArgs ta)
            {
                tp.Visible = true;
                return Transition.TransitionState.NEXT;
            });

            // After a missed trigger the user returns either to the trace view or to the option
            // panel.
            MEASUREMENT_NO_TRIGGER_RECIEVED.addNextState(TDR_TRACE);
            MEASUREMENT_NO_TRIGGER_RECIEVED.addNextState(SELECT_OPTION_PANEL);

            // Abort is possible from every step of the HV release sequence, not only from the wait
            // for START.
            MEASUREMENT_HV_RELEASE_START.addNextState(MEASUREMENT_ABORTED);
            MEASUREMENT_HV_RELEASE_BY_AUTOMATIC.addNextState(MEASUREMENT_ABORTED);
            MEASUREMENT_HV_RELEASED.addNextState(MEASUREMENT_ABORTED);

            // Same discharge wait as the fault-trace panel's AFTER_MEASUREMENT, but leading to
            // TDR_TRACE; MEASUREMENT_TRIGGER_RECEIVED names this forward by string.
            MEASUREMENT_TRIGGER_RECEIVED.addNextState(new ForwardState("AFTER_MEASUREMENT", TDR_TRACE), null,
                delegate(TransitionArgs ta)
                {
                    if (hw.State.HVState != Const.HVState.ST_HVOFF && hw.State.HVState != Const.HVState.ST_DISCHARGING
                        && ta.isFirstRun == true)
                    {
                        hw.HVOff();
                    }

                    this.fromSelectOptionPanel = false;
                    this.currentlyPressed = false;

                    if (hw.State.HVState == Const.HVState.ST_DISCHARGING)
                    {
                        shootingLabel.Text = Screen.getMessage("Locate.Message.Discharging");
                    }
                    if (hw.State.HVState == Const.HVState.ST_HVOFF)
                    {
                        shootingLabel.Visible = false;
                        return Transition.TransitionState.NEXT;
                    }

                    return Transition.TransitionState.AGAIN;
                }, delegate(TransitionArgs ta)
                {
                    if (Util.lastEventOlderThan(ta.Since, 200))
                    {
                        return Transition.TransitionState.NEXT;
                    }
                    else
                    {
                        return Transition.TransitionState.AGAIN;
                    }
                });

            // Leaving the result page waits for HV off as well, but throws once
            // HVOFF_DISCHARGE_TIMEOUT has passed. The second delegate returns AGAIN on its first
            // run only, adding one polling pass.
            MEASUREMENT_SHOOTING_RESULT.addNextState(TDR_TRACE, null, delegate(TransitionArgs ta)
                {
                    if (hw.State.HVState != Const.HVState.ST_HVOFF && hw.State.HVState != Const.HVState.ST_DISCHARGING
                        && ta.isFirstRun == true)
                    {
                        hw.HVOff();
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
                    if (Util.lastEventOlderThan(ta.Since, Const.HVOFF_DISCHARGE_TIMEOUT))
                    {
                        throw new Exception("Timeout for waiting HVOFF!");
                    }
                    return Transition.TransitionState.AGAIN;
                }, delegate(TransitionArgs ta)
                {
                    if (ta.isFirstRun == true)
                    {
                        return Transition.TransitionState.AGAIN;
                    }
                    return Transition.TransitionState.NEXT;
                });

            // Builds the option context for the simple-option button in the trace view; with
            // executeSectionalizing the transformer search counts as done, which can change the
            // allowed options.
            OptionAccessConfig.OptionContext lSetupContext = this.getLocateContext(Const.OptionType.SIMPLE);
            if (this.executeSectionalizing)
            {
                lSetupContext.TransformerSearchRealized = true;
            }
            lSetupContext.LocateOptionTyp = Const.OptionType.SIMPLE;

            // With several allowed options the button opens the option selection screen, handing
            // over screen state and option configuration. With exactly one, func2State gives that
            // option's state directly.
            if (this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, lSetupContext).Length > 0)
            {
                State lSimpleOptionChoise = null;
                if (this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, lSetupContext).Length > 1)
                {
                    lSimpleOptionChoise = new State("SIMPLE_OPTION_CHOICE", delegate(InStateArgs isa)
                    {
                        disableCapturing();
                        ScreenKeyValueMap lScreenPersitence = new ScreenKeyValueMap();
                        lScreenPersitence.Add(MeasuringMethodScreen.KEY_MEASURING_SETTINGS, this.getScreenState());
                        lScreenPersitence.Add(MeasuringMethodSelectOptionScreen.KEY_OPTION_CONFIG, this.getOptionConfig());
                        MeasurmentScreenEventArgs lScreenArgs = new MeasurmentScreenEventArgs(Button.OPTION_SIMPLE, null);
                        lScreenArgs.StatePersistenz = lScreenPersitence;
                        lScreenArgs.ScreenKey = this.screenKey;
                        lScreenArgs.ChosenItem = Button.OPTION_SIMPLE;
                        this.leaveScreenEvent(lScreenArgs);
                        return Transition.TransitionState.NEXT;
                    });
                }
                else
                {
                    lSimpleOptionChoise = func2State(this.getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, lSetupContext)[0]);
                }

                if (lSimpleOptionChoise != null)
                {
                    // The alias lets the chosen state be addressed as SIMPLE_OPTION_CHOICE; it is
                    // linked to TDR_TRACE only if not already there, so a function state already
                    // linked above is not added twice.
                    lSimpleOptionChoise.Alias = "SIMPLE_OPTION_CHOICE";
                    if (!TDR_TRACE.isNextStateAlreadyDefinied(lSimpleOptionChoise))
                    {
                        TDR_TRACE.addNextState(lSimpleOptionChoise);
                    }
                }
            }

            // The start state is set only after all states and links exist.
            StateEngine.setStartState(START);

            // Maps each positioning function to the wrapper through which it moves its marker on
            // the plotter: cursor one, cursor two for the marker, cable end and zero point. The
            // map is rebuilt on each call.
            functionTPAccessWrapper = new Dictionary<State, FunctionTraceplotterAccessWrapper>();
            functionTPAccessWrapper.Add(FUNC_CURSOR_ONE, new CursorOneAccessWrapper(tp));
            functionTPAccessWrapper.Add(FUNC_MARKER, new CursorTwoAccessWrapper(tp));
            functionTPAccessWrapper.Add(FUNC_MOVE_CABLE_END, new CableEndAccessWrapper(tp));
            functionTPAccessWrapper.Add(FUNC_MOVE_ZERO_POINT, new ZeroPointAccessWrapper(tp));

            return;
        }
    }
}
