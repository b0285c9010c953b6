/*
 * Enter, In and Leave handlers for a measuring screen's state engine. Each returns a
 * TransitionState: NEXT moves on, AGAIN retries the same handler, and NONE stays put. Between them
 * they drive the trace plotter tp, the progress bar apb, the caption and description labels and
 * the navigation buttons. They also start long jobs on the Calibration singleton (full-trace
 * capture, gain search) and poll its finish flags on every In tick before calling performNext.
 * Several Enter handlers first send CM_TDR and return AGAIN until the hardware reports
 * ST_HVOFF_TDR, then start a live TDR capture built for the configured board and unit type. Shared
 * flags such as liveCaptureEnabled, reopenMode and cableEndMoved carry decisions from one state to
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using etray_analyze;
using etray_core.Capture;
using etray_core.gui.screen;
using etray_core.Properties;
using static etray_core.Const;
using Debugger = System.Diagnostics.Debugger;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using static etray_core.Calibration;
using Label = System.Windows.Forms.Label;

namespace etray_core.MeasuringMethods
{
    public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
    {
        /// <summary>
        /// Shows the adjustable transformer count. Up is offered only while transformerSensibility
        /// is below the identified count, and Down only while it is above zero, so the offered
        /// steps stay within 0..count.
        /// </summary>
        private Transition.TransitionState EnterTransformerSensibility(EnterStateArgs esa)
        {
            // The caption gets the negated gap between the identified count and the chosen
            // sensibility. For example, 5 identified and a sensibility of 3 format as -2, and
            // choosing all 5 formats as 0.
            CaptionLabel.Text = string.Format(Screen.getMessage("Locate.Function.TransformerSensibility.Caption"), -(countIdentifiedTransformers() - transformerSensibility));
            tp.Visible = true;
            // The plotter is made visible before its buffer refresh, so the refresh draws into a
            // shown control.
            tp.TraceBufferUpdated();

            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableOkLabel = true;
            getNavigationLabel().EnableUpLabel = transformerSensibility < countIdentifiedTransformers();
            getNavigationLabel().EnableDownLabel = transformerSensibility > 0;

            // The description shows the OK-button text of the FUNC_GAIN function, not a
            // transformer-specific text.
            descriptionLabel.Text = getButtonDescription(FUNC_GAIN, Button.OK);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Always returns NONE, so the state does no per-tick work while it is active.
        /// </summary>
        private static Transition.TransitionState InTransformerSensibility(InStateArgs isa)
        {
            return Transition.TransitionState.NONE;
        }

        private static Transition.TransitionState LeaveTransformerSensibility(LeaveStateArgs lsa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Hides the plotter and turns navigation off while the transformer search runs, so the
        /// only feedback is the animated progress bar with the search message.
        /// </summary>
        private Transition.TransitionState InitSearchTransformers(TransitionArgs ta)
        {
            CaptionLabel.Text = getCaptionLabelMessage();
            descriptionLabel.Text = "";

            etrayScreen.turnNavigationLabelOff();

            tp.Visible = false;
            apb.Text = Screen.getMessage("Locate.Message.SearchTransformers");
            apb.Visible = true;
            apb.EnableTimer = true;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Returns AGAIN until Util.lastEventOlderThan reports ta.Since older than 750, then NEXT.
        /// This gives the search screen a fixed minimum display time.
        /// </summary>
        private static Transition.TransitionState WaitForSearchTransformers(TransitionArgs ta)
        {
            return Util.lastEventOlderThan(ta.Since, 750) ? Transition.TransitionState.NEXT : Transition.TransitionState.AGAIN;
        }

        /// <summary>
        /// Rebuilds traceContainer.TransformerList from the search result. The list is cleared
        /// first, so a null result or a null transformer list leaves it empty rather than stale.
        /// </summary>
        private Transition.TransitionState FinishSearchTransformers(TransitionArgs ta)
        {
            // The message callback is dropped first, so later Calibration messages no longer write
            // into the progress bar that is hidden here.
            Calibration.getInstance().MessageCallback = null;

            apb.EnableTimer = false;
            apb.Visible = false;
            descriptionLabel.Text = "";

            traceContainer.TransformerList.Clear();

            var tfsResult = Calibration.getInstance().TfsResult;
            if (tfsResult != null && tfsResult.Transformers != null)
            {
                var tfs = tfsResult.Transformers;
                // Copies only the first transformerSensibility entries, so the loop requires
                // Transformers to hold at least that many items. Each entry's buffer-index
                // position is converted into plotter time.
                for (int i = 0; i < transformerSensibility; i++)
                {
                    traceContainer.TransformerList.Add(new Util.TransformerData(tp.ConvertBufIdxInTime(tfs[i].position), tfs[i].likelyhood));
                }
            }
            
            // If the cloned trace holds no data yet, a live TDR capture is requested so the
            // plotter has something to show.
            Util.TraceData trace = traceDataSource.CloneTraceData();
            if (!trace.Filled)
            {
                CaptureBoardType boardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                UnitType unit = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardType, unit);
                sendCaptureCMD(builder.TDRLiveUpdate());
            }
            
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Zooms to the cable end and turns live capture off. EnterSelectOptionPanel reads
        /// liveCaptureEnabled and, while it is false, sends neither CM_TDR nor a new capture
        /// command.
        /// </summary>
        private Transition.TransitionState EnterTraceView(EnterStateArgs esa)
        {
            CaptionLabel.Text = Screen.getMessage("Locate.Function.TraceView.Caption.AlphaNumeric");
            zoomAutomaticToCableend();

            // The cable-end marker is only switched on here, never off. For example, a position of
            // 0.03 leaves CableEndEnabled at whatever it was before.
            if (tp.CableEndPos > 0.05)
            {
                tp.CableEndEnabled = true;
            }
            tp.Visible = true;
            tp.TraceBufferUpdated(true);
            
            liveCaptureEnabled = false;
            etrayScreen.turnNavigationLabelOn();
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().EnableUpLabel = false;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Always returns NONE, so the trace view does nothing per tick.
        /// </summary>
        private static Transition.TransitionState InTraceView(InStateArgs isa)
        {
            return Transition.TransitionState.NONE;
        }

        private static Transition.TransitionState LeaveTraceView(LeaveStateArgs lsa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Starts a full-trace capture whose progress is reported through apb. Only Cancel is
        /// focused, with navigation map 4.
        /// </summary>
        private Transition.TransitionState EnterFullTrace2USB(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOff();

            tp.Visible = false;
            apb.Text = "Fulltrace2USB";
            apb.Visible = true;
            apb.EnableTimer = true;

            setupCurrentNavigation(4L, Button.CANCEL);

            // Calibration reports text through this callback. apb.Invoke runs setText on the
            // control's thread, so the callback may be called from another thread.
            Calibration.getInstance().MessageCallback = (text => apb.Invoke(new Screen.UpdateTextCallback(apb.setText), text));

            int lastTraceId = Screen.getSettings().NextTraceId;
            FullTraceArgs ftArgs = new FullTraceArgs();
            // The capture uses the current gain index and the pulse-width index from the
            // board-specific pulse-width object.
            ftArgs.Gain = _gain.Index;
            ftArgs.FullGain = true;
			CaptureBoardType boardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
			AbstractPulsewidth pulsewidth = PulsewidthFactory.createPulsewidth(boardType);
            ftArgs.PulsewidthIndex = pulsewidth.Index;

            // The entering state must be an OptionFullTrace2USB, or the cast throws. Any Choice
            // not listed falls back to SINGLE.
            switch (((OptionFullTrace2USB)esa.EnteringState).Choice)
            {
                case SetupFullTrace2USB.Field.SingleTrace: ftArgs.Mode = FullTraceArgs.CaptureMode.SINGLE; break;
                case SetupFullTrace2USB.Field.FullGain: ftArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN; break;
                case SetupFullTrace2USB.Field.FullPulse: ftArgs.Mode = FullTraceArgs.CaptureMode.FULL_PULSE; break;
                case SetupFullTrace2USB.Field.FullGainPulse: ftArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN_PULSE; break;
                default: ftArgs.Mode = FullTraceArgs.CaptureMode.SINGLE; break;
            }
            

            // FtArgs is assigned before ftStart, so the capture starts with these arguments.
            Calibration.getInstance().FtArgs = ftArgs;
            Calibration.getInstance().ftStart();

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Polls the capture. When ftFinished reports true it calls performNext, but the rest of
        /// the tick still runs and updates the labels once more.
        /// </summary>
        private Transition.TransitionState InFullTrace2USB(InStateArgs isa)
        {
            if (Calibration.getInstance().ftFinished())
            {
                stateEngine.performNext();
            }

            var info = Calibration.getInstance().FtInfo;

            // Progress is shown only once there are at least 3 traces in total and the current
            // trace number is past 2. This avoids division by zero and the unsteady estimates of
            // the first traces.
            if (info != null && info.totalNumberOfTraces >= 3 && info.currentTraceNumber > 2)
            {
                double percent = (double)info.currentTraceNumber / (double)info.totalNumberOfTraces * 100;

                // isa.Since is in ticks, so dividing the difference by the ticks per millisecond
                // times 1000 gives whole seconds.
                long elapsedSeconds = (DateTime.Now.Ticks - isa.Since) / (Const.TICKS_PER_MILLISECOUND * 1000);
                // Linear estimate in integer arithmetic. For example, 20 traces in total, trace 5
                // and 40 s elapsed give 20*40/5-40 = 120 s remaining, and the percent shown is 25.
                long remainingSeconds = (info.totalNumberOfTraces * elapsedSeconds / info.currentTraceNumber - elapsedSeconds);
                var remainingTime = convertSecondsToTimeString(remainingSeconds);

                descriptionLabel.Text = string.Format("Stop capturing ({0:0}%, {1} remaining)", percent, remainingTime);

                // The status label is created lazily on the first progress tick and then reused
                // until LeaveFullTrace2USB disposes it.
                if (ftBestValuesCapturedMessage == null)
                {
                    ftBestValuesCapturedMessage = new Label();
                    ftBestValuesCapturedMessage.BackColor = Color.White;
                    ftBestValuesCapturedMessage.Font = Screen.getSettings().getMiniFont;
                    ftBestValuesCapturedMessage.ForeColor = Color.Red;
                    // Placed at 4/7 of the width and 5/7 of the height, then sized to reach the
                    // display's right and bottom edges. On a 320x240 display that gives location
                    // (182,171) and size 138x69.
                    ftBestValuesCapturedMessage.Location = new Point(Screen.getSettings().DisplaySize.Width * 4 / 7, Screen.getSettings().DisplaySize.Height * 5 / 7);
                    ftBestValuesCapturedMessage.TextAlign = ContentAlignment.TopCenter;
                    ftBestValuesCapturedMessage.Size =
                        new Size(Screen.getSettings().DisplaySize.Width -
                                 ftBestValuesCapturedMessage.Location.X,
                                 Screen.getSettings().DisplaySize.Height -
                                 ftBestValuesCapturedMessage.Location.Y);
                    etrayScreen.Controls.Add(ftBestValuesCapturedMessage);
                }

                // Once the best values are captured the colour is set to green, and this method
                // never sets it back to red.
                if (info.bestValuesCaptured)
                {
                    ftBestValuesCapturedMessage.ForeColor = Color.Green;
                    ftBestValuesCapturedMessage.Text = "important values done\nsampling additional traces" +
                                                       "\ncan be canceled";
                }
                else
                {
                    // Same linear estimate as above, but measured against numberOfImportantTraces
                    // instead of the total.
                    double importantPercent = (double)info.currentTraceNumber / (double)info.numberOfImportantTraces * 100;
                    long remainingImportantSeconds = (info.numberOfImportantTraces * elapsedSeconds / info.currentTraceNumber - elapsedSeconds);
                    var remainingImportantTime = convertSecondsToTimeString(remainingImportantSeconds);

                    ftBestValuesCapturedMessage.Text = string.Format("\nsampling important traces" +
                                                                     "\n{0:0}%, {1} remaining", importantPercent, remainingImportantTime);
                }
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Undoes what the full-trace Enter set up. The status label is removed from the screen,
        /// disposed and set to null, so the next entry builds a new one.
        /// </summary>
        private Transition.TransitionState LeaveFullTrace2USB(LeaveStateArgs lsa)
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

        /// <summary>
        /// Same screen setup as EnterFullTrace2USB, but the arguments set only Mode to
        /// FULL_GAIN_PULSE. Gain and pulse-width index keep the defaults of a new FullTraceArgs.
        /// </summary>
        private Transition.TransitionState EnterFullTrace2USBComplete(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOff();

            tp.Visible = false;
            apb.Text = "Fulltrace2USB";
            apb.Visible = true;
            apb.EnableTimer = true;

            setupCurrentNavigation(4L, Button.CANCEL);

            Calibration.getInstance().MessageCallback = (text => apb.Invoke(new Screen.UpdateTextCallback(apb.setText), text));

            int lastTraceId = Screen.getSettings().NextTraceId;
            FullTraceArgs ftArgs = new FullTraceArgs();
            ftArgs.Mode = FullTraceArgs.CaptureMode.FULL_GAIN_PULSE;

            Calibration.getInstance().FtArgs = ftArgs;
            Calibration.getInstance().ftStart();

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Starts a gain search over a 6-sample window centred on cursor one. The cursor time is
        /// converted to a buffer index and truncated to int.
        /// </summary>
        private Transition.TransitionState EnterGainSearch(EnterStateArgs esa)
        {
            etrayScreen.turnNavigationLabelOff();

            tp.Visible = false;
            apb.Text = "";
            apb.Visible = true;
            apb.EnableTimer = true;

            Calibration.getInstance().MessageCallback = (text => apb.Invoke(new Screen.UpdateTextCallback(apb.setText), text));

            GainSearchArgs gsArgs = new GainSearchArgs();
            // For example, cursor one at buffer index 1000 gives Start 997, and with Width 6 the
            // window covers indices 997 to 1002.
            gsArgs.Start = (int)tp.ConvertTimeInBufIdx(tp.CursorOnePos) - 3;
            gsArgs.Width = 6;
            gsArgs.TestLeadCalibrate = false;

            // GsArgs is assigned before calGainStart, so the search uses this window.
            Calibration.getInstance().GsArgs = gsArgs;
            Calibration.getInstance().calGainStart();


            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Polls the gain search and moves on with performNext once calGainFinished reports true.
        /// </summary>
        private Transition.TransitionState InGainSearch(InStateArgs isa)
        {
            if (Calibration.getInstance().calGainFinished())
            {
                stateEngine.performNext();
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Takes the found gain into _gain. GainResult must be present once the search has
        /// finished, and its index is cast to byte.
        /// </summary>
        private Transition.TransitionState LeaveGainSearch(LeaveStateArgs lsa)
        {
            Calibration.getInstance().MessageCallback = null;

            apb.EnableTimer = false;
            apb.Visible = false;
            descriptionLabel.Text = "";

            _gain.Index = (byte)Calibration.getInstance().GainResult.GainIndex;

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Redirects at once to the TDR trace state whenever this state is reached.
        /// </summary>
        private Transition.TransitionState InGoToTdrTrace(InStateArgs isa)
        {
            stateEngine.performTo(TDR_TRACE);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Redirects to the finishing state by its string id.
        /// </summary>
        private Transition.TransitionState InGoToFinishOpenTraceMemory(InStateArgs isa)
        {
            stateEngine.performTo("FINISH_OPEN_TRACE_MEMORY");
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Turns HV off, waits for the hardware to confirm, then stores the screen state and leaves
        /// the screen.
        /// </summary>
        private Transition.TransitionState InFinishOpenTraceMemory(InStateArgs isa)
        {
            if(hw.State.HVState != HVState.ST_HVOFF)
            {
                // HVOff is sent again on every tick until the state reads ST_HVOFF.
                hw.HVOff();
            }

            // When Util.lastEventOlderThan reports isa.Since older than 2000, this throws instead
            // of waiting longer.
            if (Util.lastEventOlderThan(isa.Since, 2000))
            {
                throw new Exception("Timeout for waiting HV_OFF");
            }

            if (!(hw.State.HVState == HVState.ST_HVOFF))
            {
                return Transition.TransitionState.AGAIN;
            }

			// The measuring settings are saved under KEY_MEASURING_SETTINGS and tagged with this
			// screen's key. The leave event carries them with FINISH_OPEN_TRACE_MEMORY.
			ScreenKeyValueMap persistenz = new ScreenKeyValueMap();
			persistenz.Add(KEY_MEASURING_SETTINGS, getScreenState());
            persistenz.ScreenKey = screenKey;

            leaveScreenEvent(new MeasurmentScreenEventArgs(Button.NEXT, FINISH_OPEN_TRACE_MEMORY)
            {
                StatePersistenz = persistenz
            });

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Shows the trace so the user can confirm the cable end. It first makes sure the hardware
        /// is in TDR mode.
        /// </summary>
        private Transition.TransitionState EnterConfirmCableEnd(EnterStateArgs esa)
        {
            InformationBox.Text = "";
            InformationBox.Visible = false;

			// Only the first run sets inConfirmCableEndStep, turns navigation off and sends
			// CM_TDR. Later retries only wait for the mode change.
			if (esa.isFirstRun)
			{
				inConfirmCableEndStep = true;
				etrayScreen.turnNavigationLabelOff();

				if (hw.State.HVState != HVState.ST_HVOFF_TDR) hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));

			}

			// Returns AGAIN until the hardware reports ST_HVOFF_TDR, so nothing below runs before
			// TDR mode is active.
			if (hw.State.HVState != HVState.ST_HVOFF_TDR)
			{
				return Transition.TransitionState.AGAIN;
			}

			// A new live capture is not started when coming back from the option panel or in
			// reopen mode.
			if (esa.ComeFrom != SELECT_OPTION_PANEL && !reopenMode)
			{
				CaptureBoardType boardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
				UnitType unit = SettingsSingleton.getInstance().UnitSettings.UnitType;
				ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardType, unit);
				sendCaptureCMD(builder.TDRLiveUpdate());
			}

            long navMap = 136L;
            
            CaptionLabel.Font = Screen.getSettings().getDefaultFont;
			CaptionLabel.Text = getCaptionLabelMessage();

			// For a cable end found open or short, or after the cable end was moved, bit 64 is
			// added to the map and focus goes to OK. Otherwise the simple option button takes
			// focus.
			if (calibrationResult.CableEnd == CableEnd.Open ||
				calibrationResult.CableEnd == CableEnd.Short ||
				cableEndMoved)
			{
				// cable end found (open or short), or cable end moved => OK
				navMap |= 64L;
				setupCurrentNavigation(navMap, Button.OK);
			}
			else
			{
				setupCurrentNavigation(navMap, Button.OPTION_SIMPLE);
			}

            // Clears the pressed flag and resets the plotter to normal mode with a fresh first
            // draw before it is shown and refreshed.
            currentlyPressed = false;

			tp.ICEMode = false;
            tp.FirstDraw = true;

			tp.Visible = true;
			tp.BringToFront();
            tp.TraceBufferUpdated(true);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Always returns NEXT, so the state is passed through on its first In tick.
        /// </summary>
        private static Transition.TransitionState InPassThrough(InStateArgs isa)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Outside reopen mode, capturing is disabled with false when leaving toward FINISH or a
        /// state with Id HVOFF, and with true for any other target. All buttons are disabled
        /// afterwards in every case.
        /// </summary>
        private Transition.TransitionState LeaveConfirmCableEnd(LeaveStateArgs lsa)
        {
            CaptionLabel.Font = Screen.getSettings().getDefaultFont;

            if (!reopenMode)
            {
                if (lsa.GoTo == FINISH || lsa.GoTo.Id == "HVOFF")
                {
                    
                    disableCapturing(false);
                }
                else
                {
                    disableCapturing(true);
                }
            }
            setupCurrentNavigation(BUTTON_DISABLE_ALL);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Shows the live TDR trace and picks the navigation set and focus. It uses the same wait
        /// for TDR mode as EnterConfirmCableEnd.
        /// </summary>
        private Transition.TransitionState EnterTdrTrace(EnterStateArgs esa)
        {
            InformationBox.Text = "";
            InformationBox.Visible = false;

			if (esa.isFirstRun)
			{
				etrayScreen.turnNavigationLabelOff();

				if (hw.State.HVState != HVState.ST_HVOFF_TDR) hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
			}

			if (hw.State.HVState != HVState.ST_HVOFF_TDR)
			{
				return Transition.TransitionState.AGAIN;
			}

			if (!reopenMode)
			{
				CaptureBoardType boardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
				UnitType unit = SettingsSingleton.getInstance().UnitSettings.UnitType;
				ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardType, unit);
                // The visible range is handled before the live capture command is sent. Neither
                // step runs in reopen mode.
                tp.HandleVisibleRange();
                sendCaptureCMD(builder.TDRLiveUpdate());
            }

			CaptionLabel.Text = getCaptionLabelMessage();

			// Reopen mode offers map 12 with Cancel focused. A manual-mode multishot board with
			// the cable end not moved and no shot released gets map 136 with the simple option
			// focused.
			if (reopenMode)
			{
				setupCurrentNavigation(12L, Button.CANCEL);
			}
			else if (Settings.TDRMode.Manual.Equals(Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)) &&
				CaptureBoardType.MULTISHOT == SettingsSingleton.getInstance().UnitSettings.CaptureBoardType &&
				!cableEndMoved && !shootReleased
				)
			{
				long navMap = 136L;

				setupCurrentNavigation(navMap, Button.OPTION_SIMPLE);
			}
			else // all other cases
			{
				Button lastFocus;

				// Focus is chosen by origin and flags, in this order: from the cursor-one or
				// move-cable-end function it is the simple option, then START on the first run,
				// then OK after a fault trace, otherwise NEXT.
				if (esa.ComeFrom == FUNC_CURSOR_ONE || esa.ComeFrom == FUNC_MOVE_CABLE_END)
				{
					lastFocus = Button.OPTION_SIMPLE;
				}
				else if (firstMeasurementRun)
				{
					lastFocus = Button.START;
				}
				else if (doneAfterFaultTrace)
				{
					lastFocus = Button.OK;
				}
				else
				{
					lastFocus = Button.NEXT;
				}

				long defaultNav;
				// getButtonConfig returns the map of buttons to set up. A nonzero defaultNav
				// overrides the focus chosen above by casting it to a Button.
				long removeNav = getButtonConfig(esa, out defaultNav);
				if (defaultNav != 0L)
				{
					lastFocus = (Button)defaultNav;
				}

				setupCurrentNavigation(removeNav, lastFocus);
			}
            currentlyPressed = false;

			tp.ICEMode = false;
            tp.FirstDraw = true;

            tp.Visible = true;
			tp.BringToFront();
            tp.TraceBufferUpdated(true);

            return Transition.TransitionState.NEXT;
        }

        private Transition.TransitionState InTdrTrace(InStateArgs isa)
        {
            // No breakdown with cursor one hidden sends the user straight to placing cursor one.
            if (lastFaultPosition == FaultPosition.NoBreakdown && !tp.CursorOneEnabled)
            {
                stateEngine.performTo(FUNC_CURSOR_ONE);
            }

            // After 5000 the focus moves to OK if the navigation has it, otherwise to START on the
            // first run or NEXT. selectAutomaticStart is then cleared, so this happens once per
            // setting of the flag.
            if (selectAutomaticStart && Util.lastEventOlderThan(isa.Since, 5000))
            {
                if(navigation.asList().Contains(Button.OK))
                {
                    this.navigation.Current = Button.OK;
                }
                else
                    this.navigation.Current = firstMeasurementRun ? Button.START : Button.NEXT;
                selectAutomaticStart = false;
            }

			return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// The capture and button cleanup runs only on the first run, which returns AGAIN. Later
        /// runs, where isFirstRun is false, return NEXT.
        /// </summary>
        private Transition.TransitionState LeaveTdrTrace(LeaveStateArgs lsa)
        {
            if (lsa.isFirstRun)
            {
                if (!reopenMode)
                {
                    if (lsa.GoTo == FINISH || lsa.GoTo.Id == "HVOFF")
                    {

                        disableCapturing(false);
                    }
                    else
                    {
                        disableCapturing(true);
                    }
                }
                setupCurrentNavigation(BUTTON_DISABLE_ALL);
                return Transition.TransitionState.AGAIN;
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Only multishot boards disable capturing here, and they pass false.
        /// </summary>
        private Transition.TransitionState EnterFinish(EnterStateArgs esa)
        {
            if (CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType) 
            {
                disableCapturing(false);
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Returns AGAIN until Util.lastEventOlderThan reports isa.Since older than 1000. After
        /// that it turns HV off and raises the leave-measurement event.
        /// </summary>
        private Transition.TransitionState InFinish(InStateArgs isa)
        {
            if (!Util.lastEventOlderThan(isa.Since, 1000))
            {
                return Transition.TransitionState.AGAIN;
            }
            hw.HVOff();
            leaveScreenEvent(new LeaveMeasurmentEventArgs());

            return Transition.TransitionState.NEXT;
        }

        private static Transition.TransitionState TransitionPassThrough(TransitionArgs ta)
        {
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Puts the view start at the zero point and sets the width to 1/16 of the maximum trace
        /// time, converted to buffer indices. For example, a maximum of 1600 gives a width of 100
        /// time units.
        /// </summary>
        private Transition.TransitionState ResetViewPositionFirst(TransitionArgs ta)
        {
            tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Same reset as ResetViewPositionFirst.
        /// </summary>
        private Transition.TransitionState ResetViewPositionSecond(TransitionArgs ta)
        {
            tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Same reset as ResetViewPositionFirst.
        /// </summary>
        private Transition.TransitionState ResetViewPositionThird(TransitionArgs ta)
        {
            tp.ViewPos.Start = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
            tp.ViewPos.Width = tp.ConvertTimeInBufIdx(SettingsSingleton.getInstance().MAX_TRACE_TIME_USEC / 16);

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Shows the option panel over the trace. CM_TDR is sent only while live capture is
        /// enabled, but the handler always waits for ST_HVOFF_TDR before it goes on.
        /// </summary>
        private Transition.TransitionState EnterSelectOptionPanel(EnterStateArgs isa)
        {
            InformationBox.Text = "";
            InformationBox.Visible = false;

            if (isa.isFirstRun)
            {
                etrayScreen.turnNavigationLabelOff();
                if (hw.State.HVState != HVState.ST_HVOFF_TDR && liveCaptureEnabled)
                {
                    hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_TDR));
                }
            }

            if (hw.State.HVState != HVState.ST_HVOFF_TDR)
            {
                return Transition.TransitionState.AGAIN;
            }

            currentlyPressed = false;

            tp.ICEMode = false;
            tp.FirstDraw = true;

            tp.Visible = true;
            tp.BringToFront();

            // Outside reopen mode, a trace that was reopened earlier gets its container and
            // plotter setup restored before the refresh.
            if (!reopenMode && locateScreenState != null && locateScreenState.ReopendTrace != null)
            {
                tp.TraceContainer = traceContainer;
                tp.PlotterSettings = locateScreenState.TracePlotterSetup;
            }

            tp.TraceBufferUpdated(true);
            // Live capture is restarted only when it is enabled and the panel was not entered from
            // TDR_TRACE or TDR_TRACE_CALIBRATION_RESULT.
            if (isa.ComeFrom != TDR_TRACE && isa.ComeFrom != TDR_TRACE_CALIBRATION_RESULT && liveCaptureEnabled)
            {
                CaptureBoardType boardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                UnitType unit = SettingsSingleton.getInstance().UnitSettings.UnitType;
                ICaptureConfigBuilder builder = CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardType, unit);
                tp.HandleVisibleRange();
                sendCaptureCMD(builder.TDRLiveUpdate());
            }

            ((SelectOptionState)SELECT_OPTION_PANEL).initOptionList();

            // initOptionList runs first, so the navigation is built from the freshly initialised
            // option list.
            setupCurrentNavigation(((SelectOptionState)SELECT_OPTION_PANEL).OptionList);

            // Focus rule: a multishot board in manual mode focuses OK for tdrOnly,
            // setupChangeRateFactorNavigation or reopen mode. After a shot it focuses OK on the
            // BurnARMScreen and NEXT elsewhere, and otherwise START. Every other board or mode
            // focuses OK.
            if (Screen.getSettings().UnitSettings.CaptureBoardType == CaptureBoardType.MULTISHOT)
            {
                if (Settings.TDRMode.Manual.Equals(Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode)))
                {
                    if (tdrOnly || setupChangeRateFactorNavigation || reopenMode)
                    {
                        this.navigation.Current = DynamicStateSupportScreen.Button.OK;
                    }
                    else if (getLocateContext(Const.OptionType.SIMPLE).AfterShoot)
                    {
                        if (screenKey == etray_core.ScreenKey.BurnARMScreen)
                        {
                            this.navigation.Current = Button.OK;
                        }
                        else
                        {
                            this.navigation.Current = Button.NEXT;
                        }
                    }
                    else
                    {
                        this.navigation.Current = Button.START;
                    }
                }
                else
                {
                    this.navigation.Current = Button.OK;
                }
            }
            else
            {
                this.navigation.Current = Button.OK;
            }

            // A stored option index past the end of the list is reset to 0. For example, an index
            // of 7 with 5 options becomes 0.
            if (navigation == null || indexSelectOptionPanelSelectedOption > navigation.asList().Count - 1)
            {
                indexSelectOptionPanelSelectedOption = 0;
            }
           
            CaptionLabel.Text = getCaptionLabelMessage();
            
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// The selected index is read before the buttons are disabled, so a later
        /// EnterSelectOptionPanel can restore it. Capturing is disabled with true unless the next
        /// state is TDR_TRACE.
        /// </summary>
        private Transition.TransitionState LeaveSelectOptionPanel(LeaveStateArgs lea)
        {
            indexSelectOptionPanelSelectedOption = navigation.CurrentIndex;
            setupCurrentNavigation(BUTTON_DISABLE_ALL);

            ((SelectOptionState)SELECT_OPTION_PANEL).disposeOptionList();

            if (!lea.GoTo.Equals(TDR_TRACE))
            {
                disableCapturing(true);
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Builds one OptionIcon per allowed simple option and adds the icons to the screen. The
        /// list is stored on the SELECT_OPTION_PANEL state.
        /// </summary>
        private void initOptionIcons()
        {
            Option[] options = getOptionConfig().getAllowedOptions(OptionType.SIMPLE, getLocateContext(OptionType.SIMPLE));
            OptionIcon optionIcon;
            List<OptionIcon> optionList = new List<OptionIcon>();

            foreach (var option in options)
            {
                if (options.Contains(option))
                {
                    optionIcon = new OptionIcon();
                    optionIcon.Icon = getIconForOption(option);

                    // The complete gain and pulse-width option gets a fixed English description.
                    // Every other option's description comes from the message lookup.
                    if (option == Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH)
                    {
                        optionIcon.Description = "Capture fulltrace to usb (complete gain & pulsewidth)";
                        optionIcon.Button = getButtonForOption(option);
                    }
                    else {
                        optionIcon.Description = Screen.getMessage(Util.getKeyForMenuItemDescription(option));
                        optionIcon.Button = getButtonForOption(option);
                    }
                    optionList.Add(optionIcon);
                }
            }

            firstLeftIcon = 0;
            // With more options than both sides can hold, the icons start at position 0 and OK
            // sits at NUM_ICONS_LEFT_OF_OK-1. Otherwise the icons are centred around the left
            // side.
            if (optionList.Count > (NUM_ICONS_LEFT_OF_OK + NUM_ICONS_RIGHT_OF_OK))
            {
                firstUsedPosition = 0;
                okPosition = firstLeftIcon + NUM_ICONS_LEFT_OF_OK - 1;
            }
            else
            {
                // In the centred case, okPosition works out to count/2-1 with integer division,
                // whatever NUM_ICONS_LEFT_OF_OK is. For example, 4 or 5 options give 1, and a
                // single option is set to 0 directly.
                firstUsedPosition = NUM_ICONS_LEFT_OF_OK - optionList.Count / 2;
                if (optionList.Count == 1)
                {
                    okPosition = 0;
                }
                else
                {
                    okPosition = NUM_ICONS_LEFT_OF_OK - firstUsedPosition - 1;
                }
            }

            for (int i = 0; i < optionList.Count; i++)
            {
				etrayScreen.Controls.Add(optionList[i].Icon);
            }
            ((SelectOptionState)SELECT_OPTION_PANEL).OptionList = optionList;
        }

        /// <summary>
        /// Removes the icons from the screen and empties the shared list. The icons are only
        /// removed here, not disposed.
        /// </summary>
        private void disposeOptionIcons()
        {
            foreach (OptionIcon oi in ((SelectOptionState)SELECT_OPTION_PANEL).OptionList)
            {
                etrayScreen.Controls.Remove(oi.Icon);
            }

            ((SelectOptionState)SELECT_OPTION_PANEL).OptionList.Clear();
        }
    }
}
