/*
 * Copies a cable list from the USB medium into the device's cable list folder, built on the export
 * screen's states. PREPARE_FOR_SELECT checks that the medium is present and readable and that its
 * CableLists folder holds lists, and routes to a message state otherwise. The chosen list is used
 * through cableListInfoToProceed. PREPARE_FOR_COPY checks whether a file of that name already
 * exists locally and asks before overwriting, and PROCEED copies the file. The transitions at the
 * end replace the inherited INIT and USB_CHECKED successors so that both lead through
 * PREPARE_FOR_SELECT.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace etray_core.gui.screen
{
    class CableListImportScreen : CableListExportScreen
    {
        /// <summary>
        /// Shown when listing the USB folder fails for a reason other than a missing folder.
        /// </summary>
        protected State CANT_READ_FROM_USB;
        /// <summary>
        /// Shown when the USB folder is missing or yields no list; OK then ends the screen.
        /// </summary>
        protected State NO_CABLE_LIST_AVAILABLE;
        protected State PREPARE_FOR_SELECT;

        public CableListImportScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.CableListImportScreen, size, etrayScreen)
        {
        }

        public override void initStates()
        {
            base.initStates();

            CANT_READ_FROM_USB = new State("CANT_READ_FROM_USB",
                delegate(EnterStateArgs esa)
                {
                    CaptionLabel.Text = getCaptionLabelMessage();
                    InformationLabel.Text = getMessage("cablelist.usb.cantread.first");
                    InformationSecondLabel.Text = getMessage("cablelist.usb.cantread.second");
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

            NO_CABLE_LIST_AVAILABLE = new State("NO_CABLE_LIST_AVAILABLE", 
                delegate(EnterStateArgs esa)
                {
                    CaptionLabel.Text = getCaptionLabelMessage();
                    InformationLabel.Text = getMessage("cablelist.import.nocablelist.first");
                    InformationSecondLabel.Text = getMessage("cablelist.import.nocablelist.second");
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

            PREPARE_FOR_SELECT = new State("PREPARE_FOR_SELECT",
                delegate(InStateArgs isa)
                {
                    // Presence is checked here as well as in PREPARE_FOR_COPY, since both steps
                    // read from the medium.
                    if (!Util.isUsbAvailable())
                    {
                        stateEngine.performTo(USB_NOT_AVAILABLE);
                        return Transition.TransitionState.NEXT;
                    }
                    DirectoryInfo di = new DirectoryInfo(getCableListPathForSelect());
                    try
                    {
                        // Only a null result counts as no lists; any list object, even an empty
                        // one, goes on to SELECT_CABLE_LIST. A missing CableLists folder is
                        // reported the same way as no lists, while any other read error shows the
                        // can't-read message.
                        if (Util.readAvailableCableLists(di) == null)
                        {
                            stateEngine.performTo(NO_CABLE_LIST_AVAILABLE);
                            return Transition.TransitionState.NEXT;
                        }
                    }
                    catch (DirectoryNotFoundException)
                    {
                        stateEngine.performTo(NO_CABLE_LIST_AVAILABLE);
                        return Transition.TransitionState.NEXT;
                    }
                    catch (Exception)
                    {
                        stateEngine.performTo(CANT_READ_FROM_USB);
                        return Transition.TransitionState.NEXT;
                    }
                    stateEngine.performTo(SELECT_CABLE_LIST);
                    return Transition.TransitionState.NEXT;
                }
            );

            // Replaces the inherited overwrite prompt with import wording and starts with the
            // cancel button focused.
            FILE_EXIST_CONFIRM_OVERRIDE.Enter = delegate(EnterStateArgs esa)
            {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = getMessage("cablelist.import.fileexist.first");
                InformationSecondLabel.Text = getMessage("cablelist.import.fileexist.second");
                setupCurrentNavigation(Button.OK | Button.SMALL_CANCEL);
                navigation.Current = Button.SMALL_CANCEL;
                return Transition.TransitionState.NEXT;
            };

            PROCEED.In = delegate(InStateArgs isa)
            {
                try
                {
                    DirectoryInfo cablelistDir = new DirectoryInfo(getSettings().CableListPath);
                    FileInfo cableListToProceed = new FileInfo(cableListInfoToProceed.FullName);
                    // Copies under the source file's own name into the settings' cable list path.
                    // Overwrite is enabled because a same-named file may already exist when the
                    // user has accepted the overwrite prompt. Any copy error leads to ERROR.
                    cableListToProceed.CopyTo(Path.Combine(getSettings().CableListPath, cableListToProceed.Name), true);
                    stateEngine.performTo(SUCCESS);
                }
                catch (Exception)
                {
                    stateEngine.performTo(ERROR);
                }
                return Transition.TransitionState.NEXT;
            };

            PREPARE_FOR_COPY.In = delegate(InStateArgs isa)
            {
                if (!Util.isUsbAvailable())
                {
                    stateEngine.performTo(USB_NOT_AVAILABLE);
                    return Transition.TransitionState.NEXT;
                }
                // Looks for a file with the chosen list's name in the local cable list folder. If
                // it exists the user is asked first; otherwise the copy runs directly.
                FileInfo checkIfFileAlreadyExists = new FileInfo(Path.Combine(getSettings().CableListPath, cableListInfoToProceed.FileName));
                if (checkIfFileAlreadyExists.Exists)
                {
                    stateEngine.performTo(FILE_EXIST_CONFIRM_OVERRIDE);
                    return Transition.TransitionState.NEXT;
                }
                else
                {
                    stateEngine.performTo(PROCEED);
                    return Transition.TransitionState.NEXT;
                }
            };

            // Declares every state PREPARE_FOR_SELECT can jump to, and lets both message states
            // end the screen.
            PREPARE_FOR_SELECT.addNextState(CANT_READ_FROM_USB);
            PREPARE_FOR_SELECT.addNextState(NO_CABLE_LIST_AVAILABLE);
            PREPARE_FOR_SELECT.addNextState(SELECT_CABLE_LIST);
            PREPARE_FOR_SELECT.addNextState(USB_NOT_AVAILABLE);
            NO_CABLE_LIST_AVAILABLE.addNextState(FINISH);
            CANT_READ_FROM_USB.addNextState(FINISH);

            // Both states have their inherited transitions removed and PREPARE_FOR_SELECT added,
            // so the folder checks run before the selection list is shown.
            USB_CHECKED.removeTransition();
            USB_CHECKED.addNextState(PREPARE_FOR_SELECT);
            INIT.removeTransition();
            INIT.addNextState(PREPARE_FOR_SELECT);

        }

        protected override string getCaptionLabelMessage()
        {
            return getMessage("cablelist.import.caption");
        }

        /// <summary>
        /// Returns absolute Path on the USB medium where cablelists will be taken from/written to
        /// </summary>
        public override string getCableListPathForSelect()
        {
            // For example, with a USB root of E:\ this yields E:\CableLists.
            return Path.Combine(Util.getUsbRoot().FullName, "CableLists");
        }

        public override void okPressEvent(object sender, EventArgs ea)
        {
            // Both message states offer only OK, which ends the screen; other states use the
            // inherited handling.
            if (stateEngine.CurrentState == CANT_READ_FROM_USB)
            {
                stateEngine.performTo(FINISH);
            }
            else if (stateEngine.CurrentState == NO_CABLE_LIST_AVAILABLE)
            {
                stateEngine.performTo(FINISH);
            }
            else
            {
                base.okPressEvent(sender, ea);
            }
        }
    }
}
