/*
 * Changes which stored cable list is active, reusing the delete screen's states with new meanings.
 * The last-list check and message stay, but choosing a list goes straight to PROCEED, which only
 * rewrites the selected file in the settings. Choosing the already active list ends the screen
 * without writing, and the selection starts on the active list.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace etray_core.gui.screen
{
    class CableListSetupScreen : CableListDeleteScreen
    {
        public CableListSetupScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.CableListSetupScreen, size, etrayScreen)
        {
        }

        public override void initStates()
        {
            base.initStates();

            // Only the wording differs from the delete screen: with fewer than two lists there is
            // nothing to switch to.
            ONLY_ONE_CABLELLIST.Enter = delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                InformationLabel.Text = getMessage("cablelist.setup.lastone.first");
                InformationSecondLabel.Text = getMessage("cablelist.setup.lastone.second");
                setupCurrentNavigation(Button.OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            };

            // Redefined with the same rule as the delete screen: null or one list shows the
            // message, and two or more show the selection.
            INIT.In = delegate(InStateArgs isa)
            {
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

            SUCCESS.Enter = delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                // This flow skips CONFIRM_DELETE, the state that makes the caption visible in the
                // delete flow, so the caption is shown here instead.
                if (!CaptionLabel.Visible)
                {
                    CaptionLabel.Visible = true;
                }
                InformationLabel.Text = getMessage("cablelist.setup.changed.success");
                setupCurrentNavigation(Button.OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            };

            PROCEED.In = delegate(InStateArgs isa)
            {
                try
                {
                    // Only the settings change and no file is touched; a failure while storing
                    // leads to ERROR.
                    getSettings().SelectedCableListFile = cableListInfoToProceed.FileName;
                    getSettings().store();
                    stateEngine.performTo(SUCCESS);
                }
                catch (Exception)
                {
                    stateEngine.performTo(ERROR);
                }
                return Transition.TransitionState.NEXT;
            };

            // Adds the direct step from selection to PROCEED, which takes the place of
            // confirmation in this screen.
            SELECT_CABLE_LIST.addNextState(PROCEED);

        }

        protected override bool appendReturn()
        {
            return false;
        }

        /// <summary>
        /// sets current row in scrollingItemList to the currently selected cablelist 
        /// </summary>
        protected override void setSelectedRow(ScrollingItemList sil)
        {
            // Every key is cast to Util.CableListInfo, so the list must hold only cable-list
            // entries. If none matches the active file, the current row is left as it was.
            List<KeyValuePair<object, string>> items = sil.Items;
            foreach (KeyValuePair<object, string> item in items)
            {
                if (((Util.CableListInfo)item.Key).FileName.Equals(getSettings().SelectedCableListFile))
                {
                    sil.Current = item;
                    break;
                }
            }
        }

        public override void okPressEvent(object sender, EventArgs ea)
        {
            if (stateEngine.CurrentState == SELECT_CABLE_LIST)
            {
                KeyValuePair<object, string> current = ((MeasuringMethods.MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).ScrollingItemList.Current;
                if (current.Key.GetType() == typeof(Util.CableListInfo))
                {
                    cableListInfoToProceed = (Util.CableListInfo)current.Key;
                    // Re-selecting the active list (for example, picking A while A is active)
                    // skips PROCEED, so the settings are not rewritten and no success message
                    // appears.
                    if (cableListInfoToProceed.FileName.Equals(getSettings().SelectedCableListFile))
                    {
                        //no change
                        stateEngine.performTo(FINISH);
                    }
                    else
                    {
                        stateEngine.performTo(PROCEED);
                    }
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
                MeasuringMethods.DynamicStateSupportScreen.Button current = navigation.Current;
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

        /// <summary>
        /// Kept as in the delete screen: in CONFIRM_DELETE, up and down switch the focused button.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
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
            // Every state and button gets an empty description, including the inherited
            // confirmation buttons.
            return "";
        }

        protected override string getCaptionLabelMessage()
        {
            return getMessage("cablelist.setup.caption");
        }
    }
}
