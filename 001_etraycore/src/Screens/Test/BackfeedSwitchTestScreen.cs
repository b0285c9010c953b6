/*
 * Drives an endless open and close cycle of the backfeed switch through a state engine. INIT moves
 * to SWITCH_CLOSE, and SWITCH_CLOSE and SWITCH_OPEN each hand over to the other once their run
 * counter passes 10. The transition between them sends the CAN command for the new position and
 * raises a shared counter that both states display. update advances the engine, and OK leads to
 * FINISH, which leaves the screen.
 */
using System;
using etray_core.MeasuringMethods;
using System.Drawing;
using System.Windows.Forms;
using etray_core.Screens.Test;

namespace etray_core.Screens.Test
{
    class BackfeedSwitchTestScreen : DynamicStateSupportScreen
    {

        protected State SWITCH_OPEN;
        protected State SWITCH_CLOSE;
        protected State INIT;
        protected State FINISH;

        private HardwareController hw;

        protected SelectableImageLabel okLabel;

        /// <summary>
        /// Flag word that shows the OK button, the only button of this screen.
        /// </summary>
        public const long BUTTON_OK_ENABLE = (long)Button.OK;

        public BackfeedSwitchTestScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.BackfeedSwitchTestScreen, size, etrayScreen)
        { }


        public override void initializeScreen()
        {
            base.initializeScreen();
            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            // Centred horizontally, its bottom Util.scaledHeight(50) above the display's bottom
            // edge; hidden until navigation enables it.
            okLabel.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - okLabel.Size.Width / 2,
                Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50) - okLabel.Size.Height);
            okLabel.Visible = false;

            etrayScreen.Controls.Add(okLabel);


            // The transitions built by initStates send their CAN messages through this controller.
            this.hw = HardwareControllerSingleton.getInstance();

            initStates();
        }

        protected override string getButtonDescription(State state, Button button)
        {
            // Every button is described the same way in every state.
            return "Leave test";
        }

        protected override void setupCurrentNavigation(long flags)
        {
            // BUTTON_OK_ENABLE both adds the OK button to navigation and shows its label.
            if ((flags & BUTTON_OK_ENABLE) == BUTTON_OK_ENABLE)
            {
                this.navigation.Add(Button.OK);
            }
            this.okLabel.Visible = ((flags & BUTTON_OK_ENABLE) == BUTTON_OK_ENABLE);

            



            // BUTTON_DISABLE_ALL clears the description; any other flag word attaches handlers
            // that update the OK label's highlight and the description text on each navigation
            // change.
            if (flags == BUTTON_DISABLE_ALL)
            {
                this.descriptionLabel.Text = "";
            }
            else
            {
                navigation.valueChanged += new EventHandler<EventArgs>((object sender, EventArgs ea) =>
                {
                    okLabel.Selected = navigation.Current == Button.OK;
                });

                navigation.valueChanged += new EventHandler<EventArgs>((object sender, EventArgs ea) =>
                {
                    this.descriptionLabel.Text = getButtonDescription(this.stateEngine.CurrentState, navigation.Current);
                });
            }
        }

        public virtual void initStates()
        {

            this.INIT = new State("INIT",
                delegate(InStateArgs isa)
                {
                    // INIT shows the OK button and selects it before handing over to SWITCH_CLOSE.
                    setupCurrentNavigation(BackfeedSwitchTestScreen.BUTTON_OK_ENABLE);
                    this.navigation.Current = Button.OK;
                    this.CaptionLabel.Text = "BackfeedTestSwitch";
                    // The move from INIT has no transition handler, so the first closed state is
                    // entered without sending a command.
                    stateEngine.performTo(SWITCH_CLOSE);
                    return Transition.TransitionState.NEXT;
                }
                );


            this.SWITCH_OPEN = new MeasuringMethodScreen.ShowListState("SWITCH_OPEN",
                delegate(EnterStateArgs esa)
                {
                    this.InformationLabel.Text = "Switch open";
                    this.InformationSecondLabel.Text = getText();
                    return Transition.TransitionState.NEXT;
                },
                delegate(InStateArgs isa)
                {
                    // Once isa.Run exceeds 10 the engine moves on, so the switching pace follows
                    // how often update checks the engine.
                    if (isa.Run > 10)
                    {
                        stateEngine.performTo(SWITCH_CLOSE);
                    }
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lea)
                {
                    return Transition.TransitionState.NEXT;
                }
                );

            this.SWITCH_CLOSE = new MeasuringMethodScreen.ShowListState("SWITCH_CLOSE",

                delegate(EnterStateArgs esa)
                {
                    this.InformationLabel.Text = "Switch close";
                    this.InformationSecondLabel.Text = getText();
                    return Transition.TransitionState.NEXT;
                },
                delegate(InStateArgs isa)
                {
                    
                    if (isa.Run > 10)
                    {
                        stateEngine.performTo(SWITCH_OPEN);
                    }
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lea)
                {
                    return Transition.TransitionState.NEXT;
                }
            );

            // INIT 
            INIT.addNextState(SWITCH_OPEN);
            INIT.addNextState(SWITCH_CLOSE);

            // Leaving the closed state for the open one sends CM_BackfeedSwitchOpen; the reverse
            // transition sends the close command.
            SWITCH_CLOSE.addNextState(SWITCH_OPEN, new Transition.startTransition(
                delegate(TransitionArgs ta)
                {

                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_BackfeedSwitchOpen));
                    // Both directions raise this one counter, so getText shows the open and close
                    // commands together.
                    ETrayTrackerSingleton.getInstance().increase("can.cmd.switch.backfeed.close");
                    return Transition.TransitionState.NEXT;
                }),
                delegate(TransitionArgs ta)
                {
                    return Transition.TransitionState.NEXT;
                }, null);

            SWITCH_OPEN.addNextState(SWITCH_CLOSE, new Transition.startTransition(
                delegate(TransitionArgs ta)
                {

                    this.hw.Connector.sendMessage(new CanMessage(Const.CAN_CMD.CM_BackfeedSwitchClose));
                    ETrayTrackerSingleton.getInstance().increase("can.cmd.switch.backfeed.close");
                    return Transition.TransitionState.NEXT;
                }),
                delegate(TransitionArgs ta)
                {
                    return Transition.TransitionState.NEXT;
                }, null);

            // FINISH has no entry or leave handler; its in-state handler leaves the screen.
            FINISH = new State("FINISH",
                null,
                delegate(InStateArgs isa)
                {
                    this.leaveScreenEvent(new ScreenEventArgs());
                    return Transition.TransitionState.NEXT;
                }, null);

            // FINISH is reachable from both switch states, so OK ends the cycle in either
            // position.
            SWITCH_CLOSE.addNextState(FINISH);
            SWITCH_OPEN.addNextState(FINISH);

            stateEngine.setStartState(INIT);
        }

        public override bool possibleSwitchOff()
        {
            return false;
        }

        private string getText()
        {
            return String.Format("nr switches: {0}", ETrayTrackerSingleton.getInstance().currentvalue("can.cmd.switch.backfeed.close"));
        }


        public override void okPressEvent(object sender, EventArgs ea)
        {
            stateEngine.performTo(FINISH);
        }


        public override void update()
        {
            base.update();
            // The engine is checked once per screen update, after the base screen's update.
            stateEngine.check();
        }
    }
}
