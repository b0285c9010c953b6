/*
 * Drives the unit's screen navigation and background supervision. A 100 ms Windows Forms timer
 * calls update, which counts operating time, watches backfeed, battery voltage, remote access,
 * idle shutdown and hardware errors, feeds queued hardware messages to the active screen and then
 * runs that screen's update stages. Screens and input handlers never switch screens directly: they
 * call activateScreen, which only records destScreen, and switchScreen performs the switch during
 * a later update tick, so the last request before that point wins. Each screen reports completion
 * through its processEvent event, and processEvent maps the raising screen and its event arguments
 * to the next screen. State passes between screens through the screenStatePersistenz dictionary,
 * keyed by the screen that will consume it; switchScreen hands the entry to the new screen and
 * then removes it.
 */
using System;
using System.Collections.Generic;

using etray_core.StateMachines;
using etray_core.MeasuringMethods;
using etray_core.gui.screen;
using System.IO;
using InteropServices = InteropServicesWrapper;
using System.Windows.Forms;
using System.Diagnostics;

namespace etray_core {
  /// <summary>
  /// Keeps one Screen alive at a time, creates the next one through ScreenFactory, routes key
  /// presses, navigation buttons and hardware messages to it, and reacts to its completion events.
  /// The timer used is a Windows Forms timer, so update runs on the thread that owns the form's
  /// message loop.
  /// </summary>
  public class ViewController {
    /// <summary>
    /// The HVPS capability controller, the one-shot state machine built on it and the listener that
    /// drives the state machine are created together in each constructor. The listener is
    /// subscribed to both the received and the sent CAN message events of hw.Connector, so it sees
    /// traffic in both directions.
    /// </summary>
    protected HVPSCapabilityController _HvpsCapabilityController;
    protected HVPSCapabilityListener _HvpsCapabilityListener;
    protected OneShotFSM _OneShotFsm;

    /// <summary>
    /// Host form. It supplies the navigation panel and key events subscribed in the constructor,
    /// and the client size handed to ScreenFactory for every new screen.
    /// </summary>
    private EtrayScreen etrayScreen = null;
    /// <summary>
    /// The screen currently shown. It stays null until the first timer tick performs the initial
    /// switch, and disposeScreen sets it back to null, so most callers check it before use.
    /// </summary>
    private Screen activeScreen = null;
    
    /// <summary>
    /// Returns the runtime type name of the active screen. Update makes the same kind of check
    /// against "MainScreen" when it decides on idle shutdown.
    /// </summary>
    public String ScreenName {
      get { return activeScreen.GetType().Name; }
    }
    /// <summary>
    /// Hardware access. The single-argument constructor takes it from HardwareControllerSingleton,
    /// and the two-argument constructor then replaces it with the instance passed in. Several
    /// checks in processEvent and disposeScreen call HardwareControllerSingleton.getInstance()
    /// directly instead of using this field.
    /// </summary>
    protected HardwareController hw = null;
    /// <summary>
    /// Usage tracker. Update increases its "operating.time" counter once the 60000 limit has passed
    /// since lastOperatingTimeUpdate.
    /// </summary>
    private EtrayTracker et = null;
    /// <summary>
    /// Pending switch target. ScreenKey.None means no switch is pending. activateScreen overwrites
    /// it, so several requests before the next switch collapse to the last one, and switchScreen
    /// resets it to None only after the new screen is in place.
    /// </summary>
    private ScreenKey destScreen = ScreenKey.None;
    /// <summary>
    /// Battery-empty result from the previous tick. Comparing it with the new result detects a
    /// change, which restarts the wait measured from batteryEmptyEvent.
    /// </summary>
    private Boolean batteryEmpty = false;
    /// <summary>
    /// Stays true until the first tick that sees the hardware unavailable. After that,
    /// unavailability alone no longer leads to the exception screen; only hw.HasError() does.
    /// </summary>
    private Boolean hardwareNotAvailableFirst = true;
    private Boolean winCEDevice = false;
    /// <summary>
    /// DateTime ticks of the last user activity. Key presses, navigation buttons, safety circuit
    /// changes and the date and time setup screens refresh it. It keeps the backlight on and delays
    /// the idle shutdown.
    /// </summary>
    private Int64 lastUserEvent;
    /// <summary>
    /// DateTime ticks of the last increase of the operating time counter.
    /// </summary>
    private Int64 lastOperatingTimeUpdate;
    /// <summary>
    /// DateTime ticks of the last change of the battery-empty state, and -1 before the first
    /// change. The low-battery shutdown waits until this timestamp is old enough.
    /// </summary>
    private Int64 batteryEmptyEvent = -1;
    /// <summary>
    /// Supply type. It is detected once, from the first battery reading above 3, and never changed
    /// afterwards.
    /// </summary>
    private Const.PowerSupplyType pst = Const.PowerSupplyType.UNKNOWN;
    /// <summary>
    /// The measuring-method screen that charging, trace, option, cable list and filter screens
    /// return to. It is set when such a method hands off and reset to None when the measurement is
    /// left. Many handlers use it as a key into screenStatePersistenz.
    /// </summary>
    private ScreenKey lastMeasuringMethod = ScreenKey.None;
    /// <summary>
    /// Writes the login, logout and failed-login lines.
    /// </summary>
    private GenericLogging Logging = new GenericLogging();
    /// <summary>
    /// Buffer filled by InteropServices.GlobalMemoryStatus. Its dwMemoryLoad is shown on the
    /// service status label.
    /// </summary>
    private InteropServices.MemoryStatus internalReport = new InteropServices.MemoryStatus();
    /// <summary>
    /// Last safety circuit state seen in the hardware message queue. Any change counts as user
    /// activity.
    /// </summary>
    private Const.Security lastSC = Const.Security.SC_IDLE;

    /// <summary>
    /// Heap size from the last debug-level measurement in switchScreen. It is used to print how
    /// much memory changed across a dispose.
    /// </summary>
    private long totalMemory = 0;

    /// <summary>
    /// Windows Forms timer that calls update every 100 ms.
    /// </summary>
    private Timer timer = null;


    /// <summary>
    /// Hand-over state for screens, keyed by the screen that will read it. switchScreen gives a new
    /// screen its entry and then removes it, so each entry is used once unless it is stored again.
    /// processEvent also stores each event's StatePersistenz here, and many transitions copy or
    /// merge entries from one key to another. Dictionary.Add throws on an existing key, which is
    /// why most adds are preceded by a remove.
    /// </summary>
    private Dictionary<ScreenKey, ScreenStatePersistenz> screenStatePersistenz = null;
    #region eventhandling
    /// <summary>
    /// Backing delegate for closeApplication. processEvent raises it directly for the settings Exit
    /// item and when the shutdown screen is cancelled.
    /// </summary>
    private EventHandler be = null;
    /// <summary>
    /// The custom accessors lock this instance while adding or removing handlers, so concurrent
    /// subscriptions cannot lose a handler by overwriting the combined delegate.
    /// </summary>
    public event EventHandler closeApplication {
      add {
        lock (this) {
          this.be += value;
        }
      }
      remove {
        lock (this) {
          this.be -= value;
        }
      }
    }
    #endregion
    /// <summary>
    /// Runs the single-argument constructor first, which builds the screen setup, the timer and an
    /// HVPS controller, state machine and listener on the singleton hardware controller. Afterwards
    /// hw is set to hwInstance, and a second controller, state machine and listener are built on it
    /// and subscribed to its connector; the fields then point at the new objects.
    /// </summary>
    public ViewController(EtrayScreen etrayScreen, HardwareController hwInstance)
      : this(etrayScreen) {
      // From here on hw refers to the passed instance, which update, the capability controller and
      // the CAN subscriptions below use.
      hw = hwInstance;
      _HvpsCapabilityController = new HVPSCapabilityController(hw);
      // The state machine starts in OneShotFSMState.Reset and is built on the controller created
      // just above.
      _OneShotFsm = new OneShotFSM(OneShotFSM.OneShotFSMState.Reset, _HvpsCapabilityController);
      _HvpsCapabilityListener = new HVPSCapabilityListener(_OneShotFsm);
      // Both received and sent CAN messages of the passed-in connector reach the new listener.
      hw.Connector.receivedCANMessages += new EventHandler<CanEventArgs>(_HvpsCapabilityListener.CanMessageReceived);
      hw.Connector.sentCANMessages += new EventHandler<CanMessageSendEventArgs>(_HvpsCapabilityListener.CanMessageSent);
    }
    /// <summary>
    /// Wires up input, seeds Main's state, picks the first screen, then attaches hardware and
    /// starts the timer. The first screen is only recorded here; it is created on the first timer
    /// tick, after hw and et have been set below.
    /// </summary>
    public ViewController(EtrayScreen etrayScreen) {
      this.etrayScreen = etrayScreen;

      // Created before any screen is chosen, so the Main seed below and every later handler have a
      // store to use.
      screenStatePersistenz = new Dictionary<ScreenKey, ScreenStatePersistenz>();
      // Navigation buttons and key events are forwarded to the active screen by the handlers at
      // the end of the class, and each of them refreshes lastUserEvent.
      etrayScreen.getNavigationPanel().upClick +=new EventHandler<EventArgs>(this.upClickEvent);
      etrayScreen.getNavigationPanel().downClick +=new EventHandler<EventArgs>(this.downClickEvent);
      etrayScreen.getNavigationPanel().okClick +=new EventHandler<EventArgs>(this.okClickEvent);
      etrayScreen.userKeyEvent += new EventHandler<KeyEventArgs>(this.userEvent);
      // The first Main screen receives KEY_CHECK_FOHM set to true. switchScreen removes the entry
      // after use, and several paths remove Main's state explicitly, so later Main screens get
      // this flag only if it is stored again.
      ScreenKeyValueMap scrStatePersistence;
      scrStatePersistence = new ScreenKeyValueMap();
      scrStatePersistence.Add(MainScreen.KEY_CHECK_FOHM, true);
      screenStatePersistenz.Add(ScreenKey.Main, scrStatePersistence);
      // Stays true unless one of the two update checks below selects SoftwareUpdate.
      Boolean activateMainScreen = true;
      // A first installation always starts in the software update screen.
      if (Const.initialInstall == true) {
        this.activateScreen(ScreenKey.SoftwareUpdate);
        activateMainScreen = false;
      }
      // Otherwise a USB stick with an EtrayUpdate folder also starts the update screen. During a
      // first installation the USB stick is not checked.
      if ((Util.isUsbAvailable() == true) && (Const.initialInstall == false)) {
        // The update folder is expected as EtrayUpdate directly under the USB root that
        // Util.getUsbRoot reports.
        DirectoryInfo usbUpdateFolder = new DirectoryInfo(Path.Combine(Util.getUsbRoot().FullName, "EtrayUpdate"));
        if ((usbUpdateFolder != null) && (usbUpdateFolder.Exists == true)) {
          this.activateScreen(ScreenKey.SoftwareUpdate);
          activateMainScreen = false;
        }
      }
      // Main is requested only when neither update case applied.
      if (activateMainScreen == true) {
        this.activateScreen(ScreenKey.Main);
      }

      // resizeEvent has an empty body, so resizing the form causes no action here.
      etrayScreen.Resize += new System.EventHandler(this.resizeEvent);
      // Both are taken from their singletons, so this constructor works without a hardware
      // controller being passed in; update needs both from its first tick on.
      hw = HardwareControllerSingleton.getInstance();
      et = ETrayTrackerSingleton.getInstance();
      // Both timestamps start now, so the first operating-time increment and the first idle checks
      // count from construction.
      this.lastOperatingTimeUpdate = this.lastUserEvent = DateTime.Now.Ticks;
      // we need a timer to handle hardware events
      timer = new System.Windows.Forms.Timer();
      // The interval is in milliseconds. Update runs about ten times a second, which also bounds
      // how long a requested screen switch waits.
      timer.Interval = 100;
      // The anonymous handler ignores its sender and arguments and only calls update.
      timer.Tick += new EventHandler(delegate(Object o, EventArgs a) {
        this.update();
      });
      // Enabling comes after the interval and handler are set, so the first tick already has both.
      timer.Enabled = true;
      // Checked once and kept for the lifetime of the instance.
      winCEDevice = Util.isWinCEDevice();
      internalReport = new InteropServices.MemoryStatus();
      // The capability controller, the state machine (starting in Reset) and its listener are
      // built on the hardware controller assigned above.
      _HvpsCapabilityController = new HVPSCapabilityController(hw);
      _OneShotFsm = new OneShotFSM(OneShotFSM.OneShotFSMState.Reset, _HvpsCapabilityController);
      _HvpsCapabilityListener = new HVPSCapabilityListener(_OneShotFsm);
      hw.Connector.receivedCANMessages += new EventHandler<CanEventArgs>(_HvpsCapabilityListener.CanMessageReceived);
      hw.Connector.sentCANMessages += new EventHandler<CanMessageSendEventArgs>(_HvpsCapabilityListener.CanMessageSent);
    }
    /// <summary>
    /// Runs once per timer tick, in this order: operating-time counter, backfeed warning, pending
    /// screen switch, backlight, status symbols, battery and supply handling, remote/shutdown/error
    /// screen selection, draining the hardware message queue, and finally the screen's update
    /// stages. Screens requested after the switch step are created on the next tick.
    /// </summary>
    protected void update() {
      // Once the 60000 limit has passed, operating.time grows by one. The timestamp is reset to
      // now rather than advanced by the interval, so late ticks are not made up.
      if (Util.lastEventOlderThan(lastOperatingTimeUpdate, 60000L)) {
        et.increase("operating.time");
        lastOperatingTimeUpdate = DateTime.Now.Ticks;
      }

      // The backfeed warning needs both the hardware flag and the unit's Backfeed setting. The
      // flag test masks hw.Flags with STATE_BACKFEED and requires every bit of that mask to be
      // set.
      if (((hw.Flags & Const.STATE_BACKFEED) == Const.STATE_BACKFEED) && SettingsSingleton.getInstance().UnitSettings.Backfeed) {
        if (activeScreen != null) {
          // While the warning screen is already active and the flag persists, the whole rest of
          // the tick is skipped, including screen switches, message draining and the screen's own
          // update stages.
          if (activeScreen.ScreenKey == ScreenKey.BackfeedWarningScreen) {
            return;
          }          
        }
        // Requested before the switch step just below, so the warning screen is created in this
        // same tick.
        activateScreen(ScreenKey.BackfeedWarningScreen);
      }

      // Performs at most one switch per tick, to whatever activateScreen recorded last.
      if (destScreen != ScreenKey.None) {
        switchScreen();
      }
      // Called on every tick while the last user activity is within the 60000 limit, so the
      // backlight stays on during use.
      if (!Util.lastEventOlderThan(this.lastUserEvent, 60000L)) {
        BacklightCtrl.getInstance().on(false);
      }

      // The battery and HV status symbols of the active screen are refreshed on every tick; the HV
      // symbol gets the current hw.State.
      if (activeScreen != null) {
        activeScreen.updateBatterySymbol();
        HVStatusSymbolScreenChecker scrCheck = new HVStatusSymbolScreenChecker();
        activeScreen.updateHVStatusSymbol(hw.State, false);
      }

      // Battery handling needs a low-voltage report and a reading above 3. A reading at or below 3
      // leaves the supply type and batteryEmpty untouched, and then only the memory label for
      // service users is updated.
      if ((hw.LVInfo != null) && (hw.LVInfo.BattVoltage > 3d)) {
        // detect what power supply is used
        if (pst == Const.PowerSupplyType.UNKNOWN) {
          // The first valid reading fixes the supply type: a voltage at or above
          // Const.BatteryDiff12V24VPSupply means V24, anything lower means V12.
          pst = hw.LVInfo.BattVoltage >= Const.BatteryDiff12V24VPSupply ? Const.PowerSupplyType.V24 : Const.PowerSupplyType.V12;
        }

        // update state as soon as pst is known
        if ((pst != Const.PowerSupplyType.UNKNOWN) && (activeScreen != null))
          activeScreen.updateHVCapabilities();

        // The status line replaces the low-battery label text for service users and while the
        // authentication screen is shown. With memory status available, a battery reading of 12.46
        // is shown as "12.5V CB 35C 42% SBC 40C": voltage to one decimal, control board
        // temperature, memory load and SBC temperature, with the temperatures rounded to whole
        // numbers.
        if ((activeScreen != null) && ((SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE) || (activeScreen is SettingsAuthenticationScreen))) {
          // When GlobalMemoryStatus fails, the memory percentage is left out of the text.
          if (InteropServices.GlobalMemoryStatus(ref internalReport))
            activeScreen.getLowBatteryTxtLabel().Text = String.Format("{0:0.0}V CB {1:0}C {2}% SBC {3:0}C", Math.Round(hw.LVInfo.BattVoltage, 1), hw.LVInfo.CtrlBdTemperature, internalReport.dwMemoryLoad, hw.LVInfo.SBCTemperature);
          else
            activeScreen.getLowBatteryTxtLabel().Text = String.Format("{0:0.0}V CB {1:0}C SBC {2:0}C", Math.Round(hw.LVInfo.BattVoltage, 1), hw.LVInfo.CtrlBdTemperature, hw.LVInfo.SBCTemperature);
        }

        // check hw battery status
        Boolean boolTmpBatteryEmpty = false;
        // The switch-off threshold depends on the detected supply. V24 uses one constant; V12 uses
        // a separate constant for the variants the three Util.UnitDecoder checks recognise and
        // another for all other units. A voltage strictly below the threshold counts as empty.
        if (pst == Const.PowerSupplyType.V24) {
          if (hw.LVInfo.BattVoltage < Const.BatteryLevel24VPSupplySwitchOff)
            boolTmpBatteryEmpty = true;
        } else {
          if ((Util.UnitDecoder.isSmartThump16() == true) || (Util.UnitDecoder.isSmartThump25() == true) || (Util.UnitDecoder.isSmartThump16_20V2() == true)) {
            if (hw.LVInfo.BattVoltage < Const.BatteryLevel12VPSupplySwitchOffST16)
              boolTmpBatteryEmpty = true;
          } else {
            if (hw.LVInfo.BattVoltage < Const.BatteryLevel12VPSupplySwitchOff)
              boolTmpBatteryEmpty = true;
          }
        }

        // Wait some time until battery is empty but only if some hv is provided.
        if (batteryEmpty != boolTmpBatteryEmpty)
          batteryEmptyEvent = DateTime.Now.Ticks;
        if (boolTmpBatteryEmpty == true) {
          // The empty state must last before anything happens: 10000 while HV is on and 5000
          // otherwise. For example, a drop below the threshold with HV off stamps
          // batteryEmptyEvent on that tick, and the shutdown follows on the first tick at least
          // 5000 later, unless an intermediate reading went back above the threshold and restarted
          // the wait.
          if (Util.lastEventOlderThan(batteryEmptyEvent, ((hw.State != null) && (hw.State.HVState == Const.HVState.ST_HVON)) ? 10000 : 5000)) {
            // The shutdown screen is requested only if neither it nor the exit screen is already
            // shown. The switch happens on the next tick.
            if ((activeScreen != null) && (activeScreen.ScreenKey != ScreenKey.ShutdownScreen) && (activeScreen.ScreenKey != ScreenKey.ExitScreen))
              activateScreen(ScreenKey.ShutdownScreen);
            // Once the shutdown screen is active, each later tick that still meets the condition
            // tells it that low battery is the reason.
            if ((activeScreen != null) && (activeScreen.ScreenKey == ScreenKey.ShutdownScreen))
              ((ShutdownScreen)activeScreen).setShowMessageBatteryIsLow();
          }
        }
        // Stored after the comparison above, so the next tick can detect a change.
        batteryEmpty = boolTmpBatteryEmpty;
      } else if ((activeScreen != null) && (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)) {
        // Without a valid battery reading, service users still see the memory load, for example
        // "Mem: 42%".
        if (InteropServices.GlobalMemoryStatus(ref internalReport))
          activeScreen.getLowBatteryTxtLabel().Text = String.Format("Mem: {0}%", internalReport.dwMemoryLoad);
      }

      // Remote Connection estabilished. Let us listen for CAN messages.
      if (hw.Connector.Remote == true) {
        // A remote connection forces the CAN monitor screen. This branch takes priority over
        // shutdown and error handling in the same tick.
        if ((activeScreen != null) && (activeScreen.ScreenKey != ScreenKey.CanMonitor))
          this.activateScreen(ScreenKey.CanMonitor);
      } else if ((hw.HardwareSwitchOff == true) || ((SettingsSingleton.getInstance().UnitSettings.UnitType != Const.UnitType.UN_TDR3050) && (Util.lastEventOlderThan(this.lastUserEvent, 60000 * SettingsSingleton.getInstance().ShutdownAfterMinute) == true) && (SettingsSingleton.getInstance().LoggedInUser < Settings.LoggedInUserType.TORTEDOR_SERVICE) && (activeScreen != null) && (activeScreen.GetType().Name == "MainScreen"))) {
        // Reached when the hardware reports a switch-off, or when every idle condition holds: the
        // unit type is not the one excluded above, the user has been idle past 60000 times
        // ShutdownAfterMinute (a setting of 10 gives 600000), the logged-in user ranks below the
        // service type in the enum's numeric order, and the main screen is shown.
        if ((activeScreen != null) && (activeScreen.ScreenKey != ScreenKey.ShutdownScreen) && (activeScreen.ScreenKey != ScreenKey.ExitScreen))
          activateScreen(ScreenKey.ShutdownScreen);
      } else if (hw.HasError() || (hw.HardwareAvailable == false && hardwareNotAvailableFirst)) {
        // Reached on a hardware error, or on the first tick with the hardware unavailable.
        // Clearing the flag here means that later unavailability without an error does not come
        // back into this branch.
        if (hw.HardwareAvailable == false)
          hardwareNotAvailableFirst = false;
        // No hardware availabe ... but first only at startup (show warning if not not connected again).
        if (!((hw.HardwareAvailable == false) && (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)) && (activeScreen.ScreenKey != ScreenKey.CanMonitor)) {
          // Prevent reset be canceling this views action.
          if (activeScreen.ScreenKey == ScreenKey.ExceptionScreen) {
            // If the exception screen is already shown, the tick ends here. Its action is
            // therefore not replaced, and the message queue and the screen update stages wait for
            // the next tick.
            return;
          }
          // Service users with unavailable hardware, and an active CAN monitor screen, are exempt
          // from this redirect.
          this.activateScreen(ScreenKey.ExceptionScreen);
        }
      }


    // Kernel message is read AND processed.
    while (hw.CountAvailableMessages() > 0) {
      // Every queued message is handled in this tick: the queue is read until
      // CountAvailableMessages reports zero.
      IOBoard.Signal s = hw.NextMessage();

          // Safety circuit messages are read as IOBoard.SafetyCircit to get their state. The cast
          // depends on every SI_SAFETY_CIRCUIT message being that type.
          if (s.SignalTyp == Const.Signal.SI_SAFETY_CIRCUIT)
      {
        Const.Security currSC = ((IOBoard.SafetyCircit)s).Safety;
        
        // A changed safety circuit state refreshes lastUserEvent, so using the safety circuit
        // postpones the idle shutdown just as a key press does.
        if (lastSC != currSC)
        {
        lastSC = currSC;
        lastUserEvent = DateTime.Now.Ticks;
          }
        }
      // Every message, safety circuit ones included, is then passed to the active screen.
      if (activeScreen != null)
        activeScreen.processCanMessage(s);

      }

      // The three update stages run in a fixed order inside one try block; an exception in any
      // stage skips the remaining ones.
      if (activeScreen != null) {
        try {
          activeScreen.updatePre();
          activeScreen.update();
          activeScreen.updatePost();
        }
        catch (Exception e) {
          // The exception is logged and wrapped in an ExceptionScreen state with ErrorTyp NONE.
          // The exception screen is created on the next tick and reads this entry.
          TraceMonitor.LogException(e);
          // something is wrong ... prevent this by canceling and entering exceptionScreen ...
          ExceptionScreen.ExceptionScreenStatePersistenz essP = new ExceptionScreen.ExceptionScreenStatePersistenz();
          essP.ErrorTyp = HardwareController.ErrorTyp.NONE;
          essP.Exception = e;
          // The older entry is removed first because Dictionary.Add throws on an existing key; the
          // newest exception is the one kept.
          if (screenStatePersistenz.ContainsKey(ScreenKey.ExceptionScreen)) {
            screenStatePersistenz.Remove(ScreenKey.ExceptionScreen);
          }
          screenStatePersistenz.Add(ScreenKey.ExceptionScreen, essP);
          activateScreen(ScreenKey.ExceptionScreen);
        }
      }
    }

