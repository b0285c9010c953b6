/*
 * Runs an endurance test of one motor-driven switch, picked by the screen key. The cap switch or
 * the mode switch gets a state machine built from a controller, and this screen attaches itself as
 * that controller's observer, so each notification adds one to a cycle counter in the tracker
 * singleton and shows the total. initializeScreen must run before update or okReleaseEvent, since
 * it builds the machine, the hardware handle and the navigation map. Each update feeds hardware
 * flags and action into the machine and, while running, shows elapsed time and position flags. The
 * first OK press stops the test and the next one exits.
 */
namespace etray_core.gui.screen {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    
    public class MotorTestScreen : DefaultScreen, ICapSwitchObserver, IModeSwitchObserver {
        public enum Button {
            STOP_TEST,
            EXIT,
        };
        
        public enum State {
            RUNNING,
            STOPPED,
        };
        
        /// <summary>
        /// Only the machine that matches the screen key is built; the other one stays null.
        /// </summary>
        protected CapSwitchFSM _capSwitchFSM;
        
        protected ModeSwitchFSM _modeSwitchFSM;
        
        protected HardwareController _hw;
        
        protected ScreenKey _screenKey;
        
        /// <summary>
        /// Selects which navigation ring buffer okReleaseEvent reads; the code only ever moves it
        /// from RUNNING to STOPPED.
        /// </summary>
        protected MotorTestScreen.State _state;
        
        /// <summary>
        /// Taken at the end of initializeScreen; update subtracts it from the current ticks to show
        /// the elapsed time.
        /// </summary>
        protected long ticksStartTime;
        
        /// <summary>
        /// Maps each state to a ring buffer holding that state's single button.
        /// </summary>
        protected Dictionary<MotorTestScreen.State, RingBuffer<MotorTestScreen.Button>> navigation = new Dictionary<MotorTestScreen.State, RingBuffer<MotorTestScreen.Button>>();
        
        public MotorTestScreen(Size size, EtrayScreen etrayScreen, ScreenKey screenKey) : 
                base(screenKey, size, etrayScreen) {
            _screenKey = screenKey;
        }
        
        public override void focus() {
        }
        
        /// <summary>
        /// Called by the cap switch controller this screen attached to; each call counts one cycle
        /// and rewrites the information label with the running total.
        /// </summary>
        public void Update() {
            ETrayTrackerSingleton.getInstance().increase("cap.switch.cycles");
            InformationLabel.Text = ETrayTrackerSingleton.getInstance().currentvalue("cap.switch.cycles") + " cap switch cycles";
        }
        
        /// <summary>
        /// Same as Update, but for the mode switch controller and its own tracker key.
        /// </summary>
        public void UpdateModeSwitchObserver() {
            ETrayTrackerSingleton.getInstance().increase("mode.switch.cycles");
            InformationLabel.Text = ETrayTrackerSingleton.getInstance().currentvalue("mode.switch.cycles") + " mode switch cycles";
        }
        
