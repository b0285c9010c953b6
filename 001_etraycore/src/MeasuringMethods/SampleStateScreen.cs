/*
 * Shows how the state engine is used, with a screen that moves through START, FIRST, SECOND and
 * FINISH in turn. initializeScreen builds the states and their transitions through
 * setupMeasuringMethod, attaches a debug logger and moves to FIRST. Pressing OK requests FIRST to
 * SECOND, or SECOND to FINISH. Each of these transitions has three handlers that return AGAIN
 * until their condition holds, and they write their progress into the second information label.
 * Reaching FINISH raises leaveScreenEvent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

using etray_analyze;


namespace etray_core.MeasuringMethods
{
    class SampleStateScreen : MeasuringMethodScreen
    {
        /// <summary>
        /// Created in setupMeasuringMethod, so they stay null until initializeScreen has run it;
        /// okReleaseEvent compares the current state against them.
        /// </summary>
        private State FIRST;
        private State SECOND;


        public SampleStateScreen(Size size, EtrayScreen etrayScreen)
            : this(ScreenKey.SampleStateScreen, size, etrayScreen) {
        }


        public SampleStateScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen) { }





        public override void initializeScreen() {

            base.initializeScreen();


            // The states must exist before performTo below; START and FINISH, used in
            // setupMeasuringMethod, come from the base class.
            setupMeasuringMethod();

            // The logger is attached before the first move, so the move to FIRST can already be
            // logged.
            stateEngine.Log = (str) => TraceMonitor.Debug(str);

            stateEngine.performTo(FIRST);
        }


        public override void setupMeasuringMethod()
        {
            base.setupMeasuringMethod();


            // SECOND is built before FIRST. The order only matters in that both objects must exist
            // before the addNextState calls below link them.
            SECOND = new State("SECOND", delegate(EnterStateArgs esa) {

                    TraceMonitor.Write("SECOND.enter");

                    InformationLabel.Text = "State SECOND";
                    InformationLabel.Visible = true;

                    InformationSecondLabel.Text = "Press button!";
                    InformationSecondLabel.Visible = true;

                    getNavigationLabel().EnableOkLabel = true;
                    getNavigationLabel().EnableDownLabel = false;
                    getNavigationLabel().EnableUpLabel = false;

                    return Transition.TransitionState.NEXT;
                },
                delegate(InStateArgs isa) {
                    TraceMonitor.Write("SECOND.in");

                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lsa) {
                    TraceMonitor.Write("SECOND.leave");
                    return Transition.TransitionState.NEXT;
                }
              );


            FIRST = new State("FIRST", delegate(EnterStateArgs esa) {

                    TraceMonitor.Write("FIRST.enter");

                    InformationLabel.Text = "State FIRST";
                    InformationLabel.Visible = true;

                    InformationSecondLabel.Text = "Press button!";
                    InformationSecondLabel.Visible = true;

                    getNavigationLabel().EnableOkLabel = true;
                    getNavigationLabel().EnableDownLabel = false;
                    getNavigationLabel().EnableUpLabel = false;

                    return Transition.TransitionState.NEXT;
                }, 
                delegate(InStateArgs isa) {
                    // FIRST's in-state handler returns AGAIN where SECOND's returns NEXT. The move
                    // on to SECOND is requested from okReleaseEvent.
                    return Transition.TransitionState.AGAIN;
                },
                delegate(LeaveStateArgs lsa) {

                    // Clearing all navigation on leave keeps OK off while the FIRST to SECOND
                    // transition runs; SECOND's enter handler turns OK back on.
                    getNavigationLabel().EnableOkLabel = false;
                    getNavigationLabel().EnableDownLabel = false;
                    getNavigationLabel().EnableUpLabel = false;

                    return Transition.TransitionState.NEXT;
                }
              );



            // All three handlers of this transition only trace and return NEXT, so nothing holds
            // up the move from START to FIRST.
            START.addNextState(FIRST,
                 delegate(TransitionArgs ta) {
                     TraceMonitor.Write("Transition start --> first, start");

                     return Transition.TransitionState.NEXT;
                 },
                 delegate(TransitionArgs ta) {
                     TraceMonitor.Write("Transition start --> first, execute");

                     return Transition.TransitionState.NEXT;
                 },
                 delegate(TransitionArgs ta) {
                     TraceMonitor.Write("Transition start --> first, end");

                     return Transition.TransitionState.NEXT;
                 }


               );



            FIRST.addNextState(SECOND,
                 delegate(TransitionArgs ta) {

                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).start", ta.FromState.Id, ta.ToState.Id);

                     // The start step returns AGAIN, so it repeats, until
                     // Util.lastEventOlderThan(ta.Since, 2000) returns true.
                     if ( Util.lastEventOlderThan(ta.Since, 2000)) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 },
                 delegate(TransitionArgs ta) {

                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).execute", ta.FromState.Id, ta.ToState.Id);

                     // The execute and end steps both check ta.Run. For example, at Run 20 each
                     // returns AGAIN, and at Run 21 each returns NEXT.
                     if (ta.Run > 20) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 },
                 delegate(TransitionArgs ta) {

                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).end", ta.FromState.Id, ta.ToState.Id);

                     if (ta.Run > 20) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 }
               );



            // Follows the same pattern as FIRST to SECOND, with the same 2000 and 20 limits.
            SECOND.addNextState(FINISH,
                 delegate(TransitionArgs ta) {
                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).start", ta.FromState.Id, ta.ToState.Id);

                     if (Util.lastEventOlderThan(ta.Since, 2000)) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 },
                 delegate(TransitionArgs ta) {

                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).execute", ta.FromState.Id, ta.ToState.Id);

                     if (ta.Run > 20) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 },

                 delegate(TransitionArgs ta) {

                     InformationSecondLabel.Text = String.Format("T({0} --> {1}).end", ta.FromState.Id, ta.ToState.Id);

                     if (ta.Run > 20) {
                         return Transition.TransitionState.NEXT;
                     } else {
                         return Transition.TransitionState.AGAIN;
                     }
                 }
               );



            // Replacing FINISH's in-state handler means that arriving at FINISH raises
            // leaveScreenEvent.
            FINISH.In = delegate(InStateArgs isa) {

                leaveScreenEvent(new ScreenEventArgs());

                return Transition.TransitionState.NEXT;
            };
        }




        private void initScreen(PrevState prevState) {
        }


        private void initARM(PrevState prevState) {
        }


        private void processCalibration(PrevState prevState) {
        }


        public override void focus() {
        }


        public override void okReleaseEvent(object sender, EventArgs ea) {
            // The two checks run one after the other with no return between them. If performTo has
            // already made SECOND current, the same press also requests FINISH.
            if (stateEngine.CurrentState == FIRST) {
                stateEngine.performTo(SECOND);
            }


            if (stateEngine.CurrentState == SECOND) {
                stateEngine.performTo(FINISH);
            }
        }


        /// <summary>
        /// stateEngine.check runs after base.update on every update call; no other place in this
        /// screen calls check.
        /// </summary>
        public override void update() {
            base.update();
            stateEngine.check();
        }
    }
}