    /// <summary>
    /// Only records the target. The switch happens in switchScreen during the next update tick, or
    /// later in the current tick if the switch step has not run yet. A second call before then
    /// replaces the earlier request.
    /// </summary>
    public void activateScreen(ScreenKey screenKey) {
      destScreen = screenKey;
    }
    /// <summary>
    /// Passes a key and state to the active screen's handleVirtualKey without switching screens.
    /// Does nothing when no screen is active.
    /// </summary>
    public void virtualKey(ScreenKey key, ScreenStatePersistenz ssp) {
      if (activeScreen != null)
        activeScreen.handleVirtualKey(key, ssp);
    }
    /// <summary>
    /// Replaces the active screen with one built for destScreen. The old screen is disposed; the
    /// new one is created by ScreenFactory with the host's client size, given its stored state if
    /// any, subscribed to, and focused; only then is destScreen cleared. If any step throws, the
    /// exception is logged and stored for the exception screen, and destScreen becomes
    /// ExceptionScreen, so the next tick switches there.
    /// </summary>
    public void switchScreen() {
      try {
        if (activeScreen != null) {
          // The key is read before disposing because activeScreen is null afterwards.
          ScreenKey lastScreen = activeScreen.ScreenKey;

          // clean up last/active screen
          disposeScreen();
          if (SettingsSingleton.getInstance().LogLevel == Settings.Loglevel.DEBUG) {
            // GC.GetTotalMemory(true) forces a collection before measuring. The logged change
            // compares against the size measured after the previous screen's initialisation; for
            // example, 5200000 now against 5000000 then prints 200000.
            Int64 currentMemory = GC.GetTotalMemory(true);
            TraceMonitor.Debug(lastScreen.ToString() + ", after dispose: " + currentMemory.ToString() + ", " + (currentMemory - totalMemory).ToString());
            totalMemory = currentMemory;
            TraceMonitor.Flush();
          }
        }
        // destScreen is still set at this point; if creation throws, the catch block replaces it
        // with ExceptionScreen.
        Screen nextScreen = ScreenFactory.create(this.destScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
        // initialize new screen
        if (screenStatePersistenz.ContainsKey(nextScreen.ScreenKey)) {
          // The stored state is handed over and then removed, so a screen reached again later gets
          // state only if a handler stores it again.
          nextScreen.initializeScreen(screenStatePersistenz[nextScreen.ScreenKey]);
          // makes sense to run the screen only once (ie: sectionalizing bars)
          screenStatePersistenz.Remove(nextScreen.ScreenKey);
        }
        else {
          // Without stored state the screen is initialised through the parameterless overload.
          nextScreen.initializeScreen();
        }

        // The new screen's completion events and exception reports go to processEvent and
        // screenExceptionOccurs. disposeScreen removes both handlers again.
        nextScreen.processEvent += new EventHandler<EventArgs>(this.processEvent);
        nextScreen.screenExceptionOccurs += new EventHandler<ScreenExceptionEventArgs>(screenExceptionOccurs);
        // Assigned only after initialisation has succeeded, so a screen that fails to initialise
        // never becomes active.
        this.activeScreen = nextScreen;
        if (SettingsSingleton.getInstance().LogLevel == Settings.Loglevel.DEBUG) {
          // The debug baseline is taken after initialisation, so the next dispose can report the
          // difference.
          totalMemory = GC.GetTotalMemory(true);
          TraceMonitor.Debug(activeScreen.ToString() + ", after init: " + totalMemory.ToString());
          TraceMonitor.Flush();
        }
        activeScreen.focus();
        // Cleared last; if an earlier step throws, the catch block sets a new target instead.
        this.destScreen = ScreenKey.None;
      }
      catch (Exception e) {
        // something is wrong ... prevent this by canceling and entering exceptionScreen ...
        TraceMonitor.LogException(e);
        // The failure reaches the exception screen through its stored state, with ErrorTyp NONE
        // and the caught exception.
        ExceptionScreen.ExceptionScreenStatePersistenz ssp = new ExceptionScreen.ExceptionScreenStatePersistenz();
        ssp.ErrorTyp = HardwareController.ErrorTyp.NONE;
        ssp.Exception = e;
        setScreenInformation(ScreenKey.ExceptionScreen, ssp);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }
    /// <summary>
    /// Expects an active screen; its callers check for null first. The handlers are removed before
    /// Dispose. Removing a newly created delegate works because C# delegates compare equal when
    /// their target and method match.
    /// </summary>
    public void disposeScreen() {
      activeScreen.processEvent -= new EventHandler<EventArgs>(this.processEvent);
      activeScreen.screenExceptionOccurs -= new EventHandler<ScreenExceptionEventArgs>(screenExceptionOccurs);
      activeScreen.Dispose();

      // Check hw event queue before resetting this screen
      if (activeScreen.ScreenKey == ScreenKey.CanMonitor)
      {
        // Leaving the CAN monitor discards every queued hardware error by calling NextError until
        // HasError is false. Errors collected while monitoring therefore do not open the exception
        // screen on the next tick.
        while (HardwareControllerSingleton.getInstance().HasError() == true) {
          HardwareControllerSingleton.getInstance().NextError();
        }
      }

      // The field is cleared before GC.Collect, so this class no longer holds a reference to the
      // disposed screen.
      activeScreen = null;
      GC.Collect();
    }
    /// <summary>
    /// Any exception a screen reports opens the exception screen on a later tick; the event
    /// arguments are not stored.
    /// </summary>
    public void screenExceptionOccurs(Object sender, ScreenExceptionEventArgs ea) {
      this.activateScreen(ScreenKey.ExceptionScreen);
    }
    /// <summary>
    /// Chooses the next screen after a screen reports an event. First the event's state, if any, is
    /// stored under that state's own ScreenKey. Then the raising screen's key selects a case, and
    /// most cases store or merge state for the target and call activateScreen. Any exception,
    /// including a failed cast of the event arguments or a missing dictionary key, is logged and
    /// leads to the exception screen.
    /// </summary>
    public void processEvent(Object sender, EventArgs e) {
      try {
        // Every event is expected to be a ScreenEventArgs; anything else throws
        // InvalidCastException and ends in the outer catch.
        ScreenEventArgs ev = (ScreenEventArgs)e;
        // The key comes from the state, not from ev.ScreenKey. Storing it here is what later
        // indexer reads, such as the select-voltage screens' entries, depend on.
        if ((ev.StatePersistenz != null)) {
          // The entry is replaced, not merged, so the latest event's state wins for that key.
          if (screenStatePersistenz.ContainsKey(ev.StatePersistenz.ScreenKey)) {
            screenStatePersistenz.Remove(ev.StatePersistenz.ScreenKey);
          }
          screenStatePersistenz.Add(ev.StatePersistenz.ScreenKey, ev.StatePersistenz);
        }
        switch (ev.ScreenKey) {
          case (ScreenKey.Main):
            // Expert mode and firmware update are recognised by their event type. Every other Main
            // event must be a ChosenMenuItemEventArgs.
            if (ev is MainScreen.EnableExpertMode)
              activateScreen(ScreenKey.SettingsAuthenticationScreen);
            else if (ev is MainScreen.FirmwareUpdate)
              activateScreen(ScreenKey.FirmwareUpdateScreen);
            else {
              // Most choices remove the target's stored state before opening it, so the
              // measurement does not reuse state left from an earlier run.
              switch (((MainScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case MainScreen.Button.Hipot: {
                  // On units recognised by isTDR3050_3090 or isTDR3060, hipot uses a dedicated
                  // test screen; on other units the voltage is selected first.
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    activateScreen(ScreenKey.HipotTDRTestScreen);
                  }
                  else {
                    // Removing the old selection means the voltage screen is initialised without
                    // stored state.
                    if (screenStatePersistenz.ContainsKey(ScreenKey.HipotSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.HipotSelectVoltageScreen);
                    }

                    activateScreen(ScreenKey.HipotSelectVoltageScreen);
                  }
                  break;
                }
                case MainScreen.Button.Burning: {
                  // Burning follows the same rule as hipot: a dedicated screen on the two
                  // recognised unit families, voltage selection otherwise.
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    activateScreen(ScreenKey.BurningTDRTestScreen);
                  }
                  else {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.BurningSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.BurningSelectVoltageScreen);
                    }
                    activateScreen(ScreenKey.BurningSelectVoltageScreen);
                  }
                  break;
                }
                case MainScreen.Button.Locate: {
                  // For the two unit types listed, locate, sectionalizing and TDR all open
                  // TDRStepByStep and tell it the job through KEY_MODE. setScreenInformation
                  // replaces any mode left from an earlier run.
                  switch (SettingsSingleton.getInstance().UnitSettings.UnitType) {
                    case Const.UnitType.UN_TDR3050:
                    case Const.UnitType.UN_TDR3060: {
                        ScreenKey sckey = ScreenKey.TDRStepByStep;
                        if (screenStatePersistenz.ContainsKey(sckey)) {
                          screenStatePersistenz.Remove(sckey);
                        }
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add(TDRStepByStep.KEY_MODE, "locate");
                        setScreenInformation(sckey, scrStatePersistence);
                        activateScreen(sckey);
                        break;
                      }
                    default: {
                        // Other unit types open their own locate screen without stored state.
                        if (screenStatePersistenz.ContainsKey(ScreenKey.LocateScreenNew)) {
                          screenStatePersistenz.Remove(ScreenKey.LocateScreenNew);
                        }
                        activateScreen(ScreenKey.LocateScreenNew);
                        break;
                      }
                  }
                  break;
                }
                case MainScreen.Button.Sectionalizing: {
                  // The same screen as for locate, with KEY_MODE "sectionalizing".
                  switch (SettingsSingleton.getInstance().UnitSettings.UnitType) {
                    case Const.UnitType.UN_TDR3050:
                    case Const.UnitType.UN_TDR3060: {
                        ScreenKey sckey = ScreenKey.TDRStepByStep;
                        if (screenStatePersistenz.ContainsKey(sckey)) {
                          screenStatePersistenz.Remove(sckey);
                        }
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add(TDRStepByStep.KEY_MODE, "sectionalizing");
                        setScreenInformation(sckey, scrStatePersistence);
                        activateScreen(sckey);
                        break;
                      }
                    default: {
                        if (screenStatePersistenz.ContainsKey(ScreenKey.SectionalizingScreenNew)) {
                          screenStatePersistenz.Remove(ScreenKey.SectionalizingScreenNew);
                        }
                        activateScreen(ScreenKey.SectionalizingScreenNew);
                        break;
                      }
                  }
                  break;
                }
                case MainScreen.Button.TDR: {
                  // The same screen again, with KEY_MODE "tdr"; other unit types use their own TDR
                  // screen.
                  switch (SettingsSingleton.getInstance().UnitSettings.UnitType) {
                    case Const.UnitType.UN_TDR3050:
                    case Const.UnitType.UN_TDR3060: {
                        ScreenKey sckey = ScreenKey.TDRStepByStep;
                        if (screenStatePersistenz.ContainsKey(sckey)) {
                          screenStatePersistenz.Remove(sckey);
                        }
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add(TDRStepByStep.KEY_MODE, "tdr");
                        setScreenInformation(sckey, scrStatePersistence);
                        activateScreen(sckey);
                        break;
                      }
                    default: {
                        if (screenStatePersistenz.ContainsKey(ScreenKey.SmartThumpTDR)) {
                          screenStatePersistenz.Remove(ScreenKey.SmartThumpTDR);
                        }
                        activateScreen(ScreenKey.SmartThumpTDR);
                        break;
                      }
                  }
                  break;
                }
                case MainScreen.Button.ICE: {
                  // ICE uses one screen for the first two unit types and a voltage selection for
                  // the six listed after them. Any other unit type throws, and the outer catch
                  // turns that into the exception screen.
                  switch (SettingsSingleton.getInstance().UnitSettings.UnitType) {
                    case Const.UnitType.UN_TDR3050:
                    case Const.UnitType.UN_TDR3060: {
                        if (screenStatePersistenz.ContainsKey(ScreenKey.TDRICE)) {
                          screenStatePersistenz.Remove(ScreenKey.TDRICE);
                        }
                        activateScreen(ScreenKey.TDRICE);
                        break;
                      }
                    case Const.UnitType.UN_EZThump:
                    case Const.UnitType.UN_SmartThump:
                    case Const.UnitType.UN_EZThump_V2:
                    case Const.UnitType.UN_SmartThump_V2:
                    case Const.UnitType.UN_MThump:
                    case Const.UnitType.UN_EZThump_V3: {
                        if (screenStatePersistenz.ContainsKey(ScreenKey.ICESelectVoltageScreen)) {
                          screenStatePersistenz.Remove(ScreenKey.ICESelectVoltageScreen);
                        }
                        activateScreen(ScreenKey.ICESelectVoltageScreen);
                        break;
                      }
                    default: {
                        throw new Exception("ICE only for available for TDR, EZ-Thump ansd SmartThump!");
                      }
                  }
                  break;
                }
                case MainScreen.Button.Automatic: {
                  // The automatic screen always starts without stored state.
                  if (screenStatePersistenz.ContainsKey(ScreenKey.AutomaticScreen)) {
                    screenStatePersistenz.Remove(ScreenKey.AutomaticScreen);
                  }
                  activateScreen(ScreenKey.AutomaticScreen);
                  break;
                }
                case MainScreen.Button.BurnARM: {
                  // BurnARM also starts without stored state.
                  if (screenStatePersistenz.ContainsKey(ScreenKey.BurnARMScreen)) {
                    screenStatePersistenz.Remove(ScreenKey.BurnARMScreen);
                  }
                  activateScreen(ScreenKey.BurnARMScreen);
                  break;
                }
                case MainScreen.Button.Sheathtest: {
                  // Sheath test opens a placeholder screen on the two recognised unit families.
                  // Otherwise the select-voltage state is cleared and the info screen opens; its
                  // completion continues to that voltage selection.
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    activateScreen(ScreenKey.MeasurementPlaceHolderScreen);
                  }
                  else {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.SheathtestSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.SheathtestSelectVoltageScreen);
                    }
                    activateScreen(ScreenKey.SheathTestInfoScreen);
                  }
                  break;
                }
                case MainScreen.Button.Thumping: {
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    activateScreen(ScreenKey.ThumpingTDRTestScreen);
                  }
                  else {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.PinpointingSelectVoltageScreen);
                    }
                    activateScreen(ScreenKey.PinpointingSelectVoltageScreen);
                  }
                  break;
                }
                case MainScreen.Button.Sheathfault: {
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    activateScreen(ScreenKey.MeasurementPlaceHolderScreen);
                  }
                  else {
                    // Both select-voltage states are cleared because the info screen continues to
                    // one or the other depending on the unit type.
                    if (screenStatePersistenz.ContainsKey(ScreenKey.SheathfaultSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.SheathfaultSelectVoltageScreen);
                    }
                    if (screenStatePersistenz.ContainsKey(ScreenKey.SheathPinpointingSelectVoltageScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.SheathPinpointingSelectVoltageScreen);
                    }
                    activateScreen(ScreenKey.SheathFaultInfoScreen);
                  }
                  break;
                }
                case MainScreen.Button.Settings: {
                  if (screenStatePersistenz.ContainsKey(ScreenKey.SettingsMain)) {
                    screenStatePersistenz.Remove(ScreenKey.SettingsMain);
                  }
                  // Without a logged-in user, the settings menu can only be reached through
                  // authentication.
                  if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.NONE)
                    activateScreen(ScreenKey.SettingsAuthenticationScreen);
                  else
                    activateScreen(ScreenKey.SettingsMain);

                  break;
                }
              }
            }
            break;
          case ScreenKey.MeasurementSettingsScreen:
            // The chosen item is cast from the scrolling-menu event arguments to the field enum.
            // Every field opens its setting screen; Return goes back to the settings menu.
            switch ((MeasurementSettingsScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
              case MeasurementSettingsScreen.Field.MeasurementSettingsStartAutomatic:
                activateScreen(ScreenKey.MeasurementStartAutomaticScreen);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsVoltageAutomatic:
                activateScreen(ScreenKey.MeasurementVoltageAutomaticScreen);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsSheathVoltageLimit:
                activateScreen(ScreenKey.SheathVoltageLimitScreen);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsNVP:
                activateScreen(ScreenKey.MeasurementSettingsNVP);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsUnit:
                activateScreen(ScreenKey.SetupMeasuringUnitLength);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsV2:
                activateScreen(ScreenKey.MeasurementSettingsV2);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsFaultDelay:
                activateScreen(ScreenKey.MeasurementSettingsFaultDelay);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsDelaytime:
                activateScreen(ScreenKey.MeasurementSettingsDelayTime);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsRange:
                activateScreen(ScreenKey.MeasurementSettingsRange);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsSetupStartMarker:
                activateScreen(ScreenKey.SetupStartMarkerScreen);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsContinousTesting:
                activateScreen(ScreenKey.ContinouosHipotOnOffScreen);
                break;
              case MeasurementSettingsScreen.Field.MeasurementSettingsTDRMode:
                activateScreen(ScreenKey.TDRModeScreen);
                break;
              case MeasurementSettingsScreen.Field.Return:
                activateScreen(ScreenKey.SettingsMain);
                break;
            }
            break;
          case ScreenKey.SettingsMain:
            // Each settings field opens its screen. A few of them clear the target's state first,
            // so it opens without old stored state.
            switch ((SettingsMainScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
              case SettingsMainScreen.Field.DateTime:
                activateScreen(ScreenKey.SetupDate);
                break;
              case SettingsMainScreen.Field.RunMode:
                activateScreen(ScreenKey.RunModeScreen);
                break;
              case SettingsMainScreen.Field.Language:
                activateScreen(ScreenKey.SetupLanguage);
                break;
              case SettingsMainScreen.Field.MeasurementSettings:
                // Measurement settings open without old stored state.
                if (screenStatePersistenz.ContainsKey(ScreenKey.MeasurementSettingsScreen)) {
                  screenStatePersistenz.Remove(ScreenKey.MeasurementSettingsScreen);
                }
                activateScreen(ScreenKey.MeasurementSettingsScreen);
                break;
              case SettingsMainScreen.Field.LogoSettings:
                activateScreen(ScreenKey.LogoSettings);
                break;
              case SettingsMainScreen.Field.JogdialReverseSettings:
                activateScreen(ScreenKey.JogdialReverseScreen);
                break;
              case SettingsMainScreen.Field.DefaultUserMode:
                activateScreen(ScreenKey.DefaultUserModeScreen);
                break;
              case SettingsMainScreen.Field.BacklightSettings:
                activateScreen(ScreenKey.SystemBackLightSettingsScreen);
                break;
              case SettingsMainScreen.Field.CableListOption:
                // The cable list options open without their earlier state.
                this.removeScreenInformation(ScreenKey.CableListOptionScreen);
                activateScreen(ScreenKey.CableListOptionScreen);
                break;
              case SettingsMainScreen.Field.ShutdownSettings:
                activateScreen(ScreenKey.SystemShutdownTimeoutSettingScreen);
                break;
              case SettingsMainScreen.Field.TraceMemory:
                // With stored traces, the function screen opens on all traces and records
                // SettingsMain as the caller. Without traces, a notice screen opens whose
                // completion returns to SettingsMain.
                if (Util.isOneOrMoreTracesAvailable()) {
                  // Was boolean before ... CSV export needs all traces and EVERY screen with the exception of MeasurementScreen destroys state!
                  TraceListFunctionScreen.StatePersistenz traceStatePersistenz = new TraceListFunctionScreen.StatePersistenz();
                  traceStatePersistenz.ScreenKey = ScreenKey.TraceListFunctionScreen;
                  traceStatePersistenz.Values = new ScreenKeyValueMap();
                  traceStatePersistenz.Values.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.SettingsMain);
                  traceStatePersistenz.Values.Add(TraceListFunctionScreen.KEY_TRACES_ALL, true);
                  setScreenInformation(ScreenKey.TraceListFunctionScreen, traceStatePersistenz);
                  activateScreen(ScreenKey.TraceListFunctionScreen);
                }
                else {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.SettingsMain);
                  setScreenInformation(ScreenKey.NoTraceAvailableScreen, scrStatePersistence);
                  activateScreen(ScreenKey.NoTraceAvailableScreen);
                }
                break;
              case SettingsMainScreen.Field.ChangePassword:
                activateScreen(ScreenKey.ChangeCustomPasswordPin);
                break;
              case SettingsMainScreen.Field.Update:
                activateScreen(ScreenKey.SoftwareUpdate);
                break;
              case SettingsMainScreen.Field.SystemInfo:
                if (screenStatePersistenz.ContainsKey(ScreenKey.SystemInformationScreen)) {
                  screenStatePersistenz.Remove(ScreenKey.SystemInformationScreen);
                }
                activateScreen(ScreenKey.SystemInformationScreen);
                break;
              case SettingsMainScreen.Field.UnitSettings: {
                  this.removeScreenInformation(ScreenKey.UnitSettingsScreen);
                  activateScreen(ScreenKey.UnitSettingsScreen);
                  break;
                }
              case SettingsMainScreen.Field.CanMonitor: {
                  activateScreen(ScreenKey.CanMonitor);
                  break;
                }
              case SettingsMainScreen.Field.CalibrateTdrBoard: {
                  activateScreen(ScreenKey.CalibrateSelectionScreen);
                  break;
                }
              case SettingsMainScreen.Field.SerialNumber: {
                  activateScreen(ScreenKey.SerialNumberInputScreen);
                  break;
                }
              case SettingsMainScreen.Field.Logging:
                activateScreen(ScreenKey.LogfileScreen);
                break;
              case SettingsMainScreen.Field.IOTests:
                activateScreen(ScreenKey.IOTestScreen);
                break;
              case SettingsMainScreen.Field.SpecialCharacters: {
                  activateScreen(ScreenKey.SpecialCharacterScreen);
                  break;
                }
              case SettingsMainScreen.Field.LocateOptionSettings:
                this.removeScreenInformation(ScreenKey.LocateOptionSettingsScreen);
                activateScreen(ScreenKey.LocateOptionSettingsScreen);
                break;
              case SettingsMainScreen.Field.SampleStateEngine: {
                  activateScreen(ScreenKey.SampleStateScreen);
                  break;
                }
              case SettingsMainScreen.Field.SystemMemInfoScreen: {
                  activateScreen(ScreenKey.SystemMemInfoScreen);
                  break;
                }
              // Exit raises closeApplication when a handler is subscribed; no screen is requested.
              case SettingsMainScreen.Field.Exit:
                if (this.be != null)
                  this.be(this, EventArgs.Empty);
                break;
              case SettingsMainScreen.Field.BackfeedSwitchTestScreen:
                activateScreen(ScreenKey.BackfeedSwitchTestScreen);
                break;
              case SettingsMainScreen.Field.EtrayTrackerScreen:
                activateScreen(ScreenKey.EtrayTrackerScreen);
                break;
              case SettingsMainScreen.Field.LockSettings:
              case SettingsMainScreen.Field.Return: {
                  // LockSettings and Return share the way out; only LockSettings logs the user out
                  // first.
                  if (((SettingsMainScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) == SettingsMainScreen.Field.LockSettings) {
                    // The logout line names customer or service mode, or uses the user type's name
                    // for any other type.
                    if (SettingsSingleton.getInstance().LoggedInUser.Equals(Settings.LoggedInUserType.CUSTOMER))
                      Logging.AddTextToLog("Customer mode logout");
                    else if (SettingsSingleton.getInstance().LoggedInUser.Equals(Settings.LoggedInUserType.TORTEDOR_SERVICE))
                      Logging.AddTextToLog("Service mode logout");
                    else
                      Logging.AddTextToLog(SettingsSingleton.getInstance().LoggedInUser.ToString() + " logout");
                    // Logging out resets the user to NONE and the unit mode to QuickStep, then
                    // stores the settings.
                    SettingsSingleton.getInstance().LoggedInUser = Settings.LoggedInUserType.NONE;
                    SettingsSingleton.getInstance().CurrentUnitMode = Settings.UnitMode.QuickStep;
                    SettingsSingleton.getInstance().store();
                    // After the logout, the log records the return to customer mode.
                    Logging.AddTextToLog("Customer mode login");
                  }
                  // A recorded hardware error leads to the error warning screen; otherwise Main
                  // opens without stored state.
                  if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
                    activateScreen(ScreenKey.ErrorWarningScreen);
                  else {
                    this.removeScreenInformation(ScreenKey.Main);
                    activateScreen(ScreenKey.Main);
                  }
                  break;
                }
              case SettingsMainScreen.Field.TDRUsedOnUnit:
                activateScreen(ScreenKey.TDRUsedOnUnit);
                break;
            }
            break;
          case ScreenKey.SystemMemInfoScreen:
            // The memory information screen only leads back to settings.
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.MotorTestTypeSelectionScreen:
            // Motor test choices open their test screens; Return goes back to the I/O test menu.
            switch ((MotorTestTypeSelectionScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
              case MotorTestTypeSelectionScreen.Field.Cap:
                activateScreen(ScreenKey.CapMotorTestScreen);
                break;
              case MotorTestTypeSelectionScreen.Field.Mode:
                activateScreen(ScreenKey.ModeMotorTestScreen);
                break;
              case MotorTestTypeSelectionScreen.Field.Return:
                activateScreen(ScreenKey.IOTestScreen);
                break;
            }
            break;
          case (ScreenKey.MicroSDCardTestScreen):
          case (ScreenKey.USBTestScreen):
          case (ScreenKey.ModeMotorTestScreen):
          case (ScreenKey.CapMotorTestScreen):
            // Each I/O test screen returns to the I/O test menu when it finishes.
            activateScreen(ScreenKey.IOTestScreen);
            break;
          case (ScreenKey.AutomaticScreen):
            activateScreen(ScreenKey.Main);
            break;
          case ScreenKey.SetupDate:
            // if no hardware used:
            lastUserEvent = DateTime.Now.Ticks;
            // Before moving on, both the idle timestamp and the hardware controller's last-message
            // timestamp are set to the current time, so checks based on elapsed time start from
            // the clock as it is now.
            hw.updateLastMessageReceived();
            // Setting the date is followed by setting the time.
            activateScreen(ScreenKey.SetupTime);
            break;
          case ScreenKey.RunModeScreen:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.SetupTime:
            // if no hardware used:
            lastUserEvent = DateTime.Now.Ticks;
            // Same timestamp refresh as after the date step; then settings reopen.
            hw.updateLastMessageReceived();
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.SetupLanguage:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.ChangeCustomPasswordPin:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.SetupMeasuringUnitLength:
            // When feet is the length unit, a rate factor step comes before returning to the
            // measurement settings.
            activateScreen(SettingsSingleton.getInstance().MeasuringUnitLength == Const.MeasuringUnitLength.FEET ? ScreenKey.SetupMeasuringRateFactor : ScreenKey.MeasurementSettingsScreen);
            break;
          case ScreenKey.SetupMeasuringRateFactor:
            activateScreen(ScreenKey.MeasurementSettingsScreen);
            break;
          case ScreenKey.SetupSystemViewSettings:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.SettingsAuthenticationScreen:
            // The authentication screen's arguments carry the password. checkPassword also logs
            // the user in and stores the user type when it succeeds.
            SettingsAuthenticationScreen.SetupSystemAuthenticationEventArgs ssauth = (SettingsAuthenticationScreen.SetupSystemAuthenticationEventArgs)ev;
            // After a successful login, a recorded hardware error leads to the error warning
            // screen instead of Main.
            if (checkPassword(ssauth.Password)) {
              if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
                activateScreen(ScreenKey.ErrorWarningScreen);
              else
                activateScreen(ScreenKey.Main);

    }
            else {
              // A wrong password shows the failure screen, whose completion is handled in the next
              // case.
              activateScreen(ScreenKey.SettingsAuthenticationFaildScreen);
            }
            break;
          case ScreenKey.SettingsAuthenticationFaildScreen:
            // Leaving the failure screen goes to Main, or to the error warning screen after a
            // hardware error.
            if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
              activateScreen(ScreenKey.ErrorWarningScreen);
            else
              activateScreen(ScreenKey.Main);
            break;
          case ScreenKey.UnitSettingsScreen: {
              // Each unit settings field opens its own editor; Return goes back to the settings
              // menu.
              switch ((UnitSettingsScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case UnitSettingsScreen.Field.Unit: {
                    activateScreen(ScreenKey.UnitSettingsUnitChoiceScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Voltage: {
                    activateScreen(ScreenKey.UnitSettingsVoltageScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.HiVoltage: {
                    activateScreen(ScreenKey.UnitSettingsSTHipotVoltageScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.ThVoltage: {
                    activateScreen(ScreenKey.UnitSettingsSTThumpingVoltageScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.DualStage: {
                    activateScreen(ScreenKey.UnitSettingsDualStageScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.HipotBurnDualRange: {
                    activateScreen(ScreenKey.UnitSettingsHipotBurningDualRangeScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.HVPS_VRefStartupIgnoreSeconds: {
                    activateScreen(ScreenKey.UnitSettingsVrefIgnoreSecScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.BurnARMCooldownTimeout: {
                    activateScreen(ScreenKey.UnitSettingsBurnARMCooldownScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.BurnARMTimeout: {
                  activateScreen(ScreenKey.UnitSettingsBurnARMTimeoutScreen);
                  break;
                }
                case UnitSettingsScreen.Field.MinBurnXfmrVoltage: {
                    activateScreen(ScreenKey.UnitSettingsMinBurnXfmrVoltageScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.MinBattLevelForHVPS: {
                    activateScreen(ScreenKey.UnitSettingsHVPSCutoffScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Capacitor: {
                    activateScreen(ScreenKey.UnitSettingsCapacitorScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Upgrade: {
                    activateScreen(ScreenKey.UnitSettingsUpgradeScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Backfeed: {
                    activateScreen(ScreenKey.UnitSettingsBackfeedScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Hipot: {
                    activateScreen(ScreenKey.UnitSettingsHipotScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Locate: {
                    activateScreen(ScreenKey.UnitSettingsLocateScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.BurnARM: {
                    activateScreen(ScreenKey.UnitSettingsBurnARMScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Sectionalizing: {
                    activateScreen(ScreenKey.UnitSettingsSectionalizingScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.ICE: {
                    activateScreen(ScreenKey.UnitSettingsICEScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Brennen: {
                    activateScreen(ScreenKey.UnitSettingsBrennenScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Thumping: {
                    activateScreen(ScreenKey.UnitSettingsThumpingScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Sheathtest: {
                    activateScreen(ScreenKey.UnitSettingsSheathtestScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.Sheathfault: {
                    activateScreen(ScreenKey.UnitSettingsSheathfaultScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.CaptureBoardRevision: {
                    activateScreen(ScreenKey.UnitSettingsCaptureBoardScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.ExtendedRange: {
                    activateScreen(ScreenKey.UnitSettingsExtendedRangeScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.LongDischargeTime: {
                    activateScreen(ScreenKey.UnitSettingsLongDischargeTimeScreen);
                    break;
                  }
                case UnitSettingsScreen.Field.TDR: {
                  activateScreen(ScreenKey.UnitSettingsTDRScreen);
                  break;
                }
                case UnitSettingsScreen.Field.CapOverpressureSwitch: {
                  activateScreen(ScreenKey.UnitSettingsCapOverpressureScreen);
                  break;
                }
                case UnitSettingsScreen.Field.Return: {
                  activateScreen(ScreenKey.SettingsMain);
                  break;
                }
              }
              break;
            }
          case ScreenKey.UnitSettingsUnitChoiceScreen: {
              // With pending changes in ChangedUnitSettings,
              // PossibleHardwareConfigurations.dialogSteps chooses the next dialog from the
              // current settings, the changed settings and this screen. With nothing pending, the
              // unit settings menu returns. The cases below that use the same expression follow
              // this rule.
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsUnitChoiceScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsVoltageScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsVoltageScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsSTHipotVoltageScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsSTHipotVoltageScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsHVPSCutoffScreen: {
              // These editors go straight back to the unit settings menu, without a dialog step
              // and without storing settings here.
              activateScreen(ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsBurnARMCooldownScreen:
          case ScreenKey.UnitSettingsBurnARMTimeoutScreen: {
              activateScreen(ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsMinBurnXfmrVoltageScreen: {
              activateScreen(ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsSTThumpingVoltageScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsSTThumpingVoltageScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsDualStageScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsDualStageScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsCapOverpressureScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsCapOverpressureScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsHipotBurningDualRangeScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsHipotBurningDualRangeScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsOvertempDetectionScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsOvertempDetectionScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsCapacitorScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsCapacitorScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsUpgradeScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsUpgradeScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsBackfeedScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsBackfeedScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsHipotScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsHipotScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsLocateScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsLocateScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsBurnARMScreen: {
            // BurnARM settings are stored immediately and the menu returns.
            SettingsSingleton.getInstance().store();
              activateScreen(ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsSectionalizingScreen: {
              // Here the dialog step is used only for service users with pending changes; in every
              // other case the settings are stored at once and the menu returns.
              Boolean dialogNeeded = (SettingsSingleton.getInstance().ChangedUnitSettings != null) && (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE);
              if (!dialogNeeded)
                SettingsSingleton.getInstance().store();
              activateScreen(dialogNeeded ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsSectionalizingScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsICEScreen: {
              // Same rule as the sectionalizing editor.
              Boolean dialogNeeded = (SettingsSingleton.getInstance().ChangedUnitSettings != null) && (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE);
              if (!dialogNeeded)
                SettingsSingleton.getInstance().store();
              activateScreen(dialogNeeded ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsICEScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsBrennenScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsBrennenScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsSheathtestScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsSheathtestScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsThumpingScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsThumpingScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsSheathfaultScreen: {
              // Same rule again. Storing after activateScreen has the same effect as before it,
              // because activateScreen only records the target.
              Boolean dialogNeeded = SettingsSingleton.getInstance().ChangedUnitSettings != null && SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE;
              activateScreen(dialogNeeded ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsSheathfaultScreen) : ScreenKey.UnitSettingsScreen);
              if (!dialogNeeded)
                SettingsSingleton.getInstance().store();
              break;
            }
          case ScreenKey.UnitSettingsCaptureBoardScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsCaptureBoardScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsExtendedRangeScreen: {
              // Same rule and order as the sheath fault editor.
              Boolean dialogNeeded = SettingsSingleton.getInstance().ChangedUnitSettings != null && SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE;
              activateScreen(dialogNeeded ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsExtendedRangeScreen) : ScreenKey.UnitSettingsScreen);
              if (!dialogNeeded)
                SettingsSingleton.getInstance().store();
              break;
            }
          case ScreenKey.UnitSettingsLongDischargeTimeScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsLongDischargeTimeScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.UnitSettingsTDRScreen: {
              activateScreen(SettingsSingleton.getInstance().ChangedUnitSettings != null ? PossibleHardwareConfigurations.dialogSteps(SettingsSingleton.getInstance().UnitSettings, SettingsSingleton.getInstance().ChangedUnitSettings, ScreenKey.UnitSettingsTDRScreen) : ScreenKey.UnitSettingsScreen);
              break;
            }
          case ScreenKey.SoftwareUpdate:
              // Without a logged-in user, the update screen returns to Main. A firmware-update
              // event opens the firmware screen; anything else returns to settings.
              if (SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.NONE)
                  activateScreen(ScreenKey.Main);
              else if (ev is MainScreen.FirmwareUpdate)
                  activateScreen(ScreenKey.FirmwareUpdateScreen);
              else
                  activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.SystemInformationScreen:
            // System information only leads back to settings.
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.BurningSelectVoltageScreen: {
              // The burning test receives exactly the state of the voltage selection. The indexer
              // requires that state to have been stored, normally from the event itself at the top
              // of this method.
              setScreenInformation(ScreenKey.BurningTestScreen, screenStatePersistenz[ScreenKey.BurningSelectVoltageScreen]);
              activateScreen(ScreenKey.BurningTestScreen);
              break;
            }
          case ScreenKey.BurnARMSelectVoltageScreen: {
              // BurnARM charging receives the state of its voltage selection in the same way.
              setScreenInformation(ScreenKey.BurnARMChargingScreen, screenStatePersistenz[ScreenKey.BurnARMSelectVoltageScreen]);
              activateScreen(ScreenKey.BurnARMChargingScreen);
              break;
            }
          case ScreenKey.BurnARMChargingScreen: {
              // ADJUST and RETRY return to the BurnARM voltage selection, and CANCEL to Main.
              // TAKE_SHOT and OK reopen the measuring method with a flag added to its state, or to
              // a new map when that state is null. The indexer still requires the method's key to
              // exist.
              switch (((BurningTestScreen.BurningTestScreenEventArgs)ev).ChosenItem) {
                case BurningTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.BurnARMSelectVoltageScreen);
                    break;
                  }
                case BurningTestScreen.Button.CANCEL: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
                case BurningTestScreen.Button.RETRY: {
                    activateScreen(ScreenKey.BurnARMSelectVoltageScreen);
                    break;
                  }
                case BurningTestScreen.Button.TAKE_SHOT: {
                    // TAKE_SHOT marks the charge as complete with KEY_CHARGED_UP.
                    ScreenKeyValueMap scrStatePersistence = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                    scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP, true);
                    setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                    activateScreen(lastMeasuringMethod);
                    break;
                  }
                case BurningTestScreen.Button.VIRTUAL: {
                    // VIRTUAL requests no switch. The charged-up flag goes to the charging screen
                    // that is still active, through virtualKey, together with the method's key.
                    ScreenKeyValueMap scrStatePersistence = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                    scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP, true);
                    virtualKey(lastMeasuringMethod, scrStatePersistence);
                    break;
                  }
                case BurningTestScreen.Button.OK: {
                    ScreenKeyValueMap scrStatePersistence = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                    // OK reports an aborted charge-up to the method instead.
                    scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED, true);
                    setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                    activateScreen(lastMeasuringMethod);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.BurningTestScreen: {
              // The same buttons as the BurnARM charging screen, leading to the burning voltage
              // selection. TAKE_SHOT returns to the measuring method marked as charged up.
              switch (((BurningTestScreen.BurningTestScreenEventArgs)ev).ChosenItem) {
                case BurningTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.BurningSelectVoltageScreen);
                    break;
                  }
                case BurningTestScreen.Button.CANCEL: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
                case BurningTestScreen.Button.RETRY: {
                    activateScreen(ScreenKey.BurningSelectVoltageScreen);
                    break;
                  }
                case BurningTestScreen.Button.TAKE_SHOT: {
                    ScreenKeyValueMap scrStatePersistence = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                    scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP, true);
                    setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                    activateScreen(lastMeasuringMethod);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.HipotSelectVoltageScreen: {
              // The hipot test receives the state of the voltage selection. When continuous
              // testing is enabled, a test-time selection comes first.
              if (screenStatePersistenz.ContainsKey(ScreenKey.HipotTestScreen)) {
                screenStatePersistenz.Remove(ScreenKey.HipotTestScreen);
              }
              // ssp is immutable
              screenStatePersistenz.Add(ScreenKey.HipotTestScreen, screenStatePersistenz[ScreenKey.HipotSelectVoltageScreen]);
              // The continuous test setting decides whether a test time is asked for before the
              // test starts.
              if (SettingsSingleton.getInstance().ContinuousTest == true) {
                activateScreen(ScreenKey.HipotSelectTesttimeScreen);
              }
              else {
                activateScreen(ScreenKey.HipotTestScreen);
              }
              break;
            }
          case ScreenKey.HipotSelectTesttimeScreen: {
              // combine previous state persistence with new
              combineScreenInformation(ScreenKey.HipotTestScreen, screenStatePersistenz[ScreenKey.HipotSelectTesttimeScreen]);
              // The test-time values have been merged into the test screen's existing state, so
              // both the voltage and the time reach the test.
              activateScreen(ScreenKey.HipotTestScreen);
              break;
            }
          case ScreenKey.HvCalibrationScreen: {
              // Calibration offers the 1 kV offset, the maximum kV offset and the metering offset.
              // Every other field, including leaving the menu, returns to the hipot test.
              switch ((HipotCalibrationScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case HipotCalibrationScreen.Field.OneKv: {
                    activateScreen(ScreenKey.HvOffsetScreen1kV);
                    break;
                  }
                case HipotCalibrationScreen.Field.MaxKv: {
                    activateScreen(ScreenKey.HvOffsetScreenMaxkV);
                    break;
                  }
                case HipotCalibrationScreen.Field.OffsetMetering: {
                    activateScreen(ScreenKey.HvOffsetMeteringScreen);
                    break;
                  }
                default: {
                    activateScreen(ScreenKey.HipotTestScreen);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.SheathtestSelectVoltageScreen: {
              // The sheath test handles voltage selection and the optional test-time step exactly
              // like hipot.
              if (screenStatePersistenz.ContainsKey(ScreenKey.SheathtestTestScreen)) {
                screenStatePersistenz.Remove(ScreenKey.SheathtestTestScreen);
              }
              // ssp is immutable
              screenStatePersistenz.Add(ScreenKey.SheathtestTestScreen, screenStatePersistenz[ScreenKey.SheathtestSelectVoltageScreen]);
              if (SettingsSingleton.getInstance().ContinuousTest == true) {
                activateScreen(ScreenKey.SheathtestSelectTesttimeScreen);
              }
              else {
                activateScreen(ScreenKey.SheathtestTestScreen);
              }
              break;
            }
          case ScreenKey.SheathtestSelectTesttimeScreen: {
              // combine previous state persistence with new
              combineScreenInformation(ScreenKey.SheathtestTestScreen, screenStatePersistenz[ScreenKey.SheathtestSelectTesttimeScreen]);
              // The test-time values have been merged into the sheath test's existing state before
              // it opens.
              activateScreen(ScreenKey.SheathtestTestScreen);
              break;
            }
          case ScreenKey.HvCalibrationScreenHot: {
              // Hot calibration always returns to the hipot test.
              activateScreen(ScreenKey.HipotTestScreen);
              break;
            }
          case ScreenKey.HipotTestScreen: {
              // if we render for the very first time this screen, we need to do this.
              if (!screenStatePersistenz.ContainsKey(ScreenKey.HipotTestScreen)) {
                // ssp is immutable
                screenStatePersistenz.Add(ScreenKey.HipotTestScreen, screenStatePersistenz[ScreenKey.HipotSelectVoltageScreen]);
              }
              // For CANCEL, RETRY, NEXT and OK, the results go through the CSV export screen when
              // Util.isCsvToUSBExportPossible accepts the event's state. The export screen learns
              // where to continue from the "key.target.after.screen" entry.
              switch (((HipotTestScreen.HipotTestScreenEventArgs)ev).ChosenItem) {
                case HipotTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.HipotSelectVoltageScreen);
                    break;
                  }
                case HipotTestScreen.Button.CALIBRATE: {
                    // Both branches open HvCalibrationScreen, whatever the last state was.
                    if (((HipotTestScreen.HipotTestScreenEventArgs)ev).LastState == HipotTestScreen.State.USER_ADJUST_HVCALIBRATION) {
                      activateScreen(ScreenKey.HvCalibrationScreen);
                    }
                    else
                      activateScreen(ScreenKey.HvCalibrationScreen);
                    break;
                  }
                case HipotTestScreen.Button.CANCEL: {
                    // The event's state is read as a ScreenKeyValueMap. Its measurement list is
                    // passed under KEY_MEASUREMENTS_FOR_CSV_EXPORT, and after the export Main
                    // opens.
                    if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add("key.target.after.screen", ScreenKey.Main);
                      scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                      setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                      activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                    }
                    else {
                      activateScreen(ScreenKey.Main);
                    }
                    break;
                  }
                case HipotTestScreen.Button.RETRY: {
                    // RETRY exports first when possible and then returns to the voltage selection.
                    if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add("key.target.after.screen", ScreenKey.HipotSelectVoltageScreen);
                      scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                      setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                      activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                    }
                    else {
                      activateScreen(ScreenKey.HipotSelectVoltageScreen);
                    }
                    break;
                  }
                case HipotTestScreen.Button.NEXT:
                case HipotTestScreen.Button.OK: {
                    // check if locate is licensed ui path
                    if (SettingsSingleton.getInstance().UnitSettings.Locate == false) {
                      if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add("key.target.after.screen", ScreenKey.Main);
                        scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                        // The export state also names the hipot test as the caller.
                        scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.HipotTestScreen);
                        setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                        activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                      }
                      else {
                        activateScreen(ScreenKey.Main);
                      }
                    }
                    else {
                      // check if we need to setup locate screens ...
                      if (((HipotTestScreen.HipotTestScreenEventArgs)ev).HipotResult != null) {
                        // With a hipot result, LocateScreenNew receives the result and
                        // LocateSelectVoltageScreenNew receives a start voltage. After a
                        // breakdown, that voltage is the breakdown voltage times
                        // Const.REFVOLTAGE_HIGHER_AT_BREAKDOWN_FOR_LOCATE, rounded to one decimal;
                        // otherwise it is the test's reference voltage.
                        Util.HipotResult lsp = ((HipotTestScreen.HipotTestScreenEventArgs)ev).HipotResult;
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add(MeasuringMethodScreen.KEY_HIPOT_INFORMATION, lsp);
                        setScreenInformation(ScreenKey.LocateScreenNew, scrStatePersistence);
                        // A new map is used for the voltage screen, so the two locate screens do
                        // not share one state object.
                        scrStatePersistence = new ScreenKeyValueMap();
                        // Locate screens need higher reference voltages set with SELECTEDVOLTAGE.
                        double newVoltage = lsp.Result == Util.HipotResult.ResultType.BreakdownDetected ? Math.Round(lsp.BreakdownDetectedAtVoltage * Const.REFVOLTAGE_HIGHER_AT_BREAKDOWN_FOR_LOCATE, 1) : lsp.ReferenceVoltageForTest;
                        // The start voltage is capped at the unit's voltage setting; for example,
                        // a computed 11.0 on a unit set to 8 becomes 8. With automatic measurement
                        // voltage off, the manual value replaces it entirely.
                        if (newVoltage > SettingsSingleton.getInstance().UnitSettings.Voltage)
                          newVoltage = SettingsSingleton.getInstance().UnitSettings.Voltage;
                        // do not use shadowing reference voltages if user decides
                        if (SettingsSingleton.getInstance().MeasurementVoltageAutomatic == false)
                          newVoltage = Util.Unit.MeasurementVoltageManual();
                        scrStatePersistence.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, newVoltage);
                        setScreenInformation(ScreenKey.LocateSelectVoltageScreenNew, scrStatePersistence);
                      }
                      // The prepared locate screens are opened after the optional CSV export,
                      // which names LocateScreenNew as its next screen.
                      if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                        ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                        scrStatePersistence.Add("key.target.after.screen", ScreenKey.LocateScreenNew);
                        scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                        scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.HipotTestScreen);
                        setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                        activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                      }
                      else {
                        activateScreen(ScreenKey.LocateScreenNew);
                      }
                    }
                    break;
                  }
              }
              break;
            }
          case ScreenKey.HipotTDRTestScreen: {
              activateScreen(ScreenKey.Main);
              break;
            }
          case ScreenKey.BurningTDRTestScreen: {
              activateScreen(ScreenKey.Main);
              break;
            }
          case ScreenKey.SheathtestTestScreen: {
              // The sheath test's buttons mirror those of the hipot test, with the sheath voltage
              // selection as the place to adjust or retry.
              switch (((HipotTestScreen.HipotTestScreenEventArgs)ev).ChosenItem) {
                case HipotTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.SheathtestSelectVoltageScreen);
                    break;
                  }
                case HipotTestScreen.Button.CANCEL: {
                    if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add("key.target.after.screen", ScreenKey.Main);
                      scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                      setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                      activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                    }
                    else {
                      activateScreen(ScreenKey.Main);
                    }
                    break;
                  }
                case HipotTestScreen.Button.RETRY: {
                    if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add("key.target.after.screen", ScreenKey.SheathtestSelectVoltageScreen);
                      scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                      setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                      activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                    }
                    else {
                      activateScreen(ScreenKey.SheathtestSelectVoltageScreen);
                    }
                    break;
                  }
                case HipotTestScreen.Button.NEXT:
                case HipotTestScreen.Button.OK: {
                    // Finishing ends at Main unless sheath tests are enabled in the unit settings.
                    // In that case a unit recognised by isMThump5_SingleStage continues with
                    // sheath pinpointing, and other units with sheath fault voltage selection.
                    ScreenKey targetScreen = ScreenKey.Main;
                    if (SettingsSingleton.getInstance().UnitSettings.Sheathtest) {
                      if (Util.UnitDecoder.isMThump5_SingleStage()) {
                        targetScreen = ScreenKey.SheathPinpointingSelectVoltageScreen;
                      }
                      else {
                        targetScreen = ScreenKey.SheathfaultSelectVoltageScreen;
                      }
                    }
                    if (Util.isCsvToUSBExportPossible((ScreenKeyValueMap)ev.StatePersistenz) == true) {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add("key.target.after.screen", targetScreen);
                      scrStatePersistence.Add(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT, ((ScreenKeyValueMap)ev.StatePersistenz).Value(Const.KEY_MEASUREMENTS_FOR_CSV_EXPORT));
                      setScreenInformation(ScreenKey.ExportMeasurementsToCSVScreen, scrStatePersistence);
                      activateScreen(ScreenKey.ExportMeasurementsToCSVScreen);
                    }
                    else {
                      // Without a CSV export, the chosen next screen opens directly.
                      activateScreen(targetScreen);
                    }
                    break;
                  }
              }
              break;
            }
          case ScreenKey.SheathfaultSelectVoltageScreen: {
              // A null entry is added when the event brought no state, so the indexer below
              // succeeds. combineScreenInformation then replaces the thumping screen's state with
              // null, so that screen is initialised with null.
              if (!screenStatePersistenz.ContainsKey(ScreenKey.SheathfaultSelectVoltageScreen)) {
                screenStatePersistenz.Add(ScreenKey.SheathfaultSelectVoltageScreen, null);
              }
              // combine previous state persistence with new
              combineScreenInformation(ScreenKey.SheathThumpingTestScreen, screenStatePersistenz[ScreenKey.SheathfaultSelectVoltageScreen]);
              activateScreen(ScreenKey.SheathThumpingTestScreen);
              break;
            }
          case ScreenKey.SheathThumpingTestScreen: {
              // ADJUST returns to the voltage selection and OK ends at Main; other buttons request
              // no switch.
              switch (((SheathThumpingTestScreen.SheathPinpointingTestScreenEventArgs)ev).ChosenItem) {
                case SheathThumpingTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.SheathfaultSelectVoltageScreen);
                    break;
                  }
                case SheathThumpingTestScreen.Button.OK: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.ThumpingTDRTestScreen:
            {
              activateScreen(ScreenKey.Main);
              break;
            }
          case ScreenKey.PinpointingSelectVoltageScreen: {
              // This map is used only in the limit-screen branch, to ask for the minimum boundary
              // first.
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              // If no entry exists, a null one is added first. combineScreenInformation replaces a
              // null entry outright and merges into an existing map.
              if (!screenStatePersistenz.ContainsKey(ScreenKey.PinpointingTestScreen)) {
                screenStatePersistenz.Add(ScreenKey.PinpointingTestScreen, null);
              }

              combineScreenInformation(ScreenKey.PinpointingTestScreen, screenStatePersistenz[ScreenKey.PinpointingSelectVoltageScreen]);

              // FACTORY run mode uses a single surge rate screen. Every other run mode asks for
              // minimum and maximum surge rate limits.
              if (SettingsSingleton.getInstance().DefaultRunMode == Const.SingleSelection.FACTORY) {
                combineScreenInformation(ScreenKey.PinpointingSurgeRateScreen, screenStatePersistenz[ScreenKey.PinpointingSelectVoltageScreen]);
                activateScreen(ScreenKey.PinpointingSurgeRateScreen);
              }
              else {
                combineScreenInformation(ScreenKey.PinpointingSurgeRateLimitScreen, screenStatePersistenz[ScreenKey.PinpointingSelectVoltageScreen]);
                // The limit screen is told which boundary to ask for, starting with the minimum.
                scrStatePersistence.Add(PinpointingSurgeRateLimitScreen.SURGE_RATE_LIMIT_BOUNDARY, SurgeRateLimitBoundary.MinSurgeRate);
                combineScreenInformation(ScreenKey.PinpointingSurgeRateLimitScreen, scrStatePersistence);
                activateScreen(ScreenKey.PinpointingSurgeRateLimitScreen);
              }
              break;
            }
          case ScreenKey.PinpointingSurgeRateLimitScreen: {
              PinpointingSurgeRateLimitEventArgs psrle = (PinpointingSurgeRateLimitEventArgs)ev;
              // Limits are entered in two passes of the same screen. After the minimum, the screen
              // reopens for the maximum. After the maximum, the duty cycle screen follows, first
              // asking for the on-time.
              switch (psrle.Boundary) {
                case SurgeRateLimitBoundary.MinSurgeRate: {
                    // The limit screen's state is removed before reopening, so only the new
                    // boundary reaches it.
                    this.removeScreenInformation(ScreenKey.PinpointingSurgeRateLimitScreen);
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    scrStatePersistence.Add(PinpointingSurgeRateLimitScreen.SURGE_RATE_LIMIT_BOUNDARY, SurgeRateLimitBoundary.MaxSurgeRate);
                    combineScreenInformation(ScreenKey.PinpointingSurgeRateLimitScreen, scrStatePersistence);
                    activateScreen(ScreenKey.PinpointingSurgeRateLimitScreen);
                    break;
                  }
                case SurgeRateLimitBoundary.MaxSurgeRate: {
                    if (!screenStatePersistenz.ContainsKey(ScreenKey.PinpointingDutyCycleScreen)) {
                      screenStatePersistenz.Add(ScreenKey.PinpointingDutyCycleScreen, null);
                    }
                    // Surge rate state exists only if that screen stored some earlier; when
                    // present, it is passed on to the duty cycle screen.
                    if (screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSurgeRateScreen)) {
                      combineScreenInformation(ScreenKey.PinpointingDutyCycleScreen, screenStatePersistenz[ScreenKey.PinpointingSurgeRateScreen]);
                    }
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    scrStatePersistence.Add(PinpointingDutyCycleScreen.DUTY_CYCLE_BOUNDARY, DutyCycleParameter.OnTimeMinutes);
                    combineScreenInformation(ScreenKey.PinpointingDutyCycleScreen, scrStatePersistence);
                    activateScreen(ScreenKey.PinpointingDutyCycleScreen);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.PinpointingDutyCycleScreen: {
              DutyCycleEventArgs dcea = ev as DutyCycleEventArgs;
              // The duty cycle screen also runs twice, first for the on-time and then for the
              // off-time.
              switch (dcea.DutyCycleParameter) {
                case DutyCycleParameter.OnTimeMinutes: {
                    // Its state is removed so that only the off-time request reaches the second
                    // pass.
                    this.removeScreenInformation(ScreenKey.PinpointingDutyCycleScreen);
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    scrStatePersistence.Add(PinpointingDutyCycleScreen.DUTY_CYCLE_BOUNDARY, DutyCycleParameter.OffTimeMinutes);
                    combineScreenInformation(ScreenKey.PinpointingDutyCycleScreen, scrStatePersistence);
                    activateScreen(ScreenKey.PinpointingDutyCycleScreen);
                    break;
                  }
                case DutyCycleParameter.OffTimeMinutes: {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.PinpointingDutyCycleScreen)) {
                      // After the off-time, the duty cycle state, a "surgeRateAdjusted" entry with
                      // a null value and the voltage selection state are merged, in that order,
                      // into the pinpointing test's state.
                      combineScreenInformation(ScreenKey.PinpointingTestScreen, screenStatePersistenz[ScreenKey.PinpointingDutyCycleScreen]);
                    }
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    scrStatePersistence.Add("surgeRateAdjusted", null);
                    combineScreenInformation(ScreenKey.PinpointingTestScreen, scrStatePersistence);
                    // The null entry keeps the indexer read below from throwing when the voltage
                    // selection stored nothing.
                    if (!screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSelectVoltageScreen)) {
                      screenStatePersistenz.Add(ScreenKey.PinpointingSelectVoltageScreen, null);
                    }
                    combineScreenInformation(ScreenKey.PinpointingTestScreen, screenStatePersistenz[ScreenKey.PinpointingSelectVoltageScreen]);
                    activateScreen(ScreenKey.PinpointingTestScreen);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.PinpointingSurgeRateScreen: {
              // Factory run mode path: the surge rate state, the "surgeRateAdjusted" entry and the
              // voltage selection state are merged into the test's state in that order. The null
              // entry for the voltage selection keeps its indexer read from throwing.
              if (!screenStatePersistenz.ContainsKey(ScreenKey.PinpointingTestScreen)) {
                screenStatePersistenz.Add(ScreenKey.PinpointingTestScreen, null);
              }
              if (screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSurgeRateScreen)) {
                combineScreenInformation(ScreenKey.PinpointingTestScreen, screenStatePersistenz[ScreenKey.PinpointingSurgeRateScreen]);
              }
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              scrStatePersistence.Add("surgeRateAdjusted", null);
              combineScreenInformation(ScreenKey.PinpointingTestScreen, scrStatePersistence);
              if (!screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSelectVoltageScreen)) {
                screenStatePersistenz.Add(ScreenKey.PinpointingSelectVoltageScreen, null);
              }
              combineScreenInformation(ScreenKey.PinpointingTestScreen, screenStatePersistenz[ScreenKey.PinpointingSelectVoltageScreen]);
              activateScreen(ScreenKey.PinpointingTestScreen);
              break;
            }
          case ScreenKey.PinpointingTestScreen: {
              // ADJUST and SURGERATE reopen the matching setup screens; CANCEL and OK end at Main.
              switch (((PinpointingTestScreen.PinpointingTestScreenEventArgs)ev).ChosenItem) {
                case PinpointingTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.PinpointingSelectVoltageScreen);
                    break;
                  }
                case PinpointingTestScreen.Button.SURGERATE: {
                    activateScreen(ScreenKey.PinpointingSurgeRateScreen);
                    break;
                  }
                case PinpointingTestScreen.Button.CANCEL: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
                case PinpointingTestScreen.Button.OK: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.SheathFaultInfoScreen: {
              // The five unit types listed first continue to sheath fault voltage selection. All
              // others, including the types named explicitly, continue to sheath pinpointing
              // voltage selection.
              switch (SettingsSingleton.getInstance().UnitSettings.UnitType) {
                case Const.UnitType.UN_EZThump:
                case Const.UnitType.UN_SmartThump:
                case Const.UnitType.UN_EZThump_V2:
                case Const.UnitType.UN_SmartThump_V2:
                case Const.UnitType.UN_EZThump_V3: {
                  activateScreen(ScreenKey.SheathfaultSelectVoltageScreen);
                  break;
                }
                case Const.UnitType.UN_TDR100:
                case Const.UnitType.UN_TDR100MK2:
                case Const.UnitType.UN_TDR500:
                case Const.UnitType.UN_TDR500MK2:
                case Const.UnitType.UN_TDR10050:
                case Const.UnitType.UN_TDR2000_2009:
                case Const.UnitType.UN_TDR3050_2009:
                case Const.UnitType.UN_MThump:
                default: {
                  activateScreen(ScreenKey.SheathPinpointingSelectVoltageScreen);
                  break;
                }
              }
              break;
            }
          case ScreenKey.SheathTestInfoScreen: {
              // The sheath test info screen always continues to the sheath test voltage selection.
              activateScreen(ScreenKey.SheathtestSelectVoltageScreen);
              break;
            }
          case ScreenKey.SheathPinpointingSelectVoltageScreen: {
              // The sheath pinpointing test receives exactly the state of its voltage selection,
              // replacing any earlier state.
              setScreenInformation(ScreenKey.SheathPinpointingTestScreen, screenStatePersistenz[ScreenKey.SheathPinpointingSelectVoltageScreen]);
              activateScreen(ScreenKey.SheathPinpointingTestScreen);
              break;
            }
          case ScreenKey.SheathPinpointingTestScreen: {
              // ADJUST returns to the voltage selection; CANCEL and OK end at Main.
              switch (((SheathPinpointingTestScreen.SheathPinpointingTestScreenEventArgs)ev).ChosenItem) {
                case SheathPinpointingTestScreen.Button.ADJUST: {
                    activateScreen(ScreenKey.SheathPinpointingSelectVoltageScreen);
                    break;
                  }
                case SheathPinpointingTestScreen.Button.CANCEL: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
                case SheathPinpointingTestScreen.Button.OK: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.LocateSelectVoltageScreenNew: {
              // combine previous state persistence with new one ...
              combineScreenInformation(ScreenKey.LocateChargingScreen, screenStatePersistenz[ScreenKey.LocateSelectVoltageScreenNew]);
              // Both locate voltage selections merge their state into the charging screen's state
              // before it opens.
              activateScreen(ScreenKey.LocateChargingScreen);
              break;
            }
          case ScreenKey.LocateSelectVoltageScreen: {
              // combine previous state persistence with new one ...
              combineScreenInformation(ScreenKey.LocateChargingScreen, screenStatePersistenz[ScreenKey.LocateSelectVoltageScreen]);
              activateScreen(ScreenKey.LocateChargingScreen);
              break;
            }
          case ScreenKey.LocateChargingScreen: {
              // Adjust merges the measuring method's state into both the voltage selection and the
              // charging screen and returns to the selection. Cancel and a completed charge reopen
              // lastMeasuringMethod with flags added; a completed charge also carries the
              // measurement.
              if (ev is ChargingScreen.AdjustVoltageEventArgs) {
                // combine information on back going screen
                combineScreenInformation(ScreenKey.LocateSelectVoltageScreen, screenStatePersistenz[lastMeasuringMethod]);
                combineScreenInformation(ScreenKey.LocateChargingScreen, screenStatePersistenz[lastMeasuringMethod]);
                activateScreen(ScreenKey.LocateSelectVoltageScreen);
              }
              else if (ev is ChargingScreen.CancelChargingEventArgs) {
                // Cancel adds KEY_CHARGED_UP_ABORTED to the method's state, or to a new map when
                // that state is null.
                ScreenKeyValueMap scrStatePersistence = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED, true);
                setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                activateScreen(lastMeasuringMethod);

              }
              else if (ev is ChargingScreen.ChargedUpEventArgs) {
                ScreenKeyValueMap lvs = screenStatePersistenz[lastMeasuringMethod] != null ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                lvs.Add(MeasuringMethodScreen.KEY_CHARGED_UP, true);
                // The measurement comes from ChargedUpEventArgs.LocateMeasurement.
                lvs.Add(MeasuringMethodScreen.KEY_CHARGED_UP_MEASUREMENT, ((ChargingScreen.ChargedUpEventArgs)ev).LocateMeasurement);
                setScreenInformation(lastMeasuringMethod, lvs);
                activateScreen(lastMeasuringMethod);
              }
              else if (ev is ChargingScreen.ChargedUpAbortedEventArgs) {
                ChargingScreen.ChargedUpAbortedEventArgs cuae = (ChargingScreen.ChargedUpAbortedEventArgs)ev;
                // An aborted charge returns to Main only for the reasons listed: capacitor
                // overpressure reported by the safety circuit, low battery, HVPS overtemperature
                // or failure, or HV capacitor overpressure. For any other reason no switch is
                // requested and the charging screen stays.
                if ((cuae.AbortedBy == Const.Security.SC_CAPOVP) || cuae.LowBattery ||
                     (cuae.LastProcessedState == ChargingScreen.State.CHARGING_UP_HVPS_OVERTEMP) || (cuae.LastProcessedState == ChargingScreen.State.CHARGING_UP_HVPS_FAILURE) ||
                     (cuae.LastProcessedState == ChargingScreen.State.CHARGING_UP_HV_CAP_OVERPRESSURE)) {
                  activateScreen(ScreenKey.Main);
                }
              }
              break;
            }
          case ScreenKey.ICESelectVoltageScreen: {
              // The ICE voltage selection either reports an abort or hands over to charging; its
              // state is read as a ScreenKeyValueMap.
              ScreenKeyValueMap scrStatePersistenceICE = (ScreenKeyValueMap)ev.StatePersistenz;
              // The ABORTED value must be a Boolean; a missing key counts as not aborted.
              if ((scrStatePersistenceICE.ContainsKey(SelectVoltageScreenWithHVSupport.ABORTED)) && ((Boolean)scrStatePersistenceICE.Value(SelectVoltageScreenWithHVSupport.ABORTED))) {
                scrStatePersistenceICE.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED, true);
                // The cause is TIMEOUT when that flag is true. Otherwise, if a safety circuit
                // state is present, it is translated by Util.sc2abortedBy; if neither applies, no
                // cause is recorded.
                if (scrStatePersistenceICE.ContainsKey(SelectVoltageScreenWithHVSupport.TIMEOUT) && ((Boolean)scrStatePersistenceICE.Value(SelectVoltageScreenWithHVSupport.TIMEOUT))) {
                  scrStatePersistenceICE.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED_BY, Const.AbortedBy.TIMEOUT);
                }
                else if (scrStatePersistenceICE.ContainsKey(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT)) {
                  scrStatePersistenceICE.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED_BY, Util.sc2abortedBy((Const.Security)scrStatePersistenceICE.Value(SelectVoltageScreenWithHVSupport.SAFETY_CIRCUIT)));
                }
                // The abort reaches ICEScreen directly, without charging.
                combineScreenInformation(ScreenKey.ICEScreen, scrStatePersistenceICE);
                activateScreen(ScreenKey.ICEScreen);
              }
              else {
                // combine previous state persistence with new one ...
                combineScreenInformation(ScreenKey.ICEChargingScreen, screenStatePersistenz[ScreenKey.ICESelectVoltageScreen]);
                // When not aborted, the selection's state is merged into the ICE charging screen.
                activateScreen(ScreenKey.ICEChargingScreen);
              }
              break;
            }
          case ScreenKey.ICEChargingScreen: {
              // Set first, so every outcome below returns to ICEScreen and later trace or option
              // screens know where to return.
              lastMeasuringMethod = ScreenKey.ICEScreen;
              if (ev is ChargingScreen.AdjustVoltageEventArgs) {
                activateScreen(ScreenKey.ICESelectVoltageScreen);
              }
              else if (ev is ChargingScreen.ChargedUpAbortedEventArgs) {
                // ContainsKey is used here, so a missing ICEScreen entry gives a new map instead
                // of an exception.
                ScreenKeyValueMap scrStatePersistence = screenStatePersistenz.ContainsKey(lastMeasuringMethod) ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                ChargingScreen.ChargedUpAbortedEventArgs cuae = ev as ChargingScreen.ChargedUpAbortedEventArgs;
                // HVPS overtemperature is reported as its own reason. Other aborts record the
                // safety circuit cause, the abort flag and, if reported, low battery.
                if (cuae.LastProcessedState == ChargingScreen.State.CHARGING_UP_HVPS_OVERTEMP) {
                  scrStatePersistence.Add(MeasuringMethodScreen.KEY_HVPS_ABORTED, MeasuringMethodScreen.HVPSAbortReason.HVPSOvertemp);
                }
                else {
                  scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED_BY, Util.sc2abortedBy(((ChargingScreen.ChargedUpAbortedEventArgs)ev).AbortedBy));
                  scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP_ABORTED, true);
                  ChargingScreen.ChargedUpAbortedEventArgs chrgCuae = ev as ChargingScreen.ChargedUpAbortedEventArgs;
                  // Low battery is stored as an extra flag next to the abort.
                  if (chrgCuae.LowBattery)
                    scrStatePersistence.Add(MeasuringMethodScreen.KEY_ABORTED_LOW_BATTERY, true);
                  
                }

                setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                activateScreen(lastMeasuringMethod);
              }
              else if (ev is ChargingScreen.ChargedUpEventArgs) {
                ScreenKeyValueMap scrStatePersistence = screenStatePersistenz.ContainsKey(lastMeasuringMethod) ? (ScreenKeyValueMap)screenStatePersistenz[lastMeasuringMethod] : new ScreenKeyValueMap();
                // A completed charge adds the charged-up flag and the measurement to ICEScreen's
                // state.
                scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP, true);
                scrStatePersistence.Add(MeasuringMethodScreen.KEY_CHARGED_UP_MEASUREMENT, ((ChargingScreen.ChargedUpEventArgs)ev).LocateMeasurement);
                setScreenInformation(lastMeasuringMethod, scrStatePersistence);
                activateScreen(lastMeasuringMethod);
              }
              break;
            }          
          case ScreenKey.LocateScreenNew:
          case ScreenKey.ICEScreen:
          case ScreenKey.SectionalizingScreenNew:
          case ScreenKey.SmartThumpTDR:
          case ScreenKey.TDRICE:
          case ScreenKey.TDRStepByStep:
          case ScreenKey.BurnARMScreen: {
              // The measuring-method screens share this handling. Retry, OK and leave are
              // recognised by event type. Other events are recognised by the Id of LastState
              // (FINISH_SELECT_VOLTAGE, RESTART_WITH_DIFFRENT_PARAMS,
              // FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST, FINISH_START_PINPOINTING,
              // FINISH_OPEN_TRACE_MEMORY), and anything else is read as a button choice.
              if (ev is MeasuringMethods.ICE.RetryScreenEventArgs) {
                activateScreen(ScreenKey.ICESelectVoltageScreen);
              }
              else if (ev is OkScreenEventArgs) {
                activateScreen(ScreenKey.Main);
              }
              else if (ev is MeasuringMethodScreen.LeaveMeasurmentEventArgs) {
                // Leaving the measurement clears the remembered method, so no later screen returns
                // to it.
                lastMeasuringMethod = ScreenKey.None;
                activateScreen(ScreenKey.Main);
              }
              // select voltage (after locate or sectionalizing submeasurement)
              else if ((ev is MeasuringMethodScreen.MeasurmentScreenEventArgs) && (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState != null) && ((((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState).Id.Equals("FINISH_SELECT_VOLTAGE"))) {
                // The sub-measurement's setup is finished. The method is remembered, its state is
                // merged into the matching voltage selection and charging screens, and then either
                // the user picks the voltage or charging starts directly with a computed voltage.
                lastMeasuringMethod = ev.ScreenKey;
                ScreenKey selectVoltageScreen;
                ScreenKey chargingScreen;
                // BurnARM uses its own voltage selection and charging screens; every other method
                // uses the locate pair.
                if (ev.ScreenKey == ScreenKey.BurnARMScreen) {
                  selectVoltageScreen = ScreenKey.BurnARMSelectVoltageScreen;
                  chargingScreen = ScreenKey.BurnARMChargingScreen;
                }
                else {
                  selectVoltageScreen = ScreenKey.LocateSelectVoltageScreen;
                  chargingScreen = ScreenKey.LocateChargingScreen;
                }

                // The same state object from the event is merged into both screens.
                combineScreenInformation(selectVoltageScreen, (ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz);
                combineScreenInformation(chargingScreen, (ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz);

                // For sectionalizing, the user chooses the voltage only when the unit setting
                // allows it and automatic measurement voltage is on.
                if ((ev.ScreenKey == ScreenKey.SectionalizingScreenNew) && (SettingsSingleton.getInstance().UnitSettings.UserSelectVoltageForSectionalizingBySelf == true)
                        && (SettingsSingleton.getInstance().MeasurementVoltageAutomatic == true)) {
                  activateScreen(ScreenKey.LocateSelectVoltageScreenNew);
                }
                else {
                  // The start voltage is Util.Unit.MaxThumpVoltage. A breakdown in the stored
                  // hipot result assigns that same value again, so only the manual setting below
                  // changes it.
                  double measurementVoltage = Util.Unit.MaxThumpVoltage;
                  if (((ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz).Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS) != null) {
                    // The hipot result is read from the LocateScreenState stored under
                    // KEY_MEASURING_SETTINGS.
                    Util.HipotResult icePersistence = ((MeasuringMethodScreen.LocateScreenState)((ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz).Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS)).HipotResult;
                    if (icePersistence != null) {
                      if (icePersistence.Result == Util.HipotResult.ResultType.BreakdownDetected) {
                        // Locate screens need higher reference voltages set with SELECTEDVOLTAGE, but limit it to MaxThumpVoltage
                        double newVoltage = Util.Unit.MaxThumpVoltage;
                        measurementVoltage = newVoltage;
                      }
                    }
                  }
                  // do not use shadowing reference voltages if user decides
                  if (SettingsSingleton.getInstance().MeasurementVoltageAutomatic == false)
                    measurementVoltage = Util.Unit.MeasurementVoltageManual();

                  // The voltage is merged under SELECTEDVOLTAGE into the charging screen's state,
                  // next to the method state merged above.
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  scrStatePersistence.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, measurementVoltage);
                  // ICE, Locate and Sectionalizing screens need higher reference voltages set with SELECTEDVOLTAGE.
                  if (ev.ScreenKey == ScreenKey.BurnARMScreen) {
                    combineScreenInformation(ScreenKey.BurnARMChargingScreen, scrStatePersistence);
                    activateScreen(ScreenKey.BurnARMChargingScreen);
                  }
                  else {
                    combineScreenInformation(ScreenKey.LocateChargingScreen, scrStatePersistence);
                    activateScreen(ScreenKey.LocateChargingScreen);
                  }
                }

              }
              // Retry with higher/lower reference voltage if arc fault detected
              else if ((ev is MeasuringMethodScreen.MeasurmentScreenEventArgs) && (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState != null) && ((((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState).Id.Equals("RESTART_WITH_DIFFRENT_PARAMS"))) {
                // A restart with different parameters returns to the ICE voltage selection.
                activateScreen(ScreenKey.ICESelectVoltageScreen);
              }
              else if ((ev is MeasuringMethodScreen.MeasurmentScreenEventArgs) && (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState != null) && ((((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState).Id.Equals("FUNC_CHANGE_RATE_FACTOR_BY_CABLELIST"))) {
                // The method is remembered, and the cable list opens without stored state. Its
                // completion returns here with CHANGE_RATE_FACTOR selected.
                lastMeasuringMethod = ev.ScreenKey;
                removeScreenInformation(ScreenKey.CableListScreen);
                activateScreen(ScreenKey.CableListScreen);
              }
              // restart pinpointing surge rate adj state is in progress
              else if ((ev is MeasuringMethodScreen.MeasurmentScreenEventArgs) && (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState != null) && ((((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState).Id.Equals("FINISH_START_PINPOINTING"))) {
                // clean old states, let select voltage screen build by itself
                if (screenStatePersistenz.ContainsKey(ScreenKey.PinpointingSelectVoltageScreen)) {
                  screenStatePersistenz.Remove(ScreenKey.PinpointingSelectVoltageScreen);
                }
                // With measuring settings present, a start voltage is stored for the pinpointing
                // voltage selection. After a breakdown it is the breakdown voltage plus 4, capped
                // at MaxThumpVoltage; otherwise it is MaxThumpVoltage. For example, a breakdown at
                // 12 gives 16, and with a maximum of 15 it becomes 15.
                if (((ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz).Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS) != null) {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  double newVoltage = Util.Unit.MaxThumpVoltage;
                  Util.HipotResult sfiPersistenz = ((MeasuringMethodScreen.LocateScreenState)((ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz).Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS)).HipotResult;
                  if (sfiPersistenz != null) {
                    if (sfiPersistenz.Result == Util.HipotResult.ResultType.BreakdownDetected) {
                      // Locate screens need higher reference voltages set with SELECTEDVOLTAGE, but limit it to MaxThumpVoltage
                      newVoltage = sfiPersistenz.BreakdownDetectedAtVoltage + 4d;
                      Double maxThumpVoltage = Util.Unit.MaxThumpVoltage;
                      if (newVoltage > maxThumpVoltage) {
                        newVoltage = maxThumpVoltage;
                      }
                    }
                  }
                  // do not use shadowing reference voltages if user decides
                  if (SettingsSingleton.getInstance().MeasurementVoltageAutomatic == false)
                    newVoltage = Util.Unit.MeasurementVoltageManual();

                  scrStatePersistence.Add(HipotSelectVoltageScreen.SELECTEDVOLTAGE, newVoltage);
                  // The voltage is stored only when measuring settings exist; otherwise the
                  // voltage selection opens without stored state, because its entry was removed
                  // above.
                  setScreenInformation(ScreenKey.PinpointingSelectVoltageScreen, scrStatePersistence);
                }
                activateScreen(ScreenKey.PinpointingSelectVoltageScreen);
              }
              // restart with Trace
              else if ((ev is MeasuringMethodScreen.MeasurmentScreenEventArgs) && (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState != null) && ((((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).LastState).Id.Equals("FINISH_OPEN_TRACE_MEMORY"))) {
                // The caller is kept in the global Memory store for the trace date list, whose
                // Return reads it back. Without traces, the notice screen receives the caller in
                // its own state instead.
                lastMeasuringMethod = ev.ScreenKey;
                if (Util.isOneOrMoreTracesAvailable()) {
                  // Memory is a process-wide store, separate from screenStatePersistenz.
                  Memory.getInstance().set(TraceListFunctionScreen.KEY_CALLED_FROM, ev.ScreenKey);
                  activateScreen(ScreenKey.TraceListDateScreen);
                }
                else {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ev.ScreenKey);
                  setScreenInformation(ScreenKey.NoTraceAvailableScreen, scrStatePersistence);
                  activateScreen(ScreenKey.NoTraceAvailableScreen);
                }
              }
                  // SELECT METHOD MEASUREMENT
              // NEXT/START HIPOT AFTER INTRO
              else {
                // Events left over are button choices. NEXT opens the pinpointing voltage
                // selection and OPTION_SIMPLE the option menu; other buttons request no switch.
                switch (((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).ChosenItem) {
                  case DynamicStateSupportScreen.Button.NEXT: {
                      activateScreen(ScreenKey.PinpointingSelectVoltageScreen);
                      break;
                    }
                  case DynamicStateSupportScreen.Button.OPTION_SIMPLE: {                    
                                        lastMeasuringMethod = ev.ScreenKey;
                    ScreenKey msoscreen = ScreenKey.MeasuringMethodSelectOptionScreen;
                    removeScreenInformation(msoscreen);
                    ScreenKeyValueMap scrStatePersistence = (ScreenKeyValueMap)((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).StatePersistenz;
                        // Inside this case the ternary always yields SIMPLE. The map is the
                        // event's own state object with the option type added, and the Add cannot
                        // collide because the option screen's entry was removed just above.
                        scrStatePersistence.Add(MeasuringMethodSelectOptionScreen.KEY_SELECTED_OPTIONTYPE, ((MeasuringMethodScreen.MeasurmentScreenEventArgs)ev).ChosenItem == DynamicStateSupportScreen.Button.OPTION_SIMPLE ? Const.OptionType.SIMPLE : Const.OptionType.ADVANCED);
                        screenStatePersistenz.Add(msoscreen, scrStatePersistence);
                        activateScreen(ScreenKey.MeasuringMethodSelectOptionScreen);
                      break;
                    }
                }
              }

              break;
            }
          case ScreenKey.ExceptionScreen: {
              // Leaving the exception screen goes to settings after a hardware error, and
              // otherwise to Main without stored state.
              if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
                activateScreen(ScreenKey.SettingsMain);
              else {
                removeScreenInformation(ScreenKey.Main);
                activateScreen(ScreenKey.Main);
              }
              break;
            }
          case ScreenKey.LogfileScreen: {
              // Log menu: copy to USB, log level setup, or back to settings.
              switch (((LogfileScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem)) {
                case LogfileScreen.Field.CopyLogFile:
                  activateScreen(ScreenKey.LogfileCopyToUSBScreen);
                  break;
                case LogfileScreen.Field.LogSettings:
                  activateScreen(ScreenKey.LoglevelSetupScreen);
                  break;
                case LogfileScreen.Field.Return:
                  activateScreen(ScreenKey.SettingsMain);
                  break;
              }
              break;
            }
          case ScreenKey.IOTestScreen:
            // I/O test menu: microSD, USB and motor tests, or back to settings.
            switch (((IOTestScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem)) {
              case IOTestScreen.Field.microSDTests:
                activateScreen(ScreenKey.MicroSDCardTestScreen);
                break;
              case IOTestScreen.Field.USBTests:
                activateScreen(ScreenKey.USBTestScreen);
                break;
              case IOTestScreen.Field.MotorTests:
                activateScreen(ScreenKey.MotorTestTypeSelectionScreen);
                break;
              case IOTestScreen.Field.Return:
                activateScreen(ScreenKey.SettingsMain);
                break;
            }
            break;
          case (ScreenKey.LoglevelSetupScreen):
            // The log level setup and the log copy both return to the log menu.
            activateScreen(ScreenKey.LogfileScreen);
            break;
          case (ScreenKey.LogfileCopyToUSBScreen):
            activateScreen(ScreenKey.LogfileScreen);
            break;
          case (ScreenKey.SerialNumberInputScreen):
            activateScreen(ScreenKey.SettingsMain);
            break;
          case (ScreenKey.SimulateTDRTraceScreen):
            activateScreen(ScreenKey.DevSettingsScreen);
            break;
          case ScreenKey.NoTraceAvailableScreen: {
              // The notice screen's state names its caller. A measurement caller is resumed with
              // no option selected; SettingsMain is simply reopened.
              ScreenKey origin = (ScreenKey)((ScreenKeyValueMap)ev.StatePersistenz).Value(TraceListFunctionScreen.KEY_CALLED_FROM);
              if (origin != ScreenKey.SettingsMain) {
                // must be a measurement
                ScreenKeyValueMap lvs = new ScreenKeyValueMap();
                lvs.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
                combineScreenInformation(lastMeasuringMethod, lvs);
                activateScreen(lastMeasuringMethod);
              }
              else {
                activateScreen(ScreenKey.SettingsMain);
              }
              break;
            }
          case ScreenKey.TraceListDateScreen: {
              // The date list returns either a TraceInfo, which opens the viewer on all traces of
              // that day, or one of the strings "All" and "Return". Any other string requests no
              // switch.
              Object trace = ((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              if (trace is Util.TraceInfo) {
                {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  // Traces are grouped by date, and the key is the trace's date written as month,
                  // day and four-digit year separated by slashes.
                  scrStatePersistence.Add(TraceViewScreen.KEY_TRACE_LIST, Util.readAvailableTraceInformationsByDate()[string.Format("{0:MM}/{0:dd}/{0:yyyy}", ((Util.TraceInfo)trace).DateTime)]);
                  setScreenInformation(ScreenKey.TraceViewScreen, scrStatePersistence);
                  activateScreen(ScreenKey.TraceViewScreen);
                }
              }
              else if (((String)trace).Equals("All")) {
                // Was boolean before ... CSV export needs all traces and EVERY screen with the exception of MeasurementScreen destroys state!
                TraceListFunctionScreen.StatePersistenz traceStatePersistenz = new TraceListFunctionScreen.StatePersistenz();
                traceStatePersistenz.Values = new ScreenKeyValueMap();
                // Only the presence of KEY_TRACES_ALL matters to the Export, Delete and Load
                // handling, which checks it with ContainsKey.
                traceStatePersistenz.Values.Add(TraceListFunctionScreen.KEY_TRACES_ALL, true.ToString());
                traceStatePersistenz.Values.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.TraceListDateScreen);
                setScreenInformation(ScreenKey.TraceListFunctionScreen, traceStatePersistenz);
                activateScreen(ScreenKey.TraceListFunctionScreen);
              }
              else if (((String)trace).Equals("Return")) {
                // clean up screen state before leaving
                this.removeScreenInformation(ScreenKey.TraceListDateScreen);
                // The caller stored in Memory by the screen that opened the date list is removed
                // there and then resumed.
                ScreenKey caller = (ScreenKey)Memory.getInstance().remove(TraceListFunctionScreen.KEY_CALLED_FROM);
                // The no-option flag is added in whichever form the caller's state has: the Values
                // map of a trace list state, or a plain map. A caller without state is resumed as
                // it is.
                if (screenStatePersistenz.ContainsKey(caller)) {
                  if (screenStatePersistenz[caller] is TraceListFunctionScreen.StatePersistenz) {
                    ((TraceListFunctionScreen.StatePersistenz)screenStatePersistenz[caller]).Values.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
                  }
                  else if (screenStatePersistenz[caller] is ScreenKeyValueMap) {
                    ((ScreenKeyValueMap)screenStatePersistenz[caller]).Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
                  }
                }
                activateScreen(caller);
              }
              break;
            }
          case ScreenKey.TraceViewScreen: {
              if (ev is CancelScreenEventArgs) {
                // Cancelling the viewer returns to the date list.
                activateScreen(ScreenKey.TraceListDateScreen);
              }
              else {
                TraceListFunctionScreen.StatePersistenz tlfs = new TraceListFunctionScreen.StatePersistenz();
                // The viewer's own state becomes the function screen's Values, with the viewer
                // recorded as the caller.
                tlfs.Values = (ScreenKeyValueMap)ev.StatePersistenz;
                tlfs.Values.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ScreenKey.TraceViewScreen);
                setScreenInformation(ScreenKey.TraceListFunctionScreen, tlfs);
                activateScreen(ScreenKey.TraceListFunctionScreen);
              }
              break;
            }
          case ScreenKey.TraceListFunctionScreen: {
              TraceListFunctionScreen.Function choice = (TraceListFunctionScreen.Function)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              switch (choice) {
                case TraceListFunctionScreen.Function.Export:
                case TraceListFunctionScreen.Function.Delete:
                case TraceListFunctionScreen.Function.Load: {
                    try {
                  // The traces are collected as all traces, all traces of one day, or a single
                  // trace, depending on which key the function screen's state holds. If none of
                  // the keys is present, the list stays null.
                  List<Util.TraceInfo> traceStates = null;
                      if (((TraceListFunctionScreen.StatePersistenz)ev.StatePersistenz).Values.ContainsKey(TraceListFunctionScreen.KEY_TRACES_ALL)) {
                        traceStates = Util.readAvailableTraceInformations();
                      }
                      else if (((TraceListFunctionScreen.StatePersistenz)ev.StatePersistenz).Values.ContainsKey(TraceListFunctionScreen.KEY_TRACES_DAY_ALL)) {
                        // KEY_TRACES_DAY_ALL holds a TraceInfo whose date selects that day's
                        // group.
                        traceStates = Util.readAvailableTraceInformationsByDate()[string.Format("{0:MM}/{0:dd}/{0:yyyy}", ((Util.TraceInfo)((TraceListFunctionScreen.StatePersistenz)ev.StatePersistenz).Values.Value(TraceListFunctionScreen.KEY_TRACES_DAY_ALL)).DateTime)];
                      }
                      else if (((TraceListFunctionScreen.StatePersistenz)ev.StatePersistenz).Values.ContainsKey(TraceListFunctionScreen.KEY_TRACES_SINGLE)) {
                        traceStates = new List<Util.TraceInfo>();
                        traceStates.Add((Util.TraceInfo)((TraceListFunctionScreen.StatePersistenz)ev.StatePersistenz).Values.Value(TraceListFunctionScreen.KEY_TRACES_SINGLE));
                      }
                    // temporary save trace states
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    // The trace list and the caller are handed to the delete or export screen, or
                    // merged into the measuring method's state for Load.
                    scrStatePersistence.Add(Const.KEY_TRACES_FOR_PROCESSING, traceStates);
                    scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ((TraceListFunctionScreen.StatePersistenz)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).StatePersistenz).Values.Value(TraceListFunctionScreen.KEY_CALLED_FROM));
                    // The choice is read again from the same event argument and has the same value
                    // as before.
                    choice = (TraceListFunctionScreen.Function)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
                    switch (choice) {
                      case TraceListFunctionScreen.Function.Delete: {
                          setScreenInformation(ScreenKey.DeleteTraceScreen, scrStatePersistence);
                          activateScreen(ScreenKey.DeleteTraceScreen);
                          break;
                        }
                      case TraceListFunctionScreen.Function.Export: {
                          setScreenInformation(ScreenKey.ExportTraceToUSBScreen, scrStatePersistence);
                          activateScreen(ScreenKey.ExportTraceToUSBScreen);
                          break;
                        }
                      case TraceListFunctionScreen.Function.Load: {
                          // through it back to the caller ... 
                          scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.LOAD_TRACE_FROM_MEMORY);
                          // Load adds LOAD_TRACE_FROM_MEMORY and merges the traces into the
                          // measuring method's state, then reopens the method.
                          combineScreenInformation(lastMeasuringMethod, scrStatePersistence);
                          activateScreen(lastMeasuringMethod);
                          break;
                        }
                    }
                  }
                  catch (Exception exc) {
                    // A failure while collecting traces is logged, and the option menu opens
                    // instead.
                    TraceMonitor.LogException(exc);
                    activateScreen(ScreenKey.MeasuringMethodSelectOptionScreen);
                  }
                  break;
                }
                case TraceListFunctionScreen.Function.None: {
                    // None clears the function screen's state and returns to the recorded caller;
                    // without a caller, no switch is requested.
                    this.removeScreenInformation(ScreenKey.TraceListFunctionScreen);
                    if (((TraceListFunctionScreen.StatePersistenz)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).StatePersistenz).Values.ContainsKey(TraceListFunctionScreen.KEY_CALLED_FROM)) {
                      activateScreen((ScreenKey)((TraceListFunctionScreen.StatePersistenz)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).StatePersistenz).Values.Value(TraceListFunctionScreen.KEY_CALLED_FROM));
                    }
                    break;
                  }
              }
              break;
            }
          case (ScreenKey.ExportTraceToUSBScreen):
          case (ScreenKey.DeleteTraceScreen): {
              // After export or delete, Cancel returns to the function menu.
              if (ev is CancelScreenEventArgs) {
                activateScreen(ScreenKey.TraceListFunctionScreen);
              }
              else if (Util.isOneOrMoreTracesAvailable()) {
                // With traces left, a SettingsMain caller gets SettingsMain back, and any other
                // caller restarts at the date list with its state cleared.
                ScreenKey sk = (ScreenKey)((ScreenKeyValueMap)ev.StatePersistenz).Value(TraceListFunctionScreen.KEY_CALLED_FROM);
                if (sk == ScreenKey.SettingsMain) {
                  activateScreen(ScreenKey.SettingsMain);
                }
                else {
                  this.removeScreenInformation(ScreenKey.TraceListDateScreen);
                  this.removeScreenInformation(ScreenKey.TraceListFunctionScreen);
                  activateScreen(ScreenKey.TraceListDateScreen);
                }
              }
              else {
                // With no traces left, the list state is cleared, and either SettingsMain opens
                // without stored state or the measuring method resumes with no option.
                this.removeScreenInformation(ScreenKey.TraceListDateScreen);
                this.removeScreenInformation(ScreenKey.TraceListFunctionScreen);
                ScreenKey sk = (ScreenKey)((ScreenKeyValueMap)ev.StatePersistenz).Value(TraceListFunctionScreen.KEY_CALLED_FROM);
                if (sk == ScreenKey.SettingsMain) {
                  this.removeScreenInformation(ScreenKey.SettingsMain);
                  activateScreen(ScreenKey.SettingsMain);
                }
                else {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
                  combineScreenInformation(lastMeasuringMethod, scrStatePersistence);
                  activateScreen(lastMeasuringMethod);
                }
              }
              break;
            }
          case (ScreenKey.MeasurementStartAutomaticScreen):
          case (ScreenKey.MeasurementVoltageAutomaticScreen):
          case (ScreenKey.SetupStartMarkerScreen):
          case (ScreenKey.MeasurementSettingsNVP):
          case (ScreenKey.MeasurementSettingsV2):
          case (ScreenKey.MeasurementSettingsDelayTime):
          case (ScreenKey.MeasurementSettingsRange):
          case (ScreenKey.SheathVoltageLimitScreen):
          case ScreenKey.ContinouosHipotOnOffScreen:
          case ScreenKey.TDRModeScreen:
            // Each measurement setting editor returns to the measurement settings menu.
            activateScreen(ScreenKey.MeasurementSettingsScreen);
            break;
          case ScreenKey.JogdialReverseScreen:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.DefaultUserModeScreen:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.HvOffsetScreen1kV:
          case ScreenKey.HvOffsetScreenMaxkV:
          case ScreenKey.HvOffsetMeteringScreen:
            // Each offset screen returns to the calibration menu.
            activateScreen(ScreenKey.HvCalibrationScreen);
            break;
          case ScreenKey.SpecialCharacterScreen: {
              switch ((SpecialCharacterSettingsScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case SpecialCharacterSettingsScreen.Field.Ohm:
                case SpecialCharacterSettingsScreen.Field.Micro: {
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    // The chosen field, Ohm or Micro, is itself passed on as the character to
                    // edit.
                    scrStatePersistence.Add(SelectSpecialCharacterCodeScreen.KEY_SELECTED_CHARACTER, ((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem);
                    setScreenInformation(ScreenKey.SelectSpecialCharacterCodeScreen, scrStatePersistence);
                    activateScreen(ScreenKey.SelectSpecialCharacterCodeScreen);
                    break;
                  }
                case SpecialCharacterSettingsScreen.Field.Return: {
                    activateScreen(ScreenKey.SettingsMain);
                    break;
                  }
              }
              break;
            }
          case (ScreenKey.SelectSpecialCharacterCodeScreen): {
              activateScreen(ScreenKey.SpecialCharacterScreen);
              break;
            }
          case ScreenKey.ErrorWarningScreen:
            if ((ev) is ErrorWarningScreen.ToSettings) {
              // Going to settings from the error warning clears SettingsMain's stored state first;
              // Main and expert mode open as they are. Other event types request no switch.
              removeScreenInformation(ScreenKey.SettingsMain);
              // this screen's statepersistence is used more than one time
              // and screenstatepersistence is never deleted after first use
              // fine situation would be resetting screenstatepersistence
              // when some setting data are changed (if changed, do not use screen persistence)

              activateScreen(ScreenKey.SettingsMain);
            }
            else if ((ev) is ErrorWarningScreen.ToMainScreen) {
                activateScreen(ScreenKey.Main);
              }
              else if ((ev) is ErrorWarningScreen.EnableExpertMode) {
                  activateScreen(ScreenKey.SettingsAuthenticationScreen);
              }
              break;
          case ScreenKey.SystemBackLightSettingsScreen: {
              // Only the contrast field has its own screen; every other field returns to settings.
              SystemBackLightSettingsScreen.Field field = (SystemBackLightSettingsScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              switch (field) {
                case SystemBackLightSettingsScreen.Field.BacklightContrast: {
                    activateScreen(ScreenKey.SystemBacklightContrastSettingScreen);
                    break;
                  }
                default: {
                    activateScreen(ScreenKey.SettingsMain);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.LocateOptionSettingsScreen: {
              // Locate option settings: setup options opens the mode selection without stored
              // state; import, export and filters open their screens.
              switch ((LocateOptionSettingsScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case LocateOptionSettingsScreen.Field.SetupOptions: {
                    this.removeScreenInformation(ScreenKey.LocateOptionSettingsSelectModeScreen);
                    activateScreen(ScreenKey.LocateOptionSettingsSelectModeScreen);
                    break;
                  }
                case LocateOptionSettingsScreen.Field.ImportOptionConfig: {
                    activateScreen(ScreenKey.LocateConfigImportScreen);
                    break;
                  }
                case LocateOptionSettingsScreen.Field.ExportOptionConfig: {
                    activateScreen(ScreenKey.LocateConfigExportScreen);
                    break;
                  }
                case LocateOptionSettingsScreen.Field.FilterOptions: {
                    activateScreen(ScreenKey.FilterSelectionScreen);
                    break;
                  }
                case LocateOptionSettingsScreen.Field.Return: {
                    // Leaving drops this screen's stored state, so a later Return from the filter
                    // selection no longer comes back here.
                    if (screenStatePersistenz.ContainsKey(ScreenKey.LocateOptionSettingsScreen)) {
                      screenStatePersistenz.Remove(ScreenKey.LocateOptionSettingsScreen);
                    }
                    activateScreen(ScreenKey.SettingsMain);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.LocateOptionSettingsSelectModeScreen: {
              Object chosen = ((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              // Choosing an operator mode prepares two screens. The option type screen receives
              // the mode, and the option selection receives a scrolling-menu state at its first
              // item (ViewIndex 0) that wraps the same map.
              if (chosen is Const.OperatorMode) {
                this.removeScreenInformation(ScreenKey.LocateOptionSettingsSelectOptionScreen);
                ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                scrStatePersistence.Add(LocateOptionSettingsSetOptionTypeScreen.KEY_MODE, (Const.OperatorMode)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem);
                setScreenInformation(ScreenKey.LocateOptionSettingsSetOptionTypeScreen, scrStatePersistence);
                DefaultScrollingMenuScreen.StatePersistenz so = new DefaultScrollingMenuScreen.StatePersistenz();
                so.ViewIndex = 0;
                so.Values = scrStatePersistence;
                combineScreenInformation(ScreenKey.LocateOptionSettingsSelectOptionScreen, so);
                activateScreen(ScreenKey.LocateOptionSettingsSelectOptionScreen);
              }
              else if ((chosen is LocateOptionSettingsSelectModeScreen.Field) && ((LocateOptionSettingsSelectModeScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem).Equals(LocateOptionSettingsSelectModeScreen.Field.Return)) {
                // nothing changed
                activateScreen(ScreenKey.LocateOptionSettingsScreen);
              }
              break;
            }
          case ScreenKey.LocateOptionSettingsSelectOptionScreen: {
              Object chosen = ((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              // Return goes back to the mode selection without changes. A chosen option is merged
              // into the option type screen's state, which then opens.
              if (chosen is LocateOptionSettingsSelectOptionScreen.Field) {
                if (((LocateOptionSettingsSelectOptionScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem).Equals(LocateOptionSettingsSelectOptionScreen.Field.Return)) {
                  // nothing changed
                  activateScreen(ScreenKey.LocateOptionSettingsSelectModeScreen);
                }
              }
              else if (chosen is Const.Option) {
                ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                scrStatePersistence.Add(LocateOptionSettingsSetOptionTypeScreen.KEY_OPTION, (Const.Option)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem);
                combineScreenInformation(ScreenKey.LocateOptionSettingsSetOptionTypeScreen, scrStatePersistence);
                activateScreen(ScreenKey.LocateOptionSettingsSetOptionTypeScreen);
              }
              break;
            }
          case ScreenKey.LocateOptionSettingsSetOptionTypeScreen: {
              // The option type screen always returns to the option selection.
              activateScreen(ScreenKey.LocateOptionSettingsSelectOptionScreen);
              break;
            }
          case ScreenKey.SystemBacklightContrastSettingScreen: {
              activateScreen(ScreenKey.SystemBackLightSettingsScreen);
              break;
            }
          case ScreenKey.SystemShutdownTimeoutSettingScreen: {
              activateScreen(ScreenKey.SettingsMain);
              break;
            }
          case ScreenKey.ShutdownScreen:
            // Cancelling the shutdown screen closes the application through closeApplication. Any
            // other event clears all stored hand-over state, including Main's initial seed, and
            // returns to Main.
            if (ev is CancelScreenEventArgs) {
              if (this.be != null)
                this.be(this, EventArgs.Empty);
            }
            else {
              screenStatePersistenz.Clear();
              activateScreen(ScreenKey.Main);
            }
            break;
          case ScreenKey.SetupUnitModeScreen:
            activateScreen(ScreenKey.Main);
            break;
          case ScreenKey.BackfeedWarningScreen:
            activateScreen(ScreenKey.Main);
            break;
          case ScreenKey.SampleStateScreen:
            activateScreen(ScreenKey.SettingsMain);
            break;
          case ScreenKey.TDRLeaveChoiseScreen: {
              // Leave returns to Main. On units recognised by isTDR3050_3090 or isTDR3060, Locate
              // and Sectionalizing request no switch; on other units they open their screens
              // without stored state.
              switch ((TDRFinishScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case TDRFinishScreen.Field.Leave: {
                    activateScreen(ScreenKey.Main);
                    break;
                  }
                case TDRFinishScreen.Field.Locate: {
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    break;
                  }
                  else {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.LocateScreenNew)) {
                      screenStatePersistenz.Remove(ScreenKey.LocateScreenNew);
                    }

                    activateScreen(ScreenKey.LocateScreenNew);
                  }
                  break;
                }
                case TDRFinishScreen.Field.Sectionalizing: {
                  if (Util.UnitDecoder.isTDR3050_3090() || Util.UnitDecoder.isTDR3060()) {
                    break;
                  }
                  else {
                    if (screenStatePersistenz.ContainsKey(ScreenKey.SectionalizingScreenNew)) {
                      screenStatePersistenz.Remove(ScreenKey.SectionalizingScreenNew);
                    }

                    activateScreen(ScreenKey.SectionalizingScreenNew);
                  }
                  break;
                }
              }
              break;
            }
          case ScreenKey.LocateConfigExportScreen:
          case ScreenKey.LocateConfigImportScreen: {
              // Importing or exporting the locate configuration returns to the locate option
              // settings.
              activateScreen(ScreenKey.LocateOptionSettingsScreen);
              break;
            }
          case ScreenKey.CableListScreen: {
              // The cable list returns to the remembered method with CHANGE_RATE_FACTOR selected.
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.CHANGE_RATE_FACTOR);
              combineScreenInformation(lastMeasuringMethod, scrStatePersistence);
              activateScreen(lastMeasuringMethod);
              break;
            }
          case ScreenKey.MeasuringMethodSelectOptionScreen:
          case ScreenKey.ICESelectOptionScreen: {
              // lfs is the method to return to when a plain option is chosen.
              ScreenKey lfs = lastMeasuringMethod;
              if (Const.Option.OPEN_TRACE_MEMORY == (Const.Option)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                if (Util.isOneOrMoreTracesAvailable()) {
                  // Here the caller recorded in Memory is the option screen itself, whereas the
                  // measuring-method path records the method.
                  Memory.getInstance().set(TraceListFunctionScreen.KEY_CALLED_FROM, ev.ScreenKey);
                  activateScreen(ScreenKey.TraceListDateScreen);
                }
                else {
                  ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                  scrStatePersistence.Add(TraceListFunctionScreen.KEY_CALLED_FROM, ev.ScreenKey);
                  setScreenInformation(ScreenKey.NoTraceAvailableScreen, scrStatePersistence);
                  activateScreen(ScreenKey.NoTraceAvailableScreen);
                }
              }
              else if (Const.Option.STORE_FULLTRACE_TO_USB == (Const.Option)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                activateScreen(ScreenKey.SetupFullTrace2USB);
              }
              else if (Const.Option.TDR_FILTER_SELECT == (Const.Option)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                activateScreen(ScreenKey.FilterSelectionScreen);
              }
              else {
                ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, (Const.Option)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem);
                // The option is merged into the remembered method's state. The option menu's own
                // entry is then removed; Dictionary.Remove does nothing if the key is absent.
                combineScreenInformation(lfs, scrStatePersistence);
                screenStatePersistenz.Remove(ScreenKey.MeasuringMethodSelectOptionScreen);
                activateScreen(lfs);
              }
              break;
            }
          case (ScreenKey.FilterSelectionScreen): {
              // Low-pass and high-pass open the filter properties screen with the selection merged
              // into its state. Return drops this screen's state and goes back to the locate
              // option settings when they have stored state, and otherwise to the measuring method
              // with no option.
              FilterSelection sel = (FilterSelection)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              switch (sel) {
                case FilterSelection.LowPass:
                case FilterSelection.HighPass: {
                    if (!screenStatePersistenz.ContainsKey(ScreenKey.FilterPropertiesScreen)) {
                      screenStatePersistenz.Add(ScreenKey.FilterPropertiesScreen, null);
                    }
                    ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                    scrStatePersistence.Add(FilterPropertiesScreen.FILTER_SELECTION, sel);
                    combineScreenInformation(ScreenKey.FilterPropertiesScreen, scrStatePersistence);
                    activateScreen(ScreenKey.FilterPropertiesScreen);
                    break;
                  }
                case FilterSelection.Return: {
                    screenStatePersistenz.Remove(ScreenKey.FilterSelectionScreen);
                    if (screenStatePersistenz.ContainsKey(ScreenKey.LocateOptionSettingsScreen)) {
                      activateScreen(ScreenKey.LocateOptionSettingsScreen);
                    }
                    else {
                      ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                      scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
                      combineScreenInformation(lastMeasuringMethod, scrStatePersistence);
                      activateScreen(lastMeasuringMethod);
                    }
                    break;
                  }
              }
              break;
            }
          case (ScreenKey.FilterPropertiesScreen): {
              // The properties screen names the property to edit. The filter selection is passed
              // on to the matching editor under FilterParameters.FILTER_SELECTION.
              FilterPropertiesEventArgs fpsel = (FilterPropertiesEventArgs)ev;
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              scrStatePersistence.Add(FilterParameters.FILTER_SELECTION, fpsel.FilterSelection);
              switch (fpsel.FilterProperty) {
                case FilterProperty.CutoffFrequency: {
                    combineScreenInformation(ScreenKey.FilteringCutoffScreen, scrStatePersistence);
                    activateScreen(ScreenKey.FilteringCutoffScreen);
                    break;
                  }
                case FilterProperty.FilteringMethod: {
                    combineScreenInformation(ScreenKey.FilteringMethodScreen, scrStatePersistence);
                    activateScreen(ScreenKey.FilteringMethodScreen);
                    break;
                  }
                case FilterProperty.CoefficientCalculation: {
                    combineScreenInformation(ScreenKey.FilteringCoefficientsScreen, scrStatePersistence);
                    activateScreen(ScreenKey.FilteringCoefficientsScreen);
                    break;
                  }
                case FilterProperty.KValue: {
                    combineScreenInformation(ScreenKey.FilteringKValueScreen, scrStatePersistence);
                    activateScreen(ScreenKey.FilteringKValueScreen);
                    break;
                  }
                case FilterProperty.Return: {
                    activateScreen(ScreenKey.FilterSelectionScreen);
                    break;
                  }
              }
              break;
            }
          case (ScreenKey.FilteringCutoffScreen):
          case (ScreenKey.FilteringMethodScreen):
          case (ScreenKey.FilteringCoefficientsScreen):
          case (ScreenKey.FilteringKValueScreen): {
              // Each filter editor returns the filter selection as its chosen item, and that
              // selection is merged back into the properties screen's state.
              FilterSelection sel = (FilterSelection)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              scrStatePersistence.Add(FilterPropertiesScreen.FILTER_SELECTION, sel);
              combineScreenInformation(ScreenKey.FilterPropertiesScreen, scrStatePersistence);
              activateScreen(ScreenKey.FilterPropertiesScreen);
              break;
            }
          case ScreenKey.SetupFullTrace2USB: {
              // Return maps to option NONE. Any other choice selects STORE_FULLTRACE_TO_USB and
              // passes the chosen item as the capture choice.
              Const.Option choice = ((SetupFullTrace2USB.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem == SetupFullTrace2USB.Field.Return) ? Const.Option.NONE : Const.Option.STORE_FULLTRACE_TO_USB;
              ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
              scrStatePersistence.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, choice);
              if (choice == Const.Option.STORE_FULLTRACE_TO_USB) {
                scrStatePersistence.Add(SetupFullTrace2USB.KEY_CHOICE_TRACECAPTURE, ((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem);
              }

              combineScreenInformation(lastMeasuringMethod, scrStatePersistence);
              activateScreen(lastMeasuringMethod);
              break;
            }
          case ScreenKey.LogoSettings: {
              activateScreen(ScreenKey.SettingsMain);
              break;
            }
          case ScreenKey.TDRUsedOnUnit: {
              activateScreen(ScreenKey.SettingsMain);
              break;
            }
          case ScreenKey.CableListOptionScreen: {
              // Cable list options open their screens, and each of those screens returns here;
              // anything else goes back to settings.
              switch ((CableListOptionScreen.Field)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem) {
                case CableListOptionScreen.Field.SetUsedCableList: {
                    activateScreen(ScreenKey.CableListSetupScreen);
                    break;
                  }
                case CableListOptionScreen.Field.ImportCableList: {
                    activateScreen(ScreenKey.CableListImportScreen);
                    break;
                  }
                case CableListOptionScreen.Field.ExportCableList: {
                    activateScreen(ScreenKey.CableListExportScreen);
                    break;
                  }
                case CableListOptionScreen.Field.DeleteCableList: {
                    activateScreen(ScreenKey.CableListDeleteScreen);
                    break;
                  }
                default: {
                    activateScreen(ScreenKey.SettingsMain);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.CableListSetupScreen:
          case ScreenKey.CableListImportScreen:
          case ScreenKey.CableListExportScreen:
          case ScreenKey.CableListDeleteScreen:
            activateScreen(ScreenKey.CableListOptionScreen);
            break;
          case ScreenKey.EtrayTrackerScreen: {
              ETrayTrackerScreenEventArgs ertr = ev as ETrayTrackerScreenEventArgs;
              // Only the tracker item "can.cmd.releaseshoot" can be reset. It is handed to the
              // reset screen, keyed by the ZeroETrayTrackerItemScreen enum value. Any other item
              // or event leads back to settings.
              if ((ev is ETrayTrackerScreenEventArgs) && (ertr.ETrayTrackerItem == "can.cmd.releaseshoot")) {
                ScreenKeyValueMap scrStatePersistence = new ScreenKeyValueMap();
                scrStatePersistence.Add(ScreenKey.ZeroETrayTrackerItemScreen, ertr.ETrayTrackerItem);
                setScreenInformation(ScreenKey.ZeroETrayTrackerItemScreen, scrStatePersistence);
                activateScreen(ScreenKey.ZeroETrayTrackerItemScreen);
              }
              else {
                activateScreen(ScreenKey.SettingsMain);
              }
              break;
            }
          case ScreenKey.ZeroETrayTrackerItemScreen: {
              activateScreen(ScreenKey.EtrayTrackerScreen);
              break;
            }
          case ScreenKey.CalibrateTdrBoardScreen:
          case ScreenKey.BackfeedSwitchTestScreen: {
              activateScreen(ScreenKey.SettingsMain);
              break;
            }
          case ScreenKey.CalibrateSelectionScreen: {
              // The chosen item must be a CalibrationMethod: classic, oscilloscope, or back to
              // settings.
              CalibrationMethod method = (CalibrationMethod)((DefaultScrollingMenuScreen.ChosenMenuItemEventArgs)ev).ChosenItem;
              switch (method) {
                case CalibrationMethod.Classic: {
                    activateScreen(ScreenKey.CalibrateTdrBoardScreen);
                    break;
                  }
                case CalibrationMethod.Oscilloscope: {
                    activateScreen(ScreenKey.ScopeCalibrationScreen);
                    break;
                  }
                case CalibrationMethod.Return: {
                    activateScreen(ScreenKey.SettingsMain);
                    break;
                  }
              }
              break;
            }
          case ScreenKey.ScopeCalibrationScreen: {
              activateScreen(ScreenKey.SettingsMain);
              break;
            }
          case ScreenKey.ExportMeasurementsToCSVScreen: {
              // The screen that opened the export names the next screen; without that entry the
              // export ends at Main.
              if (ev != null && ev.StatePersistenz != null && ((ScreenKeyValueMap)ev.StatePersistenz).ContainsKey("key.target.after.screen")) {
                ScreenKeyValueMap scrStatePersistence = (ScreenKeyValueMap)ev.StatePersistenz;
                ScreenKey sk = (ScreenKey)scrStatePersistence.Value("key.target.after.screen");
                activateScreen(sk);
              }
              else {
                activateScreen(ScreenKey.Main);
              }
              break;
            }
          case ScreenKey.FirmwareUpdateScreen: {
              // When SoftwareUpdate has stored state, the software update screen reopens.
              // Otherwise the flow goes to settings after a hardware error, or to Main without
              // stored state.
              if (screenStatePersistenz.ContainsKey(ScreenKey.SoftwareUpdate))
                  activateScreen(ScreenKey.SoftwareUpdate);
              else
              if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
                activateScreen(ScreenKey.SettingsMain);
              else {
                removeScreenInformation(ScreenKey.Main);
                activateScreen(ScreenKey.Main);
              }
              break;
            }
          default: {
              // leave back to main screen
              if (HardwareControllerSingleton.getInstance().HardwareErrorOccured)
                activateScreen(ScreenKey.SettingsMain);
              else {
                // Screens not listed end at Main without stored state, or at settings after a
                // hardware error.
                removeScreenInformation(ScreenKey.Main);
                activateScreen(ScreenKey.Main);
              }
            }
            break;
        }
      }
      catch (Exception exc) {
        // Every exception in the dispatch is logged and opens the exception screen, including
        // invalid casts of event arguments, missing dictionary keys and the ICE unit-type
        // exception.
        TraceMonitor.LogException(exc);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }
    /// <summary>
    /// Every key press counts as user activity, even with no active screen or a key that is not
    /// handled. Left, Right and Enter go to the matching screen handler; other keys are ignored
    /// here.
    /// </summary>
    public void userEvent(Object sender, KeyEventArgs e) {
      try {
        // Refreshed before the null check, so a key press always postpones the idle shutdown.
        this.lastUserEvent = DateTime.Now.Ticks;
        if (activeScreen == null)
          return;

        if (e.KeyCode == Keys.Left) {
          activeScreen.processLeft(this, e);
        }
        if (e.KeyCode == Keys.Right) {
          activeScreen.processRight(this, e);
        }
        if (e.KeyCode == Keys.Enter) {
          activeScreen.processEnter(this, e);
        }
      }
      catch (Exception exc) {
        TraceMonitor.LogException(exc);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }
    #region screenstate persistence
    // helper methods
    private void removeScreenInformation(ScreenKey key) {
      // Removes a hand-over entry if it exists; absent keys are ignored.
      if (screenStatePersistenz.ContainsKey(key)) {
        screenStatePersistenz.Remove(key);
      }
    }

    /// <summary>
    /// Replaces any existing entry, so Dictionary.Add never meets a duplicate key.
    /// </summary>
    private void setScreenInformation(ScreenKey key, ScreenStatePersistenz ssp) {
      removeScreenInformation(key);
      screenStatePersistenz.Add(key, ssp);
    }

    /// <summary>
    /// When old and new states are both ScreenKeyValueMap and not equal, every key of the new map
    /// is copied into the old map object through ScreenKeyValueMap.Add. In every other case (null
    /// on either side, other state types, equal maps) the new state replaces the old one, and a
    /// missing key is simply added. For example, stored {A} combined with {B} holds A and B, while
    /// a stored null combined with {B} becomes {B}.
    /// </summary>
    private void combineScreenInformation(ScreenKey key, ScreenStatePersistenz ssp) {
      if (screenStatePersistenz.ContainsKey(key)) {
        ScreenStatePersistenz currentKey = screenStatePersistenz[key];
        if ((currentKey is ScreenKeyValueMap) && (ssp is ScreenKeyValueMap) && !currentKey.Equals(ssp)) {
          ScreenKeyValueMap currentLvm = (ScreenKeyValueMap)currentKey;
          ScreenKeyValueMap addLvm = (ScreenKeyValueMap)ssp;
          foreach (var item in addLvm.Keys()) {
            currentLvm.Add(item, addLvm.Value(item));
          }
        }
        else {
          this.setScreenInformation(key, ssp);
        }
      }
      else {
        screenStatePersistenz.Add(key, ssp);
      }
    }


    #endregion




    #region special local method to communicat between masterview and screens
    /// <summary>
    /// Rebuilds the current screen after a settings change. The screen is disposed now and the same
    /// key is requested, so a new instance is created on the next tick; stored state for that key,
    /// if any, is still applied.
    /// </summary>
    public void settingsChangedEvent(Object sender, EventArgs ea) {
      if (activeScreen == null)
        return;
      ScreenKey currScreen = this.activeScreen.ScreenKey;

      this.disposeScreen();
      this.activateScreen(currScreen);
    }
    #endregion

    #region special global env events from masterviews
    /// <summary>
    /// Subscribed in the constructor; the body is empty, so resizing causes no action.
    /// </summary>
    private void resizeEvent(System.Object sender, System.EventArgs e) {
    }
    #endregion

    #region ButtonEvents      
    /// <summary>
    /// The navigation button handlers share one pattern: refresh lastUserEvent, forward the click
    /// to the active screen if there is one, and turn an exception into the exception screen.
    /// </summary>
    public void upClickEvent(Object sender, EventArgs ea) {
      try {
        this.lastUserEvent = DateTime.Now.Ticks;
        if (this.activeScreen == null)
          return;
        activeScreen.upClickEvent(sender, ea);
      }
      catch (Exception exc) {
        TraceMonitor.LogException(exc);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }

    public void downClickEvent(Object sender, EventArgs ea) {
      try {
        this.lastUserEvent = DateTime.Now.Ticks;
        if (this.activeScreen == null)
          return;
        activeScreen.downClickEvent(sender, ea);
      }
      catch (Exception exc) {
        TraceMonitor.LogException(exc);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }

    public void okClickEvent(Object sender, EventArgs ea) {
      try {
        this.lastUserEvent = DateTime.Now.Ticks;
        if (this.activeScreen == null)
          return;
        activeScreen.okClickEvent(sender, ea);
      }
      catch (Exception exc) {
        TraceMonitor.LogException(exc);
        activateScreen(ScreenKey.ExceptionScreen);
      }
    }

    /// <summary>
    /// The input is hashed with Util.string2MD5, turned into hex text by Util.byteArrayToHexString,
    /// and compared with the stored customer password and with Const.defaultPassword. A match logs
    /// the user in as CUSTOMER or TORTEDOR_SERVICE, sets Expert mode and stores the settings. If
    /// both match, the service check runs last and its user type remains. A null password or no
    /// match logs a failed login and returns false.
    /// </summary>
    protected Boolean checkPassword(String password) {
      Boolean passwordOk = false;

      if (password != null) {
        String passwortMD5 = Util.byteArrayToHexString(Util.string2MD5(password));
            if (passwortMD5.Equals(SettingsSingleton.getInstance().CustomerPassword)) {
        SettingsSingleton.getInstance().LoggedInUser = Settings.LoggedInUserType.CUSTOMER;
                SettingsSingleton.getInstance().CurrentUnitMode = Settings.UnitMode.Expert;
        SettingsSingleton.getInstance().store();
        Logging.AddTextToLog("Customer mode login");
        passwordOk = true;
      }
        if (passwortMD5.Equals(Const.defaultPassword)) {
              SettingsSingleton.getInstance().LoggedInUser = Settings.LoggedInUserType.TORTEDOR_SERVICE;
                SettingsSingleton.getInstance().CurrentUnitMode = Settings.UnitMode.Expert;
                SettingsSingleton.getInstance().store();
          Logging.AddTextToLog("Service mode login");
                passwordOk = true;
            }
          }

      // The failed-login line is written only when neither comparison matched.
      if (!passwordOk) {
        Logging.AddTextToLog("Failed password login");
      }
      return passwordOk;
    }

#endregion

  }
}
