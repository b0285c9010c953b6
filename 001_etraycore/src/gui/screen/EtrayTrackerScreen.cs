/*
 * Shows the tracking counters as a scrollable table and reports which row the user picked. INIT
 * moves on at once to TABLE. TABLE's enter step builds the table control with an added Return row,
 * and its leave step records the focused row's key in etsea before disposing the control. FINISH
 * then passes etsea to leaveScreenEvent. The state engine is checked on each update, and the key
 * handlers act only while TABLE is current.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using etray_core.MeasuringMethods;

namespace etray_core.gui.screen
{
    public class EtrayTrackerScreen : DynamicStateSupportScreen
    {
        protected State TABLE;
        protected State INIT;
        protected State FINISH;

        /// <summary>
        /// Filled when TABLE is left and read by FINISH, so it holds a value only after leaving
        /// TABLE.
        /// </summary>
        protected ETrayTrackerScreenEventArgs etsea;
        protected ScrollingItemList sil;

        public EtrayTrackerScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.EtrayTrackerScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            initStates();
            // Registers the tracking observer with the tracker singleton whenever the screen is
            // initialized.
            ETrayTrackerSingleton.getInstance().addItemObserver(ETrayTrackingObserver.getInstance());
        }

        public virtual void initStates()
        {
            INIT = new State("INIT", null,
                delegate(InStateArgs isa)
                {
                    stateEngine.performNext();
                    return Transition.TransitionState.NEXT;
                }, null
                );

            TABLE = new MeasuringMethodScreen.ShowListState("TABLE",
                    delegate(EnterStateArgs esa)
                    {
                        etrayScreen.turnNavigationLabelOn();
                        CaptionLabel.Visible = false;
                        InformationBox.Visible = false;
                        InformationBox.Visible = false;
                        InformationLabel.Visible = false;
                        InformationSecondLabel.Visible = false;

                        List<KeyValuePair<object, string>> list = new SystemTrackingLogging().GetTrackingInfoKVP();
                        // The extra Return row is keyed by the string "Return", and its text is
                        // three semicolon-separated fields: Y, empty, Return.
                        KeyValuePair<object, string> oLine = new KeyValuePair<object, string>("Return", String.Format("{0};{1};{2}", "Y", "", "Return"));
                        list.Add(oLine);
                        sil = new ScrollingMiniTable(list.ToArray(), getSettings().getSmallFont);
                        // Width is the display width less 40 scaled units and height is six lines;
                        // the control is centred horizontally, 20 scaled units from the top.
                        sil.Size = new Size(getSettings().DisplaySize.Width - Util.scaledWidth(40), Util.scaledHeight((sil.getLineHight() * 6)));
                        sil.Location = new Point((getSettings().DisplaySize.Width / 2) - (sil.Size.Width / 2), Util.scaledHeight(20));
                        sil.initialize();

                        ((MeasuringMethodScreen.ShowListState)esa.EnteringState).ScrollingItemList = sil;
                        this.etrayScreen.Controls.Add(sil);
                        // Each change of the focused row updates the down and up arrows from
                        // hasNext and hasPrev, and the immediate valueChangedEvent call sets them
                        // for the first row.
                        sil.valueChanged += new EventHandler<EventArgs>((sender, ea) =>
                        {
                            getNavigationLabel().EnableDownLabel = ((MeasuringMethodScreen.ShowListState)esa.EnteringState).ScrollingItemList.hasNext;
                            getNavigationLabel().EnableUpLabel = ((MeasuringMethodScreen.ShowListState)esa.EnteringState).ScrollingItemList.hasPrev;
                        });
                        sil.valueChangedEvent();
                        sil.Visible = true;
                        sil.BringToFront();

                        return Transition.TransitionState.NEXT;
                    },
                    null,
                    //Leave State der es der Screen wieder verläßt
                    delegate(LeaveStateArgs lea)
                    {
                        etsea = new ETrayTrackerScreenEventArgs();
                        etsea.StatePersistenz = new ScreenStatePersistenz();
                        etsea.StatePersistenz.ScreenKey = screenKey;

                        // The key is cast to string, so every row key must be a string; picking
                        // the Return row yields "Return".
                        etsea.ETrayTrackerItem = (string)((MeasuringMethodScreen.ShowListState)lea.LeavingState).ScrollingItemList.Current.Key;

                        // The control is removed and disposed on every exit from TABLE and the
                        // state's reference is cleared, so the next entry builds a new one.
                        this.etrayScreen.Controls.Remove(((MeasuringMethodScreen.ShowListState)lea.LeavingState).ScrollingItemList);
                        ((MeasuringMethodScreen.ShowListState)lea.LeavingState).ScrollingItemList.Dispose();
                        ((MeasuringMethodScreen.ShowListState)lea.LeavingState).ScrollingItemList = null;
                        etrayScreen.turnNavigationLabelOff();
                        return Transition.TransitionState.NEXT;
                    }
                );

            INIT.addNextState(TABLE);

            FINISH = new State("FINISH", null,
                delegate(InStateArgs isa)
                {
                    // Relies on TABLE's leave step, which set etsea, having run before this.
                    leaveScreenEvent(etsea);
                    return Transition.TransitionState.NEXT;
                }, null);

            TABLE.addNextState(FINISH);

            stateEngine.setStartState(INIT);
        }

        public override void update()
        {
            base.update();
            stateEngine.check();
        }

        public override void okPressEvent(object sender, EventArgs ea)
        {
            // OK in any other state is ignored.
            if (stateEngine.CurrentState == TABLE)
            {
                stateEngine.performTo(FINISH);
            }
        }

        public override void upPressEvent(object sender, EventArgs ea)
        {
            // Scrolling is delegated to the list state, which holds the table control.
            if (stateEngine.CurrentState == TABLE)
            {
                ((MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).upPressEvent(sender, ea);
            }
        }

        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == TABLE)
            {
                ((MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
            }
        }
    }

    public class ETrayTrackerScreenEventArgs : ScreenEventArgs
    {
        /// <summary>
        /// Key of the tracking item the user selected, or "Return".
        /// </summary>
        public string ETrayTrackerItem { get; set; }
    }
}
