/*
 * Runs a wizard-style screen that moves through instruction messages with a small state machine
 * and a set of on-screen buttons the user cycles through and confirms. `setupMeasuringMethod`
 * builds the state graph. The state callbacks and handlers fill `InformationBox` and call
 * `setupCurrentNavigation`, which rebuilds the ring of selectable buttons and their labels. Key
 * events then either record a pressed button on an `ActionStepState`, for `inStepAction` to act
 * on, or trigger a named transition directly for a `StepState`. `update` advances the engine
 * through `StateEngine.check`, and `filter` expands `[Placeholder:key]` markers in every message
 * before it is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    using Value = Object;
    /// <summary>
    /// Subclasses can override `setupMeasuringMethod` and `getButtonDescription` to build their own
    /// flow while reusing the button ring, the step states and the placeholder filter defined here.
    /// </summary>
    public class DefaultStepByStepScreen : Screen


    {
        
        /// <summary>
        /// The engine is created on first access and its log output goes to `TraceMonitor.Debug`;
        /// code that reads the `stateEngine` field directly sees null until this property has been
        /// read once.
        /// </summary>
        public StateEngine StateEngine
        {
            get
            {
                if (stateEngine == null)
                {
                    stateEngine = new StateEngine();
                    stateEngine.Log = str => { TraceMonitor.Debug(str); };
                }
                return stateEngine;
            }
        }

        /// <summary>
        /// Each value is a distinct bit, so several buttons can be ORed into one long mask; for
        /// example `BACK | NEXT` is 0x8 | 0x2 = 0xA, which `setupCurrentNavigation` decodes back
        /// into a button set.
        /// </summary>
        public enum Button : long
        {
            NONE = 0,
            CANCEL = 0x1,
            NEXT = 0x2,
            NEXTSTEP = 0x4,
            BACK = 0x8,
            YES = 0x10,
            NO = 0x20
        };

        /// <summary>
        /// Set by `setupMeasuringMethod`; `START` is the engine's start state and `FINISH` leaves
        /// the screen.
        /// </summary>
        protected State START;
        protected State FINISH;

        /// <summary>
        /// A step that pages through a list of values, each shown as the message text, and reports
        /// every change through its own `valueChanged` event.
        /// </summary>
        public class StepState : State
        {
            private LinearBuffer<Value> buffer = null;

            public StepState(System.String id) : base (id) { }
            public StepState(System.String id, enterState enterState) : base (id, enterState) { }
            public StepState(System.String id, inState inState) : base (id, inState) { }
            public StepState(System.String id, leaveState leaveState) : base (id, leaveState) { }
            public StepState(System.String id, enterState enterState, inState inState, leaveState leaveState) : base (id, enterState, inState, leaveState) { }
            public StepState(System.String id, enterState enterState, inState inState) : base (id, enterState, inState) { }
            public StepState(System.String id, enterState enterState, leaveState leaveState) : base (id, enterState, leaveState) { }

            /// <summary>
            /// Replaces any earlier buffer and forwards the buffer's `valueChanged` to this state's
            /// `valueChanged`, so handlers subscribed on the state keep working after the elements
            /// are swapped.
            /// </summary>
            public void setElements(Value []o)
            {
                buffer = new LinearBuffer<Value>(o);
                buffer.valueChanged += (sender, ea) => { valueChangedEvent(); };
            }

            /// <summary>
            /// False when no elements have been set yet, as well as when the buffer is at its first
            /// value.
            /// </summary>
            public bool hasPrev
            {
                get
                {
                    return buffer != null && buffer.hasPrev();
                }
            }

            public bool hasNext
            {
                get
                {
                    return buffer != null && buffer.hasNext();
                }
            }

            public void next()
            {
                if (buffer != null)
                {
                    buffer.next();
                }
            }
            public void prev()
            {
                if (buffer != null)
                {
                    buffer.prev();
                }
            }

            public event EventHandler<EventArgs> valueChanged;

            /// <summary>
            /// Null until `setElements` has been called; the `STEP_BY_STEP` handler casts this to
            /// string, so elements given to that state are expected to be strings.
            /// </summary>
            public Value Current
            {
                get
                {
                    if (buffer != null)
                    {
                        return buffer.Current;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Reads -1 when no elements are set, and assignments are ignored in that case.
            /// </summary>
            public int CurrentIndex
            {
                get
                {
                    if (buffer != null)
                    {
                        return buffer.CurrentIndex;
                    }
                    return -1;
                }
                set
                {
                    if (buffer != null)
                    {
                        buffer.CurrentIndex = value;
                    }
                }
            }

            // for call back 
            protected void valueChangedEvent()
            {
                // Raised with the state itself as sender, which lets a single handler cast
                // `sender` back to `StepState` and read `Current`.
                if (valueChanged != null)
                {
                    EventArgs a = new EventArgs();
                    valueChanged(this, a);
                }
            }

            public System.String Caption { get; set; }
            public System.String Message { get; set; }
            /// <summary>
            /// A mask built from `DefaultStepByStepScreen.Button` bits.
            /// </summary>
            public long Button { get; set; }

        }

        /// <summary>
        /// A step driven by an `Action`: its instruction screen is shown first and its list of
        /// instruction screens is then paged as sub-steps. Key events only store `PressedButton`,
        /// and `inStepAction` acts on it.
        /// </summary>
        public class ActionStepState : State
        {
            /// <summary>
            /// Shares names and bit values with the outer `Button` enum so `okPressEvent` can map
            /// one to the other case by case, and adds `CANCEL_SHOOT`.
            /// </summary>
            public enum Button : long
            {
                NONE = 0,
                CANCEL = 0x1,
                NEXT = 0x2,
                NEXTSTEP = 0x4,
                BACK = 0x8,
                YES = 0x10,
                NO = 0x20,

                CANCEL_SHOOT = 0x0040
            };

            public ActionStepState(System.String id) : base (id) { }
            public ActionStepState(System.String id, enterState enterState) : base (id, enterState) { }
            public ActionStepState(System.String id, inState inState) : base (id, inState) { }
            public ActionStepState(System.String id, leaveState leaveState) : base (id, leaveState) { }
            public ActionStepState(System.String id, enterState enterState, inState inState, leaveState leaveState) : base (id, enterState, inState, leaveState) { }
            public ActionStepState(System.String id, enterState enterState, inState inState) : base (id, enterState, inState) { }
            public ActionStepState(System.String id, enterState enterState, leaveState leaveState) : base (id, enterState, leaveState) { }

            public Action action
            {
                get;
                set;
            }
            
            /// <summary>
            /// Null when no action is set; otherwise the action's step-by-step list or its quick
            /// list, chosen by `StepByStep`.
            /// </summary>
            public List<InstructionScreen> ScreenList
            {
                get
                {
                    if (action == null)
                    {
                        return null;
                    }

                    if (StepByStep)
                        return action.StepByStepList;
                    else
                        return action.QuickStepList;
                }
            }
            public bool StepByStep { get; set; }

            /// <summary>
            /// Set by `okPressEvent` and read by `inStepAction`; `NONE` means no press is pending,
            /// and `enterStepAction` resets it on each entry.
            /// </summary>
            public Button PressedButton { get; set; }

            /// <summary>
            /// Index into `ScreenList` of the sub-step being shown; it is meaningful only while
            /// `InSubStep` is true, and false means the action's own instruction screen is shown.
            /// </summary>
            public int SubStepIndex { get; set; }

            public bool InSubStep { get; set; }
        }

        public class ActionMethodState : ActionStepState
        {
            public ActionMethodState(System.String id) : base(id) { }
            public ActionMethodState(System.String id, enterState enterState) : base(id, enterState) { }
            public ActionMethodState(System.String id, inState inState) : base(id, inState) { }
            public ActionMethodState(System.String id, leaveState leaveState) : base(id, leaveState) { }
            public ActionMethodState(System.String id, enterState enterState, inState inState, leaveState leaveState) : base(id, enterState, inState, leaveState) { }
            public ActionMethodState(System.String id, enterState enterState, inState inState) : base(id, enterState, inState) { }
            public ActionMethodState(System.String id, enterState enterState, leaveState leaveState) : base(id, enterState, leaveState) { }

        }

        public class ChoiceStepModeStepState : ActionStepState
        {
            public ChoiceStepModeStepState(System.String id) : base(id) { }
            public ChoiceStepModeStepState(System.String id, enterState enterState) : base(id, enterState) { }
            public ChoiceStepModeStepState(System.String id, inState inState) : base(id, inState) { }
            public ChoiceStepModeStepState(System.String id, leaveState leaveState) : base(id, leaveState) { }
            public ChoiceStepModeStepState(System.String id, enterState enterState, inState inState, leaveState leaveState) : base(id, enterState, inState, leaveState) { }
            public ChoiceStepModeStepState(System.String id, enterState enterState, inState inState) : base(id, enterState, inState) { }
            public ChoiceStepModeStepState(System.String id, enterState enterState, leaveState leaveState) : base(id, enterState, leaveState) { }


        }

        /// <summary>
        /// In `inStepAction`, BACK on this kind of state goes to the `PREV_STEP` transition instead
        /// of stepping back through sub-steps.
        /// </summary>
        public class ActionTextScreenState : ActionStepState
        {
            public ActionTextScreenState(System.String id) : base(id) { }
            public ActionTextScreenState(System.String id, enterState enterState) : base(id, enterState) { }
            public ActionTextScreenState(System.String id, inState inState) : base(id, inState) { }
            public ActionTextScreenState(System.String id, leaveState leaveState) : base(id, leaveState) { }
            public ActionTextScreenState(System.String id, enterState enterState, inState inState, leaveState leaveState) : base(id, enterState, inState, leaveState) { }
            public ActionTextScreenState(System.String id, enterState enterState, inState inState) : base(id, enterState, inState) { }
            public ActionTextScreenState(System.String id, enterState enterState, leaveState leaveState) : base(id, enterState, leaveState) { }

            public System.String Message { get; set; }
        }

        public System.String[] msgs2 = new System.String[] { "Message 1 \nZeile2\nZeile3\nZeile4", "Message 2 \nZeile2\nZeile3", "Message 3 \nZeile2", "Message 4", "Message 5" };
        /// <summary>
        /// The buttons the user can cycle through with up and down, in the order
        /// `setupCurrentNavigation` adds them; `Current` is the button that OK acts on.
        /// </summary>
        protected RingBuffer<DefaultStepByStepScreen.Button> navigation = new RingBuffer<DefaultStepByStepScreen.Button>();

        /// <summary>
        /// Key-to-text map that `filter` consults first; created empty in `initializeScreen`.
        /// </summary>
        protected System.Collections.Generic.Dictionary<System.String, System.String> placeholderKeyValue = null;

        /// <summary>
        /// Mask with no bits set; passing it to `setupCurrentNavigation` hides every button and
        /// clears the description.
        /// </summary>
        protected long BUTTON_DISABLE_ALL = 0;
        protected SelectableImageLabel cancelLabel;
        protected SelectableImageLabel nextLabel;
        protected SelectableImageLabel nextStepLabel;
        protected SelectableImageLabel okLabel;
        protected SelectableImageLabel backLabel;

        protected StateEngine stateEngine;

        public DefaultStepByStepScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen) { }

        /// <summary>
        /// Creates the five button labels, places them in a row along the bottom of the display,
        /// adds them hidden to the host screen and then builds the state graph.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();

            placeholderKeyValue = new System.Collections.Generic.Dictionary<System.String, System.String>();

            this.backLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_BACK);
            this.nextLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.START);
            this.nextStepLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.NEXTSTEP);
            this.cancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);
            this.okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);

            // The next button is centred horizontally and sits a scaled 50 pixels plus its own
            // height above the bottom edge; the other bottom buttons are placed relative to it.
            this.nextLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - this.nextLabel.Size.Width / 2, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - this.nextLabel.Size.Height);
            this.nextLabel.Visible = false;

            // OK takes the same slot as next; only one of them is meant to be visible at a time,
            // driven by the YES and NEXT bits.
            this.okLabel.Location = this.nextLabel.Location;
            this.okLabel.Visible = false;

            this.nextStepLabel.Location = new Point(this.nextLabel.Location.X + this.nextLabel.Size.Width + Util.scaledWidth(10), this.nextLabel.Location.Y);
            this.nextStepLabel.Visible = false;

            // Cancel goes to the left of next with a scaled 10-pixel gap; the gap is measured
            // using the back label's width.
            this.cancelLabel.Location = new Point(this.nextLabel.Location.X - this.backLabel.Size.Width - Util.scaledWidth(10), this.nextLabel.Location.Y);
            this.cancelLabel.Visible = false;

            // Back sits apart at the lower left, inset by a quarter of its own width from the left
            // and a quarter of its height from the bottom.
            this.backLabel.Location = new Point(this.backLabel.Size.Width / 4, Screen.getSettings().DisplaySize.Height - this.backLabel.Height - this.backLabel.Height / 4);
            this.backLabel.Visible = false;

            this.etrayScreen.Controls.Add(this.nextLabel);
            this.etrayScreen.Controls.Add(this.nextStepLabel);
            this.etrayScreen.Controls.Add(this.cancelLabel);
            this.etrayScreen.Controls.Add(this.backLabel);
            this.etrayScreen.Controls.Add(this.okLabel);

            this.CaptionLabel.Text = "Caption";
            // Builds the states only; no state is entered until `update` runs the engine.
            setupMeasuringMethod();
        }

        /// <summary>
        /// The focus is set after the inner call so that it lands on the new ring, which is the one
        /// that has the selection and description handlers attached.
        /// </summary>
        protected void setupCurrentNavigation(long flags, Button button)
        {
            setupCurrentNavigation(flags);
            navigation.Current = button;
        }

        /// <summary>
        /// Turns a mask of `Button` bits into a fresh navigation ring and matching label
        /// visibility. Example: `NEXT | CANCEL` (0x3) gives a ring of [CANCEL, NEXT] and shows the
        /// cancel and next labels while hiding the others.
        /// </summary>
        protected void setupCurrentNavigation(long flags)
        {
            // A new ring is made on each call, so handlers attached to the previous ring are not
            // carried over and do not stack up.
            navigation = new RingBuffer<Button>();
            if ((flags & (long)Button.BACK) == (long)Button.BACK)
            {
                navigation.Add(Button.BACK);
            }
            if ((flags & (long)Button.CANCEL) == (long)Button.CANCEL)
            {
                navigation.Add(Button.CANCEL);
            }
            if ((flags & (long)Button.NEXT) == (long)Button.NEXT)
            {
                navigation.Add(Button.NEXT);
            }
            if ((flags & (long)Button.NEXTSTEP) == (long)Button.NEXTSTEP)
            {
                navigation.Add(Button.NEXTSTEP);
            }
            if ((flags & (long)Button.YES) == (long)Button.YES)
            {
                navigation.Add(Button.YES);
            }
            if ((flags & (long)Button.NO) == (long)Button.NO)
            {
                navigation.Add(Button.NO);
            }

            // NO has no label of its own and reuses the cancel label, while YES is shown through
            // the OK label.
            this.cancelLabel.Visible = ((flags & (long)Button.CANCEL) == (long)Button.CANCEL) || ((flags & (long)Button.NO) == (long)Button.NO) ;
            this.nextStepLabel.Visible = (flags & (long)Button.NEXTSTEP) == (long)Button.NEXTSTEP;
            this.nextLabel.Visible = (flags & (long)Button.NEXT) == (long)Button.NEXT;
            this.backLabel.Visible = (flags & (long)Button.BACK) == (long)Button.BACK;
            this.okLabel.Visible = (flags & (long)Button.YES) == (long)Button.YES;

            // When next-substep is offered without next, it moves into next's centre slot instead
            // of leaving a gap; otherwise it goes back beside next.
            if (this.nextStepLabel.Visible && !this.nextLabel.Visible)
            {
                this.nextStepLabel.Location = this.nextLabel.Location;
            }
            else
            {
                this.nextStepLabel.Location = new Point(this.nextLabel.Location.X + this.nextLabel.Size.Width + Util.scaledWidth(10), this.nextLabel.Location.Y);
            }

            // With every button disabled, no handlers are attached, so moving the focus later
            // changes neither the highlight nor the description.
            if (flags == BUTTON_DISABLE_ALL)
            {
                this.descriptionLabel.Text = "";
            }
            else
            {
                // Highlights the label of the focused button; CANCEL and NO both highlight the
                // shared cancel label.
                navigation.valueChanged += (sender, ea) => {
                    this.cancelLabel.Selected = this.navigation.Current == Button.CANCEL || this.navigation.Current == Button.NO;
                    this.nextLabel.Selected = this.navigation.Current == Button.NEXT;
                    this.nextStepLabel.Selected = this.navigation.Current == Button.NEXTSTEP;
                    this.backLabel.Selected = this.navigation.Current == Button.BACK;
                    this.okLabel.Selected = this.navigation.Current == Button.YES;
                };

                navigation.valueChanged += (sender, ea) =>
                {
                    this.descriptionLabel.Text = getButtonDescription(this.stateEngine.CurrentState, this.navigation.Current);
                };

            }
        }

        /// <summary>
        /// Help text for the focused button, shown in the description label; it is non-empty only
        /// while the current state is a `StepState`, and every other state gets an empty string
        /// unless a subclass overrides this.
        /// </summary>
        protected virtual System.String getButtonDescription(State state, Button button)
        {
            if (state is StepState)
            {
                switch (button)
                {
                    case Button.CANCEL:
                        return "Exit";
                    case Button.NEXT:
                        return "Continue with next step";
                    case Button.NEXTSTEP:
                        return "Continue with next substep";
                    case Button.BACK:
                        return "Go one step back";
                    case Button.YES:
                        return "Yes";
                    case Button.NO:
                        return "No";
                    default:
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// For action steps the press is only recorded and the transition happens later in
        /// `inStepAction`; YES and NO are not mapped, so they leave `PressedButton` as it was.
        /// </summary>
        public override void okPressEvent(System.Object sender, EventArgs ea)
        {
            if (this.stateEngine.CurrentState is ActionStepState)
            {
                ActionStepState actionStepState = (ActionStepState)this.stateEngine.CurrentState;
                switch (this.navigation.Current)
                {
                    case Button.CANCEL:
                        actionStepState.PressedButton = ActionStepState.Button.CANCEL;
                        break;
                    case Button.NEXT:
                        actionStepState.PressedButton = ActionStepState.Button.NEXT;
                        break;
                    case Button.NEXTSTEP:
                        actionStepState.PressedButton = ActionStepState.Button.NEXTSTEP;
                        break;
                    case Button.BACK:
                        actionStepState.PressedButton = ActionStepState.Button.BACK;
                        break;
                }
            }
            else

            {
                base.okPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Builds the default graph: START moves straight on to `STEP_BY_STEP`, which pages through
        /// its elements and leaves through `CANCEL_STEP_DIALOG` or `AFTER_STEP_DIALOG`, both of
        /// which forward to FINISH.
        /// </summary>
        protected virtual void setupMeasuringMethod()

        {
            // START does no work of its own and passes control to its next state at once.
            START = new State(
                    "START",
                    (InStateArgs isa) =>
                    {
                        this.StateEngine.performNext();

                        return Transition.TransitionState.NEXT;
                    });
            this.StateEngine.setStartState(START);

            // Returns NEXT after raising the leave event, so leaving the screen is handled by the
            // event's receivers and not by the engine.
            FINISH = new State("FINISH", (InStateArgs isa) =>
            {
                // after checked all the modules exit the screen
                leaveScreenEvent(new ScreenEventArgs());
                return Transition.TransitionState.NEXT;
            });
            
            // Entering the state resets the index to the first element, so re-entering always
            // starts from the beginning.
            StepState STEP_BY_STEP = new StepState("STEP_BY_STEP",
                (EnterStateArgs esa) =>
                {
                    ((StepState)esa.EnteringState).CurrentIndex = 0;
                    return Transition.TransitionState.NEXT;
                });
            // Refreshes the text and the buttons on every value change. BACK is offered when there
            // is an earlier element or a `PREV_STEP_DIALOG` transition, NEXT is always offered,
            // and CANCEL is offered only if `CANCEL_STEP_DIALOG` exists. The focus starts on NEXT.
            STEP_BY_STEP.valueChanged += (object sender, EventArgs e) =>
            {
                StepState state = (StepState)sender;

                this.InformationBox.Text = (System.String)state.Current;
                this.setupCurrentNavigation(
                    ((state.hasPrev ? (long)Button.BACK : state.existTransition("PREV_STEP_DIALOG")     ? (long)Button.BACK : 0) |
                     (long)Button.NEXT |
                    (state.existTransition("CANCEL_STEP_DIALOG") ? (long)Button.CANCEL : 0)),
                    Button.NEXT);
            };
            // No elements are set on `STEP_BY_STEP` here, so until `setElements` is called it has
            // no values and reports no changes.
            START.addNextState(STEP_BY_STEP);
            STEP_BY_STEP.addNextState(new ForwardState("CANCEL_STEP_DIALOG", FINISH));
            STEP_BY_STEP.addNextState(new ForwardState("AFTER_STEP_DIALOG", FINISH));
        }
        
        /// <summary>
        /// The engine is advanced once per screen update, after the base screen has done its own
        /// update.
        /// </summary>
        public override void update()
        {
            base.update();
            StateEngine.check();
        }

        /// <summary>
        /// Unlike action steps, a `StepState` acts on the release of OK, performing the transition
        /// named after the focused button at once.
        /// </summary>
        public override void okReleaseEvent(System.Object sender, EventArgs ea)
        {
            if (this.StateEngine.CurrentState is StepState)
            {
                switch (navigation.Current)
                {
                    case Button.CANCEL:
                        this.StateEngine.performTo("CANCEL_STEP_DIALOG");
                        break;
                    case Button.NEXT:
                        this.StateEngine.performTo("AFTER_STEP_DIALOG");
                        break;
                    case Button.BACK:
                        this.StateEngine.performTo("PREV_STEP_DIALOG");
                        break;
                }
            } else

            {
                base.okReleaseEvent(sender, ea);
            }
        }

        /// <summary>
        /// Down moves the focus backward and up moves it forward through the ring, but only for
        /// action steps; every other state keeps the base screen's handling.
        /// </summary>
        public override void downPressEvent(System.Object sender, EventArgs ea)
        {
            if (this.StateEngine.CurrentState is ActionStepState)
            {
                navigation.prev();
            }
            else
            {
                base.downPressEvent(sender, ea);
            }
        }

        public override void upPressEvent(System.Object sender, EventArgs ea)
        {
            if (this.StateEngine.CurrentState is ActionStepState)
            {
                navigation.next();
            }
            else
            {
                base.upPressEvent(sender, ea);
            }
        }

        /// <summary>
        /// Every state made here has the id `actionStep`. Cancel forwards to `finishState` and back
        /// forwards to `prevState`. `AFTER_ACTION_DIALOG`, which `inStepAction` performs on NEXT,
        /// is not added here and is left to the caller.
        /// </summary>
        public ActionStepState createStepState(etray_core.Action action, bool stepByStep, State prevState, State finishState, bool withSteps)
        {
            ActionStepState state = new ActionStepState("actionStep",
                        (EnterStateArgs esa) =>
                        {
                            return enterStepAction(esa);
                        },
                        (InStateArgs isa) =>
                        {
                            return inStepAction(isa);
                        },
                        (LeaveStateArgs lea) =>
                        {
                            return leaveStepAction(lea);
                        });
            // These names must match the strings passed to `performTo` in `inStepAction`.
            state.addNextState(new ForwardState("CANCEL_ACTION_DIALOG", finishState));
            state.addNextState(new ForwardState("PREV_ACTION_DIALOG", prevState));
            
            state.action = action;
            state.StepByStep = stepByStep;

            return state;
        }

        /// <summary>
        /// Replaces each `[Placeholder:key]` with a value found by precedence: the screen's own
        /// map, then the `Memory` key-value map, then the translator, and finally an empty string.
        /// Example: with `tray` mapped to `A` in `placeholderKeyValue`, `Insert [Placeholder:tray]`
        /// becomes `Insert A`.
        /// </summary>
        protected System.String filter(System.String message)
        {
            if (message == null)
            {
                return null;
            }

            // Each pass handles the first marker still present, and `Replace` removes every copy
            // of that exact marker, so repeated keys are resolved in a single pass.
            while (message.Contains("[Placeholder:"))
            {
                int start = message.IndexOf("[Placeholder:", 0);
                int end = message.IndexOf("]", start);

                // The offset 13 is the length of `[Placeholder:`, so the key is the text between
                // that prefix and the next `]`.
                System.String key = message.Substring(start + 13, end - start - 13);
                System.String ph = System.String.Format("[Placeholder:{0}]", key);


                // A value is taken from the memory map only if the screen map gave none, and from
                // the translator only if both gave none.
                System.String value = (placeholderKeyValue != null && placeholderKeyValue.ContainsKey(key)) ? placeholderKeyValue[key] : null;

                // fetch from memory
                if (value == null && Memory.getInstance().getKeyValueMap().ContainsKey(key))
                {
                    value = (System.String)Memory.getInstance().getKeyValueMap()[key];
                }

                // fetch from translation file
                if (value == null)
                {
                    value = SettingsSingleton.getInstance().Translator.getTranslation(key);
                }

                if (value == null)
                {
                    value = "";
                }

                // An unresolved key still becomes an empty string here, which is what lets the
                // loop move past it.
                message = message.Replace(ph, value);
            }
            return message;
        }


        /// <summary>
        /// Resets sub-step tracking and any pending press on entry. An action without its own
        /// instruction screen opens straight on the first sub-step, with NEXTSTEP but no NEXT
        /// offered and the focus on BACK when it is allowed. Otherwise the instruction screen is
        /// shown with NEXT, plus NEXTSTEP when sub-steps exist.
        /// </summary>
        protected Transition.TransitionState enterStepAction(EnterStateArgs esa)
        {
            ActionStepState state = (ActionStepState)esa.EnteringState;
            state.SubStepIndex = 0;
            state.PressedButton = ActionStepState.Button.NONE;

            if (state.action.InstructionScreen == null)
            {
                state.InSubStep = true;
                this.InformationBox.Text = filter(state.ScreenList[state.SubStepIndex].Message);
                this.setupCurrentNavigation(
                    ((state.ScreenList[state.SubStepIndex].CanGoBack ? (long)Button.BACK : 0) |
                     (state.ScreenList[state.SubStepIndex].CanCancel ? (long)Button.CANCEL : 0) |
                     (long)Button.NEXTSTEP),
                    state.ScreenList[state.SubStepIndex].CanGoBack ? Button.BACK : Button.NEXTSTEP);
            }
            else
            {
                // The focus starts on NEXT, so pressing OK straight away skips the sub-steps and
                // goes to `AFTER_ACTION_DIALOG`.
                this.InformationBox.Text = filter(state.action.InstructionScreen.Message);
                this.setupCurrentNavigation(
                    ((state.action.InstructionScreen.CanGoBack ? (long)Button.BACK : 0) |
                     (state.action.InstructionScreen.CanCancel ? (long)Button.CANCEL : 0) |
                     (long)Button.NEXT |
                     ((state.ScreenList != null && state.ScreenList.Count > 0) ? (long)Button.NEXTSTEP : 0)),
                     Button.NEXT);
            }

            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Runs while the state is active and consumes the press that `okPressEvent` stored; with
        /// no pending press it does nothing. NEXT and CANCEL leave the state, while NEXTSTEP and
        /// BACK page through the sub-steps in place and clear the press afterwards.
        /// </summary>
        protected Transition.TransitionState inStepAction(InStateArgs isa)
        {
            ActionStepState state = (ActionStepState)isa.State;
            if (state.PressedButton != ActionStepState.Button.NONE)
            {
                if (state.PressedButton == ActionStepState.Button.NEXT)
                {
                    isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                }
                else

                if (state.PressedButton == ActionStepState.Button.NEXTSTEP)
                {
                    // From the instruction screen, the first NEXTSTEP opens sub-step 0 without
                    // incrementing. With 3 sub-steps, repeated presses show 0, 1 and 2, and the
                    // press made on 2 (equal to Count - 1) leaves through `AFTER_ACTION_DIALOG`.
                    if (!state.InSubStep || state.SubStepIndex < state.ScreenList.Count - 1)
                    {
                        if (state.InSubStep)
                        {
                            state.SubStepIndex++;
                        }
                        state.InSubStep = true;

                        this.InformationBox.Text = filter(state.ScreenList[state.SubStepIndex].Message);
                        this.setupCurrentNavigation(
                            ((state.ScreenList[state.SubStepIndex].CanGoBack ? (long)Button.BACK : 0) |
                             (state.ScreenList[state.SubStepIndex].CanCancel ? (long)Button.CANCEL : 0) |
                             ((state.ScreenList != null && state.ScreenList.Count > 0) ? (long)Button.NEXTSTEP : 0)),
                             Button.NEXTSTEP);
                    }
                    else
                    {
                        isa.StateEngine.performTo("AFTER_ACTION_DIALOG");
                    }
                    state.PressedButton = ActionStepState.Button.NONE;
                }
                else
                if (state.PressedButton == ActionStepState.Button.CANCEL)
                {
                    isa.StateEngine.performTo("CANCEL_ACTION_DIALOG");
                }
                else

                if (state.PressedButton == ActionStepState.Button.BACK)
                {
                    // For action steps, BACK walks the same path in reverse: to the previous
                    // sub-step, from sub-step 0 back to the instruction screen, and from the
                    // instruction screen out through `PREV_ACTION_DIALOG`.
                    if (state is ActionTextScreenState)
                    {
                        stateEngine.performTo("PREV_STEP");
                    }
                    else
                    {
                        if (state.InSubStep)
                        {
                            if (state.SubStepIndex > 0)
                            {
                                state.SubStepIndex--;

                                this.InformationBox.Text = filter(state.ScreenList[state.SubStepIndex].Message);
                                this.setupCurrentNavigation(
                                    ((state.ScreenList[state.SubStepIndex].CanGoBack ? (long)Button.BACK : 0) |
                                     (state.ScreenList[state.SubStepIndex].CanCancel ? (long)Button.CANCEL : 0) |
                                     ((state.ScreenList.Count > 0) ? (long)Button.NEXTSTEP : 0)),
                                     state.ScreenList[state.SubStepIndex].CanGoBack ? Button.BACK : Button.NEXTSTEP);
                            }
                            else
                            {
                                // Returning to the instruction screen restores NEXT and clears the
                                // sub-step flag, so a later NEXTSTEP opens sub-step 0 again.
                                this.InformationBox.Text = filter(state.action.InstructionScreen.Message);
                                state.InSubStep = false;
                                state.SubStepIndex = 0;
                                this.setupCurrentNavigation(
                                    ((state.action.InstructionScreen.CanGoBack ? (long)Button.BACK : 0) |
                                     (state.action.InstructionScreen.CanCancel ? (long)Button.CANCEL : 0) |
                                     (long)Button.NEXT |
                                     ((state.ScreenList != null && state.ScreenList.Count > 0) ? (long)Button.NEXTSTEP : 0)),
                                     state.action.InstructionScreen.CanGoBack ? Button.BACK : Button.NEXT);
                            }
                        }
                        else
                        {
                            isa.StateEngine.performTo("PREV_ACTION_DIALOG");
                        }
                    }
                    state.PressedButton = ActionStepState.Button.NONE;
                }
            }
            return Transition.TransitionState.NEXT;
        }

        /// <summary>
        /// Clears the message so that no text from this step stays visible while the next state
        /// sets up its own.
        /// </summary>
        protected Transition.TransitionState leaveStepAction(LeaveStateArgs lsa)
        {
            this.InformationBox.Text = "";

            return Transition.TransitionState.NEXT;
        }
    }
}