        public override void initializeScreen() {
            Const.UnitType unit = Screen.getSettings().UnitSettings.UnitType;
            short voltage = Screen.getSettings().UnitSettings.Voltage;
            BackendConnector myconnector = HardwareControllerSingleton.getInstance().Connector;
            // Only the cap and mode screen keys build a machine; for any other key neither is
            // created, and update and okReleaseEvent skip both.
            if ((this._screenKey == etray_core.ScreenKey.CapMotorTestScreen)) {
                this.initializeCapSwitchFSM(unit, voltage, myconnector);
            }
            else {
                if ((this._screenKey == etray_core.ScreenKey.ModeMotorTestScreen)) {
                    this.initializeModeSwitchFSM(unit, voltage, myconnector);
                }
            }
            // Cached for update and the flag readers, which read State.Flags and State.Action
            // through it.
            _hw = HardwareControllerSingleton.getInstance();
            this.caption = "";
            base.initializeScreen();
            SelectableImageLabel smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            smallCancelLabel.Selected = true;
            // Centres the label horizontally with its bottom edge a scaled 50 above the display
            // bottom; a display 320 wide and a label 40 wide give x = 160 - 20 = 140.
            smallCancelLabel.Location = new Point(((Screen.getSettings().DisplaySize.Width / 2)  
                            - (smallCancelLabel.Size.Width / 2)), ((Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50))  
                            - smallCancelLabel.Size.Height));
            smallCancelLabel.Visible = true;
            this.etrayScreen.turnNavigationLabelOff();
            this.etrayScreen.Controls.Add(smallCancelLabel);
            this.etrayScreen.Controls.Add(InformationLabel);
            // Rebuilt on every call, because Dictionary.Add would throw on a duplicate state if
            // initializeScreen ran again on the old map.
            navigation = new Dictionary<State, RingBuffer<Button>>();
            RingBuffer<Button> stateTestButtons = new RingBuffer<Button>();
            stateTestButtons = new RingBuffer<Button>(new Button[] {
                        Button.STOP_TEST});
            stateTestButtons.Current = Button.STOP_TEST;
            // The handler looks the buffer up through navigation because the local
            // stateTestButtons is reassigned below, and a captured reference would then see the
            // STOPPED buffer.
            stateTestButtons.valueChanged += ((sender, ea) => {
                        smallCancelLabel.Selected = true;
                        Button btn = navigation[State.RUNNING].Current;
                        if ((btn == Button.STOP_TEST)) {
                            descriptionLabel.Text = "Stop test";
                        }
                        else {
                            descriptionLabel.Text = "";
                        }
                    });
            navigation.Add(State.RUNNING, stateTestButtons);
            stateTestButtons = new RingBuffer<Button>(new Button[] {
                        Button.EXIT});
            stateTestButtons.Current = Button.EXIT;
            stateTestButtons.valueChanged += ((sender, args) => {
                        smallCancelLabel.Selected = true;
                        Button nBtn = navigation[State.STOPPED].Current;
                        if ((nBtn == Button.EXIT)) {
                            descriptionLabel.Text = "Exit";
                        }
                        else {
                            descriptionLabel.Text = "";
                        }
                    });
            navigation.Add(State.STOPPED, stateTestButtons);
            // The test starts RUNNING, and the first update overwrites this description with the
            // position-flag text.
            _state = State.RUNNING;
            descriptionLabel.Text = "Motor tests";
            this.ticksStartTime = DateTime.Now.Ticks;
        }
        
        /// <summary>
        /// Builds the chain controller, transition builder, director and machine, passing unit and
        /// voltage to both the factory and the director. The screen is attached only if the
        /// controller also implements ICapSwitchSubject, and the counter is reset so the label
        /// starts at "0 cap switch cycles".
        /// </summary>
        protected void initializeCapSwitchFSM(Const.UnitType unit, short voltage, BackendConnector connector) {
            ICapSwitchController capSwitchController = CapSwitchControllerFactory.create(unit, voltage, connector);
            CapFSMTransitionBuilder capFSMTransitionBuilder = new CapFSMTransitionBuilder(capSwitchController);
            CapSTTDirector capSTTDirector = new CapSTTDirector(capFSMTransitionBuilder);
            this._capSwitchFSM = new CapSwitchFSM(capSTTDirector.make(unit, voltage));
            ICapSwitchSubject capSwitchSubject = (capSwitchController as ICapSwitchSubject);
            if (capSwitchSubject != null) capSwitchSubject.Attach(this);
            ETrayTrackerSingleton.getInstance().setValue("cap.switch.cycles", 0L);
            InformationLabel.Text = ETrayTrackerSingleton.getInstance().currentvalue("cap.switch.cycles") + " cap switch cycles";
        }
        
