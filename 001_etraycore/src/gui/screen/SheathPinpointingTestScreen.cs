/*
 * Runs a sheath-fault pinpointing run as a state machine driven by polling and CAN traffic.
 * initializeScreen(sea) reads the chosen reference voltage, builds the voltage meter and labels,
 * and picks a start state: a user timeout, an abort from the safety circuit, a resumed measurement
 * if HV is already on, or else the full init sequence. update() is polled and calls process(),
 * which handles the current state once per pass, sends CAN commands through the hardware
 * controller and waits for the flags and actions the board reports back. processCanMessage feeds
 * HV samples into the PinpointingMeasurement and aborts when HV drops or the safety circuit
 * reports a fault. The key handlers move a per-state RingBuffer selection and act on OK; state,
 * stateChanged and lastStageChange are shared by all these paths, and changeState is the usual way
 * to set them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using static etray_core.IOBoard;

using Measurement=etray_core.Measurement;
using HVState=etray_core.Const.HVState;
using UnitType=etray_core.Const.UnitType;
using SafetyCircuit=etray_core.Const.Security;
using Util=etray_core.Util;
using URefStatus=etray_core.Util.HVPS.URefStatus;
using URefMonitorFactory=etray_core.Util.HVPS.URefMonitorFactory;

namespace etray_core.gui.screen
{
	// Inside the namespace, so that it is found before the instruction class etray_core.Action.
	using Action=etray_core.Const.Action;

	public class SheathPinpointingTestScreen : Screen
	{
		/// <summary>
		/// States in which HV is expected to be on. processCanMessage aborts if an ST_HVOFF state
		/// arrives while in one of these, and the up, down and OK keys in these states act on the
		/// MEASUREMENT_RUNNING navigation buffer. The values are ints because the checks cast state
		/// to int before calling Util.contains.
		/// </summary>
		public int[] statesHVON = {
			(int)State.MEASUREMENT_START_BY_USER, (int)State.MEASUREMENT_START_AUTOMATIC,
			(int)State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING, (int)State.MESAUREMENT_ARMPOS_SERPAR_PRE, (int)State.MESAUREMENT_ARMPOS_SERPAR,
			(int)State.MEASUREMENT_ARMPOS_SERPAR_POS, (int)State.MEASUREMENT_CHARGING_UP_PRE, (int)State.MEASUREMENT_CHARGING_UP,
			(int)State.MEASUREMENT_REFERENCEVALUE_REACHED, (int)State.MESAUREMENT_SHOOT_RELEASED_PRE,
			(int)State.MESAUREMENT_SHOOT_RELEASED, (int)State.MEASUREMENT_RUNNING, (int)State.MEASUREMENT_NOBREAKDOWN, (int)State.MEASUREMENT_HVPS_MODE_PRE, (int)State.MEASUREMENT_HVPS_FR,
			(int)State.MEASUREMENT_HVPS_LR, (int)State.MEASUREMENT_HVPS_MODE_POS, (int)State.MEASUREMENT_DC_ON_WAIT, (int)State.MEASUREMENT_DC_OFF_WAIT
        };

		/// <summary>
		/// Handles the event that pm.checkChargingUp returns during MEASUREMENT_CHARGING_UP.
		/// selectChargingEventHandler picks dcPulsedChargingEventHandler for UN_MThump and
		/// defaultChargingEventHandler for every other unit type.
		/// </summary>
		protected delegate void ChargingEventHandlerDelegate(Measurement.Event e);
		/// <summary>
		/// Assigned in both initializeScreen overloads. process calls it without a null check, so
		/// it must be set before the state reaches MEASUREMENT_CHARGING_UP.
		/// </summary>
		protected ChargingEventHandlerDelegate _chargingEventHandlerDelegate = null;

		/// <summary>
		/// startLabel, cancelLabel and okLabel share one bottom-centre position and are shown one
		/// at a time. The two small labels flank that position and are used while a start or cancel
		/// choice is offered.
		/// </summary>
		private SelectableImageLabel startLabel = null;
		private SelectableImageLabel cancelLabel = null;
		private SelectableImageLabel okLabel = null;
		private SelectableImageLabel smallCancelLabel = null;
		private SelectableImageLabel smallAdjustedLabel = null;
		/// <summary>
		/// Watches the HVPS reference voltage. In INIT_HVENABLED it is started when
		/// ST_HVON_DISCHARGED first appears, polled through processFSM until URefComplete, then
		/// stopped and asked for its verdict.
		/// </summary>
		protected Util.HVPS.AbstractURefMonitor _urefMon = null;

		/// <summary>
		/// The numeric order matters. The key handlers treat every state up to SAFETY_CIRCUIT_OK
		/// (14) as the init phase by using &lt;=, so inserting a state before it changes which
		/// navigation buffer the keys drive. The numbers in the comments are the implicit enum
		/// values.
		/// </summary>
		public enum State
		{
			NONE /*0*/,
			
			INIT_PINPOINTING_SCREEN /*1*/,
			
			INIT_ARMPOS_DIRECT_PRE /*2*/,
			INIT_ARMPOS_DIRECT /*3*/,
			INIT_ARMPOS_DIRECT_POS /*4*/,
			
			INIT_ARMPOS_SERPAR_PRE /*5*/,
			INIT_ARMPOS_SERPAR /*6*/,
		    INIT_ARMPOS_SERPAR_POS /*7*/,

			INIT_HVPS_FR /*8*/,
			INIT_HVPS_LR /*9*/,
			INIT_HVPS_MODE_POS /*10*/,

			INIT_HVENABLE_REQUESTED /*11*/,
			INIT_HVENABLED /*12*/,

			INIT_PINPOINTING_TEST /*13*/,
			
			SAFETY_CIRCUIT_OK /*14*/,
			CHOOSE_MEASUREMENT_METHOD /*15*/,
			
			MEASUREMENT_HVPS_MODE_PRE /*16*/,
			MEASUREMENT_HVPS_FR /*17*/,
			MEASUREMENT_HVPS_LR /*18*/,
			MEASUREMENT_HVPS_MODE_POS /*19*/,
	
			MESAUREMENT_METHOD_READY_FOR_START /*20*/,
			MEASUREMENT_START_BY_USER /*21*/,
			MEASUREMENT_START_AUTOMATIC /*22*/,
			MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING /*23*/,

			MESAUREMENT_ARMPOS_SERPAR_PRE /*24*/,
			MESAUREMENT_ARMPOS_SERPAR /*25*/,
			MEASUREMENT_ARMPOS_SERPAR_POS /*26*/,
			MEASUREMENT_CHARGING_UP_PRE /*27*/,
			MEASUREMENT_CHARGING_UP /*28*/,
			MEASUREMENT_DC_ON_WAIT /*29*/,
			MEASUREMENT_DC_OFF_WAIT /*30*/,
			MEASUREMENT_REFERENCEVALUE_REACHED /*31*/,
			MESAUREMENT_TOLERANCEBAND_REACHED /*32*/,
			MESAUREMENT_SHOOT_RELEASED_PRE /*33*/,
			MESAUREMENT_SHOOT_RELEASED /*34*/,
			
			MEASUREMENT_RUNNING /*35*/,
			MEASUREMENT_BREAKDOWN /*36*/,
			MEASUREMENT_LOW_BATTERY /*37*/,
			MEASUREMENT_TIMEOUT /*38*/,
			MEASUREMENT_TIMEOUT_USER /*39*/,
			MEASUREMENT_HVPS_FAILURE /*40*/,
			MEASUREMENT_HVPS_OVERTEMP /*41*/,

			MEASUREMENT_NOBREAKDOWN /*42*/,
			MESAUREMENT_ABORTED /*43*/,
			MESAUREMENT_FINISH /*44*/,

			USER_ADJUST_VALUE /*45*/,
			USER_CANCEL_MEASUREMENT /*46*/,
	
			PINPOINTING_TEST_FINSIH /*47*/
		}

		public enum Button
		{
			START, ADJUST, CANCEL, OK
		}

		/// <summary>
		/// Passed to leaveScreenEvent to tell the controller how the screen ended. It carries the
		/// button and the state at that moment: ADJUST from USER_ADJUST_VALUE, or OK from
		/// PINPOINTING_TEST_FINSIH.
		/// </summary>
		public class SheathPinpointingTestScreenEventArgs : ScreenEventArgs
		{
			private Button chosenItem;
			private State lastState;

			public SheathPinpointingTestScreenEventArgs()
			{

			}

			public SheathPinpointingTestScreenEventArgs(Button field, State lastState)
			{
				chosenItem = field;
				this.lastState = lastState;
			}

			public Button ChosenItem
			{
				get { return chosenItem; }
				set { chosenItem = value; }
			}

			public State LastState
			{
				get { return lastState; }
				set { lastState = value; }
			}
		}

		/// <summary>
		/// Current step of the state machine. NONE keeps update() from running process until
		/// initializeScreen(sea) has chosen a start state.
		/// </summary>
		protected State state = State.NONE;

		/// <summary>
		/// Target in kV, taken from the previous screen. It sets vm.MaxKv, the capacitor switch
		/// position (CapSwitch), the HVPS range choice and the byte reference sent to the board,
		/// and the displayed voltage is clamped to it.
		/// </summary>
		private double referenceVoltage;

		private VoltageMeter vm = null;
		/// <summary>
		/// Set by changeState, focus, every CAN message and the fault handlers. update() runs
		/// process() when it is true and clears it first, so a change made during that pass
		/// triggers another pass.
		/// </summary>
		private bool stateChanged = false;

		/// <summary>
		/// DateTime ticks of the last changeState. It is the basis of the 2000 ms timeouts in
		/// INIT_HVENABLE_REQUESTED and CHOOSE_MEASUREMENT_METHOD, the 5000 ms limit in
		/// MESAUREMENT_SHOOT_RELEASED, and the tolerance-band hold. Fault handlers that assign
		/// state directly do not refresh it.
		/// </summary>
		protected long lastStageChange = 0;
		/// <summary>
		/// Environment.TickCount masked with int.MaxValue, so the stored value stays non-negative
		/// after TickCount wraps to negative numbers. These two fields mark the start of the on and
		/// off phases of M-Thump pulsed charging.
		/// </summary>
		protected int milliseconds_at_DC_ON = 0;
		protected int milliseconds_at_DC_OFF = 0;
		/// <summary>
		/// DateTime ticks, refreshed on every pass in MESAUREMENT_SHOOT_RELEASED.
		/// MEASUREMENT_REFERENCEVALUE_REACHED waits 5000 ms past it before releasing the next shot,
		/// and MEASUREMENT_CHARGING_UP uses it to time how long the no-breakdown message stays up.
		/// </summary>
		private long lastShootReleased = 0;
		/// <summary>
		/// True after a shot without breakdown. While it is set, CHARGING_UP_PRE and CHARGING_UP
		/// keep the voltage and current labels hidden so the no-breakdown message stays visible for
		/// 5 s.
		/// </summary>
		private bool lastShootNoBreakdown = false;

		/// <summary>
		/// HV state seen at the end of the previous full process() pass. Comparing it with the
		/// current one detects the first pass in ST_HVON_DISCHARGED, so _urefMon.Start runs once
		/// per entry.
		/// </summary>
		private HVState lastProcessedHVState = HVState.ST_NONE;
		private State lastProcessedState = State.NONE;

		/// <summary>
		/// tlActualVoltage, tlCurrent and tlVMInformation all sit on the row at scaled height 260.
		/// Code that shows the message label hides the voltage and current labels, and the reverse,
		/// so that they do not overlap.
		/// </summary>
		protected TextLabel tlActualVoltage = null;
		protected TextLabel tlCurrent = null;
		protected TextLabel tlInformation = null;
		private TextLabel tlInformationSecound = null;
		protected TextLabel tlVMInformation = null; //for voltage meter
		// Energy on discharge-cap
		public TextLabel tlEnergy = new TextLabel();  // energy of Cap (equal energy at outputs)		

		/// <summary>
		/// Three selection buffers keyed by INIT_PINPOINTING_TEST,
		/// MESAUREMENT_METHOD_READY_FOR_START and MEASUREMENT_RUNNING. The key handlers pick one by
		/// state group rather than by exact state, so many states share each buffer.
		/// </summary>
		private Dictionary<State, RingBuffer<Button>> navigation = null;

		protected HardwareController hw = null;
		/// <summary>
		/// Created lazily by prepareForMeasurement or prepareForAutomaticMeasurement with the
		/// reference voltage. processCanMessage and the charging states use it without a null check
		/// and rely on one of those calls having run first.
		/// </summary>
		protected PinpointingMeasurement pm = null;

		/// <summary>
		/// In the finish display of MESAUREMENT_ABORTED, this sentinel value means no source was
		/// recorded here, and hw.MeasurmentAbortedBy is shown instead.
		/// </summary>
		private SafetyCircuit measurmentAbortedBy = SafetyCircuit.SC_RESERVE4; //default RESERVE4 ==> not initialized

		protected bool prepareForMeasurementCalled = false;

		public SheathPinpointingTestScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SheathPinpointingTestScreen, size, etrayScreen)
		{ 
		}
		
		/// <summary>
		/// Releases the voltage meter that initializeScreen(sea) creates for each run and clears
		/// hw, so the next initializeScreen(sea) fetches the hardware singleton again. The labels
		/// created once in initializeScreen() stay in etrayScreen.Controls.
		/// </summary>
		public override void Dispose(bool disposeAll)
		{
			hw = null;

			if(vm != null)
			{
				etrayScreen.Controls.Remove(vm);
				vm.Dispose();
				vm = null;
			}
		}

		/**
         * This method call is triggered after a screen change (gets selected)
         */
		public override void focus()
		{
			// Forces process() to run on the next update() so the screen redraws its current state
			// after a switch.
			stateChanged = true;
		}

		/// <summary>
		/// True for the automatic start, charging and shooting states, including NOBREAKDOWN.
		/// MEASUREMENT_START_BY_USER, the DC wait states and the HVPS mode states are not part of
		/// it.
		/// </summary>
		private bool isMeasurementRunning()
		{
			return state == State.MEASUREMENT_START_AUTOMATIC || state == State.MEASUREMENT_CHARGING_UP_PRE || state == State.MEASUREMENT_CHARGING_UP
				|| state == State.MEASUREMENT_REFERENCEVALUE_REACHED || state == State.MESAUREMENT_SHOOT_RELEASED_PRE
				|| state == State.MESAUREMENT_SHOOT_RELEASED	|| state == State.MEASUREMENT_NOBREAKDOWN;
		}

		/**
         * This method is called from EtrayScreen at start-time.
         */
		public override void initializeScreen()
		{
			// Runs once when the application starts. It builds the labels and navigation buffers
			// that are kept across runs; the per-run widgets come from initializeScreen(sea).
			base.initializeScreen();

			etrayScreen.turnNavigationLabelOff();
			CaptionLabel.Text = getMessage("SheathPinpointing.Caption");

			cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.CANCEL);
			startLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
			okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
			smallAdjustedLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_ADJUST);
			smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);

			navigation = new Dictionary<State, RingBuffer<Button>>();

			// The init-phase choice offers CANCEL and ADJUST, with CANCEL preselected.
			// valueChanged mirrors the selection onto the large cancel label and the small adjust
			// label.
			RingBuffer<Button> selectFaultFinishNav = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.ADJUST });
			selectFaultFinishNav.Current = Button.CANCEL;
			selectFaultFinishNav.valueChanged += new EventHandler<EventArgs>(delegate(Object sender, EventArgs ea)
			{
				// The handler reads the buffer through the dictionary rather than the local
				// variable, so it depends on the Add below having run before any key press.
				cancelLabel.Selected = navigation[State.INIT_PINPOINTING_TEST].Current == Button.CANCEL;
				smallAdjustedLabel.Selected = navigation[State.INIT_PINPOINTING_TEST].Current == Button.ADJUST;
			});
			navigation.Add(State.INIT_PINPOINTING_TEST, selectFaultFinishNav);

			// The manual-start choice orders CANCEL, START and ADJUST, so next and prev step
			// through START in the middle. START is the default, and handlePrepareForMeasurement
			// resets it to START for each run.
			RingBuffer<Button> methodFinishNav = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.START, Button.ADJUST });
			methodFinishNav.Current = Button.START;
			methodFinishNav.valueChanged += new EventHandler<EventArgs>(delegate(Object sender, EventArgs ea)
			{
				smallCancelLabel.Selected = navigation[State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.CANCEL;
				smallAdjustedLabel.Selected = navigation[State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.ADJUST;
				startLabel.Selected = navigation[State.MESAUREMENT_METHOD_READY_FOR_START].Current == Button.START;
			});
			navigation.Add(State.MESAUREMENT_METHOD_READY_FOR_START, methodFinishNav);

			// The running-phase choice offers CANCEL and ADJUST. It is used by every state in
			// statesHVON, and noBreakdownDetected can preselect ADJUST in it.
			RingBuffer<Button> measurementNav = new RingBuffer<Button>(new Button[] { Button.CANCEL, Button.ADJUST});
			measurementNav.Current = Button.CANCEL;
			measurementNav.valueChanged += new EventHandler<EventArgs>(delegate(Object sender, EventArgs ea)
			{
				cancelLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.CANCEL;
				smallAdjustedLabel.Selected = navigation[State.MEASUREMENT_RUNNING].Current == Button.ADJUST;				
			});
			navigation.Add(State.MEASUREMENT_RUNNING, measurementNav);

			smallCancelLabel.Visible = false;
			// The small cancel label sits left of the start label's footprint, with a scaled 10
			// gap, and 50 scaled units above the bottom. Example: with display width 320, start
			// width 100, small label width 40 and a scaled gap of 10, x = 160 - 50 - 10 - 40 = 60.
			smallCancelLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2 - Util.scaledWidth(10) - smallCancelLabel.Size.Width,
					getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallCancelLabel.Size.Height);

			smallAdjustedLabel.Visible = false;
			// The mirror of the small cancel label: it starts 10 scaled units right of the start
			// label's right edge, so with the numbers above x = 160 + 50 + 10 = 220.
			smallAdjustedLabel.Location = new Point(getSettings().DisplaySize.Width / 2 + startLabel.Size.Width / 2 + Util.scaledWidth(10),
					getSettings().DisplaySize.Height - Util.scaledHeight(50) - smallAdjustedLabel.Size.Height);		

			startLabel.Location = new Point(getSettings().DisplaySize.Width / 2 - startLabel.Size.Width / 2, getSettings().DisplaySize.Height - Util.scaledHeight(50) - startLabel.Size.Height);
			startLabel.Visible = false;

			// Cancel and OK reuse the start label's spot. The states decide which one is visible.
			cancelLabel.Location = startLabel.Location;
			cancelLabel.Visible = false;
						
			okLabel.Location = startLabel.Location;
			okLabel.Visible = false;

			Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
			// A monitor is built here and again in initializeScreen(sea), so each run starts with
			// a fresh monitor for the configured unit type, voltage and ThVoltage.
			_urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(c.UnitType, c.Voltage, c.ThVoltage);

			etrayScreen.Controls.Add(startLabel);
			etrayScreen.Controls.Add(cancelLabel);
			etrayScreen.Controls.Add(okLabel);
			etrayScreen.Controls.Add(smallAdjustedLabel);
			etrayScreen.Controls.Add(smallCancelLabel);

			// Chosen by unit type, so that UN_MThump runs pulsed DC charging and other units run
			// the reference-value and shot cycle.
			this._chargingEventHandlerDelegate = selectChargingEventHandler(getSettings().UnitSettings.UnitType);
		}

		public override bool possibleSwitchOff()
		{
			return false;
		}

		/**
		 * initializeScreen method
		 * is called from main data controller when
		 * the inheriting class is the next active. 
		 * 
		 * Attribute keyValues contains all relevant
		 * data from last screen
		 */
		public override void initializeScreen(ScreenStatePersistenz sea)
		{
			// Runs at the start of every pinpointing run. It builds the per-run widgets, fetches
			// hw if Dispose cleared it, and chooses the first state from the map left by the
			// previous screen.
			base.initializeScreen(sea);

			ScreenKeyValueMap map = (ScreenKeyValueMap)sea;			

			// An unboxing cast, so it throws if the SELECTEDVOLTAGE key is missing or the stored
			// value is not a boxed double.
			referenceVoltage = (double)map.Value(HipotSelectVoltageScreen.SELECTEDVOLTAGE);
		

			// A new meter per run, scaled to the reference voltage, added to the controls below
			// and removed again in Dispose.
			vm = new VoltageMeter();
			vm.MaxKv = referenceVoltage;
			vm.VoltageValueForce = 0;
			vm.Size = new Size(getSettings().DisplaySize.Width, 160);
			vm.Location = new Point(0, 100);
			vm.Visible = false;
			
			tlInformation = new TextLabel();
			tlInformation.Font = getSettings().getDefaultFont;
			tlInformation.Size = new Size(getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
			tlInformation.Location = new Point(0, Util.scaledHeight(180));
			tlInformation.Visible = false;


			tlInformationSecound = new TextLabel();
			tlInformationSecound.Font = getSettings().getSmallFont;
			tlInformationSecound.Size = new Size(getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
			tlInformationSecound.Location = new Point(0, Util.scaledHeight(250));
			tlInformationSecound.Visible = false;
			
			tlVMInformation = new FlashingLabel();
			tlVMInformation.Font = getSettings().getSmallFont;
			tlVMInformation.SolidBrush = Const.SolidBrush.SignalRed;
			tlVMInformation.Alignment = StringAlignment.Center;
			tlVMInformation.Size = new Size(getSettings().DisplaySize.Width, tlVMInformation.GetPreferedSize().Height);
			tlVMInformation.Location = new Point(0, Util.scaledHeight(260));
			tlVMInformation.Visible = false;


			tlActualVoltage = new TextLabel();
			tlActualVoltage.Font = getSettings().getDefaultFont;
			// The width is measured for a two-digit sample, "10.0" plus the kV unit text, so
			// readings up to 99.9 kV fit. The label is centred on the display.
			tlActualVoltage.Size = tlActualVoltage.GetPreferedSize(string.Format("{0:00.0}{1}", 10, getMessage("Format.kV")));
			tlActualVoltage.Alignment = StringAlignment.Center;
			tlActualVoltage.Location = new Point(getSettings().DisplaySize.Width / 2 - tlActualVoltage.Size.Width / 2, Util.scaledHeight(260));
			tlActualVoltage.Visible = false;
			tlActualVoltage.Text = string.Format("{0:0.0}{1}", 0, getMessage("Format.kV"));

			tlCurrent = new TextLabel();
			tlCurrent.Font = getSettings().getSmallFont;
			// Sized for a two-digit current sample, "10.00" plus the mA unit text, and placed 60
			// scaled units from the left.
			tlCurrent.Size = tlCurrent.GetPreferedSize(string.Format("{0:00.00}{1}", 10, getMessage("Format.mA")));
			tlCurrent.Alignment = StringAlignment.Near;
			tlCurrent.Text = string.Format("{0:0.00}{1}", 0, getMessage("Format.mA"));
			tlCurrent.Visible = false;
			tlCurrent.Location = new Point(Util.scaledWidth(60), Util.scaledHeight(260));

			tlEnergy = new TextLabel();
			tlEnergy.Font = getSettings().getSmallFont;
			// Sized for eight characters, right-aligned, and placed 60 scaled units in from the
			// right edge on the same row as the voltage and current labels.
			tlEnergy.Size = tlActualVoltage.GetPreferedSize("########");
			tlEnergy.Alignment = StringAlignment.Far;
			tlEnergy.Visible = false;
			tlEnergy.Location = new Point(getSettings().DisplaySize.Width - tlEnergy.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));

			etrayScreen.Controls.Add(vm);
			etrayScreen.Controls.Add(tlCurrent);
			etrayScreen.Controls.Add(tlActualVoltage);
			etrayScreen.Controls.Add(tlInformation);
			etrayScreen.Controls.Add(tlInformationSecound);			
			etrayScreen.Controls.Add(tlVMInformation);

			// Energy calculation only for thump5, not for flashups
			CommandActionStrategy unitSettings = CommandActionStrategyFactory.createSheathFaultCapStrategy(getSettings().UnitSettings.UnitType);
			// tlEnergy is added to the controls only when the strategy's required flags differ
			// from this fixed value. updateEnergyLabel still sets its text on every measurement
			// update either way.
			if (unitSettings.getRequiredFlags() != 65536)
			{
				etrayScreen.Controls.Add(tlEnergy);
			}
						
			// Brought to the front so these labels draw over the voltage meter, which overlaps
			// their row. They are then hidden until a state shows them.
			tlVMInformation.BringToFront();
			tlVMInformation.Visible = false;
			tlActualVoltage.BringToFront();
			tlActualVoltage.Visible = false;			

			// hw is null here after Dispose, so each run fetches the singleton again.
			if (hw == null)
			{
				hw = HardwareControllerSingleton.getInstance();
			}

			Settings.UnitConfig c = SettingsSingleton.getInstance().UnitSettings;
			_urefMon = Util.HVPS.URefMonitorFactory.createURefMonitor(c.UnitType, c.Voltage, c.ThVoltage);

			// Start-state priority: a true TIMEOUT flag wins, then any SAFETY_CIRCUIT entry, then
			// HV already on, which resumes measuring without the init sequence, and otherwise the
			// full init sequence from INIT_PINPOINTING_SCREEN.
			if (map.ContainsKey(SelectVoltageScreenWithHVSupport.TIMEOUT) && (bool)map.Value(SelectVoltageScreenWithHVSupport.TIMEOUT))
			{
				measuermentUserTimeout();
			}
			else if (map.ContainsKey(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT))
			{
				this.measurmentAbortedBy = (SafetyCircuit)map.Value(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT);
				measuermentAborted();
			}
			else if (hw.State != null && hw.State.HVState == HVState.ST_HVON)
			{
				prepareForAutomaticMeasurement();
				// Uses hw.HVInfo with force set, so the meter jumps to the present voltage instead
				// of following it from zero.
				updateMeasurementValueForce();

				if (getSettings().UnitSettings.HasSwitchSerialParallel)
				{
					double actVoltage = hw.HVInfo == null ? 0.0 : hw.HVInfo.kV;
					Int32 cap = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);

					// Discharging is needed when the present voltage is above the new target or
					// any bit of the required capacitor switch flag is missing. Example: target 8
					// kV with 12 kV still present takes the discharging path.
					if (actVoltage > referenceVoltage || cap != (hw.Flags & cap))
                    {
						showVMInformation(getMessage("SheathPinpointing.Message.Discharging"));
						hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());
						// The discharging state waits in process for ST_HVON_DISCHARGED, then goes
						// through the capacitor switch and HVPS range steps before charging.
						changeState(State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING);
					}
					else
                    {
						changeState(State.MEASUREMENT_START_AUTOMATIC);
					}
				}
				else if (Util.UnitDecoder.isMThump5_SingleStage())
                {
					// For single-stage thump units the HVPS range flags must match the target
					// voltage. Otherwise the hipot message is sent and the run waits in the
					// discharging state like above.
					if (Util.HVPS.areFlagsCorrectForVoltage(referenceVoltage, hw.Flags))
						changeState(State.MEASUREMENT_START_AUTOMATIC);
					else
					{
						showVMInformation(getMessage("SheathPinpointing.Message.Discharging"));
						hw.Connector.sendMessage(MessageUtil.CreateHipotMessage());
						changeState(State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING);
					}
				}
				else
                {
					changeState(State.MEASUREMENT_START_AUTOMATIC);
				}
			}
			else
			{
				changeState(State.INIT_PINPOINTING_SCREEN);
			}

			// Picked again per run, so the handler matches the unit type configured at that
			// moment.
			this._chargingEventHandlerDelegate = selectChargingEventHandler(getSettings().UnitSettings.UnitType);
		}

		/**
         * Call from main controller
         */
		public override void processCanMessage(Signal signal)
		{
			// Every message marks the screen dirty, so update() runs process on its next call and
			// reacts to the new hardware state.
			stateChanged = true;

			if (signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT || signal.SignalTyp == Const.Signal.SI_STATE)
			{
				// Both signal types carry the board state, so the HV state is read from either.
				HVState hvState = ((IOBoard.State)signal).HVState;

				// HV dropping to off in any state that expects HV on ends the run as aborted.
				if (Util.contains(statesHVON, (int)this.state) && hvState == HVState.ST_HVOFF)
				{
					measuermentAborted();
				}
			}

			if (state == State.MEASUREMENT_CHARGING_UP || state == State.MESAUREMENT_SHOOT_RELEASED_PRE 
				|| state == State.MESAUREMENT_SHOOT_RELEASED || state == State.MEASUREMENT_DC_ON_WAIT || state == State.MEASUREMENT_DC_OFF_WAIT)
			{
				// HV samples are recorded together with the latest LV info only in the charging,
				// shooting and DC pulse states. pm exists by then because both prepare methods run
				// before these states are reached.
				if (signal.SignalTyp == Const.Signal.SI_HVINFO)
				{
					pm.Add(new Measurement.LVHVInfo((HVInfo)signal, hw.LVInfo));
					updateMeasurementValue();
				}
			}

			if (state == State.MESAUREMENT_SHOOT_RELEASED_PRE)
			{
				// The shot counts as released only when the board reports the AC_ReleaseShoot
				// action. process then times out if this does not follow within its checks.
				if (signal.SignalTyp == Const.Signal.SI_STATE && ((IOBoard.State)signal).Action == Action.AC_ReleaseShoot)
				{
					changeState(State.MESAUREMENT_SHOOT_RELEASED);
				}
			}

			if (state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING)
			{
				// While discharging, pm is not fed, so the meter and labels are updated straight
				// from the message.
				if (signal.SignalTyp == Const.Signal.SI_HVINFO)
				{
					HVInfo hvInfo = (HVInfo)signal;
					updateMeasurementValue(hvInfo.kV, hvInfo.mA, false);
				}
			}

			// A safety-circuit fault while HV is expected on records its source for the finish
			// text and aborts the run.
			if (Util.contains(statesHVON, (int)this.state) && signal.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT
				&& ((SafetyCircit)signal).Safety != SafetyCircuit.SC_NONE) {
				measurmentAbortedBy = ((SafetyCircit)signal).Safety;
				measuermentAborted();
			}
		}

		/// <summary>
		/// The down key steps the active buffer backwards. The init group is every state up to
		/// SAFETY_CIRCUIT_OK; states in no group ignore the key.
		/// </summary>
		public override void downPressEvent(object sender, EventArgs ea)
		{
			if (state <= State.SAFETY_CIRCUIT_OK)
			{
				navigation[State.INIT_PINPOINTING_TEST].prev();
			}
			else if (state == State.MESAUREMENT_METHOD_READY_FOR_START)
			{
				navigation[State.MESAUREMENT_METHOD_READY_FOR_START].prev();
			}
			else if (Util.contains(statesHVON, (int)this.state))
			{
				navigation[State.MEASUREMENT_RUNNING].prev();
			}
		}

		/// <summary>
		/// Same grouping as downPressEvent, but steps forward.
		/// </summary>
		public override void upPressEvent(object sender, EventArgs ea)
		{
			if (state <= State.SAFETY_CIRCUIT_OK)
			{
				navigation[State.INIT_PINPOINTING_TEST].next();
			}
			else if (state == State.MESAUREMENT_METHOD_READY_FOR_START)
			{
				navigation[State.MESAUREMENT_METHOD_READY_FOR_START].next();
			}
			else if (Util.contains(statesHVON, (int)state))
			{
				navigation[State.MEASUREMENT_RUNNING].next();
			}
		}

		/// <summary>
		/// Acts on the current selection of the buffer for the state group. In the finish state OK
		/// leaves the screen; other states ignore the key.
		/// </summary>
		public override void okReleaseEvent(object sender, EventArgs ea)
		{
			if(state <= State.SAFETY_CIRCUIT_OK)
			{
				Button selectedItem = navigation[State.INIT_PINPOINTING_TEST].Current;

				switch (selectedItem)
				{
					case Button.ADJUST:
						// HV is switched off before leaving to adjust the voltage. In the running
						// group, the adjust choice below instead sets the reference voltage to 0.
						hw.HVOff();
						changeState(State.USER_ADJUST_VALUE);
						break;
					case Button.CANCEL:
						changeState(State.USER_CANCEL_MEASUREMENT);
 						// SC_NONE replaces the SC_RESERVE4 sentinel, so the finish text reports
 						// this value rather than hw.MeasurmentAbortedBy. measuermentAborted then
 						// moves on from USER_CANCEL_MEASUREMENT to MESAUREMENT_ABORTED at once.
 						this.measurmentAbortedBy = SafetyCircuit.SC_NONE;
					    measuermentAborted();
						break;
					default:
						break;
				}
			}
			else if (state == State.MESAUREMENT_METHOD_READY_FOR_START)
			{
				Button selectedItem = navigation[State.MESAUREMENT_METHOD_READY_FOR_START].Current;

				switch (selectedItem)
				{
					case Button.ADJUST:
						hw.HVOff();
						changeState(State.USER_ADJUST_VALUE);
						break;
					case Button.START:
						changeState(State.MEASUREMENT_START_BY_USER);
						break;
					case Button.CANCEL:
						this.measurmentAbortedBy = SafetyCircuit.SC_NONE;
						measuermentAborted();
						break;
					default:
						break;
				}
			}
			else if (Util.contains(statesHVON, (int)this.state))
			{
				Button selectedItem = navigation[State.MEASUREMENT_RUNNING].Current;
				switch (selectedItem)
				{
					case Button.ADJUST:
						// Setting the reference voltage to 0 stops charging before the screen is
						// left through USER_ADJUST_VALUE on the next process pass.
						hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));
						changeState(State.USER_ADJUST_VALUE);
						break;
					case Button.CANCEL:
						this.measurmentAbortedBy = SafetyCircuit.SC_NONE;
						measuermentAborted();
						break;
					default:
						break;
				}
			}
			else if(state == State.PINPOINTING_TEST_FINSIH)
			{
				// OK is accepted only in the final state, after HV has been reported off.
				leaveScreenEvent(new SheathPinpointingTestScreenEventArgs(Button.OK,state));
			}
		}

		/**
         * All internal processing happens here.
         *
         * ********** State Diagram **********
         *
         *  INIT_PINPOINTING_SCREEN
         *  |
         *  v
         *  INIT_ARMPOS_DIRECT_PRE
         *  |
         *  v
         *  INIT_ARMPOS_DIRECT
         *  |
         *  v
         *  INIT_ARMPOS_DIRECT_POS
         *  |
         *  v
         *  INIT_ARMPOS_SERPAR_PRE
         *  |
         *  v
         *  INIT_ARMPOS_SERPAR
         *  |
         *  v
         *  INIT_ARMPOS_SERPAR_POS
         *  |
         *  v
         *  INIT_HVPS_FR/LR
         *  |
         *  v
         *  INIT_HVPS_MODE_POS
         *  |
         *  v
         *  INIT_HVENABLE_REQUESTED
         *  |
         *  |-------------------------------
         *  v                              |
         *  INIT_HVENABLED                 | (WAIT_FOR_SAFETY)
         *  |                              |
         *  |-------------------------------
         *  v
         *  SAFETY_CIRCUIT_OK
         *  |
         *  v
         *  CHOOSE_MEASUREMENT_METHOD
         *
         *
         *
         **/
		protected void process()
		{
			// Any exception, including the "Backend Timeout" from handleTimeout, is logged
			// together with the current state and then rethrown to the caller of process.
			try
			{

				// ST_NONE stands in until the board has sent a state. Several branches below still
				// read hw.State directly.
				HVState hvState = hw.State == null ? HVState.ST_NONE : hw.State.HVState;

				// The first pass shows cancel and adjust with cancel selected; the init navigation
				// buffer starts on CANCEL to match.
				if (state == State.INIT_PINPOINTING_SCREEN)
				{
					cancelLabel.Visible = true;
					cancelLabel.Selected = true;
					smallAdjustedLabel.Visible = true;
										
					changeState(State.INIT_ARMPOS_DIRECT_PRE);
				}
				else if (state == State.INIT_ARMPOS_DIRECT_PRE)
				{
					// Units with an arm direct switch wait until the board is idle, meaning
					// AC_NONE or AC_WaitingForNominal. Any other action only shows its switching
					// message, and the check is repeated on the next pass.
					if (getSettings().UnitSettings.HasSwitchArmDirect)
					{
						if (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal)
						{
							// WAIT4NOMINAL not yet set means the switch to direct has not
							// completed, so CM_SwitchToDirect is sent and the next state waits for
							// the flag.
							if ((hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_WAIT4NOMINAL) != (int)Const.HVSTATEFLAG.HFLAG_WAIT4NOMINAL)
							{
								if (hw.State.Action == Action.AC_SwitchingToDirect)
								{
									changeState(State.INIT_ARMPOS_DIRECT);
								}
								else
								{
									hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToDirect));
									changeState(State.INIT_ARMPOS_DIRECT);
								}
							}
							else
							{
								changeState(State.INIT_ARMPOS_DIRECT_POS);
							}
						}
						else
						{
							showInformation(Util.getSwitchingToMsg(hw.State.Action));
						}
					}
					else
					{
						changeState(State.INIT_ARMPOS_DIRECT_POS);
					}
				}
				else if (state == State.INIT_ARMPOS_DIRECT)
				{
					// The switch is done when the flag is set and the board is idle again. Until
					// then the switching message is refreshed.
					if ((hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_WAIT4NOMINAL) == (int)Const.HVSTATEFLAG.HFLAG_WAIT4NOMINAL
						&& (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal))
					{
						changeState(State.INIT_ARMPOS_DIRECT_POS);
					}
					else
					{
						if (hw.State.Action == Action.AC_SwitchingToDirect)
						{
							showInformation(Util.getSwitchingToMsg(Action.AC_SwitchingToDirect));
						}
					}
				}
				else if (state == State.INIT_ARMPOS_DIRECT_POS)
				{
					changeState(State.INIT_ARMPOS_SERPAR_PRE);
				}
				else if (state == State.INIT_ARMPOS_SERPAR_PRE)
				{
					// Needed when the unit has a serial/parallel switch or is single-stage thump.
					// Example: required flags 0b0110 with hw.Flags 0b0100 gives 0b0100, which is
					// not 0b0110, so the strategy's command is sent.
					if (canSwitchCapPosition())
					{
						UnitType u = getSettings().UnitSettings.UnitType;
						CommandActionStrategy unitSettings = CommandActionStrategyFactory.createSheathFaultCapStrategy(u);

						if ((hw.Flags & unitSettings.getRequiredFlags()) != unitSettings.getRequiredFlags())
						{
							// The command is sent only while the board is idle. Otherwise the
							// state stays unchanged and is checked again on the next pass.
							if (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal)
							{
								hw.Connector.sendMessage(new CanMessage(unitSettings.getCommand()));
								showInformation(Util.getSwitchingToMsg(unitSettings.getAction()));
								changeState(State.INIT_ARMPOS_SERPAR);
							}
						}
						else
						{
							changeState(State.INIT_ARMPOS_SERPAR_POS);
						}
					}
					else
					{
						changeState(State.INIT_ARMPOS_SERPAR_POS);
					}
				}
				else if (state == State.INIT_ARMPOS_SERPAR)
				{
					UnitType u = getSettings().UnitSettings.UnitType;
					CommandActionStrategy unitSettings = CommandActionStrategyFactory.createSheathFaultCapStrategy(u);

					// Advances only when all required bits are set and the board is idle, so a
					// switch in progress keeps the screen here.
					if (unitSettings.getRequiredFlags() == (hw.Flags & unitSettings.getRequiredFlags())
						&& (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal))

					{
						changeState(State.INIT_ARMPOS_SERPAR_POS);
					}
				}
				else if (state == State.INIT_ARMPOS_SERPAR_POS)
				{
					if (Util.UnitDecoder.isMThump5_SingleStage())
					{
						// The HPD message with false requests full range and with true requests
						// low range. The next state waits for the matching FORCE flag; if the flag
						// already fits, the range step is skipped.
						if (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal)
						{
							if (Util.HVPS.isConsideredFullRange(this.referenceVoltage) &&  ((int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE) != (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE))
							{
								hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
								changeState(State.INIT_HVPS_FR);
							}
							else if (Util.HVPS.isConsideredLowRange(this.referenceVoltage) && ((int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE) != (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE))
							{
								hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
								changeState(State.INIT_HVPS_LR);
							}
							else
							{
								changeState(State.INIT_HVPS_MODE_POS);
							}
						}
					}
					else
                    {
						changeState(State.INIT_HVPS_MODE_POS);
                    }
				}
				else if (state == State.INIT_HVPS_LR)
				{
					if (((int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE) == (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE))
					{
						changeState(State.INIT_HVPS_MODE_POS);
					}
				}
				else if (state == State.INIT_HVPS_FR)
				{
					if (((int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE) == (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE))
					{
						changeState(State.INIT_HVPS_MODE_POS);
					}
				}
				else if (state == State.INIT_HVPS_MODE_POS)
				{
					// Requests HV enable once and then waits for the board to report ST_HVENABLED
					// or ST_HVREADY.
					hw.EnableHV();
					changeState(State.INIT_HVENABLE_REQUESTED);
				}
				else if (state == State.INIT_HVENABLE_REQUESTED)
				{
					switch (hvState)
					{
						case HVState.ST_HVENABLED:
						case HVState.ST_HVREADY:
							changeState(State.INIT_HVENABLED);
							break;
						default:
							// The enable must be reported within 2000 ms of entering the state.
							// Otherwise handleTimeout throws and process logs and rethrows.
							if (Util.lastEventOlderThan(lastStageChange, 2000))
							{
								this.handleTimeout();
							}
							break;
					}
				}
				else if (state == State.INIT_HVENABLED)
				{
					switch (hvState)
					{
						case HVState.ST_HVOFF:
							measuermentAborted();
							break;
						case HVState.ST_HVENABLED:
						case HVState.ST_HVREADY:
							// HV is enabled but not on, so the safety circuit is still open and
							// its reason is shown.
							safetyCircitNotReached();
							break;
						case HVState.ST_HVON_DISCHARGED:
							// Starts the monitor only on the pass where ST_HVON_DISCHARGED first
							// appears.
							if (lastProcessedHVState != hvState)
							{
								_urefMon.Start();
							}
							// processFSM is stepped once per pass. Until it reports URefComplete
							// the text is shown and nothing else happens in this pass.
							if (_urefMon.processFSM() != Util.HVPS.URefMonitorState.URefComplete)
							{
								tlInformation.Text = "Initializing HVPS";
								break;
							}

							_urefMon.Stop();
							// Valid continues the run, Overtemp and UrefLessThanExpected end it
							// through the fault hooks, and any other result leaves the state
							// unchanged.
							if (_urefMon.checkURef() == URefStatus.Valid)
							{
								changeState(State.SAFETY_CIRCUIT_OK);
							}
							else if (_urefMon.checkURef() == URefStatus.Overtemp)
							{
								overtempDetected();
							}
							else if (_urefMon.checkURef() == URefStatus.UrefLessThanExpected)
							{
								hvpsFailureDetected();
							}
							break;
						default:
							break;
					}
				}
				else if (state == State.SAFETY_CIRCUIT_OK)
				{
					// Prepares labels and pm, then puts the board into measuring mode: hipot for
					// single-stage thump units, pinpointing for the rest.
					prepareForMeasurement();
					if(Util.UnitDecoder.isMThump5_SingleStage())
					{
						hw.Connector.sendMessage(MessageUtil.CreateHipotMessage());
					}
					else
					{
						hw.Connector.sendMessage(MessageUtil.CreatePinpointingMessage());
					}
					changeState(State.CHOOSE_MEASUREMENT_METHOD);
				}
				else if (state == State.CHOOSE_MEASUREMENT_METHOD)
				{
					// Continues only once HV is on and discharged and the board waits for a
					// nominal value. The MeasurementStartAutomatic setting then chooses between an
					// automatic start and waiting for the START key.
					if (hvState == HVState.ST_HVON_DISCHARGED)
					{
						if (hw.State.Action == Action.AC_WaitingForNominal)
						{
							if (getSettings().MeasurementStartAutomatic)
							{
								changeState(State.MEASUREMENT_START_AUTOMATIC);
							}
							else
							{
								changeState(State.MESAUREMENT_METHOD_READY_FOR_START);
							}
						}
					}

					// Checked even after a change above in the same pass, but that change has just
					// reset lastStageChange, so the timeout only fires after 2000 ms without
					// leaving this state.
					if (Util.lastEventOlderThan(lastStageChange, 2000))
					{
						this.handleTimeout();
					}
					
					if (hw.HVInfo != null)
					{					
						// Only users ranked above OPERATOR see the raw HVInfo text in the
						// description label.
						if ((int)getSettings().LoggedInUser > (int)Settings.LoggedInUserType.OPERATOR)
						{
							descriptionLabel.Text = hw.HVInfo.ToString();
						}
					}
				}

				else if (state == State.MESAUREMENT_METHOD_READY_FOR_START)
				{
					if (hvState == HVState.ST_HVOFF)
					{
						measuermentAborted();
					}
				}
				else if (state == State.MEASUREMENT_START_AUTOMATIC_WITH_DISCHARGING)
				{
					// Once the board reports ST_HVON_DISCHARGED the old charge is gone and the
					// capacitor position can be set for the new target.
					if (hw.State.HVState == Const.HVState.ST_HVON_DISCHARGED)
					{
						changeState(State.MESAUREMENT_ARMPOS_SERPAR_PRE);
					}
				}
				else if (state == State.MESAUREMENT_ARMPOS_SERPAR_PRE)
				{
					if (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal)
					{
						if (getSettings().UnitSettings.HasSwitchSerialParallel)
						{
							// CapSwitch yields the switch flag required for the target voltage. A
							// missing flag sends the parallel or series command and shows its
							// message, and the next state waits for the flag while the board is
							// idle.
							Int32 flag = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);

							if (flag != (hw.Flags & flag))
							{
								if ((int)Const.LVSTATEFLAG.LFLAG_FORCE_PARALLEL == flag)
								{
									hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToParallel));
									showVMInformation(Util.getSwitchingToMsg(Action.AC_SwitchingToPar));
								}
								else if ((int)Const.LVSTATEFLAG.LFLAG_FORCE_SERIES == flag)
								{
									hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_SwitchToSerial));
									showVMInformation(Util.getSwitchingToMsg(Action.AC_SwitchingToSerial));
								}
								changeState(State.MESAUREMENT_ARMPOS_SERPAR);
							}
							else
							{
								changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
							}
						}
						else
                        {
							changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
                        }
					}
					else
                    {
						// The board is busy, so its current action is shown in place of the
						// readings and the check repeats on the next pass.
						showVMInformation(Util.getSwitchingToMsg(hw.State.Action));
					}
				}
				else if (state == State.MESAUREMENT_ARMPOS_SERPAR)
				{
					Int32 flag = Util.Pinpointing.RequiredSwitchPosition.CapSwitch(referenceVoltage);

					if (flag == (hw.Flags & flag)
						&& (hw.State.Action == Action.AC_NONE || hw.State.Action == Action.AC_WaitingForNominal))
					{
						changeState(State.MEASUREMENT_ARMPOS_SERPAR_POS);
					}
				}
				else if (state == State.MEASUREMENT_ARMPOS_SERPAR_POS)
				{
					changeState(State.MEASUREMENT_HVPS_MODE_PRE);
				}
				else if (state == State.MEASUREMENT_HVPS_MODE_PRE)
				{
					// Single-stage thump units must have range flags matching the target. If they
					// do not, full or low range is requested while the board is idle and the run
					// waits for the FORCE flag; other units skip this step.
					if (Util.UnitDecoder.isMThump5_SingleStage())
					{
						if (Util.HVPS.areFlagsCorrectForVoltage(referenceVoltage, hw.Flags))
						{
							changeState(State.MEASUREMENT_HVPS_MODE_POS);
						}
						else if (hw.State.Action == Const.Action.AC_NONE || hw.State.Action == Const.Action.AC_WaitingForNominal)
						{
							if (Util.HVPS.isConsideredFullRange(this.referenceVoltage))
							{
								hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(false));
								changeState(State.MEASUREMENT_HVPS_FR);
							}
							else
							{
								hw.Connector.sendMessage(MessageUtil.CreateHpdMessage(true));
								changeState(State.MEASUREMENT_HVPS_LR);
							}
						}
					}
					else
						changeState(State.MEASUREMENT_HVPS_MODE_POS);

				}
				else if (state == State.MEASUREMENT_HVPS_FR)
				{
					if ((int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE == (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE))
					{
						changeState(State.MEASUREMENT_HVPS_MODE_POS);
					}
				}
				else if (state == State.MEASUREMENT_HVPS_LR)
				{
					if ((int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE == (hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_LOWRANGE))
					{
						changeState(State.MEASUREMENT_HVPS_MODE_POS);
					}
				}
				else if (state == State.MEASUREMENT_HVPS_MODE_POS)
				{
					// Puts the readings back in place of any switching message before charging
					// starts.
					updateLabelsForMeasurement();
					changeState(State.MEASUREMENT_START_AUTOMATIC);
				}
				else if (state == State.MEASUREMENT_START_BY_USER || state == State.MEASUREMENT_START_AUTOMATIC)
				{
					// Both start paths switch the bottom controls to cancel, selected, plus small
					// adjust, then go on to charging.
					startLabel.Visible = false;
					smallCancelLabel.Visible = false;
					smallAdjustedLabel.Visible = true;
					cancelLabel.Selected = true;
					cancelLabel.Visible = true;

					changeState(State.MEASUREMENT_CHARGING_UP_PRE);
				}
				else if (state == State.MEASUREMENT_CHARGING_UP_PRE)
				{
					// calculateHVSetVoltage turns the kV target into the byte reference the board
					// accepts. The DC-on time is taken here, so the on phase of pulsed charging
					// includes the charging time.
					byte voltageSetting = Util.calculateHVSetVoltage(referenceVoltage);
					hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(voltageSetting));
					milliseconds_at_DC_ON = System.Environment.TickCount & int.MaxValue;

					// After a shot without breakdown, the labels and selection are left alone so
					// the no-breakdown message and a preselected ADJUST survive the recharge.
					if (!lastShootNoBreakdown)
					{
						tlVMInformation.Visible = false;
						tlCurrent.Visible = true;
						tlActualVoltage.Visible = true;
						navigation[State.MEASUREMENT_RUNNING].Current = Button.CANCEL;
					}

					TraceMonitor.Debug(string.Format("referenceVoltage for steath-pinpointing: {0}", referenceVoltage));

					// The measurement is restarted before the state change so that samples
					// arriving in MEASUREMENT_CHARGING_UP go into the new run.
					pm.startMeasurment();
					changeState(State.MEASUREMENT_CHARGING_UP);
					updateMeasurementValue();
				}
				else if (state == State.MEASUREMENT_CHARGING_UP)
				{
					if (lastShootNoBreakdown)
					{
						if (tlActualVoltage.Visible)
						{
							tlActualVoltage.Visible = false;
						}

						if (tlCurrent.Visible)
						{
							tlCurrent.Visible = false;
						}

						//wait 5 second
						if (Util.lastEventOlderThan(lastShootReleased, 5000))
						{
							tlVMInformation.Visible = false;
							tlActualVoltage.Visible = true;
							tlCurrent.Visible = true;
							lastShootNoBreakdown = false;
						}
					}
					else
					{
						if (tlVMInformation.Visible)
						{
							tlVMInformation.Visible = false;
						}

						if (tlActualVoltage.Visible == false)
						{
							tlActualVoltage.Visible = true;
						}

						if (tlCurrent.Visible == false)
						{
							tlCurrent.Visible = true;
						}
					}

					// Charging needs HV on, either ST_HVON or ST_HVON_DISCHARGED. Anything else
					// aborts the run.
					if (hvState != HVState.ST_HVON && hvState != HVState.ST_HVON_DISCHARGED)
					{
						measuermentAborted();
					}
					else
					{
						if (hw.HVInfo != null)
						{
							if ((int)getSettings().LoggedInUser > (int)Settings.LoggedInUserType.OPERATOR)
							{
								descriptionLabel.Text = hw.HVInfo.ToString();
							}
						}

						updateMeasurementValue();

						// pm decides the charging outcome from the recorded samples. The handler
						// chosen by unit type can change the state or end the run.
						Measurement.Event measurementEvent = pm.checkChargingUp();
						
						/* Extension for M-Thump */
                        _chargingEventHandlerDelegate(measurementEvent);
						// Returns before the bookkeeping at the end of the try block, so
						// lastProcessedHVState and lastProcessedState keep the values of an
						// earlier pass.
						return;
					}
				}
				else if (state == State.MEASUREMENT_DC_ON_WAIT)
				{
					// Pulsed DC cycle: CHARGING_UP → DC_ON_WAIT → DC_OFF_WAIT → CHARGING_UP_PRE.
					// After the on time the reference is set to 0 and the off phase is timed;
					// after the off time charging starts again.
					PulsedSheathFaultSettings settings = PulsedSheathFaultFactory.createSettings();
					if (Util.lastEnvironmentTicksOlderThan(milliseconds_at_DC_ON, settings.getOnTimeMSec()))
					{
						milliseconds_at_DC_OFF = System.Environment.TickCount & int.MaxValue;
						hw.Connector.sendMessage(MessageUtil.CreateRefenceVoltageMessage(0));
						changeState(State.MEASUREMENT_DC_OFF_WAIT);
					}
				}
				else if (state == State.MEASUREMENT_DC_OFF_WAIT)
				{
					PulsedSheathFaultSettings settings = PulsedSheathFaultFactory.createSettings();
					if (Util.lastEnvironmentTicksOlderThan(milliseconds_at_DC_OFF, settings.getOffTimeMSec()))
					{
						changeState(State.MEASUREMENT_CHARGING_UP_PRE);
					}
				}
				else if (state == State.MESAUREMENT_TOLERANCEBAND_REACHED)
				{
					// The voltage only reached the tolerance band, so it is held for
					// TOLERANCE_VOLTAGE_FOR_TIME ms and then treated as if the reference value had
					// been reached.
					if (Util.lastEventOlderThan(lastStageChange, Const.TOLERANCE_VOLTAGE_FOR_TIME))
					{
						changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
					}
				}
				else if (state == State.MEASUREMENT_REFERENCEVALUE_REACHED)
				{
					//timeout nach 5 Sekunden
					if (Util.lastEventOlderThan(lastShootReleased, 5000) && hvState == HVState.ST_HVON)
					{
						tlVMInformation.Text = getMessage("SheathPinpointing.Message.Shooting");
						tlActualVoltage.Visible = false;
						tlCurrent.Visible = false;
						tlVMInformation.Visible = true;

						lastShootNoBreakdown = false;
						// The state changes before the shot command is sent, and pm is readied for
						// the shot. The board's AC_ReleaseShoot report then moves the run to
						// MESAUREMENT_SHOOT_RELEASED through processCanMessage.
						changeState(State.MESAUREMENT_SHOOT_RELEASED_PRE);
						pm.prepareForShoot();
						hw.Connector.sendMessage(MessageUtil.CreateMessage(Const.CAN_CMD.CM_ReleaseShoot));
					}

					updateMeasurementValue();
				}
				else if (state == State.MESAUREMENT_SHOOT_RELEASED_PRE)
				{
					// Any HV state other than ST_HVON while the shot is pending aborts the run.
					// The abort runs process recursively, and this pass then continues with a
					// meter update.
					if (hvState != HVState.ST_HVON)
					{
						measuermentAborted();
					}

					updateMeasurementValue();
				}
				else if (state == State.MESAUREMENT_SHOOT_RELEASED)
				{
					//timeout nach 5 Sekunden
					if (Util.lastEventOlderThan(lastStageChange, 5000))
					{
						handleTimeout();
					}

					lastShootReleased = DateTime.Now.Ticks;
					updateMeasurementValue();

					// The shot is judged once the board waits for a nominal value again. A
					// breakdown goes straight to recharging for the next shot; no breakdown shows
					// a message and also recharges.
					if (hw.State.Action == Const.Action.AC_WaitingForNominal)
					{
						Measurement.Event measurementEvent = pm.checkForBreakDown();

						switch (measurementEvent)
						{
							case Measurement.Event.BREAKDOWN:
								tlVMInformation.Visible = false;
								changeState(State.MEASUREMENT_CHARGING_UP_PRE);
								tlActualVoltage.Visible = true;
								tlCurrent.Visible = true;
								break;

							case Measurement.Event.NO_BREAKDOWN:
								changeState(State.MEASUREMENT_NOBREAKDOWN);
								noBreakdownDetected();
								break;
							default:
								break;
						}
					}
				}
				else if (state == State.MEASUREMENT_NOBREAKDOWN)
				{
					// Flags the no-breakdown case for the charging states, then recharges for
					// another shot.
					lastShootNoBreakdown = true;
					changeState(State.MEASUREMENT_CHARGING_UP_PRE);
					updateMeasurementValue();
				}
				else if (state == State.USER_ADJUST_VALUE)
				{
					// Leaves the screen on the pass after the adjust choice. HV was already
					// switched off or set to a 0 reference by okReleaseEvent.
					leaveScreenEvent(new SheathPinpointingTestScreenEventArgs(Button.ADJUST, state));

				}
				else if (state == State.MEASUREMENT_LOW_BATTERY || state == State.MEASUREMENT_TIMEOUT || state == State.MEASUREMENT_BREAKDOWN
					 || state == State.MESAUREMENT_ABORTED || state == State.MESAUREMENT_FINISH || state == State.MEASUREMENT_HVPS_OVERTEMP
					|| state == State.MEASUREMENT_HVPS_FAILURE || state == State.MEASUREMENT_TIMEOUT_USER)
				{
					// In the end states the second line shows a red discharging message while the
					// board discharges. Once HV is off, the text is chosen by the end state, OK is
					// shown selected, and the run moves to PINPOINTING_TEST_FINSIH.
					if (hvState == HVState.ST_DISCHARGING)
					{
						if (!tlInformationSecound.Visible)
						{
							tlInformationSecound.Visible = true;
						}

						// A new red brush is made only if the label has none or a different
						// colour, so repeated passes in discharge reuse the brush.
						if (tlInformationSecound.SolidBrush == null || tlInformationSecound.SolidBrush.Color != Color.Red)
						{
							tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);
						}

						tlInformationSecound.Text = getMessage("SheathPinpointing.Message.Discharging");
						
					}
				    else if (hvState == HVState.ST_HVOFF)
					{
                        if (state == State.MESAUREMENT_ABORTED)
                        {
                            tlInformationSecound.Visible = true;
                            tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);

                            // in case the user releases the emergency button, the control board cannot tell what action triggered the switch
                            SafetyCircuit scError = (measurmentAbortedBy == SafetyCircuit.SC_RESERVE4) ? hw.MeasurmentAbortedBy : measurmentAbortedBy;
                            tlInformationSecound.Text = getMessage(Util.getKeyForHvOpenSecurity(scError));
                        }
                        else if (state == State.MEASUREMENT_TIMEOUT_USER)
                        {
                            tlInformationSecound.Visible = true;
                            tlInformationSecound.SolidBrush = new SolidBrush(Color.Red);
                            tlInformationSecound.Text = getMessage("General.HVON.NoUserAction");
                        }
                        else if (state == State.MEASUREMENT_LOW_BATTERY)
                        {
                            tlInformationSecound.Text = getMessage("Battery.PleaseRecharge");
                        }
						else if (state == State.MEASUREMENT_HVPS_OVERTEMP)
						{
							tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
							tlInformationSecound.Text = getMessage("HVPS.Overtemp.NextSteps.InfoSecondLabel");
						}
						else if (state == State.MEASUREMENT_HVPS_FAILURE)
						{
							tlInformationSecound.SolidBrush = Const.SolidBrush.SignalRed;
							tlInformationSecound.Text = getMessage("HVPS.Failure.NextSteps.InfoLabelSecond");
						}
						else
                        {
							// Breakdown, charging timeout and finish show no second line; the main
							// information label already carries their message.
							tlInformationSecound.Visible = false;
						}

						okLabel.Selected = true;
						okLabel.Visible = true;
						changeState(State.PINPOINTING_TEST_FINSIH);
					}
				}

				// Stored at the end of each completed pass; read by INIT_HVENABLED to spot the
				// first pass in ST_HVON_DISCHARGED.
				lastProcessedHVState = hvState;
				lastProcessedState = state;
			}
			catch (Exception e)
			{
				TraceMonitor.Write("state: " + state.ToString());
				TraceMonitor.LogException(e);

				throw e;
			}
		}

		/// <summary>
		/// The M-Thump handler. NOTHING starts the DC on phase, and low battery, no value change
		/// and the HVPS faults end the run; other events leave it charging.
		/// </summary>
		protected virtual void dcPulsedChargingEventHandler(Measurement.Event measurementEvent)
		{
			switch (measurementEvent)
			{
				case Measurement.Event.NOTHING:
					{
						changeState(State.MEASUREMENT_DC_ON_WAIT);
						break;
					}
				case Measurement.Event.LOW_BATTERY:
                    {
                        dispatchLowBatteryDetected();
                        break;
                    }
				case Measurement.Event.NOVALUE_CHANGE:
                    {
                        dispatchChargingTimeout();
                        break;
                    }
				case Measurement.Event.HVPS_OVERTEMP:
					{
						overtempDetected();
						break;
					}
				case Measurement.Event.HVPS_FAILURE:
					{
						hvpsFailureDetected();
						break;
					}
				default:
					break;
			}
		}

		/// <summary>
		/// UN_MThump gets the pulsed DC handler; every other unit type gets the default handler.
		/// </summary>
		protected ChargingEventHandlerDelegate selectChargingEventHandler(Const.UnitType unitType)
		{
			ChargingEventHandlerDelegate returnPointer = null;
			if (unitType == UnitType.UN_MThump)
			{
				returnPointer = new ChargingEventHandlerDelegate(this.dcPulsedChargingEventHandler);
			}
			else
			{
				returnPointer = new ChargingEventHandlerDelegate(this.defaultChargingEventHandler);
			}
			return returnPointer;
		}

		/// <summary>
		/// Same effect as the overtemp hook path, but goes through changeState, so lastStageChange
		/// and the trace are updated, and it uses a new red brush rather than the shared SignalRed
		/// brush.
		/// </summary>
		protected virtual void handleHVPSOvertemp()
		{
			invisibleGraphicElements();
			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("HVPS.Overtemp.Warning.InfoLabel"));
			changeState(State.MEASUREMENT_HVPS_OVERTEMP);
			hw.HVOff();
		}
		
		/// <summary>
		/// The default handler. Reaching the reference value starts the shot cycle, and the
		/// tolerance band starts a timed hold. Charging timeout and low battery go through
		/// dispatchers that skip them for TORTEDOR_SERVICE users.
		/// </summary>
		protected virtual void defaultChargingEventHandler(Measurement.Event measurementEvent)
		{
			switch (measurementEvent)
			{
				case Measurement.Event.NOVALUE_CHANGE:
					{
						dispatchChargingTimeout();
						break;
					}
				case Measurement.Event.BREAKDOWN:
					{
						// TORTEDOR_SERVICE users do not stop the run on breakdown, charging timeout or
						// low battery.
						if(getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE) {
							breakdownDetected();
						}
						break;
					}
				case Measurement.Event.REFVALUE_REACHED:
					{
						changeState(State.MEASUREMENT_REFERENCEVALUE_REACHED);
						break;
					}
				case Measurement.Event.LOW_BATTERY:
					{
						dispatchLowBatteryDetected();
						break;
					}
				case Measurement.Event.TOLERANCE_RANGE_REACHED:
					{
						TraceMonitor.Warn("Refvalue can't reached, use tolerance value");

						// Shows the reference voltage as reached, with the last current or 0.0 if
						// no sample exists, because the real voltage stays below the target.
						updateMeasurementValue(this.referenceVoltage, pm.LastMeasurment != null ? pm.LastMeasurment.mA : 0.0, false);
						changeState(State.MESAUREMENT_TOLERANCEBAND_REACHED);
						break;
					}
				default:
					break;
			}
        }

		/// <summary>
		/// TORTEDOR_SERVICE users keep charging through a charging timeout; everyone else gets the
		/// timeout fault.
		/// </summary>
		private void dispatchChargingTimeout()
		{
			if(getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				chargingUpTimeoutDetected();
			}
		}

		/// <summary>
		/// TORTEDOR_SERVICE users keep running on low battery; everyone else gets the low-battery
		/// fault.
		/// </summary>
		private void dispatchLowBatteryDetected()
		{
			if(getSettings().LoggedInUser != Settings.LoggedInUserType.TORTEDOR_SERVICE)
			{
				lowBatteryDetected();
			}
		}

		/**
         * Is called in state MEASUREMENT_HVPS_MODE_POS
         *
         * change the visible-flag for some labels for measurement
         */
		private void updateLabelsForMeasurement()
		{
			tlVMInformation.Visible = false;
			tlActualVoltage.Visible = true;
			tlCurrent.Visible = true;
		}

		/// <summary>
		/// Virtual so derived screens can replace the reaction. The private handler assigns state
		/// directly instead of calling changeState, so lastStageChange and the trace are not
		/// updated, and it sets stateChanged itself.
		/// </summary>
		protected virtual void overtempDetected()
		{
			handleOvertempDetected();
		}

		private void handleOvertempDetected()
		{
			this.invisibleGraphicElements();
			tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
				
			this.showInformation(getMessage("HVPS.Overtemp.Warning.InfoLabel"));
			this.state = State.MEASUREMENT_HVPS_OVERTEMP;
			this.descriptionLabel.Text = "";
			hw.HVOff();

			this.stateChanged = true;
		}
		
		/// <summary>
		/// Same pattern as overtempDetected: a virtual hook over a private handler that hides the
		/// graphics, shows the red failure text, sets MEASUREMENT_HVPS_FAILURE directly and
		/// switches HV off.
		/// </summary>
		protected virtual void hvpsFailureDetected()
		{
			handleHVPSFailureDetected();
		}

		private void handleHVPSFailureDetected()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = Const.SolidBrush.SignalRed;
			showInformation(getMessage("HVPS.Failure.Warning.InfoLabel"));


			this.state = State.MEASUREMENT_HVPS_FAILURE;
			descriptionLabel.Text = "";
			hw.HVOff();

			this.stateChanged = true;
		}

		protected bool canSwitchCapPosition()
		{
			// True when the unit has a serial/parallel switch or is single-stage thump; either one
			// needs the capacitor position set before HV is enabled.
			return getSettings().UnitSettings.HasSwitchSerialParallel || Util.UnitDecoder.isMThump5_SingleStage();
		}

		private void safetyCircitNotReached()
		{
			// No safety-circuit message at all shows the generic timeout text after 2000 ms in
			// this state. A message with a source shows text only for the six listed sources and
			// returns early for the others.
			if (hw.SafetyCircit == null)
			{
				if ((DateTime.Now.Ticks - lastStageChange) / Const.TICKS_PER_MILLISECOUND > 2000)
				{
					this.showInformation(getMessage("General.Sc.Timeout"));
				}
			}
			else if (hw.SafetyCircit.Safety != SafetyCircuit.SC_NONE)
			{
				switch (hw.SafetyCircit.Safety)
				{
					case Const.Security.SC_HVON:
					case Const.Security.SC_FOHM:
					case Const.Security.SC_KEYSW:
					case Const.Security.SC_EMERG:
					case Const.Security.SC_EXTKEYSW:
					case Const.Security.SC_EXTEMERG:
						break;
					default:
						return;
				}

				showInformation(getMessage(Util.getKeyForEnableHvSecurity(hw.SafetyCircit.Safety)));
			}
		}

		/// <summary>
		/// The normal way to change state. It traces the move, keeps the previous state, restarts
		/// the state timer and asks update() to run process again.
		/// </summary>
		private void changeState(State newState)
		{
			TraceMonitor.Debug(string.Format("{0} --> {1}", this.state.ToString(), newState.ToString()));

			this.lastProcessedState = this.state;
			this.state = newState;
			this.lastStageChange = DateTime.Now.Ticks;
			this.stateChanged = true;
		}

		/// <summary>
		/// The message label shares its row with voltage and current, so those are hidden before
		/// the message is shown.
		/// </summary>
		private void showVMInformation(String msg)
		{
			if (tlActualVoltage.Visible)
			{
				tlActualVoltage.Visible = false;
			}

			if (tlCurrent.Visible)
			{
				tlCurrent.Visible = false;
			}

			tlVMInformation.Text = msg;
			if (tlVMInformation.Visible == false)
				tlVMInformation.Visible = true;
		}

		/// <summary>
		/// Shows the main information line and skips the assignment when the text is unchanged,
		/// since several states call this on every pass.
		/// </summary>
		private void showInformation(String msg)
		{
			if (tlInformation.Visible == false)
				tlInformation.Visible = true;
			if (tlInformation.Text != null && msg.Equals(tlInformation.Text))
				return;

			tlInformation.Text = msg;
		}

		/// <summary>
		/// Marks that the manual-start preparation ran, then sets up labels and pm.
		/// </summary>
		protected void prepareForMeasurement()
		{
			this.prepareForMeasurementCalled = true;

		    handlePrepareForMeasurement();
		}
		/// <summary>
		/// Clears the board's abort record and shows the meter and readings. The start choice with
		/// small cancel and adjust appears only when the start is not automatic. pm is created once
		/// and reused across recharges.
		/// </summary>
		private void handlePrepareForMeasurement()
        {
            hw.resetMeasurementAborted();			

            tlInformation.Visible = false;
            vm.Visible = true;

            if (!getSettings().MeasurementStartAutomatic)
            {
                startLabel.Visible = true;
                smallAdjustedLabel.Visible = true;
                smallCancelLabel.Visible = true;
            }

            tlVMInformation.Visible = false;
            tlActualVoltage.Visible = true;
            tlCurrent.Visible = true;

            if (!getSettings().MeasurementStartAutomatic)
                navigation[State.MESAUREMENT_METHOD_READY_FOR_START].Current = Button.START;

            if (pm == null)
            {
                pm = new PinpointingMeasurement(referenceVoltage);
            }
        }

		/// <summary>
		/// Used when the screen opens with HV already on. It shows the large cancel label instead
		/// of the start choice, and otherwise prepares like handlePrepareForMeasurement.
		/// </summary>
		private void prepareForAutomaticMeasurement()
		{
			hw.resetMeasurementAborted();
			
			tlInformation.Visible = false;
			vm.Visible = true;
			
			cancelLabel.Visible = true;
			cancelLabel.Selected = true;
			
			tlActualVoltage.Visible = true;
			tlCurrent.Visible = true;

			if (pm == null)
			{
				pm = new PinpointingMeasurement(referenceVoltage);
			}
		}

		/// <summary>
		/// Hides the meter, readings, message label and bottom choices before a fault or abort
		/// message. The main information label, okLabel, tlInformationSecound and tlEnergy are not
		/// touched.
		/// </summary>
		protected virtual void invisibleGraphicElements()
		{
			if (tlVMInformation.Visible)
			{
				tlVMInformation.Visible = false;
			}

			if (vm.Visible)
			{
				vm.Visible = false;
			}

			if (startLabel.Visible)
			{
				startLabel.Visible = false;
			}

			if (smallAdjustedLabel.Visible)
			{
				smallAdjustedLabel.Visible = false;
			}

			if (smallCancelLabel.Visible)
			{
				smallCancelLabel.Visible = false;
			}

			if (cancelLabel.Visible)
			{
				cancelLabel.Visible = false;
			}

			if (tlActualVoltage.Visible)
			{
				tlActualVoltage.Visible = false;
			}

			if (tlCurrent.Visible)
			{
				tlCurrent.Visible = false;
			}
		}

		/// <summary>
		/// Uses pm's last sample and does nothing before the first sample arrives.
		/// </summary>
		private void updateMeasurementValue()
		{
			HVInfo hvInfo = pm.LastMeasurment;
			if (hvInfo == null) return;

			updateMeasurementValue(hvInfo.kV, hvInfo.mA, false);	
		}

		/// <summary>
		/// Uses the controller's latest HVInfo with force set; this runs only when the screen opens
		/// with HV already on.
		/// </summary>
		private void updateMeasurementValueForce()
		{
			HVInfo hvInfo = hw.HVInfo;
			if (hvInfo == null) return;

			updateMeasurementValue(hvInfo.kV, hvInfo.mA, true);
		}

		// If VoltageMeter is drawing, will be drawn something. Therefore, it is only allowed
		// to update all labels in main process, as soon the state has changed. Otherwise it
		// happens, that will be drawn and the same time is reset by an update (event CAN msg)

		private void updateMeasurementValue(double kV, double mA, bool force)
		{
			// Values above vm.MaxVoltage are capped at it, and values less than 0.5 kV above the
			// reference are shown as the reference. Example: reference 10 with 10.3 kV shows 10;
			// 10.6 kV shows 10.6 if it is within MaxVoltage.
			double voltageValue = (kV <= vm.MaxVoltage)
					? ((kV > referenceVoltage && kV < (referenceVoltage + 0.5)) ? referenceVoltage : kV) : vm.MaxVoltage;

			if (force)
			{
				vm.VoltageValueForce = voltageValue;
			}
			else
			{
				vm.VoltageValue = voltageValue;
			}

			if (tlActualVoltage.Visible)
			{
				tlActualVoltage.Text = string.Format("{0:0.0}{1}",
					(kV > referenceVoltage && kV < (referenceVoltage + 0.5)) ? referenceVoltage : kV,
					getMessage("Format.kV"));
			}

			Int32 hvFlags = HardwareControllerSingleton.getInstance().Flags;
			if (tlCurrent.Visible)
			{
				// Currents within 0.2 mA of the unit's maximum are rounded to whole mA. Example:
				// maximum 5, reading 4.85 ≥ 4.8, so it shows 5.00mA.
				tlCurrent.Text = String.Format("{0:0.00}{1}",
					mA >= (getSettings().UnitSettings.MaxCurrentOutputMilliamps-0.2) ? Math.Round(mA,0) : mA,  getMessage("Format.mA"));
			}
			// Update Labels showing capacity and power
			updateEnergyLabel(kV);
		}

		/**
         *
         * called from input from controller
         */
		protected virtual void breakdownDetected()
		{
			handleBreakdownDetected();
		}

		/// <summary>
		/// Hides the graphics, shows the red breakdown-while-charging text, changes state and
		/// switches HV off. The terminal branch of process then waits for HV off before finishing.
		/// </summary>
		private void handleBreakdownDetected()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("SheathPinpointing.Message.BreakdownWhileCharging"));

			changeState(State.MEASUREMENT_BREAKDOWN);
			hw.HVOff();
		}

		/// <summary>
		/// Hides the readings for the message. Below Util.Sheathfault.MaxVoltage it preselects
		/// ADJUST, and CHARGING_UP_PRE keeps that selection while lastShootNoBreakdown is set; at
		/// the maximum the selection is unchanged.
		/// </summary>
		private void noBreakdownDetected()
		{
			tlActualVoltage.Visible = false;
			tlCurrent.Visible = false;

			String displayedText;
			if (this.referenceVoltage < Util.Sheathfault.MaxVoltage)
			{
				displayedText = getMessage("SheathPinpointing.Message.NoBreakdown.SmallerMaxVoltage");
				navigation[State.MEASUREMENT_RUNNING].Current = Button.ADJUST;
			}
			else
			{
				displayedText = getMessage("SheathPinpointing.Message.NoBreakdown.WithMaxVoltage");
			}

			tlVMInformation.Text = displayedText;
			tlVMInformation.Visible = true;
		}
		/// <summary>
		/// A virtual hook over a private handler that sets MEASUREMENT_TIMEOUT directly, bypassing
		/// changeState, and switches HV off.
		/// </summary>
		protected virtual void chargingUpTimeoutDetected()
		{
			handleChargingUpTimeoutDetected();
		}

		private void handleChargingUpTimeoutDetected()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("SheathPinpointing.Message.NoValueChange"));

			this.state = State.MEASUREMENT_TIMEOUT;
			hw.HVOff();
			this.stateChanged = true;
		}
		
		/// <summary>
		/// A virtual hook over a private handler that sets MEASUREMENT_LOW_BATTERY directly,
		/// bypassing changeState, and switches HV off.
		/// </summary>
		protected virtual void lowBatteryDetected()
		{
			handleLowBatteryDetected();
		}

		private void handleLowBatteryDetected()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("Battery.Low"));

			this.state = State.MEASUREMENT_LOW_BATTERY;
			hw.HVOff();
			this.stateChanged = true;
		}

		/// <summary>
		/// Switches HV off after moving to MESAUREMENT_ABORTED and then runs process at once, so
		/// the terminal branch handles discharge or finish now. When called from inside process,
		/// this re-enters it, and the outer pass then finishes its own branch.
		/// </summary>
		private void measuermentAborted()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("SheathPinpointing.Message.MeasurmentAborted"));

			changeState(State.MESAUREMENT_ABORTED);
			hw.HVOff();

			this.process();
		}

		/// <summary>
		/// Like measuermentAborted, but ends in MEASUREMENT_TIMEOUT_USER, so the finish shows the
		/// no-user-action text.
		/// </summary>
		private void measuermentUserTimeout()
		{
			this.invisibleGraphicElements();

			tlInformation.SolidBrush = new SolidBrush(Color.Red);
			showInformation(getMessage("SheathPinpointing.Message.MeasurmentAborted"));

			changeState(State.MEASUREMENT_TIMEOUT_USER);
			hw.HVOff();

			this.process();
		}

		/// <summary>
		/// Flushes the trace so the timeout record is written before the exception unwinds the
		/// caller.
		/// </summary>
		private void handleTimeout()
		{
			TraceMonitor.Write("Timeout occured. Last state: " + state.ToString());
			TraceMonitor.Flush();

			throw new Exception("Backend Timeout");
		}

		/// <summary>
		/// Runs process when something changed, on every call in the charging, reference-reached
		/// and shot-pending states, and otherwise at least every 2000 ms since lastUpdateRun. NONE
		/// skips it until a run has started.
		/// </summary>
		public override void update()
		{
			if (state == State.NONE)
			{
				return;
			}
			else
			{
				if (stateChanged || state == State.MEASUREMENT_CHARGING_UP || state == State.MEASUREMENT_REFERENCEVALUE_REACHED
					|| state == State.MESAUREMENT_SHOOT_RELEASED_PRE || Util.lastEventOlderThan(lastUpdateRun, 2000))
				{
					this.stateChanged = false;
					this.process();
					lastUpdateRun = DateTime.Now.Ticks;
				}
			}
		}
		
		/**************  UpdateEnergyLabel to show current energy of the discharge capacitor
		 *                can call by update-cycle
		 */
		
		public void updateEnergyLabel(double measuredKV)
		{
			// The HVPS mode is taken from the full-range flag and picks the maximum thump voltage.
			// JouleCalculator then works out the energy from the unit's capacitor, the measured kV
			// and that maximum, and the result is shown with no decimals.
			ThumpCapabilities thc = new ThumpCapabilities();
			bool hpdMode = ((hw.Flags & (int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE) == (int)Const.HVSTATEFLAG.HFLAG_FORCE_FULLRANGE);
			double maxThumpVoltage = thc.getMaxThumpVoltageForHVPSMode(hpdMode);

			JouleCalculator jc = new JouleCalculator();
			double energy_thump = jc.calculateJoules(
				getSettings().UnitSettings.Capacitor,
				measuredKV,
				maxThumpVoltage);

			tlEnergy.Text = String.Format("{0:0}{1}", energy_thump, SettingsSingleton.getInstance().Translator.getTranslation("Format.Capacity"));
		}
	}
}
