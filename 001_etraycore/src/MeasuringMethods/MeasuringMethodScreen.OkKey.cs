/*
 * Handles the OK key for measuring method screens and moves the cursor-style markers on the trace
 * plotter. okPressEvent notes when the key went down. okReleaseEvent reads
 * stateEngine.CurrentState, and often the focused navigation button, to choose the next step:
 * switch a cursor function from coarse to fine, confirm calibration, or call performTo/performNext
 * on the state engine. func2State maps option identifiers to the same function states, and
 * getScreenState copies the screen's flags and trace into a LocateScreenState. posCursor moves the
 * marker that functionTPAccessWrapper assigns to the current state, scrolling the view when the
 * marker nears an edge. startSaveTraceAutomatically writes the trace on a background thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace etray_core.MeasuringMethods
{
	/// <summary>
	/// Base class for all measuring method screen classes
	/// </summary>
	public abstract partial class MeasuringMethodScreen : DynamicStateSupportScreen
	{
		/// <summary>
		/// Collects the trace with gain index, delay time, pulse width index, zero point and
		/// plotter settings, then runs TraceContainerWriter.save on its own thread so the caller
		/// does not wait for the write; the writer receives traceContainer.clone() rather than the
		/// live container.
		/// </summary>
		protected void startSaveTraceAutomatically()
		{
			Util.TraceContainerWriter tcW = new Util.TraceContainerWriter(
				traceContainer.clone(), _gain.Index, getMemory().DelayTime,
				getMemory().PulseWidth.Index, getMemory().ZeroPoint, true,tp.PlotterSettings);
			Thread saveThread = new Thread(new ThreadStart(tcW.save));
			// A background thread does not keep the process running, so a save still in progress
			// when the application exits is cut off.
			saveThread.IsBackground = true;
			saveThread.Start();
		}
		
		/// <summary>
		/// configuration context type safe!
		/// </summary>
		protected virtual OptionAccessConfig getOptionConfig()
		{
			// Default option configuration, taken from the global settings; okReleaseEvent uses it
			// to count how many simple options are allowed, and subclasses may override it to
			// supply another configuration.
			return Screen.getSettings().LocateOptionConfig;
		}

		/// <summary>
		/// let the subclasses save properties via the provided Map.
		/// </summary>
		/// <param name="valueMap"></param>
		protected virtual void persistant(ScreenKeyValueMap valueMap)
		{
			//default empty
		}

		/// <summary>
		/// Copies the flags needed to restore this screen later; the trace fields are filled
		/// differently depending on reopenMode.
		/// </summary>
		protected virtual LocateScreenState getScreenState()
		{
			LocateScreenState returnState = new LocateScreenState();
			returnState.GainIndex = _gain.Index;
			returnState.TransformerSensibility = transformerSensibility;
			returnState.TransformerSearchRealized = transformerSearchRealized;
			returnState.FirstMeasurementRun = firstMeasurementRun;
			returnState.NoTriggerLastRun = lastMeasurementRunNoTrigger;
			returnState.HipotResult = hipotResult;
			returnState.CalibrationResult = calibrationResult;
			returnState.LiveCapteringEnabled = liveCaptureEnabled;
			returnState.InSectionalizingMode = executeSectionalizing;
			returnState.ShootReleased = shootReleased;
			returnState.SearchTransformersWithChangedSetup = searchTransformersWithChangedSetup;
			returnState.WorkingOnReopendTrace = reopenMode;
			returnState.CableEndMoved = cableEndMoved;
			returnState.JustTDRCableEndConfirmed = justTDRCableEndConfirmed;
			
			// When a stored trace is reopened, the main trace and plotter setup are taken from the
			// saved locateScreenState, and the trace the plotter is showing goes into
			// ReopendTrace, so both are kept; otherwise the live plotter settings and
			// traceContainer are stored and ReopendTrace is null.
			if(reopenMode)
			{
				returnState.TracePlotterSetup = locateScreenState.TracePlotterSetup;
				returnState.TraceContainer = locateScreenState.TraceContainer;
				returnState.ReopendTrace = new Util.TraceInfo();
				returnState.ReopendTrace.TracePlotterSetup = this.tp.PlotterSettings;
				returnState.ReopendTrace.TraceContainer = this.tp.TraceContainer;
			}
			else
			{
				returnState.TracePlotterSetup = tp.PlotterSettings;
				returnState.TraceContainer = traceContainer;
				returnState.ReopendTrace = null;
			}
			return returnState;
		}

		/// <summary>
		/// converts State-Label to state, null if it cannot be converted into a state.
		/// </summary>
		/// <param name="function">function</param>
		/// <returns>state for function</returns>
		protected virtual State func2State(Const.Option function)
		{
			// Returns null for any option without a case here, so callers must check for null;
			// note that POSITION_CURSOR_TWO maps to FUNC_MARKER, not to a second cursor state.
			switch (function)
			{
				case Const.Option.MOVE_ZERO_POINT			:return (State)FUNC_MOVE_ZERO_POINT;
				case Const.Option.MOVE_TRACE_Y				:return (State)FUNC_MOVE_TRACE_Y;
				case Const.Option.RESET_ZERO_POINT			:return (State)FUNC_RESET_ZERO_POINT;
				case Const.Option.MOVE_CABLE_END			:return (State)FUNC_MOVE_CABLE_END;
				case Const.Option.POSITION_CURSOR_ONE		:return (State)FUNC_CURSOR_ONE;
				case Const.Option.POSITION_CURSOR_TWO		:return (State)FUNC_MARKER;
				case Const.Option.ZOOM						:return (State)FUNC_ZOOM_IN_OUT;
				case Const.Option.GAIN						:return (State)FUNC_GAIN;
				case Const.Option.PULSEWIDTH				:return (State)FUNC_PULSEWIDTH;
				case Const.Option.DELAYTIME					:return (State)FUNC_DELAYTIME;
				case Const.Option.CHANGE_RATE_FACTOR		:return (State)FUNC_CHANGE_RATE_FACTOR;
				
				case Const.Option.DISABLE_LIVECAPTURING	:return (State)FUNC_DISABLE_LIVECAPTURING;
				case Const.Option.ENABLE_LIVECAPTURING	:return (State)FUNC_ENABLE_LIVECAPTURING;
				case Const.Option.HOLD_TRACE				:return (State)FUNC_HOLD_TRACE;
				case Const.Option.STORE_CURRENT_TRACE		:return (State)FUNC_STORE_CURRENT_TRACE;
				
				case Const.Option.FIND_TRANSFORMERS					:return (State)FUNC_FIND_TRANSFORMERS;
				case Const.Option.CHANGE_TRANSFORMER_SENSITIVITY	:return (State)FUNC_CHANGE_TRANSFORMER_SENSITIVITY;

				case Const.Option.STORE_FULLTRACE_TO_USB	        :return (State)FUNC_FULLTRACE2USB;
				case Const.Option.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
					return (State)FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH;
				case Const.Option.FIND_OPTGAIN_ATPOINT		        :return (State)FUNC_FIND_OPTGAIN_ATPOINT;
				case Const.Option.OPEN_TRACE_MEMORY		        :return (State)FUNC_TRACE_MEMORY;
				case Const.Option.LOAD_TRACE_FROM_MEMORY	:return (State)FUNC_REOPEN_TRACE;
				case Const.Option.FAULT_TRACE_SELECTION	:return (State)FUNC_FAULT_TRACE_SELECTION;
				default										:return null;
			}	
		}			

		/// Ok button had been pressed
		public override void okPressEvent(object sender, EventArgs ea)
		{
			// While currentlyPressed is set, further press events are ignored, so lastPressEvent
			// keeps the time of the first press; clearing currentlyReleaseInvalid lets the coming
			// release be handled.
			if (currentlyPressed) return;

			currentlyReleaseInvalid = false;
			lastPressEvent = DateTime.Now.Ticks;
			currentlyPressed = true;
		}

		/// Ok button had been released
		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			// A release marked invalid is dropped without clearing currentlyPressed, so press
			// events stay ignored until the flag is cleared elsewhere.
			if (currentlyReleaseInvalid) return;
			currentlyPressed = false;

			// In CALIBRATEN_START, OK only confirms when calibration is waiting for confirmation;
			// if it is not waiting, the else-if chain is skipped and nothing happens.
			if (stateEngine.CurrentState == CALIBRATEN_START)
			{
				if (Calibration.getInstance().calWaitForConfirmation())
				{
					Calibration.getInstance().calConfirm();
					return;
				}
			}

            #region Cursor-Function
			else if (stateEngine.CurrentState == FUNC_CURSOR_ONE)
			{
				// The first OK in coarse mode switches to fine resolution and zooms in; the second
				// OK, in fine mode, leaves the function.
				if (((CursorFunctionState)stateEngine.CurrentState).CurRes ==
					CursorFunctionState.Resolution.Coarse)
				{
					((CursorFunctionState)stateEngine.CurrentState).CurRes =
						CursorFunctionState.Resolution.Fine;
					CaptionLabel.Text = txtCaptionCursorOne(((CursorFunctionState)stateEngine.CurrentState).CurRes);
					if (tp.ZoomInPossible)
					{
						double[] arr = Util.getZoomValues();
						// Uses the second-largest zoom value and centres the view on cursor one:
						// Start is the buffer index of (CursorOnePos minus half the view width in
						// time).
						tp.setZoomFactorWithoutChangeEvent(arr[arr.Length - 2]);
						tp.ViewPos.Start =
							tp.ConvertTimeInBufIdx(
								tp.CursorOnePos -
								tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2);
                        // Keeps the view inside the TDR range, e.g. range 4000, width 400,
                        // computed start 3800 gives start 3600.
                        if (tp.ViewPos.Start + tp.ViewPos.Width > SettingsSingleton.getInstance().TdrRangeSize)
                            tp.ViewPos.Start = SettingsSingleton.getInstance().TdrRangeSize - tp.ViewPos.Width;
						tp.TraceBufferUpdated(true);
					}
				}
				else
				{
					// Returns to whichever screen opened the function: the option panel if
					// fromSelectOptionPanel is set, otherwise the trace.
					if (this.fromSelectOptionPanel)
					{
						stateEngine.performTo(SELECT_OPTION_PANEL);
					}
					else
					{
						stateEngine.performTo(TDR_TRACE);
					}
				}
			}

			else if (stateEngine.CurrentState == FUNC_MOVE_CABLE_END)
			{
				// Same coarse/fine handling as cursor one, but the zoomed view is centred on the
				// cable end position.
				if (((CursorFunctionState)stateEngine.CurrentState).CurRes ==
					CursorFunctionState.Resolution.Coarse)
				{
					((CursorFunctionState)stateEngine.CurrentState).CurRes =
						CursorFunctionState.Resolution.Fine;
					CaptionLabel.Text = txtCaptionCableEnd(((CursorFunctionState)stateEngine.CurrentState).CurRes);
					if (tp.ZoomInPossible)
					{
						double[] arr = Util.getZoomValues();
						tp.setZoomFactorWithoutChangeEvent(arr[arr.Length - 2]);
						tp.ViewPos.Start =
							tp.ConvertTimeInBufIdx(
							tp.CableEndPos -
							tp.ConvertBufIdxInTime(tp.ViewPos.Width) / 2);
                        if (tp.ViewPos.Start + tp.ViewPos.Width > SettingsSingleton.getInstance().TdrRangeSize)
                            tp.ViewPos.Start = SettingsSingleton.getInstance().TdrRangeSize - tp.ViewPos.Width;
						tp.TraceBufferUpdated(true);
					}
				}
				else
				{
					if (this.fromSelectOptionPanel)
					{
						stateEngine.performTo(SELECT_OPTION_PANEL);
					}
					else
					{
						stateEngine.performTo(TDR_TRACE);
					}
				}
			}
			else if (stateEngine.CurrentState == FUNC_MOVE_ZERO_POINT)
			{
				// The zero point zooms to the last zoom value without re-centring the view, and
				// the plotter is redrawn even when zooming in is not possible; an OK in fine mode
				// hands over to performNext.
				if (((CursorFunctionState)stateEngine.CurrentState).CurRes ==
					CursorFunctionState.Resolution.Coarse)
				{
					((CursorFunctionState)stateEngine.CurrentState).CurRes =
						CursorFunctionState.Resolution.Fine;
					CaptionLabel.Text = txtCaptionZeroPoint(((CursorFunctionState)stateEngine.CurrentState).CurRes);
					if (tp.ZoomInPossible)
					{
						double[] arr = Util.getZoomValues();
						tp.setZoomFactorWithoutChangeEvent(arr[arr.Length - 1]);
					}
					tp.TraceBufferUpdated(true);
				}
                else
                    stateEngine.performNext();
			}
            #endregion
			else if (stateEngine.CurrentState == FUNC_MOVE_TRACE_Y)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_FAULT_TRACE_SELECTION)
			{
				stateEngine.performNext();
			}
            else if (stateEngine.CurrentState == FUNC_RESET_ZERO_POINT  ||
				stateEngine.CurrentState == FUNC_ZOOM_IN_OUT            ||
				stateEngine.CurrentState == FUNC_GAIN                   ||
				stateEngine.CurrentState == FUNC_HOLD_TRACE             ||
				stateEngine.CurrentState == FUNC_STORE_CURRENT_TRACE)
			{
                // These one-step functions have no fine mode and return straight to the screen
                // they were opened from.
                if (fromSelectOptionPanel) stateEngine.performTo(SELECT_OPTION_PANEL);
                else stateEngine.performTo(TDR_TRACE);
			}
			else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN)
			{
				// OK while editing the rate factor with up/down goes back to the rate factor menu
				// without running a transition.
				stateEngine.performToByEmptyTransition(FUNC_CHANGE_RATE_FACTOR);
			}
			else if (stateEngine.CurrentState == FUNC_CHANGE_RATE_FACTOR)
			{
				// In the rate factor menu the focused button decides: OK leaves, VAR_01 opens
				// up/down editing, VAR_02 opens the cable list; any other button does nothing.
				switch (navigation.Current)
				{
					case Button.OK              :
                        stateEngine.performToByEmptyTransition(fromSelectOptionPanel ? SELECT_OPTION_PANEL : TDR_TRACE);
						break;
					case Button.BUTTON_VAR_01   :
						stateEngine.performToByEmptyTransition(FUNC_CHANGE_RATE_FACTOR_BY_UPDOWN);
						break;
					case Button.BUTTON_VAR_02   :
						stateEngine.performToByEmptyTransition(FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST);
						break;
				}
			}
			else if (stateEngine.CurrentState == FUNC_PULSEWIDTH)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_DELAYTIME)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_DISABLE_LIVECAPTURING)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_ENABLE_LIVECAPTURING)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_ENABLE_TEXT_TRACEVIEW)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_CHANGE_TRANSFORMER_SENSITIVITY)
			{
				stateEngine.performTo(SELECT_OPTION_PANEL);
			}
			else if (stateEngine.CurrentState == MEASUREMENT_HV_RELEASE_BY_USER)
			{
				// Only START releases high voltage; SMALL_CANCEL and every other focused button
				// abort the measurement.
				switch (navigation.Current)
				{
					case Button.START           : stateEngine.performTo(MEASUREMENT_HV_RELEASED); 
						break;
					case Button.SMALL_CANCEL    : 
						stateEngine.performTo(MEASUREMENT_ABORTED); 
						break;
					default                     : stateEngine.performTo(MEASUREMENT_ABORTED);
						break;
				}
			}
			else if (stateEngine.CurrentState == MEASUREMENT_SHOOTING_RESULT)
			{
				stateEngine.performTo(TDR_TRACE);
			}
			else if (stateEngine.CurrentState == MEASUREMENT_NO_TRIGGER_RECIEVED)
			{
				// With a multishot capture board in manual TDR mode the user returns to the option
				// panel; in every other case to the trace.
				if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType &&
					Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
				{
					stateEngine.performTo(SELECT_OPTION_PANEL);
				}
				else
				{
					stateEngine.performTo(TDR_TRACE);
				}
			}
			else if (stateEngine.CurrentState == MEASUREMENT_ABORTED)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == SHORT_CABLE)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == FUNC_FULLTRACE2USB ||
			    stateEngine.CurrentState == FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH)
			{
				// During either full-trace USB store, OK only asks calibration to stop; the state
				// is not changed here.
				Calibration.getInstance().PleaseStop();
			}
			else if (stateEngine.CurrentState == OPEN_CABLE)
			{
				stateEngine.performNext();
			}
			else if (stateEngine.CurrentState == TDR_TRACE)
			{
				// Clearing fromSelectOptionPanel makes functions opened from here return to
				// TDR_TRACE.
				this.fromSelectOptionPanel = false;
				switch (navigation.Current)
				{
					case Button.CANCEL          :
						reopenMode = false;
                        // CANCEL leaves reopen mode and goes to the option panel for a multishot
                        // board in manual mode, otherwise re-enters TDR_TRACE.
                        if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Settings.TDRMode.Manual && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT) 
							stateEngine.performTo(SELECT_OPTION_PANEL);
						else
						{
							stateEngine.performTo(TDR_TRACE);
						}
						break;
					case Button.OPTION_SIMPLE   :
						// If sectionalizing is running, the transformer search counts as done for
						// option filtering; when exactly one simple option is allowed, that choice
						// state is entered directly, otherwise the option panel opens (both
						// addressed by state name).
						OptionAccessConfig.OptionContext locateContext = getLocateContext(Const.OptionType.SIMPLE);
						if (this.executeSectionalizing)
						{
							locateContext.TransformerSearchRealized = true;
						}
						locateContext.LocateOptionTyp = Const.OptionType.SIMPLE;
						if (getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, locateContext).Length == 1)
						{
							stateEngine.performTo("SIMPLE_OPTION_CHOICE");
						}
						else
						{
							stateEngine.performTo("SELECT_OPTION_PANEL");
						}
						break;
					case Button.OK              	:
						stateEngine.performTo(FINISH);
						break;
					case Button.SMALL_CANCEL    	:
						stateEngine.performTo(LEAVE_TEST);
						break;
				}
			}
			else if (stateEngine.CurrentState == TDR_TRACE_CALIBRATION_RESULT)
			{
				// NEXT and OK behave the same here: zoom to the cable end if it is enabled, leave
				// the cable-end confirmation step and go to CALIBRATED_NEXT.
				this.fromSelectOptionPanel = false;
				switch (navigation.Current)
				{
					case Button.NEXT             	:
						if (tp.CableEndEnabled)
						{
							zoomAutomaticToCableend();
						}
						inConfirmCableEndStep = false;
						stateEngine.performTo(CALIBRATED_NEXT);
						break;
					case Button.OPTION_SIMPLE   :
						OptionAccessConfig.OptionContext locateContext = getLocateContext(Const.OptionType.SIMPLE);
						if (this.executeSectionalizing)
						{
							locateContext.TransformerSearchRealized = true;
						}
						locateContext.LocateOptionTyp = Const.OptionType.SIMPLE;
						if (getOptionConfig().getAllowedOptions(Const.OptionType.SIMPLE, locateContext).Length == 1)
						{
							stateEngine.performTo("SIMPLE_OPTION_CHOICE");
						}
						else
						{
							stateEngine.performTo("SELECT_OPTION_PANEL");
						}
						break;
					case Button.OK              :
						if (tp.CableEndEnabled)
						{
							zoomAutomaticToCableend();
						}
						inConfirmCableEndStep = false;
						stateEngine.performTo(CALIBRATED_NEXT);
						break;
					case Button.SMALL_CANCEL    :
						stateEngine.performTo(LEAVE_TEST);
						break;
				}
			}
			else if (stateEngine.CurrentState == SELECT_OPTION_PANEL)
			{
                // Set so that the function chosen here returns to the option panel when it
                // finishes.
                this.fromSelectOptionPanel = true;
				switch (navigation.Current)
				{
					case Button.CHANGE_RATE_FACTOR      :
						stateEngine.performTo(FUNC_CHANGE_RATE_FACTOR);
						break;
					case Button.CHANGE_TRANSFORMER_SENSITIVITY      :
							stateEngine.performTo(FUNC_CHANGE_TRANSFORMER_SENSITIVITY);
						break;
					case Button.DELAYTIME               :
						stateEngine.performTo(FUNC_DELAYTIME);
						break;
					case Button.DISABLE_LIVECAPTURING   :
						stateEngine.performTo(FUNC_DISABLE_LIVECAPTURING);
						break;
					case Button.ENABLE_LIVECAPTURING    :
						stateEngine.performTo(FUNC_ENABLE_LIVECAPTURING);
						break;
					case Button.ENABLE_TEXT_TRACEVIEW   :
						stateEngine.performTo(FUNC_ENABLE_TEXT_TRACEVIEW);
						break;
					case Button.FIND_OPTGAIN_ATPOINT    :
						stateEngine.performTo(FUNC_FIND_OPTGAIN_ATPOINT);
						break;
					case Button.FIND_TRANSFORMERS       :
						stateEngine.performTo(FUNC_FIND_TRANSFORMERS);
						break;
					case Button.FAULT_TRACE_SELECTION       :
						stateEngine.performTo(FUNC_FAULT_TRACE_SELECTION);
						break;
					case Button.GAIN                    :
						stateEngine.performTo(FUNC_GAIN);
						break;
					case Button.HOLD_TRACE              :
						stateEngine.performTo(FUNC_HOLD_TRACE);
						break;
					case Button.MOVE_CABLE_END          :
						stateEngine.performTo(FUNC_MOVE_CABLE_END);
						break;
					case Button.MOVE_ZERO_POINT         :
						stateEngine.performTo(FUNC_MOVE_ZERO_POINT);
						break;
					case Button.MOVE_TRACE_Y            :
						stateEngine.performTo(FUNC_MOVE_TRACE_Y);
						break;
					case Button.OPEN_TRACE_MEMORY        :
						stateEngine.performTo(FUNC_TRACE_MEMORY);
						break;
					case Button.OK                      :
					case Button.RETURN                  :
                        // OK or RETURN goes back to the calibration result while the cable end is
                        // still being confirmed, otherwise to the trace.
                        stateEngine.performTo(inConfirmCableEndStep ? TDR_TRACE_CALIBRATION_RESULT : TDR_TRACE);
						break;
					case Button.POSITION_CURSOR_ONE     :
						stateEngine.performTo(FUNC_CURSOR_ONE);
						break;
                    case Button.POSITION_CURSOR_TWO     :
						stateEngine.performTo(FUNC_MARKER);
						break;
					case Button.PULSEWIDTH              :
						stateEngine.performTo(FUNC_PULSEWIDTH);
						break;
					case Button.STORE_CURRENT_TRACE     :
						stateEngine.performTo(FUNC_STORE_CURRENT_TRACE);
						break;
					case Button.STORE_FULLTRACE_TO_USB       :
						stateEngine.performTo(FUNC_FULLTRACE2USB);
						break;
					case Button.STORE_FULLTRACE_TO_USB_COMPLETE_GAIN_PULSEWIDTH:
						stateEngine.performTo(FUNC_FULLTRACE2USB_COMPLETE_GAIN_PULSEWIDTH);
						break;
					case Button.ZOOM                    :
						stateEngine.performTo(FUNC_ZOOM_IN_OUT);
						break;
				}
			}
			else
			{
				// For any other state: a list state passes the key of the highlighted item to its
				// valueSelected callback, if one is set, and moves on; everything else goes to the
				// base class.
				if (stateEngine.CurrentState is ShowListState)
				{
					MeasuringMethodScreen.ShowListState st = (MeasuringMethodScreen.ShowListState)stateEngine.CurrentState;
					if (st.valueSelected != null)
					{
						st.valueSelected(st.ScrollingItemList.Current.Key);
					}
					stateEngine.performTo(ForwardState.NEXT);
				}
				else base.okReleaseEvent(sender, ea);
			}
		}

		/// <summary>
		/// Picks the button set only when entering TDR_TRACE, checking in order: cable end just
		/// confirmed, first run, done after fault trace, BurnARM screen, then the default
		/// after-shot set. Only the BurnARM case sets overrideSelect to 64; every other path leaves
		/// it at 0, and every other change returns 0.
		/// </summary>
		protected virtual long getButtonConfig(ChangeArgs ca, out long overrideSelect)
		{
			overrideSelect = 0;
			if ((ca is EnterStateArgs) && ((EnterStateArgs)ca).EnteringState == TDR_TRACE)
			{
				if (justTDRCableEndConfirmed)
				{
					return BUTTONS_TDR_POST_CONFIRM_CABLE_END;
				}
				if (firstMeasurementRun)
				{
					return BUTTON_DEFAULT_FIRST_RUN;
				}
				if (doneAfterFaultTrace)
				{
					return BUTTON_AFTER_FIRST_SHOOT_DONE;
				}
				if (screenKey == etray_core.ScreenKey.BurnARMScreen)
				{
					overrideSelect = 64;
					return BUTTON_AFTER_SINGLE_BURNARM_SHOT;
				}
				return BUTTON_AFTER_FIRST_SHOOT;
			}
			return 0;
		}

		/// <summary>
		/// Position ZeroPoint-, CableEnd- or CursorOneSymbol.
		/// </summary>
		/// <param name="value">direction, +1 moves right, -1 moves left</param>
		protected void posCursor(double value)
		{
			// The current state must have an entry in functionTPAccessWrapper; the wrapper decides
			// which marker (cursor one, cable end or zero point) is moved.
			MeasuringMethodScreen.FunctionTraceplotterAccessWrapper tpWrapper =
				functionTPAccessWrapper[stateEngine.CurrentState];
			// If the marker cannot move in the requested direction, only the up/down arrow labels
			// are refreshed and nothing moves.
			if ((value < 0 && !tpWrapper.isMoveLeftPossible())
				|| (value > 0 && !tpWrapper.isMoveRightPossible()))
			{
				getNavigationLabel().EnableDownLabel = tpWrapper.isMoveLeftPossible();
				getNavigationLabel().EnableUpLabel = tpWrapper.isMoveRightPossible();
				return;
			}

			/** sets in which direction the cursor was dragged last time.
			  * used for startupoffset.
			  */
			lastDirection = (int)(value * 5);

			int moveFactor = 1;

			// Shifts the event timestamps so the times of the last three moves are kept.
			thirdLastEvent = secondLastEvent;
			secondLastEvent = lastEvent;
			lastEvent = DateTime.Now.Ticks;

			// The step is value truncated to whole pixels: value 1 gives 1 pixel, -1 gives -1, and
			// 0.5 gives 0.
			moveFactor = (int)(moveFactor * value);
			// Distance from the view edge at which scrolling starts: 100 pixels in coarse mode,
			// iconSpace pixels when the marker being moved is in fine mode.
			int calibrationPixelOffset = 100;

			#region select calibrationPixelOffset

			if (tpWrapper is MeasuringMethodScreen.CursorOneAccessWrapper &&
				((CursorFunctionState)FUNC_CURSOR_ONE).CurRes ==
				CursorFunctionState.Resolution.Fine)
			{
				calibrationPixelOffset = iconSpace;
			}
			else if (tpWrapper is MeasuringMethodScreen.CableEndAccessWrapper &&
				((CursorFunctionState)FUNC_MOVE_CABLE_END).CurRes ==
				CursorFunctionState.Resolution.Fine)
			{
				calibrationPixelOffset = iconSpace;
			}
			else if (tpWrapper is MeasuringMethodScreen.ZeroPointAccessWrapper &&
				((CursorFunctionState)FUNC_MOVE_ZERO_POINT).CurRes ==
				CursorFunctionState.Resolution.Fine)
			{
				calibrationPixelOffset = iconSpace;
			}
			#endregion

			//convert moveFactor from pixel to time
			double moveFactorInTime = tp.ConvertPixelInTime(moveFactor);
			double calibrationTimeOffset = tp.ConvertPixelInTime(calibrationPixelOffset);
			double viewStart = tp.ViewStartAtTime();
			double viewEnd = tp.ViewEndAtTime();
			
			bool specialRule = false;
			double zeroPointTimeOnView;
			
			// When zoomed, the marker can push the view along; when not zoomed, it is only clamped
			// between 0 and viewEnd.
			if (tp.ZoomFactor > 0)
			{
				if (value < 0)
				{
					specialRule = false;
					zeroPointTimeOnView = tp.ConvertTimeInBufIdx(tp.ZeroPointPos);
					
					
					// When cursor one is moved left while the view starts at the zero point, the
					// edge margin is dropped and the cursor stops at the zero point for up to 8
					// quick pushes.
					if (tpWrapper.getCursorTyp() == TracePlotterPictureBox.Cursor.CURSOR &&
						tp.ViewPos.Start == zeroPointTimeOnView)
						
						if ((touched < 8))
						{
							calibrationTimeOffset = 0;
							specialRule = true;
						}
					
					// Within the margin of the left edge the view scrolls one step left unless it
					// already shows the start, and the marker is then clamped to viewStart.
					if (tpWrapper.GetPos() < viewStart + calibrationTimeOffset)
					{	
						if (tp.ViewPos.LeftSideReached)
						{
							tpWrapper.
								SetPos(tpWrapper.GetPos() + moveFactorInTime <= viewStart ? viewStart : tpWrapper.GetPos() + moveFactorInTime);
						}
						else
						{
							tp.movePos(-1, tpWrapper.getCursorTyp());
							// After scrolling, a live TDR update command is built for the
							// configured board and unit type and sent, so the newly visible range
							// is captured again.
							if (canRemeasure)
							{
								Const.CaptureBoardType boardtype = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
								Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
								Capture.ICaptureConfigBuilder configbuilder = Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardtype, unitType);
								tp.HandleVisibleRange();
								sendCaptureCMD(configbuilder.TDRLiveUpdate());	
							}	
							tpWrapper.
								SetPos(tpWrapper.GetPos() + moveFactorInTime <= viewStart ? viewStart : tpWrapper.GetPos() + moveFactorInTime);
						}
					}
					else if (specialRule)
					{
						// Each push past the zero point counts toward the limit of 8 while
						// Util.lastEventOlderThan(lastEvent, 300) is false; once touched reaches 8
						// the rule no longer applies and the cursor may pass the zero point.
						if (tpWrapper.GetPos() + moveFactorInTime < tp.ZeroPointPos)
							if (!Util.lastEventOlderThan(lastEvent, 300))
							{
								touched++;
							}

						tpWrapper.
							SetPos(tpWrapper.GetPos() + moveFactorInTime < tp.ZeroPointPos ? tp.ZeroPointPos : tpWrapper.GetPos() + moveFactorInTime);
					}
					else
					{
						// Outside the edge margin the marker only moves, clamped at 0.
						tpWrapper.
							SetPos(tpWrapper.GetPos() + moveFactorInTime < 0 ? 0 : tpWrapper.GetPos() + moveFactorInTime);
					}
				}
				else
				{
					// Moving right resets the count of pushes against the zero point.
					touched = 0;
					// Mirrors the left side: near the right edge the view scrolls unless it
					// already shows the end, and the marker is clamped to viewEnd.
					if (tpWrapper.GetPos() > viewEnd - calibrationTimeOffset)
					{	
						if (tp.ViewPos.RightSideReached)
						{
							tpWrapper.
								SetPos(tpWrapper.GetPos() + moveFactorInTime >= viewEnd ? viewEnd : tpWrapper.GetPos() + moveFactorInTime);
						}
						else
						{
							tp.movePos(1, tpWrapper.getCursorTyp());
							if (canRemeasure)
							{
								Const.CaptureBoardType boardtype = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
								Const.UnitType unitType = SettingsSingleton.getInstance().UnitSettings.UnitType;
								Capture.ICaptureConfigBuilder configbuilder = Capture.CaptureConfigBuilderFactory.createCaptureConfigBuilder(boardtype, unitType);
								sendCaptureCMD(configbuilder.TDRLiveUpdate());	
							}
							tpWrapper.
								SetPos(tpWrapper.GetPos() + moveFactorInTime >= viewEnd ? viewEnd : tpWrapper.GetPos() + moveFactorInTime);
						}
					}
					else
					{
						tpWrapper.
							SetPos(tpWrapper.GetPos() + moveFactorInTime >= viewEnd ? viewEnd : tpWrapper.GetPos() + moveFactorInTime);
					}
				}
			}
			else
			{
				// Unzoomed: clamp to the range 0 to viewEnd.
				if (tpWrapper.GetPos() + moveFactorInTime < 0)
					tpWrapper.SetPos(0);
				else if (tpWrapper.GetPos() + moveFactorInTime >= viewEnd)
					tpWrapper.SetPos(viewEnd);
				else
					tpWrapper.SetPos(tpWrapper.GetPos() + moveFactorInTime);
			}
			// Refreshes the caption for the marker moved; any wrapper that is neither cursor one
			// nor zero point gets the cable end caption.
			if (tpWrapper is MeasuringMethodScreen.CursorOneAccessWrapper)
				CaptionLabel.Text = txtCaptionCursorOne(((CursorFunctionState)stateEngine.CurrentState).CurRes);
			else if (tpWrapper is MeasuringMethodScreen.ZeroPointAccessWrapper)
				CaptionLabel.Text = txtCaptionZeroPoint(((CursorFunctionState)stateEngine.CurrentState).CurRes);
			else
				CaptionLabel.Text = txtCaptionCableEnd(((CursorFunctionState)stateEngine.CurrentState).CurRes);
			// Arrow labels always match the new position, so a direction that is now blocked is
			// shown as disabled.
			getNavigationLabel().EnableDownLabel = tpWrapper.isMoveLeftPossible();
			getNavigationLabel().EnableUpLabel = tpWrapper.isMoveRightPossible();
		}

	}
}