        /// <summary>
        /// Builds the mode chain from the connector alone and always attaches the screen to the
        /// controller, then resets the mode counter to zero.
        /// </summary>
        protected void initializeModeSwitchFSM(Const.UnitType unit, short voltage, BackendConnector connector) {
            IModeSwitchController modeSwitchController = new DefaultModeSwitchController(connector);
            ModeSwitchTransitionBuilder capFSMTransitionBuilder = new ModeSwitchTransitionBuilder(modeSwitchController);
            ModeSTTDirector capSTTDirector = new ModeSTTDirector(capFSMTransitionBuilder);
            this._modeSwitchFSM = new ModeSwitchFSM(capSTTDirector.make());
            IModeSwitchSubject modeSwitchSubject = (modeSwitchController as IModeSwitchSubject);
            modeSwitchSubject.Attach(this);
            ETrayTrackerSingleton.getInstance().setValue("mode.switch.cycles", 0L);
            InformationLabel.Text = ETrayTrackerSingleton.getInstance().currentvalue("mode.switch.cycles") + " mode switch cycles";
        }
        
        public override void update() {
            // Ticks are 100 ns units; after 3725 seconds the label reads 01:02:05. Hours is the
            // TimeSpan hour component, so whole days are not shown.
            TimeSpan ts = new TimeSpan((DateTime.Now.Ticks - this.ticksStartTime));
            if ((this._state == State.RUNNING)) {
                this.InformationSecondLabel.Text = String.Format("{0}:{1}:{2}", ts.Hours.ToString("D2"), ts.Minutes.ToString("D2"), ts.Seconds.ToString("D2"));
                if ((etray_core.ScreenKey.CapMotorTestScreen == this._screenKey)) {
                    this.descriptionLabel.Text = "Cap Switch Position Flags:" + this.getCapFlagStatus();
                }
                else {
                    if ((etray_core.ScreenKey.ModeMotorTestScreen == this._screenKey)) {
                        this.descriptionLabel.Text = "Mode Switch Position Flags:" + this.getModeFlagStatus();
                    }
                }
            }
            // The machine is fed on every update whatever _state is, so it keeps getting hardware
            // input after a stop is requested.
            if ((etray_core.ScreenKey.CapMotorTestScreen == this._screenKey)) {
                _capSwitchFSM.process(_hw.State.Flags, _hw.State.Action);
            }
            else {
                if ((etray_core.ScreenKey.ModeMotorTestScreen == this._screenKey)) {
                    _modeSwitchFSM.process(_hw.State.Flags, _hw.State.Action);
                }
            }
        }
        
        protected string getCapFlagStatus() {
            // Checked in priority order: the bypass bit wins, then bit 16 gives Parallel, then bit
            // 32 gives Series. If no bit matches, the result is Unknown.
            if (((_hw.State.Flags & Const.STATE_CAPBYPASS_POS) 
                        == Const.STATE_CAPBYPASS_POS)) {
                return "Cap Bypass";
            }
            else {
                if (((_hw.State.Flags & 16) 
                            == 16)) {
                    return "Parallel";
                }
                else {
                    if (((_hw.State.Flags & 32) 
                                == 32)) {
                        return "Series";
                    }
                }
            }
            return "Unknown";
        }
        
        protected string getModeFlagStatus() {
            // Bit 4 is tested before bit 2, so when both are set the result is Direct.
            if ((4 
                        == (4 & _hw.State.Flags))) {
                return "Direct";
            }
            if ((2 
                        == (2 & _hw.State.Flags))) {
                return "ARM";
            }
            return "Unknown";
        }
        
        public override void okReleaseEvent(object sender, EventArgs ea) {
            // While RUNNING the only button is STOP_TEST and while STOPPED it is EXIT, so the
            // first OK stops the test and the second leaves the screen.
            Button btn = navigation[_state].Current;
            if ((btn == Button.STOP_TEST)) {
                if ((etray_core.ScreenKey.CapMotorTestScreen == this._screenKey)) {
                    this._capSwitchFSM.EventOccurred(CapSwitchTrigger.StopRequested);
                }
                else {
                    if ((etray_core.ScreenKey.ModeMotorTestScreen == this._screenKey)) {
                        this._modeSwitchFSM.EventOccurred(ModeSwitchTrigger.StopRequested);
                    }
                }
                _state = State.STOPPED;
                // The STOPPED buffer holds only EXIT, so the next OK press resolves to EXIT.
                navigation[_state].next();
            }
            else {
                if ((btn == Button.EXIT)) {
                    this.leaveScreenEvent(new ScreenEventArgs());
                }
            }
        }
    }
}
