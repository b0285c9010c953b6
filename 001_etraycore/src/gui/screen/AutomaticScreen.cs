/*
 * Shows the tracker's usage counters in a scrolling table. A three-state engine drives the screen.
 * INIT moves straight on to TABLE. Entering TABLE builds the rows, creates the list control, adds
 * it to the screen and hooks the navigation arrows to it. Leaving TABLE removes and disposes that
 * control. OK in TABLE goes to FINISH, which raises leaveScreenEvent. initStates must run, through
 * initializeScreen, before update or any key event, because those use the state fields it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Const;
using etray_analyze;
using etray_core.MeasuringMethods;

namespace etray_core.gui.screen
{
    class AutomaticScreen : MeasuringMethodScreen
    {
        protected State TABLE;
        protected State INIT;

        public AutomaticScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.AutomaticScreen, size, etrayScreen)
        {

        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            initStates();
        }

        public virtual void initStates()
        {
            // INIT has only an in-state action. The engine moves on to TABLE when update calls
            // check.
            INIT = new State("INIT", null,
                delegate(InStateArgs isa)
                {
                    stateEngine.performNext();
                    return Transition.TransitionState.NEXT;
                },
                null);

            TABLE = new ShowListState("TABLE", 
                delegate(EnterStateArgs esa)
                {
                    etrayScreen.turnNavigationLabelOn();

                    CaptionLabel.Visible = false;
                    InformationBox.Visible = false;
                    InformationBox.Visible = false;
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;

                    // Each row's key is the tracker key. Its text is the row marker followed by
                    // the two columns, separated by semicolons.
                    List<KeyValuePair<Object, String>> list = new List<KeyValuePair<Object,string>>();

                    EtrayTracker tracker = ETrayTrackerSingleton.getInstance();
                    string[] keys = tracker.keys();
                    // A null key array leaves the table empty, but the list control is still
                    // created.
                    if (keys != null)
                    {
                        foreach (String key in keys)
                        {
                            String firstColumn = null;
                            String secondColumn = null;
                            

                            switch (key)
                            {
                                case "operating.time":
                                    firstColumn = "Operating time in hours";
                                    // The raw counter value is divided by 30 and then by 2, so
                                    // 3600 shows as 60.0.
                                    secondColumn = String.Format("{0:0.0}", (tracker.currentvalue(key) / 30L / 2d));
                                    break;
                                case "can.cmd.releaseshoot":
                                    firstColumn = "Released shoots";
                                    break;
                                case "can.cmd.switch.toarmdirect":
                                    firstColumn = "Switches ARM / Direct";
                                    break;
                                case "can.cmd.switch.toserialparallel":
                                    firstColumn = "Switches Serial / Parallel";
                                    break;
                                case "can.cmd.switch.backfeed.close":
                                    firstColumn = "Switches backfeed Open / Close";
                                    break;
                            }
                            // Keys not listed above show their raw key in the first column.
                            if (firstColumn == null)
                            {
                                firstColumn = key;
                            }
                            // Every key except operating.time shows its raw counter value in the
                            // second column.
                            if (secondColumn == null)
                            {
                                secondColumn = String.Format("{0}", tracker.currentvalue(key));
                            }

                            KeyValuePair<Object, String> entry = new KeyValuePair<Object, string>(
                                key,
                                String.Format("Y;{0};{1}", firstColumn, secondColumn)
                            );
                            list.Add(entry);

                        }
                    }

                    // Six lines tall, as wide as the display less a scaled 40, centred across the
                    // screen and a scaled 20 from the top.
                    ScrollingItemList scrollingList = new ScrollingMiniTable(list.ToArray(), Screen.getSettings().getSmallFont);
                    scrollingList.Size = new Size(Screen.getSettings().DisplaySize.Width - Util.scaledWidth(40), Util.scaledHeight(scrollingList.getLineHight() * 6));
                    scrollingList.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - scrollingList.Size.Width / 2, Util.scaledHeight(20));
                    scrollingList.initialize();
                    ((ShowListState)esa.EnteringState).ScrollingItemList = scrollingList;
                    etrayScreen.Controls.Add(scrollingList);
                    // Keeps the down and up arrows in step with whether the list can scroll
                    // further in each direction.
                    scrollingList.valueChanged += delegate(object sender, EventArgs ea)
                    {
                        getNavigationLabel().EnableDownLabel = ((ShowListState)esa.EnteringState).ScrollingItemList.hasNext;
                        getNavigationLabel().EnableUpLabel = ((ShowListState)esa.EnteringState).ScrollingItemList.hasPrev;
                    };
                    // Raised once here so the arrows are correct before the first key press.
                    scrollingList.valueChangedEvent();
                    scrollingList.Visible = true;
                    scrollingList.BringToFront();
                    return Transition.TransitionState.NEXT;
                },
                null,
                delegate(LeaveStateArgs lea)
                {
                    // Removes the control before disposing it, then clears the state's reference
                    // so the next entry to TABLE builds a new list.
                    etrayScreen.Controls.Remove(((ShowListState)lea.LeavingState).ScrollingItemList);
                    ((ShowListState)lea.LeavingState).ScrollingItemList.Dispose();
                    ((ShowListState)lea.LeavingState).ScrollingItemList = null;
                    etrayScreen.turnNavigationLabelOff();
                    return Transition.TransitionState.NEXT;
                });


            INIT.addNextState(TABLE);

            FINISH = new State("FINISH", null,
                delegate(InStateArgs isa)
                {

                    leaveScreenEvent(new ScreenEventArgs());
                    return Transition.TransitionState.NEXT;
                },
                null);
            TABLE.addNextState(FINISH);
         
            // The engine starts at INIT, which passes straight through to TABLE.
            stateEngine.setStartState(INIT);
        }

        public override void update()
        {
            base.update();
            // Moves the state engine forward on each screen update; INIT depends on this to move
            // on to TABLE.
            stateEngine.check();   
        }

        #region Events
        /// <summary>
        /// OK is ignored outside TABLE, so a second press during FINISH does nothing.
        /// </summary>
        public override void okPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == TABLE)
            {
                stateEngine.performTo(FINISH);
            }
        }

        /// <summary>
        /// Up and down are passed to the list state only while TABLE is current; the cast depends
        /// on TABLE being a ShowListState.
        /// </summary>
        public override void upPressEvent(Object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == TABLE)
            {
                ((ShowListState)stateEngine.CurrentState).upPressEvent(sender, ea);
            }
        }

        public override void downPressEvent(Object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == TABLE)
            {
                ((ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
            }
        }

        #endregion Events
    }
}
