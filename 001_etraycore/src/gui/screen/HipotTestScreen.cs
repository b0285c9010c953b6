/*
 * Runs a high-voltage (hipot) test as a polled state machine. The host calls update, which runs
 * process when the state changed, a CAN message arrived, a measurement is running, or two seconds
 * have passed. The INIT_* states send CAN commands that set the unit's capacitor, arm and HVPS
 * range relays, and wait for the matching hardware flags. They then enable HV and check the
 * reference voltage monitor. processCanMessage feeds HV samples into a HipotMeasurement, and
 * getMeasurementDone turns its events into breakdown, timeout, hold or abort states. Key presses
 * move the selection among visible image labels and, depending on the state, start, adjust,
 * calibrate, cancel or leave with a HipotTestScreenEventArgs holding the result and the logged
 * DataContainer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Measurement;
using System.Diagnostics;
using System.Linq;


namespace etray_core.gui.screen
{
	/// <summary>
	/// Subclasses can use another screen key through the second constructor, another message prefix
	/// through createMessageKey, and the protected hw, _hvpsController and DisableHVTests members.
	/// </summary>
	public class HipotTestScreen : Screen
	{

		#region ENUMS

		/// <summary>
		/// Steps of the test as process walks them. INIT_HIPOT_TEST is the entry state even though
		/// it sits after the other INIT_* values. okReleaseEvent relies on the numeric order: NONE
		/// and every INIT_* value compare less than or equal to INIT_HIPOT_TEST. A *_PRE state
		/// sends a relay command only if the hardware flag is missing, and the state after it waits
		/// for that flag.
		/// </summary>
		public enum State : int
		{

			NONE = 0,

			INIT_NOCAP_PRE,
			INIT_NOCAP,
			INIT_NOCAP_POST,
			INIT_CAPPOS_PRE,
			INIT_CAPPOS,
			INIT_CAPPOS_POST,
			INIT_ARMPOS_PRE,
			INIT_ARMPOS,
			INIT_ARMPOS_POST,
			INIT_HVPS_FR_PRE,
			INIT_HVPS_FR,
			INIT_HVPS_LR,
			INIT_HVPS_MODE_POST,
			INIT_HVENABLE_REQUESTED,
			INIT_HVENABLED,
			INIT_HIPOT_TEST,
			MEASUREMENT_READY_FOR_START,
			MEASUREMENT_USER_START,
			MEASUREMENT_AUTOMATIC_START,
			MEASUREMENT_RUNNING_PRE,
			MEASUREMENT_RUNNING,
			MEASUREMENT_HOLD_VALUE,
			MEASUREMENT_BREAKDOWN,
			MEASUREMENT_TIMEOUT,
			MEASUREMENT_LOW_BATTERY,
			MEASUREMENT_NOBREAKDOWN,
			MEASUREMENT_HVPS_OVERTEMP,
			MEASUREMENT_HVPS_FAILURE,
			MESAUREMENT_ABORTED,
			MESAUREMENT_FINISH,
			USER_ADJUST_VALUE,
			USER_ADJUST_CALIBRATION,
			USER_ADJUST_HVCALIBRATION,
			USER_CANCEL_MEASUREMENT,
			HIPOT_TEST_FINSIH
		}


		/// <summary>
		/// Stored in each image label's Tag and cast back in okReleaseEvent to decide what the
		/// selected label does.
		/// </summary>
		public enum Button : int
		{

			START = 0,
			ADJUST,
			CANCEL,
			RETRY,
			NEXT,
			OK,
			CALIBRATE
		}

		#endregion

		#region CLASS HipotTestScreenEventArgs

		/// <summary>
		/// Passed to leaveScreenEvent. LastState tells the listener which state the screen was in
		/// when it left.
		/// </summary>
		public class HipotTestScreenEventArgs : ScreenEventArgs
		{
			public HipotTestScreenEventArgs()
			: base()
			{ }

			/// <summary>
			/// Used when leaving for voltage adjustment or calibration. No result exists at that
			/// point, so HipotResult stays unset.
			/// </summary>
			public HipotTestScreenEventArgs(Button field, State lastState)
			{
				this.ChosenItem = field;
				this.LastState = lastState;
			}

			/// <summary>
			/// Used when the finished test is left. It packs the outcome, the breakdown voltage (0
			/// when none was recorded) and the chosen test voltage into a new Util.HipotResult.
			/// </summary>
			public HipotTestScreenEventArgs(Button field, State lastState, Util.HipotResult.ResultType result, double breakdownDetectedAtVoltage, double referenceVoltage)
			{
				this.ChosenItem = field;
				this.LastState = lastState;
				Util.HipotResult hipotResult = new Util.HipotResult();
				hipotResult.Result = result;
				hipotResult.BreakdownDetectedAtVoltage = breakdownDetectedAtVoltage;
				hipotResult.ReferenceVoltageForTest = referenceVoltage;
				this.HipotResult = hipotResult;
			}

			public Button ChosenItem
			{
				get;
				set;
			}

			public State LastState
			{
				get;
				set;
			}

			public Util.HipotResult HipotResult
			{
				get;
				set;
			}
		}

		#endregion

		#region ATTRIBUTES

		private TextLabel tlActualVoltage;
		private TextLabel tlCurrent;
		private TextLabel tlResistor;
		private TextLabel tlInformation;
		/// <summary>
		/// Second text line below tlInformation, used for the discharge note and next-step hints in
		/// the end states.
		/// </summary>
		private TextLabel tlInformationSecound;
		/// <summary>
		/// tlFullVoltageMon, tlRawHVInfo and tlOffsetMetering are debug readouts. They are shown
		/// only for the service login while measuring, and stopMeasurement hides them again.
		/// </summary>
		private TextLabel tlFullVoltageMon;
		private TextLabel tlRawHVInfo;
		private TextLabel tlOffsetMetering;

		private SelectableImageLabel startLabel;
		private SelectableImageLabel cancelLabel;
		private SelectableImageLabel okLabel;
		private SelectableImageLabel smallCancelLabel;
		private SelectableImageLabel smallAdjustedLabel;
		private SelectableImageLabel smallRetryLabel;
		private SelectableImageLabel smallCalibrationLabel;

		/// <summary>
		/// Holds the header fields and every displayed sample. It is passed on through skvm for CSV
		/// export.
		/// </summary>
		private DataContainer dc;
		/// <summary>
		/// Current state. Only changeState writes it.
		/// </summary>
		private State state;
		/// <summary>
		/// State before the most recent changeState. HIPOT_TEST_FINSIH uses it to know whether the
		/// test ended through an HVPS overtemp or failure.
		/// </summary>
		private State lastProcessedState;

		/// <summary>
		/// On entry this holds the choices from the previous screens. stopMeasurement replaces it
		/// with a new map that holds only dc.
		/// </summary>
		private ScreenKeyValueMap skvm;


		/// <summary>
		/// Target test voltage in kV, rounded to one decimal on entry.
		/// </summary>
		private double referenceVoltage;
		/// <summary>
		/// Test duration in minutes. 0 means none was chosen: the hold phase then uses a default
		/// time and shows resistance instead of a clock.
		/// </summary>
		private int testTime;

		private VoltageMeter vm;

		/// <summary>
		/// Set by changeState and cleared by update. The first process pass after a change
		/// therefore runs with enter set to true.
		/// </summary>
		private bool stateChanged;
		/// <summary>
		/// Set by every CAN message so the next update runs process at once.
		/// </summary>
		private bool canReceived;
		/// <summary>
		/// Tick count of the last changeState. The safety circuit timeout and the hold timer both
		/// measure from it.
		/// </summary>
		private long lastStageChange = 0;

		/// <summary>
		/// result and breakdownAtVoltage are the outcome handed over when the finished screen is
		/// left.
		/// </summary>
		private Util.HipotResult.ResultType result;
		private double breakdownAtVoltage = 0d;

		/// <summary>
		/// HV state seen on the previous process pass. It lets INIT_HVENABLED react only to changes
		/// into HV off or into HVON_DISCHARGED.
		/// </summary>
		private Const.HVState lastProcessedHVState;

		/// <summary>
		/// Built from the unit type and voltages. It is started when HV first reaches
		/// HVON_DISCHARGED and stepped once per pass until complete.
		/// </summary>
		private Util.HVPS.AbstractURefMonitor _urefMon;

		protected HardwareController hw = null;
		/// <summary>
		/// Created by prepareForMeasurement, or on entry when HV is already on. It collects every
		/// HV sample and produces the charging events.
		/// </summary>
		private HipotMeasurement hm;
		/// <summary>
		/// Created fresh in MEASUREMENT_RUNNING_PRE for each run. It is asked to adjust again on
		/// each SUBVOLTAGE_REACHED event.
		/// </summary>
		protected AbstractHVPSController _hvpsController;

		/// <summary>
		/// SC_RESERVE4 marks "no cause recorded here", so the abort text takes the cause from
		/// hw.MeasurmentAbortedBy. A user cancel sets SC_NONE instead.
		/// </summary>
		private Const.Security measurmentAbortedBy = Const.Security.SC_RESERVE4;

		/// <summary>
		/// States in which HV is or may be on. In any of them a safety circuit report other than
		/// SC_NONE ends the test, and an OK press cancels (except in MEASUREMENT_RUNNING, which has
		/// its own handling).
		/// </summary>
		public int[] statesHVON = new int[] { (int)State.MEASUREMENT_USER_START, (int)State.MEASUREMENT_RUNNING_PRE, (int)State.MEASUREMENT_RUNNING, (int)State.MEASUREMENT_HOLD_VALUE };

		/// <summary>
		/// Set after a low battery stop. The finished state then offers only cancel.
		/// </summary>
		protected bool DisableHVTests { get; set; }
		/// <summary>
		/// True once the resistance readout has started. displayResitorTime records when, for the
		/// five second wait in displayResisitorDone.
		/// </summary>
		bool displayResistorValue = false;
		long displayResitorTime;
		#endregion

		#region METHODS

		#region CONSTRUCTOR

		/// <summary>
		/// Uses ScreenKey.HipotTestScreen. The other constructor lets a caller pass a different
		/// key.
		/// </summary>
		public HipotTestScreen(Size size, EtrayScreen etrayScreen)
		: this(ScreenKey.HipotTestScreen, size, etrayScreen)
		{
		}

		public HipotTestScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
		: base(screenKey, size, etrayScreen)
		{
		}

		#endregion

		#region DISPOSE

		/// <summary>
		/// Only the voltage meter is removed from the host controls and disposed. hw is cleared, so
		/// a later initializeScreen fetches the singleton again.
		/// </summary>
		public override void Dispose(bool disposeAll)
		{
			hw = null;

			if (vm != null)
			{
				etrayScreen.Controls.Remove(vm);
				vm.Dispose();
				vm = null;
			}

		}

		#endregion

		#region createMessageKey

		/// <summary>
		/// For example, createMessageKey("Caption") returns "Hipot.Caption".
		/// </summary>
		public virtual string createMessageKey(string keypart)
		{
			return String.Format("{0}.{1}", "Hipot", keypart);
		}

		#endregion

		#region focus

		public override void focus()
		{
		}

		#endregion


		#region createImageLabel

		/// <summary>
		/// Tag holds the Button value as an int, which okReleaseEvent casts back to Button.
		/// </summary>
		protected SelectableImageLabel createImageLabel(SelectImageLabelFactory.Key key, int id)
		{
			SelectableImageLabel imageLabel = SelectImageLabelFactory.createImageLabel(key);
			imageLabel.Tag = id;
			return imageLabel;
		}


		#endregion

		#region initializeScreen

		/// <summary>
		/// Creates every button label hidden. The states and prepareForMeasurement show the ones
		/// each step needs.
		/// </summary>
		public override void initializeScreen()
		{
			// --- CALL PARENT METHOD ---
			base.initializeScreen();

			etrayScreen.turnNavigationLabelOff();
			DisableHVTests = false;
			CaptionLabel.Text = getMessage(createMessageKey("Caption"));

			cancelLabel = createImageLabel(SelectImageLabelFactory.Key.CANCEL, (int)Button.CANCEL);
			startLabel = createImageLabel(SelectImageLabelFactory.Key.START, (int)Button.START);

			okLabel = createImageLabel(SelectImageLabelFactory.Key.OK, (int)Button.OK);

			smallAdjustedLabel = createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST, (int)Button.ADJUST);
			smallCancelLabel = createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL, (int)Button.CANCEL);
			smallRetryLabel = createImageLabel(SelectImageLabelFactory.Key.SMALL_RETRY, (int)Button.RETRY);
			smallCalibrationLabel = createImageLabel(SelectImageLabelFactory.Key.SMALL_EXPERT, (int)Button.CALIBRATE);

            smallCancelLabel.Visible = false;
			// smallCancelLabel sits left of the centred start label with a scaled 10 px gap.
			// smallAdjustedLabel mirrors it on the right. Both sit a scaled 50 px above the bottom
			// edge.
			smallCancelLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2 - Util.scaledWidth(10) - smallCancelLabel.Size.Width, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallCancelLabel.Size.Height);

			smallRetryLabel.Visible = false;
			// Retry and calibration sit in the bottom-left and bottom-right corners, inset by a
			// quarter of their own width and height.
			smallRetryLabel.Location = new Point(smallRetryLabel.Size.Width / 4, Screen.getSettings().DisplaySize.Height - smallRetryLabel.Height - smallRetryLabel.Height / 4);

			smallAdjustedLabel.Visible = false;
			smallAdjustedLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 + startLabel.Size.Width / 2 + Util.scaledWidth(10), Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallAdjustedLabel.Size.Height);

			smallCalibrationLabel.Visible = false;
			smallCalibrationLabel.Location = new Point(Screen.getSettings().DisplaySize.Width - smallCalibrationLabel.Width - smallCalibrationLabel.Width / 4, Screen.getSettings().DisplaySize.Height - smallCalibrationLabel.Height - smallCalibrationLabel.Height / 4);

			startLabel.Visible = false;
			startLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - startLabel.Size.Height);
			startLabel.Visible = false;
			cancelLabel.Location = startLabel.Location;
			cancelLabel.Visible = false;
			okLabel.Location = startLabel.Location;
			okLabel.Visible = false;

			etrayScreen.Controls.Add(startLabel);
			etrayScreen.Controls.Add(smallRetryLabel);
			etrayScreen.Controls.Add(cancelLabel);
			etrayScreen.Controls.Add(okLabel);
			etrayScreen.Controls.Add(smallAdjustedLabel);
			etrayScreen.Controls.Add(smallCalibrationLabel);
			etrayScreen.Controls.Add(smallCancelLabel);
			etrayScreen.Controls.Add(okLabel);
            Settings.UnitConfig unitConfig = SettingsSingleton.getInstance().UnitSettings;
			// Built from the current unit settings. The other initializeScreen overload builds it
			// again.
			_urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(unitConfig.UnitType, unitConfig.Voltage, unitConfig.ThVoltage);

        }

		/// <summary>
		/// Entry with the choices from the voltage and test-time screens. Builds the meter and
		/// readouts, fills the DataContainer header, then picks the first state from the current HV
		/// state.
		/// </summary>
		public override void initializeScreen(ScreenStatePersistenz sea)
		{
			// --- CALL PARENT METHOD ---
			base.initializeScreen(sea);
			DisableHVTests = false;

            this.skvm = (ScreenKeyValueMap)sea;
            // Rounded to one decimal, so 9.96 becomes 10.0. The equality checks against the unit
            // voltage and 1.0 in MEASUREMENT_RUNNING compare this rounded value.
            this.referenceVoltage = Math.Round((double)this.skvm.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE), 1);
            if (this.skvm.ContainsKey(HipotSelectTesttimeScreen.SELECTEDTESTTIME))
            {
                // When no test time was stored, 0 selects the default hold time and the resistance
                // display.
                this.testTime = (int)this.skvm.Value(HipotSelectTesttimeScreen.SELECTEDTESTTIME);
            }
            else
            {
                this.testTime = 0;
            }

			vm = new VoltageMeter();
			vm.MaxKv = this.referenceVoltage;
			vm.VoltageValueForce = 0.0D;
			vm.Size = new Size(Screen.getSettings().DisplaySize.Width, 160);
			vm.Location = new Point(0, 100);
			vm.Visible = false;


			tlInformation = new TextLabel();
			tlInformation.Font = Screen.getSettings().getDefaultFont;
			tlInformation.Size = new Size(Screen.getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
			tlInformation.Location = new Point(0, Util.scaledHeight(180));
			tlInformation.Visible = false;

			tlInformationSecound = new TextLabel();
			tlInformationSecound.Font = Screen.getSettings().getSmallFont;
			tlInformationSecound.Size = new Size(Screen.getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
			tlInformationSecound.Location = new Point(0, Util.scaledHeight(250));
			tlInformationSecound.Visible = false;

			tlActualVoltage = new TextLabel();
			tlActualVoltage.Font = Screen.getSettings().getDefaultFont;
			// Sized to fit a two-digit voltage with one decimal plus the unit text, so the label
			// does not resize as values change.
			tlActualVoltage.Size = tlActualVoltage.GetPreferedSize(String.Format("{0:00.0}{1}", 0, getMessage("Format.kV")));
			tlActualVoltage.Alignment = StringAlignment.Center;
			tlActualVoltage.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));

			tlActualVoltage.Visible = false;

			if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				tlActualVoltage.Text = String.Format("{0:0.000}{1}", 0, getMessage("Format.kV"));
			}
			else
			{
				tlActualVoltage.Text = String.Format("{0:0.0}{1}", 0, getMessage("Format.kV"));
			}


			tlCurrent = new TextLabel();
			tlCurrent.Font = Screen.getSettings().getSmallFont;
			tlCurrent.Size = tlCurrent.GetPreferedSize(String.Format("{0:00.0}{1}", 0, getMessage("Format.mA")));
			tlCurrent.Alignment = StringAlignment.Near;
			tlCurrent.Text = String.Format("{0:00.0}{1}", 0, getMessage("Format.mA"));

			tlCurrent.Visible = false;
			tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

			tlResistor = new TextLabel();
			tlResistor.Font = Screen.getSettings().getSmallFont;
			tlResistor.Size = tlCurrent.Size;
			tlResistor.Alignment = StringAlignment.Far;
			tlResistor.Visible = false;
			// Right-aligned and the same size as tlCurrent, mirroring it at the right edge.
			tlResistor.Location = new Point(Screen.getSettings().DisplaySize.Width - tlResistor.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

			tlRawHVInfo = new TextLabel();
			tlRawHVInfo.Font = Screen.getSettings().getSmallFont;
			tlRawHVInfo.Size = descriptionLabel.Size;
			tlRawHVInfo.Alignment = StringAlignment.Near;
			tlRawHVInfo.Visible = false;
			// The debug labels stack upward from descriptionLabel: raw HV data first, then the
			// full voltage monitor, then the offset metering.
			tlRawHVInfo.Location = new Point(0, descriptionLabel.Location.Y - tlRawHVInfo.Size.Height);

			tlFullVoltageMon = new TextLabel();
			tlFullVoltageMon.Font = Screen.getSettings().getSmallFont;
			tlFullVoltageMon.Size = descriptionLabel.Size;
			tlFullVoltageMon.Alignment = StringAlignment.Near;
			tlFullVoltageMon.Visible = false;
			tlFullVoltageMon.Location = new Point(0, tlRawHVInfo.Location.Y - tlFullVoltageMon.Size.Height);

			tlOffsetMetering = new TextLabel();
			tlOffsetMetering.Font = Screen.getSettings().getSmallFont;
			tlOffsetMetering.Size = tlFullVoltageMon.Size;
			tlOffsetMetering.Alignment = StringAlignment.Near;
			tlOffsetMetering.Visible = false;
			tlOffsetMetering.Location = new Point(0, tlFullVoltageMon.Location.Y - tlOffsetMetering.Size.Height);

			etrayScreen.Controls.Add(vm);
			etrayScreen.Controls.Add(tlCurrent);
			etrayScreen.Controls.Add(tlResistor);
			etrayScreen.Controls.Add(tlActualVoltage);
			etrayScreen.Controls.Add(tlInformation);
			etrayScreen.Controls.Add(tlInformationSecound);
			etrayScreen.Controls.Add(tlFullVoltageMon);
			etrayScreen.Controls.Add(tlRawHVInfo);
			etrayScreen.Controls.Add(tlOffsetMetering);

			this.tlActualVoltage.BringToFront();
			tlActualVoltage.Visible = false;

			if (hw == null)
			{
				hw = HardwareControllerSingleton.getInstance();
			}

			// Clears any abort left over from an earlier run before the new test starts.
			hw.resetMeasurementAborted();
			Settings.UnitConfig unitConfig = null;
			// Each header field is set in its own try block, so a failure is logged and the
			// remaining fields are still filled.
			try
			{
				dc = new DataContainer();
				unitConfig = SettingsSingleton.getInstance().UnitSettings;
			}
			catch (Exception ex)
			{
				TraceMonitor.LogException(ex);
			}


			if (dc != null && SettingsSingleton.getInstance() != null)
			{
				try
				{
					dc.setSerial("SN:" + SettingsSingleton.getInstance().SerialNumber);
				}
				catch (Exception ex)
				{
					TraceMonitor.LogException(ex);
				}
				if (unitConfig != null)
				{
					try
					{
						dc.setDevice(Util.Format.formatUnitTypeName(unitConfig.UnitType));
					}
					catch (Exception ex)
					{
						TraceMonitor.LogException(ex);
					}
					dc.setSoftwareVersion(Const.SW_VERSION);
					dc.setMode("HIPOT");
					try
					{
						dc.setVoltage(referenceVoltage + "kV");
					}
					catch (Exception ex)
					{
						TraceMonitor.LogException(ex);
					}
					try
					{
						double maxVoltage = Util.Hipot.MaxVoltage;
						// Computed as Capacitor·2 / (MaxVoltage·1000)² · 10⁶. With Capacitor 1000
						// and MaxVoltage 10 this is 2000 / 1e8 · 1e6 = 20, printed "20µF". Values
						// above 1000 switch to the m prefix and values below 0.01 to n.
						double maxCapacity = unitConfig.Capacitor * 2.0 / ((maxVoltage * 1000.0) * (maxVoltage * 1000.0)) * 1000.0 * 1000.0;
						string Unit = String.Format("{0}", Convert.ToChar(Screen.getSettings().SpecialCharacterCodes.Micro));

						if (maxCapacity > 1000)
						{
							maxCapacity = maxCapacity / 1000;
							Unit = "m";
						}
						else
						{
							if (maxCapacity < 0.01)
							{
								maxCapacity = maxCapacity * 1000;
								Unit = "n";
							}
						}

						dc.setCapacitance(String.Format("{0:0.#}{1}F", maxCapacity, Unit));
					}
					catch (Exception ex)
					{
						TraceMonitor.LogException(ex);
					}
				}
				dc.setDate(DateTime.Now);
			}

			// If HV is already on, the test resumes directly in measurement with a new
			// HipotMeasurement. It ends in MEASUREMENT_RUNNING_PRE, so the next pass creates the
			// HVPS controller. Discharging counts as an aborted test. Otherwise setup starts at
			// INIT_HIPOT_TEST.
			if (hw.State != null && hw.State.HVState == Const.HVState.ST_HVON)
			{
				changeState(State.MEASUREMENT_RUNNING);
				hm = new HipotMeasurement(referenceVoltage);
				hm.startMeasurment();
				smallCancelLabel.Visible = false;
				smallAdjustedLabel.Visible = false;
				smallCalibrationLabel.Visible = (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE);
				cancelLabel.Selected = true;
				cancelLabel.Visible = true;
				smallCalibrationLabel.Selected = false;

				updateMeasurementValueForce();
				vm.Visible = true;
				hm.startMeasurment();

				changeState(State.MEASUREMENT_RUNNING_PRE);
			}
			else if (hw.State != null && hw.State.HVState == Const.HVState.ST_DISCHARGING)
			{
				this.measurementAborted();
			}
			else
			{
				changeState(State.INIT_HIPOT_TEST);
			}

			Settings.UnitConfig unitCfg = SettingsSingleton.getInstance().UnitSettings;
			_urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(unitCfg.UnitType, unitCfg.Voltage, unitCfg.ThVoltage);
		}

		#endregion

		#region updateHVCapabilities

		public override void updateHVCapabilities()
		{
			// Reports BatteryLow only when battery voltage is under the unit's minimum for HV and
			// the unit is one of the three types checked through Util.UnitDecoder. Every other
			// case reports OK.
			if (hw.LVInfo.BattVoltage < SettingsSingleton.getInstance().UnitSettings.MinBattLevelForHV &&
				(Util.UnitDecoder.isSmartThump16() ||
				 Util.UnitDecoder.isSmartThump25() ||
				 Util.UnitDecoder.isSmartThump16_20V2()))
			{
				_sm.EventOccurred(HVCapabilityEvent.BatteryLow);
			}
			else
			{
				_sm.EventOccurred(HVCapabilityEvent.OK);
			}
		}

		#endregion

		#region handleDisableHVTestsLowBattery

		protected override void handleDisableHVTestsLowBattery()
		{
			// Set before stopping, so the finished state offers only cancel.
			this.DisableHVTests = true;
			this.stopMeasurement(Screen.getMessage("Battery.TooLowForHVPS"), State.MESAUREMENT_ABORTED);
		}

		#endregion

		#region possibleSwitchOff

		public override bool possibleSwitchOff()
		{
			return false;
		}

		#endregion

		public override void processCanMessage(IOBoard.Signal signal)
		{
			canReceived = true;
			// Samples are stored only while running or holding. They also refresh the resistance
			// readout once that readout has started.
			if (state == State.MEASUREMENT_RUNNING || state == State.MEASUREMENT_HOLD_VALUE)
			{
				if (signal.SignalTyp == Const.Signal.SI_HVINFO)
				{
					hm.Add(new Measurement.LVHVInfo((IOBoard.HVInfo)signal, hw.LVInfo));
					if (displayResistorValue)
					{
						calcResistorValue((IOBoard.HVInfo)signal);
					}
				}

			}

			// In any HV-on state a safety report other than SC_NONE ends the test.
			if (statesHVON.Contains((int)state))
			{
				if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
				{
					Const.Security sc = ((IOBoard.SafetyCircit)signal).Safety;
					if (sc != Const.Security.SC_NONE)
					{
						// On the one unit type checked here, SC_HVON counts as a breakdown at the
						// highest measured voltage (0 if none). Every other cause counts as an
						// abort.
						if (Util.UnitDecoder.isEZRestore() && sc == Const.Security.SC_HVON)
						{
							result = etray_core.Util.HipotResult.ResultType.BreakdownDetected;
							breakdownAtVoltage = hm.MaxMeasuredValue != null ? hm.MaxMeasuredValue.kV : 0;
							stopMeasurement(string.Format(getMessage("Hipot.Message.BreakdownAt"), hm.MaxMeasuredValue != null ? hm.MaxMeasuredValue.kV : 0, getMessage("Format.kV")), State.MEASUREMENT_BREAKDOWN);
						}
						else
						{
							this.measurementAborted();
						}
					}
				}

			}
		}

		#region selectImageLabel

		/// <summary>
		/// Deselects every SelectableImageLabel among the host controls, visible or not. Then shows
		/// newLabel and copies its Description into descriptionLabel.
		/// </summary>
		public void selectImageLabel(SelectableImageLabel newLabel)
		{
			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					imageLabel.Selected = (imageLabel == newLabel);
				}
			}
			newLabel.Visible = true;
			descriptionLabel.Text = newLabel.Description;
		}

		#endregion

		#region downPressEvent

		/// <summary>
		/// Moves the selection to the nearest visible label left of the selected one, and wraps to
		/// the rightmost label when none is left of it. Example: with labels at Left 10, 200 and
		/// 400, selecting from 200 lands on 10, and from 10 wraps to 400. Nothing happens when no
		/// visible label is selected.
		/// </summary>
		public override void downPressEvent(object sender, EventArgs ea)
		{
			SelectableImageLabel maxLeft = null;
			SelectableImageLabel selected = null;
			SelectableImageLabel maxRight = null;

			// First pass: finds the selected label and the wrap target with the largest Right.
			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt.Visible && cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					if (imageLabel.Selected)
					{
						selected = imageLabel;
					}
					if (maxRight == null || imageLabel.Right > maxRight.Right)
					{
						maxRight = imageLabel;
					}
				}
			}

			if (selected == null)
				return;

			// Second pass: among unselected labels left of the selection, keeps the one with the
			// largest Left, which is the nearest.
			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt.Visible && cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					if (!imageLabel.Selected && imageLabel.Left < selected.Left)
					{
						if (maxLeft == null)
						{
							maxLeft = imageLabel;
						}
						else
						{
							if (imageLabel.Left > maxLeft.Left)
							{
								maxLeft = imageLabel;
							}
						}
					}
				}
			}
			if (maxLeft != null)
			{
				selectImageLabel(maxLeft);
			}
			else
			{
				if (maxRight != null)
				{
					selectImageLabel(maxRight);
				}
			}
		}

		#endregion

		#region upPressEvent

		/// <summary>
		/// Mirror of downPressEvent. Moves to the nearest visible label whose right edge is right
		/// of the selected one, and wraps to the label with the smallest Left.
		/// </summary>
		public override void upPressEvent(object sender, EventArgs ea)
		{
			SelectableImageLabel maxRight = null;
			SelectableImageLabel selected = null;
			SelectableImageLabel minLeft = null;

			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt.Visible && cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					if (imageLabel.Selected)
					{
						selected = imageLabel;
					}
					if (minLeft == null || imageLabel.Left < minLeft.Left)
					{
						minLeft = imageLabel;
					}
				}
			}

			if (selected == null)
				return;

			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt.Visible && cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					// Keeps the smallest Right among labels right of the selection, which is the
					// nearest one.
					if (!imageLabel.Selected && imageLabel.Right > selected.Right)
					{
						if (maxRight == null)
						{
							maxRight = imageLabel;
						}
						else
						{
							if (imageLabel.Right < maxRight.Right)
							{
								maxRight = imageLabel;
							}
						}
					}
				}
			}
			if (maxRight != null)
			{
				selectImageLabel(maxRight);
			}
			else
			{
				selectImageLabel(minLeft);
			}
		}

		#endregion

		#region okReleaseEvent

		/// <summary>
		/// Acts on the first selected visible label. What that label does depends on the current
		/// state.
		/// </summary>
		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			SelectableImageLabel newLabel = null;
			foreach (Control cnt in etrayScreen.Controls)
			{
				if (cnt.Visible && cnt is SelectableImageLabel)
				{
					SelectableImageLabel imageLabel = cnt as SelectableImageLabel;
					if (imageLabel.Selected)
					{
						newLabel = imageLabel;
						break;
					}
				}
			}

			if (newLabel == null)
				return;

			// Setup states. Adjust and calibrate turn HV off, then wait in their own states until
			// HV reports off before leaving.
			if ((int)state <= (int)State.INIT_HIPOT_TEST)
			{
				switch ((Button)newLabel.Tag)
				{
					case Button.ADJUST:
						changeState(State.USER_ADJUST_VALUE);
						hw.HVOff();
						break;
					case Button.CALIBRATE:
						changeState(State.USER_ADJUST_CALIBRATION);
						hw.HVOff();
						break;
					case Button.CANCEL:
						changeState(State.USER_CANCEL_MEASUREMENT);
						// SC_NONE records a user cancel, so the abort text does not take its cause
						// from hw.
						measurmentAbortedBy = Const.Security.SC_NONE;
						this.measurementAborted();
						break;
					default:
						break;
				}
			}
			else
			{
				if (state == State.MEASUREMENT_READY_FOR_START)
				{
					switch ((Button)newLabel.Tag)
					{
						// Retry, next and ok do nothing before the test has started.
						case Button.RETRY:
						case Button.NEXT:
						case Button.OK:
						break;
						case Button.ADJUST:
							hw.HVOff();
							changeState(State.USER_ADJUST_VALUE);
							break;
						case Button.CALIBRATE:
							hw.HVOff();
							changeState(State.USER_ADJUST_CALIBRATION);
							break;
						case Button.START:
							changeState(State.MEASUREMENT_USER_START);
							break;
						case Button.CANCEL:
							measurmentAbortedBy = Const.Security.SC_NONE;
							this.measurementAborted();
							break;
						default:
							break;
					}
				}
				else
				{
					// While running, only calibrate and cancel act. In the other HV-on states any
					// pressed label cancels.
					if (state == State.MEASUREMENT_RUNNING)
					{
						switch ((Button)newLabel.Tag)
						{
							case Button.CALIBRATE:
								changeState(State.USER_ADJUST_HVCALIBRATION);
								break;
							case Button.CANCEL:
								measurmentAbortedBy = Const.Security.SC_NONE;
								this.measurementAborted();
								break;
							default:
								break;
						}
					}
					else if (statesHVON.Contains((int)state))
					{
						measurmentAbortedBy = Const.Security.SC_NONE;
						this.measurementAborted();
					}
					else
					{
						// The screen is left only from the finished state, carrying the chosen
						// button, the result and the DataContainer. In other states, such as an
						// end state still waiting for HV off, the press is ignored.
						if (state == State.HIPOT_TEST_FINSIH)
						{
							HipotTestScreenEventArgs eventArgs = new HipotTestScreenEventArgs((Button)newLabel.Tag, state, result, breakdownAtVoltage, referenceVoltage);
							skvm.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, dc);
							eventArgs.StatePersistenz = skvm;
							leaveScreenEvent(eventArgs);
						}
					}
				}
			}
		}
		#endregion

		#region process

		/// <summary>
		/// One pass of the state machine, called only from update. enter is true on the first pass
		/// after a state change and is used to set label descriptions once. Most setup states
		/// advance only when the unit reports ready for command or waiting for nominal, so a state
		/// repeats on later passes until the hardware catches up. Exceptions are logged and
		/// rethrown.
		/// </summary>
		private void process(bool enter)
		{
			try
			{
				// A missing hardware state counts as ST_NONE.
				Const.HVState hvState = hw.State == null ? Const.HVState.ST_NONE : hw.State.HVState;
				if (state == State.INIT_HIPOT_TEST)
				{
					if (enter)
					{
						cancelLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Cancel"));
						smallAdjustedLabel.Description = getMessage(createMessageKey("SelectVoltage.Description"));
						startLabel.Description = getMessage(createMessageKey("Navigation.Measurement.Start"));
						smallCalibrationLabel.Description = "Adjust HV offset values";
					}


					// Units with a capacitor bypass switch go through the no-cap states. Units
					// with serial/parallel switching, or the one other unit type, go through the
					// capacitor position states. All others skip to INIT_CAPPOS_POST.
					if (Screen.getSettings().UnitSettings.HasCapBypassSwitch)
					{
						if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
						{
							changeState(State.INIT_NOCAP_PRE);
							InformationLabel.Visible = false;
						}
						else
						{
							InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
						}
					}
					else if (Screen.getSettings().UnitSettings.HasSwitchSerialParallel || Util.UnitDecoder.isSmartThump5())
					{
						if (hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal)
						{
							changeState(State.INIT_CAPPOS_PRE);
							InformationLabel.Visible = false;
						}
						else
						{
							InformationLabel.Text = Util.getSwitchingToMsg(hw.State.Action);
						}
					}
					else
					{
						changeState(State.INIT_CAPPOS_POST);
					}
				}
				else if (state == State.INIT_NOCAP_PRE)
				{
					// The bypass command is sent only if HAS_CAP_BYPASS is not already set.
					// INIT_NOCAP then waits for that flag.
					if (Util.HW.isReadyForCommand() ||
						Util.HW.isReadyForNominal())
					{
						if (Util.HW.flagsNotSet((int)Const.Flags.HAS_CAP_BYPASS))
						{
							showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToNoCap));
							hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToCapBypass));
							changeState(State.INIT_NOCAP);
						}
						else
						{
							changeState(State.INIT_ARMPOS_PRE);
						}
					}
				}
				else if (state == State.INIT_NOCAP)
				{
					// Requires both the flag and a ready action, meaning the relay has switched
					// and the unit is idle again.
					if (((hw.Flags & (int)Const.Flags.HAS_CAP_BYPASS) == (int)Const.Flags.HAS_CAP_BYPASS) &&
						(Util.HW.isReadyForCommand() ||
						 Util.HW.isReadyForNominal()))
					{
						changeState(State.INIT_ARMPOS_PRE);
					}
				}
				else if (state == State.INIT_CAPPOS_PRE)
				{
					if (hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal)
					{
						// Switches to serial only when the serial flag is missing.
						if (((hw.Flags & (int)Const.Flags.HAS_CAP_SERIAL) != (int)Const.Flags.HAS_CAP_SERIAL))
						{
							hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
							showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
							changeState(State.INIT_CAPPOS);
						}
						else
						{
							changeState(State.INIT_CAPPOS_POST);
						}
					}
					else
					{
						showInformation(Util.getSwitchingToMsg(hw.State.Action));
					}
				}
				else if (state == State.INIT_CAPPOS)
				{
					showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToSerial));
					if (((hw.Flags & (int)Const.Flags.HAS_CAP_SERIAL) == (int)Const.Flags.HAS_CAP_SERIAL) &&
						(hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal))
					{
						changeState(State.INIT_CAPPOS_POST);
					}
				}
				else if (state == State.INIT_CAPPOS_POST)
				{
					changeState(State.INIT_ARMPOS_PRE);
				}
				else if (state == State.INIT_ARMPOS_PRE)
				{
					// The arm is switched to direct only on units with that switch, and only when
					// the relay flag is missing.
					if (Screen.getSettings().UnitSettings.HasSwitchArmDirect)
					{
						if (hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal)
						{
							if ((hw.Flags & (int)Const.Flags.HAS_RELAY_ARM) != (int)Const.Flags.HAS_RELAY_ARM)
							{
								hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
								showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToDirect));
								changeState(State.INIT_ARMPOS);
							}
							else
							{
								changeState(State.INIT_ARMPOS_POST);
							}
						}
						else
						{
							showInformation(Util.getSwitchingToMsg(hw.State.Action));
						}
					}
					else
					{
						changeState(State.INIT_ARMPOS_POST);
					}

				}
				else if (state == State.INIT_ARMPOS)
				{
					showInformation(Util.getSwitchingToMsg(Const.Action.AC_SwitchingToDirect));
					if (((hw.Flags & (int)Const.Flags.HAS_RELAY_ARM) == (int)Const.Flags.HAS_RELAY_ARM) &&
					(hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal))
					{
						changeState(State.INIT_ARMPOS_POST);
					}
				}
				else if (state == State.INIT_ARMPOS_POST)
				{
					// For dual-stage units with dual range burning allowed, the range follows the
					// reference voltage. Low range is chosen when Util.HVPS calls it low and
					// IS_LOWSET is not set; full range likewise. If the flag is already set, no
					// command is sent. Without dual range, full range is always requested.
					if (SettingsSingleton.getInstance().UnitSettings.DualStage)
					{
						if (hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal)
						{
							if (Screen.getSettings().UnitSettings.HipotBurningDualRange && !hw.BoardInfo.HipotBurnDualRangeInhibited)
							{
								if (Util.HVPS.isConsideredLowRange(this.referenceVoltage) && Util.HW.flagsNotSet((int)Const.Flags.IS_LOWSET) &&
									(Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
								{
									hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
									changeState(State.INIT_HVPS_LR);
								}
								else if (Util.HVPS.isConsideredFullRange(this.referenceVoltage) && Util.HW.flagsNotSet((int)Const.Flags.IS_FULLRANGE) &&
									(Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal()))
								{
									hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
									changeState(State.INIT_HVPS_FR);
								}
								else
								{
									changeState(State.INIT_HVPS_MODE_POST);
								}
							}
							else
							{
								if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
								{
									hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
									changeState(State.INIT_HVPS_FR);
								}
							}
						}
					}
					else
					{
						// Of the single-stage units, only this type needs the full range command.
						// The rest skip to INIT_HVPS_MODE_POST.
						if (Util.UnitDecoder.isMThump5_SingleStage())
						{
							if (Util.HW.isReadyForCommand() || Util.HW.isReadyForNominal())
							{
								hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
								changeState(State.INIT_HVPS_FR);
							}
						}
						else
						{
							changeState(State.INIT_HVPS_MODE_POST);
						}
					}
				}
				else if (state == State.INIT_HVPS_FR)
				{
					// Waits until the full range flag is set and the unit is idle.
					if (((hw.Flags & (int)Const.Flags.IS_FULLRANGE) == (int)Const.Flags.IS_FULLRANGE) &&
					(hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal))
					{
						changeState(State.INIT_HVPS_MODE_POST);
					}
				}
				else if (state == State.INIT_HVPS_LR)
				{
					// Waits until the low range flag is set and the unit is idle.
					if (((hw.Flags & (int)Const.Flags.IS_LOWSET) == (int)Const.Flags.IS_LOWSET) &&
					(hw.State.Action == Const.Action.AC_ReadyCommand || hw.State.Action == Const.Action.AC_WaitingForNominal))
					{
						changeState(State.INIT_HVPS_MODE_POST);
					}
				}
				else if (state == State.INIT_HVPS_MODE_POST)
				{
					// HV is enabled only after the range is settled and the unit is ready.
					if (Util.HW.isReadyForCommand() ||
						Util.HW.isReadyForNominal())
					{
						hw.EnableHV();
						changeState(State.INIT_HVENABLE_REQUESTED);
					}
				}
				else if (state == State.INIT_HVENABLE_REQUESTED)
				{
					// Passes straight on, so the HV state checks begin on the next pass.
					changeState(State.INIT_HVENABLED);
				}
				else if (state == State.INIT_HVENABLED)
				{

					if (enter)
					{
						cancelLabel.Description = getMessage("charging.cancel.description");
						selectImageLabel(cancelLabel);
					}

					// Aborts only when HV has just turned off since the last pass, not when it was
					// already off on the previous pass.
					if (hvState == Const.HVState.ST_HVOFF && lastProcessedHVState != Const.HVState.ST_HVOFF)
					{
						this.measurementAborted();
					}
					else
					{
                        Const.HVState currHVState = hvState;
						switch (hvState)
						{
							case Const.HVState.ST_HVENABLED:
							case Const.HVState.ST_HVREADY:
								// HV is enabled or ready but not yet on, so safety circuit hints
								// are shown while waiting.
								safetyCircitNotReached();
								break;
							case Const.HVState.ST_HVON_DISCHARGED:
								if (hw.State.Action == Const.Action.AC_ReadyCommand)
								{
									// The monitor starts only on the pass where HV first reaches
									// HVON_DISCHARGED. After that its FSM is stepped each pass.
									if (lastProcessedHVState != currHVState)
									{
										_urefMon.Start();
									}

									if (_urefMon.processFSM() == Util.HVPS.URefMonitorState.URefComplete)
									{
										_urefMon.Stop();
										// A valid reference voltage sends the hipot command and
										// prepares the display. Overtemp or failure ends the test.
										// Any other status does nothing on this pass.
										if (_urefMon.checkURef() == Util.HVPS.URefStatus.Valid)
										{
											hw.Connector.sendMessage(MessageUtil.CreateHipotMessage());
											prepareForMeasurement();
										}
										else if (_urefMon.checkURef() == Util.HVPS.URefStatus.Overtemp)
										{
											stopMeasurement(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), State.MEASUREMENT_HVPS_OVERTEMP);
										}
										else if (_urefMon.checkURef() == Util.HVPS.URefStatus.Failure)
										{
											stopMeasurement(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), State.MEASUREMENT_HVPS_FAILURE);
										}
									}
									else
									{
										this.tlInformation.Text = "Initializing HVPS";
									}
								}
								else if (hw.State.Action == Const.Action.AC_WaitingForNominal)
								{
									// Once the unit waits for nominal the test is ready. With
									// automatic start configured it starts without a key press.
									changeState(Screen.getSettings().MeasurementStartAutomatic ? State.MEASUREMENT_AUTOMATIC_START : State.MEASUREMENT_READY_FOR_START);
								}	
								break;
							default:
								break;
						}

					}
				}
				else if (state == State.MEASUREMENT_READY_FOR_START)
				{
					if (enter)
					{
						cancelLabel.Description = getMessage("charging.cancel.description");
						smallAdjustedLabel.Description = getMessage(createMessageKey("SelectVoltage.Description"));
						startLabel.Description = getMessage(createMessageKey("Navigation.Measurement.Start"));
						smallCalibrationLabel.Description = "Adjust HV offset values";
					}

					// HV dropping while waiting for the start key aborts the test.
					if (hvState == Const.HVState.ST_HVOFF)
					{
						this.measurementAborted();
					}

				}
				else if (state == State.MEASUREMENT_USER_START || state == State.MEASUREMENT_AUTOMATIC_START)
				{
					// Hides the setup buttons, leaves cancel as the only choice, and starts
					// recording before the HVPS is driven.
					cancelLabel.Description = getMessage("charging.cancel.description");
					startLabel.Visible = false;
					smallCancelLabel.Visible = false;
					smallAdjustedLabel.Visible = false;
					smallCalibrationLabel.Visible = false;
					selectImageLabel(cancelLabel);
					hm.startMeasurment();
					changeState(State.MEASUREMENT_RUNNING_PRE);
				}
				else if (state == State.MEASUREMENT_RUNNING_PRE)
				{
					displayResistorValue = false;
					// The controller starts from the currently measured kV and is asked to adjust
					// once. Further steps come from SUBVOLTAGE_REACHED events.
					_hvpsController = HVPSControllerFactory.createHVPSController(hm, HardwareControllerSingleton.getInstance().Connector, referenceVoltage, hw.HVInfo.kV);    
					_hvpsController.adjustVoltage();
					changeState(State.MEASUREMENT_RUNNING);
				}
				else if (state == State.MEASUREMENT_RUNNING)
				{
					if (enter)
					{
						// For the service login, the calibration button appears only when the test
						// voltage equals the unit's maximum voltage or is exactly 1.0 kV.
						if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
						{
							double unitUPmax = SettingsSingleton.getInstance().UnitSettings.Voltage;
							if (unitUPmax == referenceVoltage || referenceVoltage == 1.0)
							{
								smallCalibrationLabel.Visible = true; // Calibration button is only shown for max voltage
							}

							smallCalibrationLabel.Description = "Adjust HV offset values";
							cancelLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Cancel"));
						}

						this.tlActualVoltage.SolidBrush = Const.SolidBrush.Black;
					}

					// HVON or HVON_DISCHARGED keeps the test going. Any other HV state aborts it.
					if (hvState == Const.HVState.ST_HVON || hvState == Const.HVState.ST_HVON_DISCHARGED)
					{
						updateMeasurementValue();
						// When charging is nearly done, the resistance readout starts.
						if (hm.chargingAlmostDone(1000, 0.4))
						{
							displayResisitorDone();
						}

						getMeasurementDone();

						// If getMeasurementDone changed the state, the rest waits for the next
						// pass, which runs with enter set. lastProcessedHVState is then not
						// updated on this pass.
						if (stateChanged)
							return;
					}
					else
					{
						this.measurementAborted();
					}
				}
				else if (state == State.MEASUREMENT_HOLD_VALUE)
				{

					if (hvState == Const.HVState.ST_HVON || hvState == Const.HVState.ST_HVON_DISCHARGED)
					{
						updateMeasurementValue();
						// In hold, the resistance readout is refreshed only if it had already
						// started.
						if (hm.chargingAlmostDone(1000, 0.4) && displayResistorValue)
						{
							displayResisitorDone();
						}

						getMeasurementDone();

						if (stateChanged)
							return;
					}
					else
					{
						this.measurementAborted();
					}

					if (this.tlActualVoltage.SolidBrush == null || this.tlActualVoltage.SolidBrush != Const.SolidBrush.SignalGreen)
					{
						this.tlActualVoltage.SolidBrush = Const.SolidBrush.SignalGreen;
					}

					// Whole seconds since hold was entered: ticks divided by ticks per
					// millisecond, then by 1000.
					long diff = (DateTime.Now.Ticks - lastStageChange) / Const.TICKS_PER_MILLISECOUND / 1000;
					// Without a test time, the live resistance is shown. With one, tlResistor
					// becomes an elapsed clock as days:hours:minutes:seconds, e.g. 00:00:04:30
					// after four and a half minutes.
					if (testTime == 0)
					{
						calcResistorValue(hm.LastMeasurment);
					}
					else
					{
						displayResistorValue = false;
						DateTime now = DateTime.Now;
						TimeSpan diffDate = new TimeSpan(now.Ticks - lastStageChange);

						this.tlResistor.Text = String.Format("{0}:{1}:{2}:{3}", diffDate.Days.ToString("D2"), diffDate.Hours.ToString("D2"), diffDate.Minutes.ToString("D2"), diffDate.Seconds.ToString("D2"));
					}

					// Hold ends after testTime minutes (5 gives 300 s), or after the default
					// seconds when testTime is 0. HV is turned off and the result reads passed or
					// no breakdown.
					if (diff >= (testTime > 0 ? (testTime * 60) : Const.HIPOT_TEST_TIME_HOLD_CHARGE_DEFAULT_SECONDS))
					{
						vm.Visible = false;
						tlActualVoltage.Visible = false;
						tlCurrent.Visible = false;
						tlResistor.Visible = false;
						hw.HVOff();
						tlInformation.SolidBrush = Const.SolidBrush.SignalGreen;
						string result = getMessage(testTime > 0 ? "Hipot.Message.TestPassed" : "Hipot.Message.NoBreakdown");
						showInformation(result);
						if (dc != null) dc.setResult(result);
						cancelLabel.Visible = false;
						descriptionLabel.Visible = false;
						changeState(State.MESAUREMENT_FINISH);
					}
				}
				else if (state == State.MEASUREMENT_NOBREAKDOWN)
				{
					// A one-pass step into hold. Entering hold through changeState restarts the
					// hold timer.
					changeState(State.MEASUREMENT_HOLD_VALUE);
				}
				else if (state == State.USER_ADJUST_VALUE)
				{
					// Waits for HV off before leaving for voltage selection. The inner switch
					// repeats the outer check, so this always leaves with ADJUST.
					if (hvState == Const.HVState.ST_HVOFF)
					{
						switch (state)
						{
							case State.USER_ADJUST_VALUE:
								leaveScreenEvent(new HipotTestScreenEventArgs(Button.ADJUST, state));
								break;
							default:
								break;
						}
					}
				}
				else if (state == State.USER_ADJUST_CALIBRATION)
				{
					if (hvState == Const.HVState.ST_HVOFF)
					{
						switch (state)
						{
							case State.USER_ADJUST_CALIBRATION:
								leaveScreenEvent(new HipotTestScreenEventArgs(Button.CALIBRATE, state));
								break;
							default:
								break;
						}
					}
				}
				else if (state == State.USER_ADJUST_HVCALIBRATION)
				{
					// HV calibration leaves at once, without waiting for HV off.
					leaveScreenEvent(new HipotTestScreenEventArgs(Button.CALIBRATE, state));
				}
				else if (state == State.HIPOT_TEST_FINSIH)
				{
					if (enter)
					{
						smallRetryLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Retry"));
						smallCancelLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Cancel"));
						okLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Next"));
						smallCalibrationLabel.Description = "Adjust HV offset values";

						// After a capacitor overvoltage, a low battery stop, or an HVPS overtemp
						// or failure, only cancel is offered. Otherwise ok (retagged NEXT), retry
						// and cancel are shown with ok selected.
						if ((hw.SafetyCircit != null && hw.SafetyCircit.Safety == Const.Security.SC_CAPOVP) || DisableHVTests ||
							lastProcessedState == State.MEASUREMENT_HVPS_OVERTEMP || lastProcessedState == State.MEASUREMENT_HVPS_FAILURE)
						{
							okLabel.Visible = false;
							smallRetryLabel.Visible = false;
							smallCancelLabel.Visible = false;
							cancelLabel.Visible = true;
							cancelLabel.Description = getMessage(createMessageKey("Navigation.MeasurementFinished.Cancel"));
							selectImageLabel(cancelLabel);
							if (DisableHVTests)
							{
								tlInformationSecound.Visible = false;
							}
						}
						else
						{
							okLabel.Tag = Button.NEXT;
							smallRetryLabel.Visible = true;
							smallCancelLabel.Visible = true;
							selectImageLabel(okLabel);
						}
					}
				}
				else if (state == State.MEASUREMENT_TIMEOUT ||
							state == State.MEASUREMENT_BREAKDOWN ||
							state == State.MESAUREMENT_ABORTED ||
							state == State.MESAUREMENT_FINISH ||
							state == State.MEASUREMENT_LOW_BATTERY ||
							state == State.MEASUREMENT_HVPS_OVERTEMP ||
							state == State.MEASUREMENT_HVPS_FAILURE)
				{

					// End states stay here until HV has discharged and turned off, showing a red
					// discharge note meanwhile.
					if (hvState == Const.HVState.ST_DISCHARGING)
					{
						if (!tlInformationSecound.Visible)
						{
							tlInformationSecound.Visible = true;
						}
						if (tlInformationSecound.SolidBrush == null || tlInformationSecound.SolidBrush != Const.SolidBrush.SignalRed)
						{
							tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
						}
						tlInformationSecound.Text = getMessage("Hipot.Message.Discharging");
					}
					else
					{
						if (hvState == Const.HVState.ST_HVOFF)
						{
							if (state == State.MESAUREMENT_ABORTED)
							{
								this.tlInformationSecound.Visible = true;
								this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
								// The abort reason uses this screen's own record when one was set,
								// and otherwise the hardware controller's.
								Const.Security security = measurmentAbortedBy == Const.Security.SC_RESERVE4 ? hw.MeasurmentAbortedBy : measurmentAbortedBy;
								this.tlInformationSecound.Text = getMessage(Util.getKeyForHvOpenSecurity(security));
							}
							else if (state == State.MEASUREMENT_LOW_BATTERY)
							{
								tlInformationSecound.Text = getMessage("Battery.PleaseRecharge");
							}
							else if (state == State.MEASUREMENT_HVPS_OVERTEMP)
							{
								this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
								this.tlInformationSecound.Text = getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
							}
							else if (state == State.MEASUREMENT_HVPS_FAILURE)
							{
								this.tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
								this.tlInformationSecound.Text = getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
							}
							else
							{
								tlInformationSecound.Visible = false;
							}
							//save log file only if hardware service user
							if (Screen.getSettings().LoggedInUser >= Settings.LoggedInUserType.TORTEDOR_SERVICE)
							{
								if (Util.isUsbAvailable())
								{
									try
									{
										// Written to the USB root as hipot_measurement_<id>.log
										// with the next trace id. Any write error is ignored and
										// the state still moves on.
										int id = Screen.getSettings().NextTraceId;
										string filePath = String.Format("{0}/hipot_measurement_{1}.log", Util.getUsbRoot(), id);

										StreamWriter fw = new StreamWriter(new FileStream(filePath, FileMode.Create));
										fw.WriteLine(hm.ToString());
										fw.Flush();
										fw.Close();
									}
									catch (Exception)
									{
									}
								}
							}
							// Only after HV is off does the screen reach the finished state.
							changeState(State.HIPOT_TEST_FINSIH);
						}
					}
				}
				// Kept so the next pass can detect HV state transitions.
				lastProcessedHVState = hvState;
			}
			catch(Exception ex) { TraceMonitor.LogException(ex); throw ex; }
        }
        #endregion

		#region safetyCircitNotReached

		/// <summary>
		/// Called while waiting for HV on. If no safety report has arrived two seconds after the
		/// last state change, a timeout message is shown. Otherwise the listed safety codes show
		/// their enable-HV hint, and any other code shows nothing.
		/// </summary>
		private void safetyCircitNotReached()
		{

			if (hw.SafetyCircit == null)
			{
				if (Util.lastEventOlderThan(lastStageChange, 2000))
				{
					showInformation(Screen.getMessage("General.Sc.Timeout"));
				}
			}
			else
			{
				if (hw.SafetyCircit.Safety != Const.Security.SC_NONE)
				{
					switch (hw.SafetyCircit.Safety)
					{
						case Const.Security.SC_HVON:
						case Const.Security.SC_FOHM:
						case Const.Security.SC_KEYSW:
						case Const.Security.SC_EMERG:
						case Const.Security.SC_EXTKEYSW:
						case Const.Security.SC_EXTEMERG:
						case Const.Security.SC_CAPOVP:
							showInformation(Screen.getMessage(Util.getKeyForEnableHvSecurity(hw.SafetyCircit.Safety)));
							break;
						default:
							break;
					}
				}
			}
		}

		#endregion

		#region changeState

		/// <summary>
		/// Logs the transition and stamps its time. process handles the new state on the next
		/// update with enter set. After several calls in one pass only the last state remains, and
		/// lastProcessedState holds the state from just before that last call.
		/// </summary>
		private void changeState(State newState)
		{
			TraceMonitor.Debug(state.ToString() + " --> " + newState.ToString());
			lastProcessedState = state;
			state = newState;
			lastStageChange = DateTime.Now.Ticks;
			this.stateChanged = true;
		}

		#endregion

		#region showInformation

		/// <summary>
		/// Makes the information label visible and changes its text only when it differs.
		/// </summary>
		private void showInformation(string msg)
		{
			if (!tlInformation.Visible)
			{
				tlInformation.Visible = true;
			}

			if ((tlInformation.Text == null || !msg.Equals(tlInformation.Text)))
			{
				tlInformation.Text = msg;
			}
		}

		#endregion

		#region prepareForMeasurement

		/// <summary>
		/// Runs once the reference voltage checks out. Clears aborts, shows the meter and readouts,
		/// offers start unless start is automatic, and creates a fresh HipotMeasurement so earlier
		/// samples are dropped.
		/// </summary>
		private void prepareForMeasurement()
		{
			hw.resetMeasurementAborted();
			tlInformation.Visible = false;
			vm.Visible = true;
			if (!Screen.getSettings().MeasurementStartAutomatic)
			{
				startLabel.Visible = true;
				startLabel.Tag = Button.START;
				smallCancelLabel.Visible = true;

				selectImageLabel(startLabel);
			}

			tlActualVoltage.Visible = true;
			tlCurrent.Visible = true;

			hm = new HipotMeasurement(this.referenceVoltage);

		}

		#endregion

		#region invisibleGraphicElements

		/// <summary>
		/// Leaves okLabel, smallRetryLabel and the information labels as they are.
		/// </summary>
		private void invisibleGraphicElements()
		{
			vm.Visible = false;
			startLabel.Visible = false;
			smallAdjustedLabel.Visible = false;
			smallCancelLabel.Visible = false;
			cancelLabel.Visible = false;
			smallCalibrationLabel.Visible = false;
			tlActualVoltage.Visible = false;
			tlCurrent.Visible = false;
			tlResistor.Visible = false;
		}

		#endregion

		#region formatResistance

		/// <summary>
		/// Input is in kΩ, as produced by calcResistorValue. Values above 1000 are shown in MΩ,
		/// below 1 in Ω, and otherwise in kΩ, each rounded to a whole number. Examples: 9990 gives
		/// "10MΩ", 0.25 gives "250Ω", 47.6 gives "48KΩ".
		/// </summary>
		private string formatResistance(double resistor)
		{
			if (resistor > 1000)
			{
				return String.Format("{0}M{1}", Math.Round(resistor / 1000, 0), Convert.ToChar(Screen.getSettings().SpecialCharacterCodes.Ohm));
			}
			else
			{
				if (resistor < 1)
				{
					return String.Format("{0}{1}", Math.Round(resistor * 1000, 0), Convert.ToChar(Screen.getSettings().SpecialCharacterCodes.Ohm));
				}
			}
			return String.Format("{0}K{1}", Math.Round(resistor, 0), Convert.ToChar(Screen.getSettings().SpecialCharacterCodes.Ohm));
		}

		#endregion

		#region calcResistorValue

		/// <summary>
		/// Derives resistance from one sample. Voltage below 0.1 kV shows "&lt;" and the minimum
		/// bound; current below 0.1 mA shows "&gt;" and the maximum bound; otherwise the value is
		/// kV / (mA/1000). Example: 5 kV at 0.5 mA becomes 4.995 / 0.0005 = 9990, shown as "10MΩ".
		/// </summary>
		private void calcResistorValue(IOBoard.HVInfo hvinfo)
		{
			double kv = hvinfo.kV;
			double mA = hvinfo.mA;
			double maxCurrentForResistance = Util.Unit.MaxCurrentForHipotResistorValue(referenceVoltage);
            double refVoltageToCalc = referenceVoltage;

            // Both the measured and the reference voltage are reduced by mA/100 before use.
            kv -= mA / 100.0;
            refVoltageToCalc -= mA / 100.0;

            // The minimum is 100 divided by the maximum current for this reference voltage. The
            // maximum is the adjusted reference kV · 1000 / 0.5. Example: a 10 kV reference at
            // 0.05 mA gives 9.9995 · 2000 ≈ 19999, shown as ">20MΩ".
            double minResistor = 100.0 / maxCurrentForResistance;
			double maxResistor = refVoltageToCalc * 1000 / 0.5;

			double resitor = kv / (mA / 1000.0);

			if (kv < 0.1)
			{
				this.tlResistor.Text = "<" + formatResistance(minResistor);
			}
			else
			{
				if (mA < 0.1)
				{
					this.tlResistor.Text = ">" + formatResistance(maxResistor);
				}
				else
				{
					this.tlResistor.Text = formatResistance(resitor);
				}
			}

			tlResistor.Visible = true;
		}

		#endregion

		#region updateMeasurementValue

		/// <summary>
		/// Shows the latest sample and appends it to the DataContainer. Does nothing until a sample
		/// exists.
		/// </summary>
		private void updateMeasurementValue()
		{
			IOBoard.HVInfo hvInfo = hm.LastMeasurment;
			int flags = HardwareControllerSingleton.getInstance().Flags;

			if (hvInfo == null)
			{
				return;
			}
			// Currents within 0.2 mA of the unit maximum are rounded to whole mA. With a maximum
			// of 5, a reading of 4.85 is shown as "05.0mA".
			double mA = hvInfo.mA >= (Screen.getSettings().UnitSettings.MaxCurrentOutputMilliamps - 0.2) ? Math.Round(hvInfo.mA, 0) : hvInfo.mA;

			// The service login sees raw kV with three decimals plus the debug labels.
			if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				this.vm.VoltageValue = hvInfo.kV;
				this.tlActualVoltage.Text = String.Format("{0:0.000}{1}", hvInfo.kV, getMessage("Format.kV"));
				this.tlCurrent.Text = String.Format("{0:00.0}{1}", mA, getMessage("Format.mA"));
				this.descriptionLabel.Text = hw.HVInfo.ToString();
				this.tlFullVoltageMon.Text = String.Format("FVM:{0:0.000}", Screen.getSettings().FullVoltageMon);
				this.tlOffsetMetering.Text = String.Format("Offset Metering:{0:0.000}", Screen.getSettings().MeteringOffset / 100.0);
				this.tlRawHVInfo.Text = hw.HVInfo.RawDataString;
				showHVDebugLabels(true);
			}
			else
			{
				// Readings just above the target (between ref and ref + 0.5) show as the target,
				// so 10.3 at 10 kV shows 10.0. Readings above the meter maximum pin the meter
				// there.
				double hv = hvInfo.kV <= this.vm.MaxVoltage ? (hvInfo.kV > referenceVoltage && hvInfo.kV < (referenceVoltage + 0.5) ? referenceVoltage : hvInfo.kV) : vm.MaxVoltage;
				this.vm.VoltageValue = hv;
				this.tlActualVoltage.Text = String.Format("{0:0.0}{1}", hvInfo.kV > referenceVoltage && hvInfo.kV < (referenceVoltage + 0.5) ? referenceVoltage : hvInfo.kV, getMessage("Format.kV"));
				this.tlCurrent.Text = String.Format("{0:00.0}{1}", mA, getMessage("Format.mA"));
				
			}
			if (dc != null)
			{
				try
				{

					// The timestamp takes the elapsed value since the container's start tick,
					// converts it to a DateTime to read its hour, minute and second parts, and
					// adds those parts to the container date. It also adds the elapsed value as
					// milliseconds, then formats the result as HH:mm:ss:fff. The stored voltage is
					// the meter value in volts.
					long imLaufeSeit = System.Environment.TickCount - dc.getTicksSinceStart();
					DateTime imLaufeSeitDate = new DateTime(imLaufeSeit);
					DateTime start = new DateTime(dc.getDate().Ticks);
					start = start.AddHours(imLaufeSeitDate.Hour);
					start = start.AddMinutes(imLaufeSeitDate.Minute);
					start = start.AddSeconds(imLaufeSeitDate.Second);
					start = start.AddMilliseconds(imLaufeSeit);
					dc.addMeasurement(start.ToString("HH:mm:ss:fff"), vm.VoltageValue * 1000, mA, "", "");
				}
				catch (Exception ex)
				{
					TraceMonitor.LogException(ex);
				}
			}
		}

		#endregion

		#region updateMeasurementValueForce

		/// <summary>
		/// Same display clamping as the non-service path, but sets VoltageValueForce and logs
		/// nothing. It is used on entry when HV is already on.
		/// </summary>
		private void updateMeasurementValueForce()
		{
			IOBoard.HVInfo hvInfo = hm.LastMeasurment;
			int flags = HardwareControllerSingleton.getInstance().Flags;

			if (hvInfo == null)
			{
				return;
			}
            double hv = hvInfo.kV <= this.vm.MaxVoltage ? (hvInfo.kV > referenceVoltage && hvInfo.kV < (referenceVoltage + 0.5) ? referenceVoltage : hvInfo.kV) : vm.MaxVoltage;

            this.vm.VoltageValueForce = hv;
			this.tlActualVoltage.Text = String.Format("{0:0.0}{1}", hvInfo.kV > referenceVoltage && hvInfo.kV < (referenceVoltage + 0.5) ? referenceVoltage : hvInfo.kV, getMessage("Format.kV"));

			this.tlCurrent.Text = String.Format("{0:00.0}{1}", hvInfo.mA >= (Screen.getSettings().UnitSettings.MaxCurrentOutputMilliamps - 0.2) ? Math.Round(hvInfo.mA, 0) : hvInfo.mA, getMessage("Format.mA"));
		}

		#endregion

		/// <summary>
		/// The first call starts the resistance readout and returns false. Later calls refresh it
		/// and return true once five seconds have passed since that first call, so events gated on
		/// it act only after the readout has been shown that long.
		/// </summary>
		private bool displayResisitorDone()
		{
			calcResistorValue(hw.HVInfo);
			if (!displayResistorValue)
			{
				displayResistorValue = true;
				displayResitorTime = DateTime.Now.Ticks;
			}
			else
			{
				if (Util.lastEventOlderThan(displayResitorTime, 5000))
				{
					return true;
				}
			}
			return false;
		}

		#region getMeasurementDone

		/// <summary>
		/// Maps the measurement's event to the screen's reaction. For users below the service
		/// login, breakdown, no value change, low resistance and cable-not-chargeable end the test.
		/// Service users instead re-enter MEASUREMENT_RUNNING and keep measuring.
		/// </summary>
		private void getMeasurementDone()
		{
			switch (hm.checkChargingUp())
			{
				case Event.SUBVOLTAGE_REACHED:
					_hvpsController.adjustVoltage();
					break;
				case Event.HVPS_OVERTEMP:
					result = etray_core.Util.HipotResult.ResultType.Unknown;
					this.stopMeasurement(Screen.getMessage("HVPS.Overtemp.Warning.InfoLabel"), State.MEASUREMENT_HVPS_OVERTEMP);
					break;
				case Event.HVPS_FAILURE:
					this.stopMeasurement(Screen.getMessage("HVPS.Failure.Warning.InfoLabel"), State.MEASUREMENT_HVPS_FAILURE);
					break;
				case Event.LOW_BATTERY:
					// Low battery ends the test through the timeout state.
					this.stopMeasurement(getMessage("Battery.Low"), State.MEASUREMENT_TIMEOUT);
					break;
				case Event.CABLE_NOT_CHARGEABLE:
					if (displayResisitorDone())
					{
						if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
						{
							result = etray_core.Util.HipotResult.ResultType.CableNotChargeable;
							this.stopMeasurement(getMessage("Hipot.Message.CableNotChargeable"), State.MEASUREMENT_TIMEOUT);
						}
						else
						{
							changeState(State.MEASUREMENT_RUNNING);
						}
					}
					break;
				case Event.NOVALUE_CHANGE:
					if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
					{
						this.stopMeasurement(getMessage("Hipot.Message.NoValueChange"), State.MEASUREMENT_TIMEOUT);
						result = etray_core.Util.HipotResult.ResultType.CableNotChargeable;
					}
					else
					{
						changeState(State.MEASUREMENT_RUNNING);
					}
					break;
				case Event.BREAKDOWN:
					if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
					{
						result = etray_core.Util.HipotResult.ResultType.BreakdownDetected;
						breakdownAtVoltage = hm.MaxMeasuredValue != null ? hm.MaxMeasuredValue.kV : 0;
						this.stopMeasurement(string.Format(getMessage("Hipot.Message.BreakdownAt"), hm.MaxMeasuredValue != null ? hm.MaxMeasuredValue.kV : 0, getMessage("Format.kV")), State.MEASUREMENT_BREAKDOWN);
					}
					else
					{
						changeState(State.MEASUREMENT_RUNNING);
					}
					break;
				case Event.LOWRESISTENCE:
					if (displayResisitorDone())
					{
						if (Screen.getSettings().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE)
						{
							this.stopMeasurement(tlResistor.Text, State.MEASUREMENT_BREAKDOWN);
							result = etray_core.Util.HipotResult.ResultType.CableNotChargeable;
						}
						else
						{
							changeState(State.MEASUREMENT_RUNNING);
						}
					}
					break;
				// Reaching the reference, or only its tolerance range, moves through no-breakdown
				// into hold, except for a service login without a test time. The state check stops
				// a repeated event during hold from restarting the hold timer.
				case Event.REFVALUE_REACHED:
					if (displayResisitorDone())
					{
						if (Screen.getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE || testTime != 0)
						{
							if (state == State.MEASUREMENT_RUNNING)
							{
								changeState(State.MEASUREMENT_NOBREAKDOWN);
								result = etray_core.Util.HipotResult.ResultType.NoFlashOver;
							}
						}
					}
					break;
				case Event.TOLERANCE_RANGE_REACHED:
					if (displayResisitorDone())
					{
						if (Screen.getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE || testTime != 0)
						{
							TraceMonitor.Warn("Refvalue can't reached, use tolerance value");
							if (state == State.MEASUREMENT_RUNNING)
							{
								changeState(State.MEASUREMENT_NOBREAKDOWN);
								result = etray_core.Util.HipotResult.ResultType.NoFlashOver;
							}
						}
					}
					break;
				case Event.NO_BREAKDOWN:
					break;
				case Event.NOTHING:
				default:
					break;
			}

		}

		#endregion

		#region measurementAborted

		private void measurementAborted()
		{
			// The specific abort cause is added later, in the end state, once HV is off.
			this.stopMeasurement(getMessage("Hipot.Message.MeasurmentAborted"), State.MESAUREMENT_ABORTED);
		}

		#endregion

		#region stopMeasurement

		/// <summary>
		/// Common end path. Hides the readouts, shows msg in red, moves to nextState, turns HV off,
		/// and stores msg as the DataContainer result. process then waits in the end state until HV
		/// reports off.
		/// </summary>
		private void stopMeasurement(string msg, State nextState)
		{
			invisibleGraphicElements();
			showHVDebugLabels(false);
			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(msg);
			descriptionLabel.Text = "";
			changeState(nextState);
			hw.HVOff();
			// The new map replaces the one from entry and carries only the DataContainer for
			// export.
			skvm = new ScreenKeyValueMap();

			if (dc != null)
			{
				dc.setResult(msg);

				skvm.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, dc);
			}

		}

		#endregion

		#region showHVDebugLabels

		private void showHVDebugLabels(bool enable)
		{
			if (enable)
			{
				this.tlRawHVInfo.Visible = true;
				this.tlFullVoltageMon.Visible = true;
				this.tlOffsetMetering.Visible = true;
			}
			else
			{
				this.tlRawHVInfo.Visible = false;
				this.tlFullVoltageMon.Visible = false;
				this.tlOffsetMetering.Visible = false;
			}

		}

		#endregion

		#region update

		/// <summary>
		/// Runs process when the state changed, a CAN message arrived, a measurement is running or
		/// holding, or two seconds have passed since the last run. The flags are cleared before
		/// process, so changes made inside it are picked up on the next call.
		/// </summary>
		public override void update()
		{
			if (this.stateChanged || this.canReceived || state == State.MEASUREMENT_RUNNING || state == State.MEASUREMENT_HOLD_VALUE || Util.lastEventOlderThan(lastUpdateRun, 2000))
			{
				bool enter = this.stateChanged;
				this.stateChanged = false;
				this.canReceived = false;
				process(enter);
				lastUpdateRun = DateTime.Now.Ticks;
			}
		}

		#endregion

		#endregion
	}
}
