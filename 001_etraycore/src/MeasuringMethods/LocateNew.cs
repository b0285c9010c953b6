/*
 * Adds a Locate measuring screen on top of an inherited state machine. setupMeasuringMethod
 * creates four extra states and links them into the inherited ones. Two of these states switch
 * high voltage off and then raise leaveScreenEvent carrying the screen settings, handing over with
 * either the START or the NEXT button. The other two show a cable verdict built from the hipot and
 * calibration results. initializeScreen picks where the engine starts from the persisted
 * arguments. okReleaseEvent maps the current state plus the selected navigation button to a
 * performTo target, and getButtonDescription labels those buttons to match.
 */
using etray_analyze;
using etray_core.gui;
using etray_core.gui.screen;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace etray_core.MeasuringMethods
{
	public class LocateNew : DynamicInstructionSupportMethodScreen
	{
		/// <summary>
		/// Waits for HV off, then leaves the screen with the START button. It also asks for voltage
		/// selection when the measurement voltage is not automatic.
		/// </summary>
		protected State FINISH_SELECT_VOLTAGE;

		/// <summary>
		/// Waits for HV off, then leaves the screen with the NEXT button. Unlike
		/// FINISH_SELECT_VOLTAGE it copies no trace and adds no voltage flag.
		/// </summary>
		protected State FINISH_START_PINPOINTING;

		/// <summary>
		/// Shows the good-cable message. okReleaseEvent enters it when the hipot result is
		/// NoFlashOver and the calibrated cable end is Open.
		/// </summary>
		protected State MEASUREMENT_RESULT_RULE_1;

		/// <summary>
		/// Shows the short-circuit message with CableEndPos. okReleaseEvent enters it when the
		/// hipot result is CableNotChargeable and the cable end is Short.
		/// </summary>
		protected State MEASUREMENT_RESULT_RULE_2;

		/// <summary>
		/// Uses ScreenKey.LocateScreenNew as the screen key.
		/// </summary>
		public LocateNew(Size size, EtrayScreen etrayScreen) : base(ScreenKey.LocateScreenNew, size, etrayScreen)
		{
		}

		/// <summary>
		/// Lets a derived screen such as SectionalizingNew pass its own key. getButtonDescription
		/// compares this key with BurnARMScreen.
		/// </summary>
		public LocateNew(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
		{
		}

		public override void initializeScreen(ScreenStatePersistenz sea)
		{
			// The direct cast throws InvalidCastException if the persisted state is not a
			// ScreenKeyValueMap.
			ScreenKeyValueMap varArguments;
			varArguments = (ScreenKeyValueMap)sea;
			base.initializeScreen(sea);
			// Without thumping the fault trace counts as the last step. With executeSectionalizing
			// also set, this changes the START label on TDR_TRACE.
			if (!SettingsSingleton.getInstance().UnitSettings.Thumping)
			{
				this.doneAfterFaultTrace = true;
			}
			// After a charge-up the engine starts at HV release and skips the abort handling
			// below.
			if (varArguments.ContainsKey(MeasuringMethodScreen.KEY_CHARGED_UP) && (bool)varArguments.Value(MeasuringMethodScreen.KEY_CHARGED_UP))
			{
				this.stateEngine.setStartState(this.MEASUREMENT_HV_RELEASE_START);
				return;
			}
			// After an aborted charge-up, a START to STATE_ON_REENTRY transition is added. Its
			// start step switches HV off, and its execute step returns AGAIN until hw.State exists
			// and reports ST_HVOFF. If neither key is present, the start state stays as the base
			// set it.
			if (varArguments.ContainsKey(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED) && (bool)varArguments.Value(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED))
			{
				State startState = base.START;
				State reentryState = base.STATE_ON_REENTRY;
				startState.addNextState(reentryState, new Transition.startTransition((TransitionArgs ta) => {
                        this.hw.HVOff();
                        return Transition.TransitionState.NEXT; }), new Transition.executeTransition((TransitionArgs ta) => {
                    if (this.hw.State != null && this.hw.State.HVState == Const.HVState.ST_HVOFF)
                    {
                        return Transition.TransitionState.NEXT;
                    }
                    return Transition.TransitionState.AGAIN; }), new Transition.endTransition((TransitionArgs ta) => Transition.TransitionState.NEXT));
				this.stateEngine.performTo(base.STATE_ON_REENTRY);
			}
		}

		public override void setupMeasuringMethod()
		{
			base.setupMeasuringMethod();
			// Each pass reissues HVOff while HV is not yet off. The state throws once
			// Util.lastEventOlderThan reports isa.Since older than 2000, and returns AGAIN until
			// HV is off.
			this.FINISH_SELECT_VOLTAGE = new State("FINISH_SELECT_VOLTAGE", (InStateArgs isa) => {
					if (this.hw.State.HVState != Const.HVState.ST_HVOFF)
					{
						this.hw.HVOff();
					}
					if (Util.lastEventOlderThan(isa.Since, (long)2000))
					{
						throw new Exception("Timeout for waiting HV_OFF");
					}
					if (this.hw.State.HVState != Const.HVState.ST_HVOFF)
					{
						return Transition.TransitionState.AGAIN;
					}
					// Before leaving, a copy of the current trace becomes the secondary trace and
					// takes the primary trace's vertical offset.
					this.traceContainer.SecondaryWellTrace = this.traceDataSource.CloneTraceData();
					this.traceContainer.SecondaryWellTrace.VerticalOffset = this.traceContainer.PrimaryWellTrace.VerticalOffset;
					ScreenKeyValueMap screenKeyValueMaps = new ScreenKeyValueMap();
					screenKeyValueMaps.Add(MeasuringMethodScreen.KEY_MEASURING_SETTINGS, this.getScreenState());
					if (!Screen.getSettings().MeasurementVoltageAutomatic)
					{
						// The key is added with a null value; only its presence is meaningful.
						screenKeyValueMaps.Add(SelectVoltageScreenWithHVSupport.START_WITH_SELECT_VOLTAGE, null);
					}
					screenKeyValueMaps.ScreenKey = this.screenKey;
					// The event names the START button and this state. The saved settings go in
					// StatePersistenz, keyed by this screen's key.
					MeasuringMethodScreen.MeasurmentScreenEventArgs mScreenEventArg = new MeasuringMethodScreen.MeasurmentScreenEventArgs(DynamicStateSupportScreen.Button.START, this.FINISH_SELECT_VOLTAGE);
					mScreenEventArg.StatePersistenz = screenKeyValueMaps;
					this.leaveScreenEvent(mScreenEventArg);
					return Transition.TransitionState.NEXT;
				});
			// Follows the same HV-off wait and 2000 timeout as FINISH_SELECT_VOLTAGE.
			this.FINISH_START_PINPOINTING = new State("FINISH_START_PINPOINTING", (InStateArgs isa) => {
					if (this.hw.State.HVState != Const.HVState.ST_HVOFF)
					{
						this.hw.HVOff();
					}
					if (Util.lastEventOlderThan(isa.Since, (long)2000))
					{
						throw new Exception("Timeout for waiting HV_OFF");
					}
					if (this.hw.State.HVState != Const.HVState.ST_HVOFF)
					{
						return Transition.TransitionState.AGAIN;
					}
					ScreenKeyValueMap screenKeyValueMap = new ScreenKeyValueMap();
					screenKeyValueMap.Add(MeasuringMethodScreen.KEY_MEASURING_SETTINGS, this.getScreenState());
					screenKeyValueMap.ScreenKey = this.screenKey;
					MeasuringMethodScreen.MeasurmentScreenEventArgs mScreenEventArg = new MeasuringMethodScreen.MeasurmentScreenEventArgs(DynamicStateSupportScreen.Button.NEXT, this.FINISH_START_PINPOINTING);
					mScreenEventArg.StatePersistenz = screenKeyValueMap;
					this.leaveScreenEvent(mScreenEventArg);
					return Transition.TransitionState.NEXT;
				});
			// On entry, hides both information labels and offers only OK. On leave, hides the
			// message box.
			this.MEASUREMENT_RESULT_RULE_1 = new State("MEASUREMENT_RESULT_RULE_1", (EnterStateArgs esa) => {
				this.InformationLabel.Visible = false;
				this.InformationSecondLabel.Visible = false;
				this.InformationBox.Text = Screen.getMessage("Locate.HipotLocate.GoodCable");
				this.setupCurrentNavigation((long)64, DynamicStateSupportScreen.Button.OK);
				return Transition.TransitionState.NEXT;
			}, (LeaveStateArgs lsa) => {
				this.InformationBox.Visible = false;
				return Transition.TransitionState.NEXT;
			});
			this.MEASUREMENT_RESULT_RULE_2 = new State("MEASUREMENT_RESULT_RULE_2", (EnterStateArgs esa) => {
				this.InformationLabel.Visible = false;
				this.InformationSecondLabel.Visible = false;
				// The cable end position is formatted by lengthConverter before it is put into the
				// message.
				this.InformationBox.Text = string.Format(Screen.getMessage("Locate.HipotLocate.Short"), this.lengthConverter.valueToString(this.calibrationResult.CableEndPos));
				this.setupCurrentNavigation((long)64, DynamicStateSupportScreen.Button.OK);
				return Transition.TransitionState.NEXT;
			}, (LeaveStateArgs lsa) => {
				this.InformationBox.Visible = false;
				return Transition.TransitionState.NEXT;
			});
			this.INITIALIZED.addNextState(this.ARM_START);
			// In manual TDR mode on a multishot capture board, ARM_FINSIHED drops its existing
			// transition and leads to the option panel instead of calibration. okReleaseEvent
			// tests the same condition.
			if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT && Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
			{
				this.ARM_FINSIHED.removeTransition();
				this.ARM_FINSIHED.addNextState(this.PREPARE_SELECT_OPTIONS_SCREEN);
				this.PREPARE_SELECT_OPTIONS_SCREEN.addNextState(this.SELECT_OPTION_PANEL);
			}
			else
			{
				this.ARM_FINSIHED.addNextState(this.CALIBRATEN_START);
			}
			// Both result states are linked as successors of both measurement outcomes, and
			// okReleaseEvent chooses between them with performTo. Each result state continues only
			// to TDR_TRACE.
			this.MEASUREMENT_NO_TRIGGER_RECIEVED.addNextState(this.MEASUREMENT_RESULT_RULE_1);
			this.MEASUREMENT_NO_TRIGGER_RECIEVED.addNextState(this.MEASUREMENT_RESULT_RULE_2);
			this.MEASUREMENT_SHOOTING_RESULT.addNextState(this.MEASUREMENT_RESULT_RULE_1);
			this.MEASUREMENT_SHOOTING_RESULT.addNextState(this.MEASUREMENT_RESULT_RULE_2);
			this.MEASUREMENT_RESULT_RULE_1.addNextState(this.TDR_TRACE);
			this.MEASUREMENT_RESULT_RULE_2.addNextState(this.TDR_TRACE);
			// TDR_TRACE and SELECT_OPTION_PANEL can each end in either finishing state, depending
			// on the button pressed.
			this.TDR_TRACE.addNextState(this.FINISH_SELECT_VOLTAGE);
			this.TDR_TRACE.addNextState(this.FINISH_START_PINPOINTING);
			this.SELECT_OPTION_PANEL.addNextState(this.FINISH_SELECT_VOLTAGE);
			this.SELECT_OPTION_PANEL.addNextState(this.FINISH_START_PINPOINTING);
		}

		/// <summary>
		/// Ignores a release while currentlyReleaseInvalid is set. Otherwise it clears the pressed
		/// flag and dispatches on the current state. Any button or state not handled here goes to
		/// the base handler.
		/// </summary>
		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			if (this.currentlyReleaseInvalid)
			{
				return;
			}
			this.currentlyPressed = false;
			// On TDR_TRACE, START or SMALL_RETRY goes to voltage selection, NEXT goes to
			// pinpointing, and OK leaves the test.
			if (base.stateEngine.CurrentState == this.TDR_TRACE)
			{
				DynamicStateSupportScreen.Button current = base.navigation.Current;
				if (current == DynamicStateSupportScreen.Button.START || current == DynamicStateSupportScreen.Button.SMALL_RETRY)
				{
                    this.stateEngine.performTo(this.FINISH_SELECT_VOLTAGE);
                    return;
				}
				if (current == DynamicStateSupportScreen.Button.NEXT)
				{
                    this.stateEngine.performTo(this.FINISH_START_PINPOINTING);
                    return;
				}
				if (current == DynamicStateSupportScreen.Button.OK)
				{
                    this.stateEngine.performTo(base.LEAVE_TEST);
                    return;
				}
				base.okReleaseEvent(sender, ea);
				return;
			}
			if (base.stateEngine.CurrentState == this.SELECT_OPTION_PANEL)
			{
				// The option panel buttons are handled here only in multishot manual mode. There,
				// OK returns to TDR_TRACE in reopenMode and otherwise leaves the test.
				if (Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode) == Settings.TDRMode.Manual && Screen.getSettings().UnitSettings.CaptureBoardType == Const.CaptureBoardType.MULTISHOT)
				{
					DynamicStateSupportScreen.Button button = base.navigation.Current;
					if (button == DynamicStateSupportScreen.Button.START || button == DynamicStateSupportScreen.Button.SMALL_RETRY)
					{
                        this.stateEngine.performTo(this.FINISH_SELECT_VOLTAGE);
                        return;
					}
					if (button == DynamicStateSupportScreen.Button.NEXT)
					{
                        this.stateEngine.performTo(this.FINISH_START_PINPOINTING);
                        return;
					}
					if (button == DynamicStateSupportScreen.Button.OK)
					{
                        if (this.reopenMode)
                        {
                            this.stateEngine.performTo(this.TDR_TRACE);
                            return;
                        }
                        else
                        {
                            this.stateEngine.performTo(base.LEAVE_TEST);
                            return;
                        }
					}
					if (button == DynamicStateSupportScreen.Button.SMALL_CANCEL)
					{
                        this.stateEngine.performTo(base.LEAVE_TEST);
                        return;
					}
					base.okReleaseEvent(sender, ea);
					return;
				}
				base.okReleaseEvent(sender, ea);
				return;
			}
			if (base.stateEngine.CurrentState == this.MEASUREMENT_NO_TRIGGER_RECIEVED)
			{
				DynamicStateSupportScreen.Button button1 = base.navigation.Current;
				if (button1 == DynamicStateSupportScreen.Button.OK)
				{
					// If either result is missing, OK goes to the option panel in multishot manual
					// mode and to TDR_TRACE otherwise. With both results, NoFlashOver plus Open
					// leads to RULE_1 and CableNotChargeable plus Short leads to RULE_2. Any other
					// pair, such as NoFlashOver plus Short, goes to TDR_TRACE.
					if (this.hipotResult == null || this.calibrationResult == null)
					{
						if (Const.CaptureBoardType.MULTISHOT == Screen.getSettings().UnitSettings.CaptureBoardType && Settings.TDRMode.Manual == Util.reinterpretTDRMode(Screen.getSettings().CurrentUnitMode))
						{
                            this.stateEngine.performTo(this.SELECT_OPTION_PANEL);
                            return;
						}
                        this.stateEngine.performTo(this.TDR_TRACE);
                        return;
					}
					else if (this.hipotResult.Result != Util.HipotResult.ResultType.NoFlashOver || this.calibrationResult.CableEnd != CableEnd.Open)
					{
						if (this.hipotResult.Result != Util.HipotResult.ResultType.CableNotChargeable || this.calibrationResult.CableEnd != CableEnd.Short)
						{
                            this.stateEngine.performTo(this.TDR_TRACE);
						}
						else
						{
                            this.stateEngine.performTo(this.MEASUREMENT_RESULT_RULE_2);
						}
					}
					else
					{
                        this.stateEngine.performTo(this.MEASUREMENT_RESULT_RULE_1);
					}
				}
				else
				{
					base.okReleaseEvent(sender, ea);
				}
			}
			else if (base.stateEngine.CurrentState == this.MEASUREMENT_SHOOTING_RESULT)
			{
				DynamicStateSupportScreen.Button button2 = base.navigation.Current;
				if (button2 == DynamicStateSupportScreen.Button.OK)
				{
					// On the shooting result, the rule states are used only when both results
					// exist and lastFaultPosition is Ok. Every other case, including a pair
					// matching neither rule, leaves OK to the base handler.
					if (this.hipotResult == null || this.calibrationResult == null)
					{
						base.okReleaseEvent(sender, ea);
						return;
					}
					if (this.lastFaultPosition != FaultPosition.Ok || this.hipotResult == null)
					{
						base.okReleaseEvent(sender, ea);
						return;
					}
					else if (this.hipotResult.Result != Util.HipotResult.ResultType.NoFlashOver || this.calibrationResult.CableEnd != CableEnd.Open)
					{
						if (this.hipotResult.Result != Util.HipotResult.ResultType.CableNotChargeable || this.calibrationResult.CableEnd != CableEnd.Short)
						{
							base.okReleaseEvent(sender, ea);
							return;
						}
						else
						{
                            this.stateEngine.performTo(this.MEASUREMENT_RESULT_RULE_2);
							return;
						}
					}
					else
					{
                        this.stateEngine.performTo(this.MEASUREMENT_RESULT_RULE_1);
						return;
					}
				}
				else
				{
					base.okReleaseEvent(sender, ea);
				}
			}
			else if (base.stateEngine.CurrentState != this.MEASUREMENT_RESULT_RULE_1 && base.stateEngine.CurrentState != this.MEASUREMENT_RESULT_RULE_2)
			{
				base.okReleaseEvent(sender, ea);
			}
			else
			{
				// In a result state, OK calls performNext, which leads to TDR_TRACE, the only
				// successor either result state has.
				DynamicStateSupportScreen.Button button3 = base.navigation.Current;
				if (button3 == DynamicStateSupportScreen.Button.OK)
				{
					base.stateEngine.performNext();
				}
				else
				{
					base.okReleaseEvent(sender, ea);
				}
			}
		}

		public override void update()
		{
			base.update();
			// Runs the engine check on every update after the base update. The HV-off wait states
			// that return AGAIN are evaluated again through these checks.
			this.stateEngine.check();
		}

		protected override string getButtonDescription(State state, DynamicStateSupportScreen.Button button)
		{
			// TDR_TRACE and SELECT_OPTION_PANEL get their own labels, matching the actions
			// okReleaseEvent takes for them. Other states use the base labels.
			if (state == this.TDR_TRACE)
			{
				if (button == DynamicStateSupportScreen.Button.START)
				{
					// START reads as transformer search only when sectionalizing is on and the
					// fault trace is the last step.
					if (this.executeSectionalizing && this.doneAfterFaultTrace)
					{
						return Screen.getMessage("Locate.Navigation.Measurement.FindTransformers");
					}
					return Screen.getMessage("Locate.Navigation.Measurement.StartFaultTrace");
				}
				else if (button == DynamicStateSupportScreen.Button.SMALL_RETRY)
				{
					return Screen.getMessage("Locate.Navigation.Measurement.RedoFaultTrace");
				}
				else if (button == DynamicStateSupportScreen.Button.OK)
				{
					return Screen.getMessage("General.LeaveTest");
				}
				else if (button != DynamicStateSupportScreen.Button.NEXT)
				{
					return base.getButtonDescription(state, button);
				}
				else
				{
					return Screen.getMessage("Locate.Navigation.Measurement.Next");
				}
			}
			else if (state != this.SELECT_OPTION_PANEL)
			{
				return base.getButtonDescription(state, button);
			}
			else
			{
				if (button == DynamicStateSupportScreen.Button.START)
				{
					return Screen.getMessage("Locate.Navigation.Measurement.StartFaultTrace");
				}
				else if (button == DynamicStateSupportScreen.Button.NEXT)
				{
					return Screen.getMessage("Locate.Navigation.Measurement.Next");
				}
				else if (button == DynamicStateSupportScreen.Button.SMALL_RETRY)
				{
					return Screen.getMessage("Locate.Navigation.Measurement.RedoFaultTrace");
				}
				else if (button == DynamicStateSupportScreen.Button.OK)
				{
					// OK reads as leave test only in manual mode on the BurnARMScreen key outside
					// reopenMode. Every other case uses the base label.
					if (Util.reinterpretTDRMode(SettingsSingleton.getInstance().CurrentUnitMode) == Settings.TDRMode.Manual)
					{
						ScreenKey screenKey = this.screenKey;
						if (screenKey == ScreenKey.BurnARMScreen)
						{
							if (this.reopenMode)
							{
								return base.getButtonDescription(state, button);
							}
							return Screen.getMessage("General.LeaveTest");
						}
					}
					return base.getButtonDescription(state, button);
				}
				else if (button != DynamicStateSupportScreen.Button.SMALL_CANCEL)
				{
					return base.getButtonDescription(state, button);
				}
				else
				{
					// SMALL_CANCEL leaves the test, matching okReleaseEvent's handling in
					// multishot manual mode.
					return Screen.getMessage("General.LeaveTest");
				}
			}
		}
	}
}
