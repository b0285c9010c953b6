/*
 * Abstract base for screens drawn into a shared EtrayScreen control container. initializeScreen
 * clears the container and adds the common widgets. These are a hidden class-name label, a bottom
 * description label, a top-right battery symbol and a top-left HV status symbol. The HV symbol is
 * driven by a symbol state machine whose Grounded, Live and Hidden events swap the control. Key
 * input enters through processLeft, processRight and processEnter and is turned into virtual press
 * and release hooks for subclasses. Periodic callers then use updateBatterySymbol and
 * updateHVStatusSymbol, which depend on objects that initializeScreen creates, so it must run
 * first.
 */
using etray_analyze;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SignalUtils;
using static etray_core.Const;
using Timer = System.Windows.Forms.Timer;
using Color = System.Drawing.Color;

namespace etray_core
{
    /// <summary>
    /// Implements IBatterySymbolView; other labels (caption, information, low battery) are created
    /// lazily on first access and added to etrayScreen at that moment.
    /// </summary>
    public abstract class Screen: IDisposable, IBatterySymbolView
    {
        public delegate void UpdateBoolCallback(bool value);

        public delegate void UpdateCallback();

        public delegate void UpdateIntCallback(int value);

        public delegate void UpdateTextCallback(string text);

        protected HVStatusSymbolFSM _hvSymbolFSM;
        protected TextLabel        classLabel;

        private          BatterySymbol      _batterySymbol;
        private          HVStatusSymbol     _HVStatusSymbol;
        protected        ScreenKey          screenKey;
        protected        TextLabel          descriptionLabel;
        private          TextLabel          captionLabel;
        private          LowBatterySymbol   lowBatterySymbol;
        private          TextLabel          lowBatteryTxt;
        protected        EtrayScreen        etrayScreen;

        protected long lastUpdateRun;

        public Screen() { }

