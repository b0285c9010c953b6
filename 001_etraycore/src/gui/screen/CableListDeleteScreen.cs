/*
 * Lets the user delete one stored cable list, reusing the list selection and result states of the
 * inherited export screen and adding a confirmation and a last-list message. INIT counts the lists
 * in the settings' cable list folder and either refuses (fewer than two) or shows the selection.
 * OK on a list leads to CONFIRM_DELETE, where the focused button decides between PROCEED and
 * FINISH. The chosen entry is kept in cableListInfoToProceed between okPressEvent and PROCEED.
 * When the chosen list is the active one, PROCEED first moves the stored selection to another list
 * and then removes the file.
 */
using etray_core.MeasuringMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    class CableListDeleteScreen : CableListExportScreen
    {
        /// <summary>
        /// Asks before deleting: OK with the OK button focused goes to PROCEED, and any other OK
        /// press goes to FINISH.
        /// </summary>
        protected State CONFIRM_DELETE;
        /// <summary>
        /// Shown instead of the selection when fewer than two lists exist, so the last remaining
        /// list cannot be deleted.
        /// </summary>
        protected State ONLY_ONE_CABLELLIST;

        public CableListDeleteScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.CableListDeleteScreen, size, etrayScreen)
        {
        }

        public CableListDeleteScreen(ScreenKey key, System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(key, size, etrayScreen)
        {
        }

        public override void initStates()
        {
            base.initStates();

            CONFIRM_DELETE = new State("CONFIRM_DELETE",
                delegate(EnterStateArgs esa)
                {
                    CaptionLabel.Text = getCaptionLabelMessage();
                    CaptionLabel.Visible = true;
                    InformationLabel.Text = getMessage("cablelist.delete.confirm.first");
                    InformationSecondLabel.Text = getMessage("cablelist.delete.confirm.second");
                    // Focus starts on the cancel button, so an immediate OK press ends the screen
                    // without deleting; the user must move to OK first.
                    setupCurrentNavigation(Button.OK | Button.SMALL_CANCEL);
                    navigation.Current = Button.SMALL_CANCEL;
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lsa)
                {
                    // Hides both information labels on leaving, so this prompt's text is not left
                    // on screen for the following state.
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;
                    return Transition.TransitionState.NEXT;
                }
            );

            ONLY_ONE_CABLELLIST = new State("ONLY_ONE_CABLELLIST",
                delegate(EnterStateArgs esa)
                {
                    CaptionLabel.Text = getCaptionLabelMessage();
                    InformationLabel.Text = getMessage("cablelist.delete.lastone.first");
                    InformationSecondLabel.Text = getMessage("cablelist.delete.lastone.second");
                    setupCurrentNavigation(Button.OK);
                    navigation.Current = Button.OK;
                    return Transition.TransitionState.NEXT;
                },
                delegate(LeaveStateArgs lsa)
                {
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;
                    return Transition.TransitionState.NEXT;
                }
            );

            INIT.In = delegate(InStateArgs isa)
            {
                // A null result and a single list are treated alike. With 0 or 1 lists there would
                // be nothing left to keep, so the user only sees the last-list message; 2 or more
                // lists lead to the selection.
                List<Util.CableListInfo> cllist = Util.readAvailableCableLists(new DirectoryInfo(getSettings().CableListPath));
                if (cllist == null || cllist.Count < 2)
                {
                    stateEngine.performTo(ONLY_ONE_CABLELLIST);
                }
                else
                {
                    stateEngine.performTo(SELECT_CABLE_LIST);
                }

                return Transition.TransitionState.NEXT;
            };

            // Replaces the inherited success text with the deletion message.
            SUCCESS.Enter = delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Text = getMessage("cablelist.delete.success");
                setupCurrentNavigation(Button.OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            };

            PROCEED.In = delegate(InStateArgs isa)
            {
                try
                {
                    if (cableListInfoToProceed.FileName.Equals(getSettings().SelectedCableListFile))
                    {
                        //toDelete is active CableList, need new one
                        DirectoryInfo cablelistDir = new DirectoryInfo(getCableListPathForSelect());
                        List<Util.CableListInfo> availableCableLists = Util.readAvailableCableLists(cablelistDir);
                        // Takes the first list, in the folder's order, whose name differs from the
                        // active one and stores it at once. With lists A (active) and B, B becomes
                        // active before A is removed. If no other list is found, the setting stays
                        // unchanged.
                        foreach (Util.CableListInfo cli in availableCableLists)
                        {
                            if (!cli.FileName.Equals(getSettings().SelectedCableListFile))
                            {
                                getSettings().SelectedCableListFile = cli.FileName;
                                getSettings().store();
                                break;
                            }
                        }

                    }
                    // Refresh reloads the file's state before Delete. Any failure here or in the
                    // settings step is logged and leads to ERROR instead of SUCCESS.
                    FileInfo fileToDelete = new FileInfo(cableListInfoToProceed.FullName);
                    fileToDelete.Refresh();
                    fileToDelete.Delete();
                    stateEngine.performTo(SUCCESS);
                }
                catch (System.Exception ex)
                {
                    TraceMonitor.LogException(ex);
                    stateEngine.performTo(ERROR);
                }
                return Transition.TransitionState.NEXT;
            };

            // Registers the follow-up states this screen adds: selection to confirmation,
            // confirmation to deletion or exit, and the last-list message to exit.
            SELECT_CABLE_LIST.addNextState(CONFIRM_DELETE);
            ONLY_ONE_CABLELLIST.addNextState(FINISH);
            INIT.addNextState(ONLY_ONE_CABLELLIST);
            CONFIRM_DELETE.addNextState(PROCEED);
            CONFIRM_DELETE.addNextState(FINISH);
        }

        public override void okPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == SELECT_CABLE_LIST)
            {
                // The focused row's key decides the outcome. A cable list entry is remembered for
                // PROCEED and confirmed first; any other key ends the screen.
                KeyValuePair<object, string> current = ((MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).ScrollingItemList.Current;
                if (current.Key.GetType() == typeof(Util.CableListInfo))
                {
                    cableListInfoToProceed = (Util.CableListInfo)current.Key;
                    stateEngine.performTo(CONFIRM_DELETE);
                }
                else
                {
                    stateEngine.performTo(FINISH);
                }
            }
            else if (stateEngine.CurrentState == ONLY_ONE_CABLELLIST)
            {
                stateEngine.performTo(FINISH);
            }
            else if (stateEngine.CurrentState == CONFIRM_DELETE)
            {
                // Here OK acts on whichever button up/down has focused, rather than always
                // confirming.
                DynamicStateSupportScreen.Button current = navigation.Current;
                if (current == Button.OK)
                {
                    stateEngine.performTo(PROCEED);
                }
                else
                {
                    stateEngine.performTo(FINISH);
                }
            }
            else
            {
                base.okPressEvent(sender, ea);
            }
        }

        public override void upPressEvent(object sender, EventArgs ea)
        {
            // In the confirmation state the up and down keys move focus between the two buttons;
            // in every other state they defer to the base screen.
            if (stateEngine.CurrentState == CONFIRM_DELETE)
            {
                navigation.next();
            }
            else
            {
                base.upPressEvent(sender, ea);
            }
        }

        public override void downPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == CONFIRM_DELETE)
            {
                navigation.prev();
            }
            else
            {
                base.downPressEvent(sender, ea);
            }
        }

        protected override string getButtonDescription(State state, Button button)
        {
            // Only the two confirmation buttons get labels; every other state and button gets an
            // empty string.
            if (state == CONFIRM_DELETE)
            {
                switch (button)
                {
                    case Button.OK: return getMessage("cablelist.delete.button.ok");
                    case Button.SMALL_CANCEL: return getMessage("cablelist.delete.button.cancel");
                }
                return "";
            }
            else
            {
                return "";
            }
        }

        protected override string getCaptionLabelMessage()
        {
            return getMessage("cablelist.delete.caption");
        }
    }
}
