/*
 * Deletes the traces passed in through the screen state after the user confirms, removing one
 * trace per update call so that progress can be shown and the run can be stopped. initializeScreen
 * reads the trace list and the caller key. okReleaseEvent either moves from START to DELETING or
 * leaves the screen. update does the removals and turns ABORTED, ERROR or an emptied list into a
 * screen that offers only OK. Every exit goes through leaveScreenEvent, which hands the caller key
 * back.
 */
using System;
using System.Collections.Generic;


namespace etray_core.gui.screen
{
    /// <summary>
    /// This screen is used to delete a trace.
    /// For commands that can be used with this screen see:
    /// @link ScreenKey.TraceListFunctionScreen @endlink
    /// </summary>
    /// \ingroup etray_core_gui_screen
    class DeleteTraceScreen : DefaultMessageScreen
    {
        /// <summary>
        /// Holds DateTime.Now.Ticks from the last deletion step, and Util.lastEventOlderThan
        /// compares against it to space the steps apart.
        /// </summary>
        private long lastRun = 0L;
        private List<Util.TraceInfo> tiList;

        public enum State { START, ABORTED, ERROR, DELETING, FINISH };
        private State state;

        /// <summary>
        /// Holds the trace count at confirmation, because tiList shrinks as traces are removed; the
        /// progress and result texts use it as the total.
        /// </summary>
        private int maxTdr;

        ScreenKey calledFrom;
        public DeleteTraceScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(etray_core.ScreenKey.DeleteTraceScreen, size, etrayScreen)
        {
            caption = getMessage("RemoveTrace.Caption");
        }

        public override void focus()
        {
            if (tiList != null && tiList.Count > 0)
            {
                InformationLabel.Text = String.Format(tiList.Count > 1 ? getMessage("RemoveTrace.Remove.MoreThanOneTrace") : getMessage("RemoveTrace.Remove.OneTrace"), tiList.Count);
            }
            InformationSecondLabel.Visible = false;

            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            if (state == State.START)
            {
                switch (navigation[Navigation.OK_SMALL_CANCEL].Current)
                {
                    case Button.OK:
                        maxTdr = tiList.Count;
                        enableNavigation(Navigation.CANCEL, Button.CANCEL);
                        state = State.DELETING;
                        break;
                    case Button.CANCEL:
                    case Button.SMALL_CANCEL:
                        leaveScreenEvent(new CancelScreenEventArgs());
                        break;
                }
            }
            else if (state == State.DELETING)
            {
                // An OK release during deletion only sets a flag, and update stops before the next
                // trace; traces already removed stay removed.
                state = State.ABORTED;
            }
            else if (state == State.FINISH || state == State.ERROR)
            {
                leaveScreenEvent(new OkScreenEventArgs());
            }
        }

        public override void leaveScreenEvent(ScreenEventArgs ea)
        {
            ScreenKeyValueMap skvm = new ScreenKeyValueMap();
            skvm.Add(TraceListFunctionScreen.KEY_CALLED_FROM, calledFrom);
            // The outgoing args get a new map that holds only the caller key, which replaces any
            // state the calling code set on them.
            ea.StatePersistenz = skvm;
            base.leaveScreenEvent(ea);
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            ScreenKeyValueMap skvm = (ScreenKeyValueMap)sea;
            tiList = (List<Util.TraceInfo>)skvm.Value(Const.KEY_TRACES_FOR_PROCESSING);
            // A missing or empty list skips confirmation: the state becomes FINISH, so the next OK
            // release leaves with an OK event.
            if (tiList == null || tiList.Count < 1)
            {
                InformationLabel.Text = getMessage("RemoveTrace.Remove.NoTraceForDelete");
                state = State.FINISH;
            }
            else
            {
                InformationLabel.Text = String.Format(tiList.Count > 1 ? getMessage("RemoveTrace.Remove.MoreThanOneTrace") : getMessage("RemoveTrace.Remove.OneTrace"), tiList.Count);
            }

            calledFrom = (ScreenKey)skvm.Value(TraceListFunctionScreen.KEY_CALLED_FROM);
        }

        public override void update()
        {
            // At most one step runs per call, and only once lastEventOlderThan reports that 200
            // has passed since lastRun.
            if (state == State.DELETING && Util.lastEventOlderThan(lastRun, 200))
            {
                if (tiList.Count > 0)
                {
                    // If a removal fails, the trace stays in the list and no further traces are
                    // deleted; the ERROR branch below then sets the error text and OK navigation
                    // on each later update.
                    if (!Util.removeTrace(tiList[0]))
                    {
                        state = State.ERROR;
                    }
                    else
                    {
                        tiList.RemoveAt(0);
                    }
                }
                else
                {
                    // FINISH is reached on the update after the last removal, so the final
                    // progress text stays visible for one step before the result text replaces it.
                    state = State.FINISH;
                    enableNavigation(Navigation.OK, Button.OK);
                    InformationLabel.Text = String.Format(maxTdr > 1 ? getMessage("RemoveTrace.Removed.MoreThanOneTrace") : getMessage("RemoveTrace.Removed.OneTrace"), maxTdr);
                    return;
                }

                // For example, with three traces the format gets 1 and 3 as arguments 0 and 1
                // after the first removal, and 3 and 3 after the third.
                InformationLabel.Text = String.Format(maxTdr > 1 ? getMessage("RemoveTrace.Removing.MoreThanOneTrace") : getMessage("RemoveTrace.Removing.OneTrace"), maxTdr - tiList.Count, maxTdr);
                lastRun = DateTime.Now.Ticks;
            }
            else if (state == State.ABORTED)
            {
                enableNavigation(Navigation.OK, Button.OK);
                InformationLabel.Text = getMessage("RemoveTrace.Removing.Aborted");
                InformationSecondLabel.Visible = false;
                state = State.FINISH;
            }
            else if (state == State.ERROR)
            {
                InformationLabel.Text = getMessage("RemoveTrace.Remove.Error");
                enableNavigation(Navigation.OK, Button.OK);
            }
        }
    }
}