        /// <summary>
        /// The parameterless constructor above leaves etrayScreen, screenKey and _sm null, so
        /// initializeScreen and the HV capability machine only work on instances built through this
        /// constructor.
        /// </summary>
        public Screen( ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
        {
            this.etrayScreen = etrayScreen;
            this.screenKey   = screenKey;

            // The handlers are bound virtual methods, so a subclass override runs when the machine
            // fires a transition.
            _sm = new HVCapabilityStateMachine(HVCapabilityState.Unknown,
                                               handleEnableHVTests,
                                               handleDisableHVTestsLowBattery,
                                               handleDisableHVTestsCapOverpressure);
        }

        public ScreenKey ScreenKey => screenKey;

        public virtual void focus() { }

        public virtual void initializeScreen()
        {
            // Removes the controls of whatever was shown before, so every widget added below
            // starts on an empty container.
            etrayScreen.Controls.Clear();

            this.InitializeHVSymbolFSM();

            classLabel = new TextLabel();

            ((Control) classLabel).BackColor = Color.White;
            ((Control) classLabel).Font      = getSettings().getSmallFont;
            classLabel.Alignment             = StringAlignment.Center;
            ((Control) classLabel).Size      = new Size(getSettings().DisplaySize.Width, 40);
            ((Control) classLabel).Location  = new Point(0, 0);

            // Shows the runtime subclass name rather than "Screen"; the label is added but stays
            // hidden.
            classLabel.Text       = GetType().Name;
            ((Control) classLabel).Visible = false;
            etrayScreen.Controls.Add(classLabel);

            descriptionLabel = new TextLabel();

            ((Control) descriptionLabel).BackColor = Color.White;
            ((Control) descriptionLabel).Font      = getSettings().getSmallFont;
            ((Control) descriptionLabel).ForeColor = Color.Black;
            // The height is the font size plus a scaled margin, truncated to int, and the label is
            // then anchored to the bottom edge. For example, a 12-point font with a margin of 20
            // gives 32, and a display 272 high puts the label at y = 240.
            descriptionLabel.Alignment             = StringAlignment.Center;
            ((Control) descriptionLabel).Size = new Size(getSettings().DisplaySize.Width,
                                                         (int) (((Control) descriptionLabel).Font.Size + Util.scaledHeight(20)));
            ((Control) descriptionLabel).Name = "descriptionLabel";

            ((Control) descriptionLabel).Location = new Point(0, getSettings().DisplaySize.Height - ((Control) descriptionLabel).Size.Height);
            ((Control) InformationLabel).Visible  = false;
            ((Control) InformationSecondLabel).Visible  = false;

            // Reading InformationLabel and InformationSecondLabel just above creates both labels
            // through their lazy getters and adds them hidden.
            etrayScreen.Controls.Add(descriptionLabel);

            // Draws the battery symbol right away when the level is already known; otherwise
            // updateBatterySymbol draws it once a known level arrives.
            if (HardwareControllerSingleton.getInstance().BatteryChargeLevel != BatteryChargeLevel.Unknown) setBatterySymbol(HardwareControllerSingleton.getInstance().BatteryChargeLevel);

            // Both signal helpers are seeded with the current level so the first samples are
            // compared against it rather than against a default. updateBatterySymbol needs them
            // and would fail if it ran before this method.
            _batteryChargeLevelDebouncer   = new Debouncer<BatteryChargeLevel>(10, HardwareControllerSingleton.getInstance().BatteryChargeLevel);
            _batteryChargeLevelEdgeDetector = new EdgeDetector<BatteryChargeLevel>(HardwareControllerSingleton.getInstance().BatteryChargeLevel);
        }

        /// <summary>
        /// Builds a fresh HV symbol machine in state None. It is called from initializeScreen after
        /// the container was cleared.
        /// </summary>
        protected void InitializeHVSymbolFSM()
        {
            _hvSymbolFSM = new HVStatusSymbolFSM(HVStatusSymbolState.None);
            // Handlers are attached before the first trigger so that the event raised by the
            // initial hardware state already places a symbol.
            _hvSymbolFSM.Grounded += HvSymbolFsmOnGrounded;
            _hvSymbolFSM.Live += HvSymbolFsmOnLive;
            _hvSymbolFSM.Hidden += HvSymbolFsmOnHidden;
            // Without a hardware state the machine stays in None and no HV symbol is shown until
            // updateHVStatusSymbol delivers one.
            if (HardwareControllerSingleton.getInstance().State != null)
            {
                var hwState = HardwareControllerSingleton.getInstance().State.HVState;
                var screenChecker = new HVStatusSymbolScreenChecker();
                _hvSymbolFSM.trigger(hwState, false);
            }
        }

        private void HvSymbolFsmOnHidden(object sender, EventArgs eventArgs)
        {
            RemoveHVStatusSymbol();
        }

        /// <summary>
        /// Hides the symbol, takes it out of the container and disposes it; the field keeps
        /// pointing at the disposed control until a handler assigns a new one.
        /// </summary>
        protected void RemoveHVStatusSymbol()
        {
            if (_HVStatusSymbol != null)
            {
                ((Control) _HVStatusSymbol).Visible = false;
                etrayScreen.Controls.Remove((Control) _HVStatusSymbol);
                ((Component) _HVStatusSymbol).Dispose();
            }
        }

        /// <summary>
        /// Expects _HVStatusSymbol to be set. It places the symbol at the top-left with a fixed
        /// 51x47 size, and BringToFront keeps it above controls added earlier.
        /// </summary>
        protected void PositionAndAddHVStatusSymbol()
        {
            ((Control) _HVStatusSymbol).Size     = new Size(51, 47);
            ((Control) _HVStatusSymbol).Font     = getSettings().getDefaultFont;
            ((Control) _HVStatusSymbol).Location = new Point(0, 0);
            etrayScreen.Controls.Add((Control) _HVStatusSymbol);

            ((Control) _HVStatusSymbol).BringToFront();
            ((Control) _HVStatusSymbol).Visible = true;
        }

        /// <summary>
        /// Replaces any existing HV symbol with a Live one, so only one HV symbol control is in the
        /// container at a time.
        /// </summary>
        private void HvSymbolFsmOnLive(object sender, EventArgs eventArgs)
        {
            RemoveHVStatusSymbol();

            _HVStatusSymbol = HVStatusSymbolFactory.CreateHVStatusSymbol(HVStatusSymbolFactory.HVStatusSymbolType.Live);

            PositionAndAddHVStatusSymbol();
        }

        /// <summary>
        /// Same replacement as for Live, but with the Grounded symbol.
        /// </summary>
        private void HvSymbolFsmOnGrounded(object sender, EventArgs eventArgs)
        {
            RemoveHVStatusSymbol();

            _HVStatusSymbol = HVStatusSymbolFactory.CreateHVStatusSymbol(HVStatusSymbolFactory.HVStatusSymbolType.Grounded);

            PositionAndAddHVStatusSymbol();
        }

        public virtual void updateHVCapabilities() {}

        /// <summary>
        /// Default no-op targets for the HV capability machine; subclasses override them to react
        /// to transitions of _sm.
        /// </summary>
        protected virtual void handleEnableHVTests()              {}
        protected virtual void handleDisableHVTestsLowBattery()   {}
        protected virtual void handleDisableHVTestsCapOverpressure() {}

        /// <summary>
        /// Each call disposes the previous symbol and creates a new control for the given level.
        /// The symbol is placed 10 pixels from the top and right edges: on a display 320 wide the
        /// 55-wide symbol lands at x = 320 - 10 - 55 = 255.
        /// </summary>
        public void setBatterySymbol(BatteryChargeLevel level)
        {
            if (_batterySymbol != null)
            {
                ((Control) _batterySymbol).Visible = false;
                etrayScreen.Controls.Remove((Control) _batterySymbol);
                ((Component) _batterySymbol).Dispose();
            }

            _batterySymbol = BatterySymbolFactory.CreateBatterySymbol(level);

            ((Control) _batterySymbol).Size = new Size(55, 23);
            ((Control) _batterySymbol).Font = getSettings().getDefaultFont;
            ((Control) _batterySymbol).Location =
                new Point(getSettings().DisplaySize.Width - 10 - ((Control) _batterySymbol).Size.Width, 10);

            etrayScreen.Controls.Add((Control) _batterySymbol);

            ((Control) _batterySymbol).BringToFront();
            ((Control) _batterySymbol).Visible = true;
        }

        /// <summary>
        /// The default ignores the persisted state and does a plain initialization; subclasses that
        /// restore state override this overload.
        /// </summary>
        public virtual void initializeScreen(ScreenStatePersistenz sea)
        {
            initializeScreen();
        }

        // arrow left
        public virtual void processLeft(object sender, EventArgs ea)
        {
            // Left arrow maps to the "down" hooks. The test is an exact type match, so an args
            // object of a subclass of KeyDownEventArgs or KeyUpEventArgs is ignored here.
            if (ea.GetType() == typeof(KeyDownEventArgs)) downPressEvent(sender, ea);
            else if (ea.GetType() == typeof(KeyUpEventArgs)) downReleaseEvent(sender, ea);
        }

        // arrow right
        public virtual void processRight(object sender, EventArgs ea)
        {
            // Right arrow maps to the "up" hooks, with the same exact type match as processLeft.
            if (ea.GetType() == typeof(KeyDownEventArgs)) upPressEvent(sender, ea);
            else if (ea.GetType() == typeof(KeyUpEventArgs)) upReleaseEvent(sender, ea);
        }

        // button 1
        public virtual void processEnter(object sender, EventArgs ea)
        {
            // Unlike the arrow handlers this uses "is", so derived key args types are accepted
            // too.
            if (ea is KeyDownEventArgs)
            {
                // The flag is only set here and never cleared in this class, so once any Enter
                // key-down has reached this screen, every later Enter key-up is forwarded.
                this.markerFirstReactOnAnPressEvent = true;
                this.okPressEvent(sender, ea);
            }
            else if (ea is KeyUpEventArgs) 
            {
                // Let'd have a condition, that a key-up event without a key-down event isn't handled
                // at all. This prevents key-up events, that occur just because of screen-navigation, to falsify
                // channel-/ring-button-press-events or submission of test-operations on Veritas screens. 
                if (this.markerFirstReactOnAnPressEvent)
                {
                    this.okReleaseEvent(sender, ea);
                }
            }
        }

        public virtual void downPressEvent(object sender, EventArgs ea) { }

        public virtual void downReleaseEvent(object sender, EventArgs ea) { }

        public virtual void upPressEvent(object sender, EventArgs ea) { }

        public virtual void upReleaseEvent(object sender, EventArgs ea) { }

        public virtual void okPressEvent(object sender, EventArgs ea) { }

        public virtual void okReleaseEvent(object sender, EventArgs ea) { }

        /// <summary>
        /// Default lets the device switch off from any screen; subclasses return false to block it.
        /// </summary>
        public virtual bool possibleSwitchOff() { return true; }

        public virtual void processCanMessage(IOBoard.Signal signal) { }

        /// <summary>
        /// Standard dispose pattern: the overridable Dispose(bool) does the work and finalization
        /// is suppressed.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty by default; subclasses release their own resources here.
        /// </summary>
        public virtual void Dispose(bool disposeAll)
        {
        }

        public virtual void updatePre() { }

        public virtual void update() { }

        public virtual void updatePost() { }

        public virtual Boolean isDone() { return false; }

        public virtual void updateBatterySymbol()
        {
            // An Unknown raw level changes nothing, so neither the symbol nor the debouncer sees
            // it.
            if (HardwareControllerSingleton.getInstance().BatteryChargeLevel != BatteryChargeLevel.Unknown)
            {
                // The first known level is drawn directly from the raw value and the call returns
                // without sampling, so that reading does not reach the debouncer.
                if (_batterySymbol == null)
                {
                    setBatterySymbol(HardwareControllerSingleton.getInstance().BatteryChargeLevel);
                    return;
                }

                // Each call feeds the raw level to the debouncer and the debounced value to the
                // edge detector. The symbol is redrawn from the debounced level, once that is known,
                // only while the edge detector reports no edge.
                this._batteryChargeLevelDebouncer.InputSample = HardwareControllerSingleton.getInstance().BatteryChargeLevel;
                this._batteryChargeLevelEdgeDetector.Input    = _batteryChargeLevelDebouncer.DebouncedSignal;

                // When the detector reports an edge on this call the old symbol stays. A steady
                // debounced level with no edge redraws on every call, which disposes and recreates
                // the control each time.
                if (this._batteryChargeLevelEdgeDetector.EdgeStatus == Edge.NONE
                    && _batteryChargeLevelDebouncer.DebouncedSignal != BatteryChargeLevel.Unknown)
                {
                    setBatterySymbol(_batteryChargeLevelDebouncer.DebouncedSignal);
                }
            }
        }

        /// <summary>
        /// The guard checks the singleton's state, not hwState, so a null hwState passed while the
        /// singleton has a state would throw here.
        /// </summary>
        public virtual void updateHVStatusSymbol(IOBoard.State hwState, bool hide)
        {
            if (HardwareControllerSingleton.getInstance().State == null)
                return;
            
            // The hide flag goes straight to the symbol machine, whose Hidden event removes the
            // symbol.
            _hvSymbolFSM.trigger(hwState.HVState, hide);
        }

        /// <summary>
        /// Leaving the screen and virtual key events travel the same path and reach the same
        /// processEvent listeners.
        /// </summary>
        public virtual void leaveScreenEvent(ScreenEventArgs ea) { processScreenEvent(ea); }

        public virtual void processVirtualKeyEvent(ScreenEventArgs ea) { processScreenEvent(ea); }

        public virtual void handleVirtualKey(ScreenKey key, ScreenStatePersistenz ssp) { }

        /// <summary>
        /// Does nothing without subscribers. Otherwise it stamps this screen's key on the args, and
        /// on their persisted state if present, so the listener can tell which screen raised the
        /// event.
        /// </summary>
        private void processScreenEvent(ScreenEventArgs ea)
        {
            if (processEvent != null)
            {
                ea.ScreenKey = screenKey;
                if (ea.StatePersistenz != null) ea.StatePersistenz.ScreenKey = screenKey;
                processEvent(this, ea);
            }
        }

        /// <summary>
        /// Stamps this screen's key on the args like processScreenEvent, then raises
        /// screenExceptionOccurs only when it has subscribers.
        /// </summary>
        public void exceptionOccursEvent(ScreenExceptionEventArgs ea)
        {
            if (screenExceptionOccurs != null)
            {
                ea.ScreenKey = screenKey;
                screenExceptionOccurs(this, ea);
            }
        }

        public TextLabel CaptionLabel
        {
            get
            {
                // Created and added on first read only. Later reads return the same label even
                // after initializeScreen has cleared the container.
                if (captionLabel == null)
                {
                    captionLabel = new TextLabel();
                    ((Control) captionLabel).Font      = getSettings().getDefaultFont;
                    ((Control) captionLabel).Size      = new Size(getSettings().DisplaySize.Width, (int) (getSettings().getDefaultFont.Size + Util.scaledHeight(30)));
                    ((Control) captionLabel).Location  = new Point(0,Util.scaledHeight(30));
                    etrayScreen.Controls.Add((Control) captionLabel);
                }
                return captionLabel;
            }
        }

        /// <summary>
        /// Same size and top-right position as the battery symbol and hidden when created. Of the
        /// two overlapping controls, the one brought to front last is drawn on top.
        /// </summary>
        public LowBatterySymbol getLowBatterySymbol()
        {
            if (lowBatterySymbol == null)
            {
                lowBatterySymbol = new LowBatterySymbol();
                ((Control) lowBatterySymbol).Size = new Size(55, 23);
                ((Control) lowBatterySymbol).Font = getSettings().getDefaultFont;
                ((Control) lowBatterySymbol).Location =
                    new Point(getSettings().DisplaySize.Width - 10 - ((Control) lowBatterySymbol).Size.Width, 10);
                etrayScreen.Controls.Add((Control) lowBatterySymbol);

                ((Control) lowBatterySymbol).BringToFront();
                ((Control) lowBatterySymbol).Visible = false;
            }

            return lowBatterySymbol;
        }

        public TextLabel getLowBatteryTxtLabel()
        {
            if (lowBatteryTxt == null)
            {
                lowBatteryTxt = new TextLabel();
                ((Control) lowBatteryTxt).Size      = new Size(250, 23);
                lowBatteryTxt.Alignment             = StringAlignment.Near;
                ((Control) lowBatteryTxt).Font      = getSettings().getMiniFont;
                lowBatteryTxt.SolidBrush            = Const.SolidBrush.Text;
                // The x offset is fixed when the label is first created. If an HV symbol exists
                // then, the text starts 10 pixels right of it; otherwise it starts at 0, and later
                // HV symbol changes do not move it.
                int controlWidth                    = (_HVStatusSymbol != null)? ((Control) _HVStatusSymbol).Width + 10 : 0;
                ((Control) lowBatteryTxt).Location  = new Point(controlWidth, 0);
                etrayScreen.Controls.Add((Control) lowBatteryTxt);

                ((Control) lowBatteryTxt).BringToFront();
                ((Control) lowBatteryTxt).Visible = true;
            }
            return lowBatteryTxt;
        }

        public Boolean BatteryIsLow
        {
            // Both accessors go through getLowBatterySymbol, so even reading this property creates
            // and adds the hidden low battery symbol.
            get => getLowBatterySymbol().BatteryIsLow;
            set => getLowBatterySymbol().BatteryIsLow = value;
        }

        public TextLabel InformationLabel
        {
            get
            {
                if (tlInformation == null)
                {
                    tlInformation = new TextLabel();
                    ((Control) tlInformation).Font      = getSettings().getDefaultFont;
                    ((Control) tlInformation).Size      = new Size(getSettings().DisplaySize.Width, tlInformation.GetPreferedSize().Height);
                    ((Control) tlInformation).Location  = new Point(0, Util.scaledHeight(180));
                    ((Control) tlInformation).Visible   = false;
                    etrayScreen.Controls.Add((Control) tlInformation);
                }

                return tlInformation;
            }
        }


        public TextLabel InformationSecondLabel
        {
            get
            {
                if (tlInformationSecound == null)
                {
                    tlInformationSecound = new TextLabel();
                    ((Control) tlInformationSecound).Font     = getSettings().getSmallFont;
                    ((Control) tlInformationSecound).Size     = new Size(getSettings().DisplaySize.Width, InformationLabel.GetPreferedSize().Height);
                    ((Control) tlInformationSecound).Location = new Point(0, Util.scaledHeight(250));
                    ((Control) tlInformationSecound).Visible  = false;
                    etrayScreen.Controls.Add((Control) tlInformationSecound);
                }

                return tlInformationSecound;
            }
        }

        public TextLabel InformationBox
        {
            get
            {
                if (tlInformationBox == null)
                {
                    // Created as a MultilineTextLabel but exposed as TextLabel, so the LineSpacing
                    // setting below needs the cast.
                    tlInformationBox = new MultilineTextLabel();
                    ((Control) tlInformationBox).Font     = getSettings().getInfoFont;
                    ((Control) tlInformationBox).Size     = new Size(getSettings().DisplaySize.Width, Util.scaledHeight(200));
                    ((Control) tlInformationBox).Location = new Point(0, Util.scaledHeight(120));
                    ((Control) tlInformationBox).Visible  = false;
                    ((MultilineTextLabel) tlInformationBox).LineSpacing=0.1f;
                    etrayScreen.Controls.Add((Control) tlInformationBox);
                }

                return tlInformationBox;
            }
        }

        public CmdLabel getNavigationLabel() { return etrayScreen.getNavigationPanel(); }

        /// <summary>
        /// Static wrappers around the settings singleton, used for fonts, display size and
        /// translated texts.
        /// </summary>
        public static Settings getSettings() { return SettingsSingleton.getInstance(); }

        public Memory getMemory() { return Memory.getInstance(); }

        public static String getMessage(String key) { return SettingsSingleton.getInstance().Translator.getTranslation(key); }

        public virtual void upClickEvent(Object sender, EventArgs ea) { }

        public virtual void downClickEvent(Object sender, EventArgs ea) { }

        public virtual void okClickEvent(Object sender, EventArgs ea) { }

        public virtual void updateDescription(Object sender, SelectionChangedEventArgs ea) { }

        /// <summary>
        /// Signature of the transition handlers stored in HVCapabilityStateMachine.
        /// </summary>
        protected delegate void VoidDel();

        /// <summary>
        /// Table-driven machine that tracks whether HV tests are allowed and calls the matching
        /// screen handler when an event changes that state.
        /// </summary>
        protected class HVCapabilityStateMachine
        {
            private class Transition
            {
                public HVCapabilityState CurrentState;
                public HVCapabilityEvent Trigger;
                public HVCapabilityState NextState;
                public VoidDel Handler;

                public Transition(HVCapabilityState currentState, HVCapabilityEvent trigger, HVCapabilityState nextState,
                                  VoidDel handler)
                {
                    this.CurrentState = currentState;
                    this.Trigger      = trigger;
                    this.NextState    = nextState;
                    this.Handler      = handler;
                }
            }

            /// <summary>
            /// Rows are checked in insertion order on every event; the order matters because the
            /// state changes during the scan.
            /// </summary>
            private List<Transition> _transitionTable;

            private HVCapabilityState _state;

            public HVCapabilityStateMachine(HVCapabilityState initialState, VoidDel hvEnabledHandler, VoidDel hvDisabledByLowBattHandler, VoidDel hvDisabledByCapOverpressureHandler)
            {
                // Rows that do not match the current state and event are ignored, so repeated
                // events cause no handler call. No row leads back to Unknown.
                _state = initialState;

                _transitionTable = new List<Transition>();
                _transitionTable.Add(new Transition(HVCapabilityState.Unknown, HVCapabilityEvent.OK, HVCapabilityState.Enabled, hvEnabledHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.Unknown, HVCapabilityEvent.BatteryLow,
                    HVCapabilityState.DisabledByLowBattery, hvDisabledByLowBattHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.Enabled, HVCapabilityEvent.BatteryLow,
                    HVCapabilityState.DisabledByLowBattery, hvDisabledByLowBattHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.DisabledByLowBattery, HVCapabilityEvent.OK, HVCapabilityState.Enabled, hvEnabledHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.Unknown, HVCapabilityEvent.CapOverpressure,
                                                    HVCapabilityState.DisabledByCapOverpressure, hvDisabledByCapOverpressureHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.DisabledByCapOverpressure, HVCapabilityEvent.OK, 
                                                    HVCapabilityState.Enabled, hvEnabledHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.Enabled, HVCapabilityEvent.CapOverpressure, 
                                                    HVCapabilityState.DisabledByCapOverpressure, hvDisabledByCapOverpressureHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.DisabledByCapOverpressure, HVCapabilityEvent.BatteryLow,
                                                    HVCapabilityState.DisabledByLowBattery, hvDisabledByLowBattHandler));
                _transitionTable.Add(new Transition(HVCapabilityState.DisabledByLowBattery, HVCapabilityEvent.CapOverpressure, 
                                                    HVCapabilityState.DisabledByCapOverpressure, hvDisabledByCapOverpressureHandler));
            }

            /// <summary>
            /// The state is updated before the handler runs, so a handler already sees the new
            /// state. Example: in Enabled, BatteryLow moves to DisabledByLowBattery and calls the
            /// low battery handler, and a second BatteryLow finds no row and does nothing. No row's
            /// next state has a later row with the same event, so at most one handler runs per call
            /// even though the scan continues.
            /// </summary>
            public void EventOccurred(HVCapabilityEvent e)
            {
                foreach (Transition t in _transitionTable)
                {
                    if (_state == t.CurrentState && e == t.Trigger)
                    {
                        _state = t.NextState;
                        if (t.Handler != null)
                            t.Handler();
                    }
                }
            }
        }

        protected enum HVCapabilityState
        {
            /// <summary>
            /// This is the state before the first state update arrived from the hardware
            /// </summary>
            Unknown,

            /// <summary>
            /// Low battery forbids HV tests
            /// </summary>
            DisabledByLowBattery,

            /// <summary>
            /// Cap. Overpressure forbids HV tests
            /// </summary>
            DisabledByCapOverpressure,

            /// <summary>
            /// All prerequisites for HV tests are fulfilled
            /// </summary>
            Enabled
        }

        protected enum HVCapabilityEvent
        {
            /// <summary>
            /// The battery charge level dropped below the critical limit
            /// </summary>
            BatteryLow,

            /// <summary>
            /// Cap. Overpressure occurred
            /// </summary>
            CapOverpressure,

            /// <summary>
            /// Battery level OK, and no Cap. Overpressure
            /// </summary>
            OK
        }

        /// <summary>
        /// Created in the parameterised constructor with Unknown as its start state; subclasses
        /// feed it events and react through the three virtual handlers.
        /// </summary>
        protected HVCapabilityStateMachine _sm;

        private          TextLabel                  tlInformation;
        private          TextLabel                  tlInformationSecound;
        private          TextLabel                  tlInformationBox;
        private Debouncer<BatteryChargeLevel> _batteryChargeLevelDebouncer;
        private EdgeDetector<BatteryChargeLevel> _batteryChargeLevelEdgeDetector;
        /// <summary>
        /// Receives leave-screen and virtual key events after processScreenEvent has stamped the
        /// screen key on them.
        /// </summary>
        public event     EventHandler<EventArgs>    processEvent;
        public event     EventHandler<ScreenExceptionEventArgs> screenExceptionOccurs;
        /// <summary>
        /// Gates okReleaseEvent in processEnter, so a key-up with no preceding key-down on this
        /// screen is dropped.
        /// </summary>
        private bool markerFirstReactOnAnPressEvent = false;
    }
}
