/*
 * Lets the user pick one cable list from a directory and copy it to a CableLists folder on a USB
 * stick, through a state engine that update() advances on each call. The selected list is stored
 * in cableListInfoToProceed by okPressEvent and then read by the preparation and copy states.
 * Before copying, the engine checks whether the stick is present, whether the folder can be
 * created and whether the target file already exists, and it branches to a retry, error or
 * overwrite prompt. Key presses are routed by the current state: in the list they scroll rows, and
 * in the prompts they cycle or confirm the two buttons. Every path ends in FINISH, which raises
 * the leave-screen event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using etray_core;
using etray_core.MeasuringMethods;

namespace etray_core.gui.screen {
    /// <summary>
    /// Acts as its own line renderer, so the list built in SELECT_CABLE_LIST is drawn by drawLine
    /// below.
    /// </summary>
    class CableListExportScreen : DynamicStateSupportScreen, ScrollingItemList.ILineRenderer
    {
        /// <summary>
        /// The OK and cancel image buttons are created once in initializeScreen and are only shown
        /// or hidden per state by setupCurrentNavigation.
        /// </summary>
        protected SelectableImageLabel okLabel;
        protected SelectableImageLabel smallCancelLabel;
        /// <summary>
        /// Exists only while the USB_NOT_AVAILABLE to USB_CHECKED transition polls for a stick; it
        /// is null at all other times.
        /// </summary>
        protected AnimatedProgressBar apb;
        /// <summary>
        /// Flag words of the two buttons this screen shows, for setupCurrentNavigation.
        /// </summary>
        protected const long OK = (long)Button.OK, SMALL_CANCEL = (long)Button.SMALL_CANCEL;

        protected State SELECT_CABLE_LIST;
        protected State PREPARE_FOR_COPY;
        protected State USB_CHECKED;
        protected State USB_NOT_AVAILABLE;
        protected State CANT_WRITE_TO_USB;
        protected State FILE_EXIST_CONFIRM_OVERRIDE;
        protected State PROCEED;
        protected State ERROR;
        protected State SUCCESS;

        protected State INIT;
        protected State FINISH;

        /// <summary>
        /// Set by okPressEvent when a cable list row is confirmed, before PREPARE_FOR_COPY runs;
        /// the target file name and the copy source are both taken from it.
        /// </summary>
        protected Util.CableListInfo cableListInfoToProceed;

        public CableListExportScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.CableListExportScreen, size, etrayScreen){}
        /// <summary>
        /// Lets a subclass reuse this flow under another screen key.
        /// </summary>
        public CableListExportScreen(ScreenKey key, Size size, EtrayScreen etrayScreen) : base(key, size, etrayScreen) { }
        public override void initializeScreen() {
            base.initializeScreen();

            okLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.OK);
            smallCancelLabel = SelectImageLabelFactory.createImageLabel(SelectImageLabelFactory.Key.SMALL_CANCEL);

            // Centres the OK button horizontally and places it 50 scaled pixels above the bottom
            // edge of the display.
            okLabel.Location = new Point(Screen.getSettings().DisplaySize.Width/2 - okLabel.Size.Width / 2, Screen.getSettings().DisplaySize.Height - Util.scaledHeight(50)-okLabel.Size.Height);
            okLabel.Visible = false;

            // The cancel button sits 10 scaled pixels to the right of OK on the same row, so only
            // OK is centred.
            smallCancelLabel.Location = new Point(okLabel.Location.X + okLabel.Size.Width+Util.scaledWidth(10), okLabel.Location.Y);
            smallCancelLabel.Visible = false;

            etrayScreen.Controls.Add(okLabel);
            etrayScreen.Controls.Add(smallCancelLabel);

            // The states need the labels above, so they are built last.
            initStates();
        }
        /// <summary>
        /// Returns help text for the highlighted button only in the overwrite prompt and the
        /// missing-USB prompt; every other state and button gets an empty string.
        /// </summary>
        protected override string getButtonDescription(State state, Button button) {
            if(state == FILE_EXIST_CONFIRM_OVERRIDE) {
                switch(button) {
                    case Button.OK: return Screen.getMessage("cablelist.export.override.button.ok");
                    case Button.SMALL_CANCEL: return Screen.getMessage("cablelist.export.override.button.cancel");
                    default: return "";
                }
            } else if(state == USB_NOT_AVAILABLE) {
                switch(button) {
                    case Button.OK: return Screen.getMessage("cablelist.export.usb.na.button.ok");
                    case Button.SMALL_CANCEL: return Screen.getMessage("cablelist.export.usb.na.button.cancel");
                    default: return "";
                }
            } else
                return "";
        }
        /// <summary>
        /// Same as the flag-word form, for flags written as a combination of buttons. Declared
        /// here (not in the base) so that setupCurrentNavigation(0) resolves to this form.
        /// </summary>
        protected void setupCurrentNavigation(Button flags)
        {
            // A literal 0 converts to the Button enum, so calls such as setupCurrentNavigation(0)
            // bind to this overload and forward here as a flag word.
            setupCurrentNavigation((long)flags);
        }
        protected override void setupCurrentNavigation(long flags)
        {
            // Cancel is added before OK, so next and prev in the up and down handlers toggle
            // between these two entries in that order.
            if ((flags & SMALL_CANCEL) == SMALL_CANCEL)
                navigation.Add(Button.SMALL_CANCEL);
            if ((flags & OK) == OK)
                navigation.Add(Button.OK);

            smallCancelLabel.Visible = ((flags & SMALL_CANCEL) == SMALL_CANCEL);
            okLabel.Visible = ((flags & OK) == OK);

            // When all buttons are disabled, the description is cleared and no change handlers are
            // attached.
            if (flags == BUTTON_DISABLE_ALL)
            {
                descriptionLabel.Text = "";
                return;
            }

            // The first handler keeps the highlighted image in step with navigation.Current, and
            // the second shows that button's help text for the current state.
            navigation.valueChanged += delegate(object sender, EventArgs ea)
            {

                smallCancelLabel.Selected = (navigation.Current == Button.SMALL_CANCEL);
                okLabel.Selected = (navigation.Current == Button.OK);
            };
            navigation.valueChanged += delegate(object sender, EventArgs ea)
            {
                descriptionLabel.Text = getButtonDescription(stateEngine.CurrentState, navigation.Current);
            };
        }
        /// <summary>
        /// Virtual, so a subclass can list cable lists from another directory.
        /// </summary>
        public virtual String getCableListPathForSelect() {
            return Screen.getSettings().CableListPath;
        }

        public virtual void initStates() {
            // INIT only moves on to its single next state, SELECT_CABLE_LIST, and does so on its
            // first in-state pass.
            INIT = new State("INIT",null, delegate (InStateArgs isa) {
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            },null);
            SELECT_CABLE_LIST = new MeasuringMethodScreen.ShowListState("ShowListState",
                delegate(EnterStateArgs esa) {
                    etrayScreen.turnNavigationLabelOn();
                    CaptionLabel.Visible = false;
                    InformationBox.Visible = false;
                    InformationBox.Visible = false;
                    InformationLabel.Visible = false;
                    InformationSecondLabel.Visible = false;
                    SettingsSingleton settings = Screen.getSettings();
                    DirectoryInfo cableListDir = new DirectoryInfo(getCableListPathForSelect());

                    // The null check below covers this call returning no list, in which case only
                    // the Return row, if enabled, is shown.
                    List<Util.CableListInfo> cablelists = Util.readAvailableCableLists(cableListDir);
                    List<KeyValuePair<object, String>> kvals = new List<KeyValuePair<object, string>>();

                    if (cablelists != null) { 
                        foreach (Util.CableListInfo cli in cablelists) {
                            // Each row's text has three semicolon-separated fields, for example
                            // "Y;Main;main.csv"; drawLine reads field 1 as the name and field 2 as
                            // the file name.
                            KeyValuePair<object, string> ckval = new KeyValuePair<object, string>( (object) cli, String.Format("Y;{0};{1}", cli.Name, cli.FileName) );
                            kvals.Add(ckval);
                            MenuItem e = new MenuItem();
                            (esa.EnteringState as MeasuringMethodScreen.ShowListState).Map.Add(cli,e);

                        }
                    }
                    // The Return row is appended last with a plain string key, which okPressEvent
                    // treats as the way out and drawLine draws centred.
                    if (appendReturn()) {
                        KeyValuePair<object, string> rval = new KeyValuePair<object, string>("Return", String.Format("Y;{0};{1}", "Return", "Description"));
                        kvals.Add(rval);
                    }

                    ScrollingItemList sil = new ScrollingMiniTable(kvals.ToArray(), Screen.getSettings().getSmallFont);
                    // The table is 40 scaled pixels narrower than the display and tall enough for
                    // six lines.
                    sil.Size = new Size(Screen.getSettings().DisplaySize.Width - Util.scaledWidth(40), Util.scaledHeight(sil.getLineHight() * 6));
                    sil.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(20));
                    sil.LineRenderer = this;
                    sil.initialize();
                    (esa.EnteringState as MeasuringMethodScreen.ShowListState).ScrollingItemList = sil;
                    etrayScreen.Controls.Add(sil);

                    // Enables the up and down navigation arrows only when rows exist beyond the
                    // visible ones; the explicit valueChangedEvent call sets them once for the
                    // initial position.
                    sil.valueChanged += (sender, ea) => {
                        getNavigationLabel().EnableDownLabel = (esa.EnteringState as MeasuringMethodScreen.ShowListState).ScrollingItemList.hasNext;
                        getNavigationLabel().EnableUpLabel = (esa.EnteringState as MeasuringMethodScreen.ShowListState).ScrollingItemList.hasPrev;
                    };
                    sil.valueChangedEvent();
                    // Hook that lets a subclass preselect a row; the default does nothing.
                    setSelectedRow(sil);

                    sil.Visible = true;
                    sil.BringToFront();
                    return Transition.TransitionState.NEXT;
                },
                null,
                delegate(LeaveStateArgs lea) {

                    // The list is removed from the form before it is disposed, and the reference
                    // is cleared so a stale control is not reused on the next entry.
                    etrayScreen.Controls.Remove((lea.LeavingState as MeasuringMethodScreen.ShowListState).ScrollingItemList);
                    (lea.LeavingState as MeasuringMethodScreen.ShowListState).ScrollingItemList.Dispose();
                    (lea.LeavingState as MeasuringMethodScreen.ShowListState).ScrollingItemList = null;
                    etrayScreen.turnNavigationLabelOff();
                    return Transition.TransitionState.NEXT;
                }
                );
            INIT.addNextState(SELECT_CABLE_LIST);

            // Decides where to go before copying: no stick leads to USB_NOT_AVAILABLE, a folder
            // that cannot be created leads to CANT_WRITE_TO_USB, an existing target file leads to
            // the overwrite prompt, and otherwise PROCEED.
            PREPARE_FOR_COPY = new State("PREPARE_FOR_COPY", delegate (InStateArgs isa) {
                if(!Util.isUsbAvailable()) {
                    stateEngine.performTo(USB_NOT_AVAILABLE);
                    return Transition.TransitionState.NEXT;
                }
                DirectoryInfo rootDir = Util.getUsbRoot();
                // The target folder is always named CableLists under the stick's root and is
                // created on demand; any exception while checking or creating it counts as a write
                // failure.
                DirectoryInfo csDir = new DirectoryInfo(Path.Combine(rootDir.FullName, "CableLists"));
                try
                {
                    if(!csDir.Exists)
                        csDir.Create();
                } catch(Exception e) {
                    stateEngine.performTo(CANT_WRITE_TO_USB);
                    return Transition.TransitionState.NEXT;
                }
                FileInfo tofile = new FileInfo(Path.Combine(csDir.FullName, cableListInfoToProceed.FileName));

                if(tofile.Exists) {
                    stateEngine.performTo(FILE_EXIST_CONFIRM_OVERRIDE);
                    return Transition.TransitionState.NEXT;
                }
                stateEngine.performTo(PROCEED);
                return Transition.TransitionState.NEXT;
            });
            // Offers retry (OK, preselected) or cancel, and both buttons' help texts come from
            // getButtonDescription.
            USB_NOT_AVAILABLE = new State("USB_NOT_AVAILABLE", delegate (EnterStateArgs esa) {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = Screen.getMessage("ErrorMSG.Usb.NoUsbStick.Information");
                InformationLabel.Visible = true;
                InformationSecondLabel.Text = Screen.getMessage("ErrorMSG.Usb.NoUsbStick.InformationSecond");
                InformationSecondLabel.Visible = true;
                setupCurrentNavigation(SMALL_CANCEL | OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            }, delegate (LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                // Hides both buttons when leaving, so the next state starts without stale
                // navigation.
                setupCurrentNavigation(0);
                return Transition.TransitionState.NEXT;
            });
            // USB_CHECKED has no screen of its own; it immediately passes on to PREPARE_FOR_COPY,
            // which checks the stick again.
            USB_CHECKED = new State("USB_CHECKED", delegate (InStateArgs isa) {
                stateEngine.performNext();
                return Transition.TransitionState.NEXT;
            });
            // Every path of the flow ends here by raising the leave-screen event.
            FINISH = new State("FINISH", null, delegate (InStateArgs isa) {
                leaveScreenEvent(new ScreenEventArgs());
                return Transition.TransitionState.NEXT;
            },null);
            SELECT_CABLE_LIST.addNextState(FINISH);
            USB_NOT_AVAILABLE.addNextState(FINISH);
            // Retrying runs this transition: the first delegate shows an animated progress bar,
            // the second is polled until it returns NEXT, and the third removes and disposes the
            // bar.
            USB_NOT_AVAILABLE.addNextState(USB_CHECKED, delegate(TransitionArgs ta) {  // test usb
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                apb = new AnimatedProgressBar();
                apb.Font = Screen.getSettings().getDefaultFont;
                apb.Text = Screen.getMessage("cablelist.usb.search.progress");
                apb.Size = new Size(apb.GetPreferedSize().Width + Util.scaledWidth(50), 96);
                apb.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - apb.Size.Width / 2, Screen.getSettings().DisplaySize.Height / 2 - apb.Size.Height / 2);
                etrayScreen.Controls.Add(apb);
                apb.Visible = true;
                apb.EnableTimer = true;
                return Transition.TransitionState.NEXT;
            }, delegate(TransitionArgs ta) {
                // The stick is only tested when Run is a multiple of 10 above 20, that is at 30,
                // 40 and 50, and from 51 on the transition ends regardless; then PREPARE_FOR_COPY
                // routes back to USB_NOT_AVAILABLE if the stick is still missing.
                if(ta.Run > 50)
                    return Transition.TransitionState.NEXT;
                if(ta.Run % 10 == 0 && ta.Run>20 && Util.isUsbAvailable())
                    return Transition.TransitionState.NEXT;
                else
                    return Transition.TransitionState.AGAIN;
            }, delegate(TransitionArgs ta) {
                apb.Visible = false;
                apb.EnableTimer = false;
                etrayScreen.Controls.Remove(apb);
                apb.Dispose();
                apb = null;
                return Transition.TransitionState.NEXT;
            });
            USB_CHECKED.addNextState(PREPARE_FOR_COPY);
            CANT_WRITE_TO_USB = new State("CANT_WRITE_TO_USB", delegate(EnterStateArgs esa) {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = Screen.getMessage("cablelist.usb.cantwrite.first");
                InformationSecondLabel.Text = Screen.getMessage("cablelist.usb.cantwrite.second");
                setupCurrentNavigation(SMALL_CANCEL | OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            }, null, delegate(LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });
            // SUCCESS and ERROR show a single OK button that leads to FINISH.
            SUCCESS = new State("SUCCESS", delegate(EnterStateArgs esa) {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = Screen.getMessage("cablelist.usb.copied.first");
                setupCurrentNavigation(OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            }, null, delegate(LeaveStateArgs lsa)
            {
                InformationLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });
            ERROR = new State("ERROR", delegate(EnterStateArgs esa) {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = Screen.getMessage("cablelist.export.error.first");
                setupCurrentNavigation(OK);
                navigation.Current = Button.OK;
                return Transition.TransitionState.NEXT;
            }, null, delegate(LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });
            FILE_EXIST_CONFIRM_OVERRIDE = new State("FILE_EXIST_CONFIRM_OVERRIDE", delegate(EnterStateArgs esa) {
                CaptionLabel.Text = getCaptionLabelMessage();
                CaptionLabel.Visible = true;
                InformationLabel.Text = Screen.getMessage("cablelist.export.fileexist.first");
                InformationSecondLabel.Text = Screen.getMessage("cablelist.export.fileexist.second");
                setupCurrentNavigation(SMALL_CANCEL | OK);
                // Cancel is preselected here, so confirming without moving keeps the existing file
                // on the stick.
                navigation.Current = Button.SMALL_CANCEL;
                return Transition.TransitionState.NEXT;
            }, null, delegate(LeaveStateArgs lsa) {
                InformationLabel.Visible = false;
                InformationSecondLabel.Visible = false;
                return Transition.TransitionState.NEXT;
            });
            // Copies the chosen list into the stick's CableLists folder with overwrite enabled,
            // since any existing file was already confirmed in the prompt; any exception during
            // the copy leads to ERROR.
            PROCEED = new State("PROCEED", delegate(InStateArgs isa) {  //copy proceed
                try {
                    DirectoryInfo rootDir = Util.getUsbRoot();
                    DirectoryInfo csDir = new DirectoryInfo(Path.Combine(rootDir.FullName, "CableLists"));
                    FileInfo fromfile = new FileInfo(cableListInfoToProceed.FullName);
                    fromfile.CopyTo(Path.Combine(Path.Combine(rootDir.FullName, "CableLists"), fromfile.Name), true);
                    stateEngine.performTo(SUCCESS);
                } catch(Exception e) {
                    stateEngine.performTo(ERROR);
                }
                
                return Transition.TransitionState.NEXT;
            });
            // The edges registered below cover every performTo target used in the state delegates
            // and in okPressEvent.
            SELECT_CABLE_LIST.addNextState(PREPARE_FOR_COPY);
            PROCEED.addNextState(ERROR);
            PROCEED.addNextState(SUCCESS);
            ERROR.addNextState(FINISH);
            SUCCESS.addNextState(FINISH);
            PREPARE_FOR_COPY.addNextState(PROCEED);
            PREPARE_FOR_COPY.addNextState(CANT_WRITE_TO_USB);
            PREPARE_FOR_COPY.addNextState(FILE_EXIST_CONFIRM_OVERRIDE);
            PREPARE_FOR_COPY.addNextState(USB_NOT_AVAILABLE);
            FILE_EXIST_CONFIRM_OVERRIDE.addNextState(FINISH);
            FILE_EXIST_CONFIRM_OVERRIDE.addNextState(PROCEED);
            CANT_WRITE_TO_USB.addNextState(FINISH);     
            // The engine starts in INIT, and update() drives it from there through
            // stateEngine.check().
            stateEngine.setStartState(INIT);
        }
        protected override String getCaptionLabelMessage() {
            return Screen.getMessage("cablelist.export.caption");
        }
        /// <summary>
        /// Virtual so a subclass can drop the Return row; drawLine and the row list both depend on
        /// this value.
        /// </summary>
        protected virtual bool appendReturn() {
            return true;
        }
        protected virtual void setSelectedRow(ScrollingItemList sil) {
        }
        public override void update()
        {
            base.update();
            // Calls the state engine on every update, which runs the in-state delegates and polls
            // pending transitions such as the USB search.
            stateEngine.check();
        }
        public override void okPressEvent(object sender, EventArgs ea)
        {
            if(stateEngine.CurrentState == SELECT_CABLE_LIST) {
                KeyValuePair<object, String> kvp = (stateEngine.CurrentState as MeasuringMethodScreen.ShowListState).ScrollingItemList.Current;
                // The type must match exactly, so only real cable list rows start the export; the
                // Return row's string key leads to FINISH.
                if(kvp.Key.GetType() == typeof(Util.CableListInfo)) {
                    cableListInfoToProceed = (Util.CableListInfo)kvp.Key;
                    stateEngine.performTo(PREPARE_FOR_COPY);
                } else {
                    stateEngine.performTo(FINISH);
                }
                return;
            }
            // In both two-button prompts OK carries out the action, and any other highlighted
            // button ends the screen.
            if(stateEngine.CurrentState == FILE_EXIST_CONFIRM_OVERRIDE) {
                switch(navigation.Current) {
                    case Button.OK: stateEngine.performTo(PROCEED); break;
                    default: stateEngine.performTo(FINISH); break;
                }
                return;
            }
            if(stateEngine.CurrentState == USB_NOT_AVAILABLE) {
                switch(navigation.Current) {
                    case Button.OK: stateEngine.performTo(USB_CHECKED); break;
                    default: stateEngine.performTo(FINISH); break;
                }
                return;
            }
            // The one-button result states all confirm straight to FINISH.
            if(stateEngine.CurrentState == CANT_WRITE_TO_USB) {
                stateEngine.performTo(FINISH);
                return;
            }
            if(stateEngine.CurrentState == ERROR) {
                stateEngine.performTo(FINISH);
                return;
            }
            if(stateEngine.CurrentState == SUCCESS) {
                stateEngine.performTo(FINISH);
                return;
            }
        }
        /// <summary>
        /// Up moves to the next button and down to the previous one in the prompts, which with two
        /// buttons both toggle the highlight.
        /// </summary>
        public override void upPressEvent(object sender, EventArgs ea)
        {
            if(stateEngine.CurrentState == SELECT_CABLE_LIST) {
                ((MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).upPressEvent(sender, ea);
                return;
            }
            if(stateEngine.CurrentState == FILE_EXIST_CONFIRM_OVERRIDE) {
                navigation.next();
                return;
            }
            if(stateEngine.CurrentState == USB_NOT_AVAILABLE) {
                navigation.next();
                return;
            }
        }
        public override void downPressEvent(object sender, EventArgs ea)
        {
            if(stateEngine.CurrentState == SELECT_CABLE_LIST) {
                ((MeasuringMethodScreen.ShowListState)stateEngine.CurrentState).downPressEvent(sender, ea);
                return;
            }
            if(stateEngine.CurrentState == FILE_EXIST_CONFIRM_OVERRIDE) {
                navigation.prev();
                return;
            }
            if(stateEngine.CurrentState == USB_NOT_AVAILABLE) {
                navigation.prev();
                return;
            }
        }
        void ScrollingItemList.ILineRenderer.drawLine(LinearBuffer<KeyValuePair<object, string>> lb, int line, Rectangle lineBox, Graphics g) {

            // Lines past the end of the buffer are left blank.
            if(line > lb.asList().Count-1) return;

            // Indents the text by 20 scaled units on each side; at scale 1 a box with X 0 and
            // width 600 becomes X 20 and width 560.
            lineBox.X = lineBox.X + (int)(20 * SettingsSingleton.getInstance().GraphicScale.Width);
            lineBox.Width = lineBox.Width - (int)(40 * SettingsSingleton.getInstance().GraphicScale.Width);

            KeyValuePair<object, string> kvp = lb.asList()[line];
            // With Return enabled, the last row is the Return entry and its label is drawn
            // centred.
            if(appendReturn() && line == lb.asList().Count-1) {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(kvp.Value.Split(new char[] { ';' })[1], Screen.getSettings().getSmallFont, Const.SolidBrush.Black, lineBox, format);
            } else {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(kvp.Value.Split(new char[] { ';' })[1], Screen.getSettings().getSmallFont, Const.SolidBrush.Black, lineBox, format);
                // Reuses the same format with far alignment, so the file name is right-aligned on
                // the same line as the left-aligned name.
                format.Alignment = StringAlignment.Far;
                g.DrawString(kvp.Value.Split(new char[] { ';' })[2], Screen.getSettings().getSmallFont, Const.SolidBrush.Black, lineBox, format);
            }
        }
    }
}
