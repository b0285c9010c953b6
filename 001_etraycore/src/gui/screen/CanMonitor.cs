/*
 * Provides a CAN diagnostic screen. The up and down keys step through a ring of commands, and on
 * OK the selected command becomes a CanMessage or a controller call that goes out through the
 * hardware controller's connector. Incoming signals arrive in processCanMessage, which casts each
 * one by its SignalTyp and writes formatted text into one of the labels on that label's own
 * thread. The constructor fills the command ring, but the labels exist only after
 * initializeScreen, so the ring's change handler and the signal handling both depend on that order
 * of calls. The value returned for each message sent through sendCMD is shown in the top right
 * corner.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace etray_core.gui.screen
{
    using static etray_core.Const;
    using static etray_core.IOBoard;


    class CanMonitor : Screen
    {
        /// <summary>
        /// Command ids for this screen, numbered from 0 in declaration order. cmds stores them as
        /// int keys and okReleaseEvent casts them back, so the switch works on the key and not on
        /// an entry's position in the menu, which follows a different order.
        /// </summary>
        public enum CMD
        {
            CMD_HVStrikerUp,
            CMD_HVStrikerDown,
            CMD_DischargeStrikerUp,
            CMD_DischargeStrikerDown,
            CMD_BothStrikersUp,
            CMD_BothStrikersDown,
            CMD_SwitchToARM,
            CMD_SwitchToDirect ,
            CMD_SwitchToParallel,
            CMD_SwitchToSerial,
            CMD_SwitchToCapBypass,
            CMD_BackfeedSwitchOpen,
            CMD_BackfeedSwitchClose,
            CMD_BackfeedEnable,
            CMD_BackfeedDisable,
            CMD_REFERENCEVALUE_1PERCENT,
            CMD_REFERENCEVALUE_50PERCENT,
            CMD_REFERENCEVALUE_100PERCENT,
            CMD_REQUEST_STATE,
            CMD_REQUEST_STATE_SMALL,
            CMD_SET_SETTINGS,
            CMD_SELFTEST,
            CMD_TDR,
            CMD_CAPTURE,
            CMD_CAPTURE_ABOURT,
            CMD_ENABLE_HV,
            CMD_HIPOT,
            CMD_ARM,
            CMD_PINPOINTING,
            CMD_RELEASE_SHOOT,
            CMD_HV_OFF,
            CMD_SWITCHOFF,
            CMD_TESTBYTES,
            CMD_ENABLE_BOOTMANAGER,
            CMD_RESET,
            CMD_HVPS_FULL_RANGE,
            CMD_HVPS_LOWER_RANGE,
            CMD_FULL_SPEED,
            CMD_NOMINAL_SPEED,
            CMD_HARD_RESET,
            RETURN
        };

        /// <summary>
        /// Menu of (command id, display text) pairs that the keys step through; Current is the
        /// selected entry and its Value is the text shown in laCmd.
        /// </summary>
        private RingBuffer<KeyValuePair<int, string>> cmds;
        private TextLabel laCmd;
        /// <summary>
        /// Value labels for the signal rows; each gets AlertEnabled in initializeScreen and its
        /// text from processCanMessage.
        /// </summary>
        private AlertLabel laBI, laLVI1, laLVI2, laHVI, laST, laER,
                           laLOG, laSC, laLF;
        /// <summary>
        /// Shows, as text, the value returned by the connector's sendMessage for the last message
        /// sent through sendCMD.
        /// </summary>
        private TextLabel laCID;
        private List<byte[]> mem = new List<byte[]>();

        /// <summary>
        /// Hides the base class label on each update; nothing else is refreshed here, because the
        /// values arrive through processCanMessage.
        /// </summary>
        public override void update()
        {
            classLabel.Visible = false;
        }

        /// <summary>
        /// Builds the ring in menu order, starting with Return, which is not the enum's order. The
        /// three reference value entries take their text from getMessage with a key, while the
        /// others use literal text. No label exists yet at this point.
        /// </summary>
        public CanMonitor(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.CanMonitor, size, etrayScreen)
        {
            cmds = new RingBuffer<KeyValuePair<int, string>>();
            cmds.Add(new KeyValuePair<int, string>((int)CMD.RETURN, "Return"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HVStrikerUp, "HVStriker Up"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HVStrikerDown, "HVStriker Down"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_DischargeStrikerUp, "DischageStriker Up"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_DischargeStrikerDown, "DischageStriker Down"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BothStrikersUp, "Both strikers up"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BothStrikersDown, "Both strikers down"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SwitchToARM, "Switch to ARM"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SwitchToDirect, "Switch to direct"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SwitchToParallel, "Switch to parallel"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SwitchToSerial, "Switch to serial"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SwitchToCapBypass, "Switch to Cap Bypass"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BackfeedSwitchOpen, "BackfeedSwitch open"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BackfeedSwitchClose, "BackfeedSwitch close"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BackfeedEnable, "Backfeed detection enable"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_BackfeedDisable, "Backfeed detection disable"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_FULL_SPEED, "Switch to full speed"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_NOMINAL_SPEED, "Switch to nominal speed"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HARD_RESET, "Hard Reset"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_REQUEST_STATE, "Request state"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_REQUEST_STATE_SMALL, "Request state (small)"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SET_SETTINGS, "Set settings"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SELFTEST, "Selftest with testadapter"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_TDR, "TDR"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_CAPTURE, "Capture"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_CAPTURE_ABOURT, "Stop capture"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_ENABLE_HV, "Enable HV"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HVPS_FULL_RANGE, "Hvps full range"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HVPS_LOWER_RANGE, "Hvps lower range"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HIPOT, "Hipot"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_REFERENCEVALUE_1PERCENT, getMessage("TestCMD.CMD.ReferenceValue.1Percent")));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_REFERENCEVALUE_50PERCENT, getMessage("TestCMD.CMD.ReferenceValue.50Percent")));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_REFERENCEVALUE_100PERCENT, getMessage("TestCMD.CMD.ReferenceValue.100Percent")));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_RELEASE_SHOOT, "Release Shoot"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_ARM, "ARM"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_PINPOINTING, "Pinpointing"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_HV_OFF, "HV off"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_SWITCHOFF, "Switch off unit"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_ENABLE_BOOTMANAGER, "Enable Bootmanager"));
            cmds.Add(new KeyValuePair<int, string>((int)CMD.CMD_RESET, "Reset"));

            // Runs when the selection moves. laCmd is null until initializeScreen runs, so a
            // change before then only moves the selection, and the label picks up
            // cmds.Current.Value when it is created.
            cmds.valueChanged += (object sender, EventArgs ea) =>
                                   {
                                       if (laCmd != null)
                                       {
                                           laCmd.Text = cmds.Current.Value;
                                       }
                                };
        }


        /// <summary>
        /// Each time the screen gets focus the selection goes back to index 0; the ring was filled
        /// starting with Return.
        /// </summary>
        public override void focus()
        {
            cmds.CurrentIndex = 0;
        }

        /// <summary>
        /// Lays out the screen on etrayScreen. Captions sit in a column at scaled x 10 and values
        /// in a column at x2, with rows at scaled y 10, 60, 100, 140, 180, 220, 260, 300, 360 and
        /// 400. It also adds a command id label at the top right and two separator lines. Each
        /// value label is DisplaySize.Width minus x2 minus 10 scaled units wide, so it ends 10
        /// units short of the right edge.
        /// </summary>
        public override void initializeScreen()
        {
            base.initializeScreen();
            // Left edge of laCmd and of every value label, whatever width the caption to its left
            // takes.
            int x2 = Util.scaledWidth(110);

            etrayScreen.turnNavigationLabelOff();

            TextLabel te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "CMD:";
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(10));
            // Captions take the width their text needs at a fixed scaled height of 40, the same
            // height as the value labels.
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laCmd = new TextLabel();
            laCmd.Font = getSettings().getSmallFont;
            // Shows the current selection at once, because the valueChanged handler had no label
            // to write to before this point.
            laCmd.Text = cmds.Current.Value;
            laCmd.Size = new Size(Util.scaledWidth(300), Util.scaledHeight(40));
            laCmd.Location = new Point(x2, Util.scaledHeight(10));
            laCmd.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(laCmd);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "State:";
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(60));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laST = new AlertLabel();
            laST.Font = getSettings().getSmallFont;
            // Starting texts are the names of the none members of the Const enums, or "n/a", and
            // stay until the first matching signal arrives.
            laST.Text = Const.HVState.ST_NONE.ToString();
            laST.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laST.Location = new Point(x2, Util.scaledHeight(60));
            laST.Alignment = StringAlignment.Near;
            // AlertEnabled is turned on for every value label, all of which are AlertLabels; laCmd
            // and laCID are plain TextLabels and don't get it.
            laST.AlertEnabled = true;
            etrayScreen.Controls.Add(laST);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "BDINF:";
            // The BDINF, HVINF and LFra captions are made 5 scaled units narrower than their
            // preferred width.
            te.Size = new Size(te.GetPreferedSize().Width - Util.scaledWidth(5), Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(100));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laBI = new AlertLabel();
            laBI.Font = getSettings().getSmallFont;
            laBI.Text = "n/a";
            laBI.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laBI.Location = new Point(x2, Util.scaledHeight(100));
            laBI.Alignment = StringAlignment.Near;
            laBI.AlertEnabled = true;
            etrayScreen.Controls.Add(laBI);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "LVINF:";
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(140));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            // LV info takes two rows. laLVI1 at y 140 holds BattVoltage, ExtVoltage and
            // CtrlBdTemperature, and laLVI2 at y 180 holds the 5, 12 and 24 V values; only the
            // first row has a caption.
            laLVI1 = new AlertLabel();
            laLVI1.Font = getSettings().getSmallFont;
            laLVI1.Alignment = StringAlignment.Near;
            laLVI1.Text = "n/a";
            laLVI1.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laLVI1.Location = new Point(x2, Util.scaledHeight(140));
            laLVI1.AlertEnabled = true;
            etrayScreen.Controls.Add(laLVI1);

            laLVI2 = new AlertLabel();
            laLVI2.Font = getSettings().getSmallFont;
            laLVI2.Alignment = StringAlignment.Near;
            laLVI2.Text = "n/a";
            laLVI2.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laLVI2.Location = new Point(x2, Util.scaledHeight(180));
            laLVI2.AlertEnabled = true;
            etrayScreen.Controls.Add(laLVI2);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "HVINF:";
            te.Size = new Size(te.GetPreferedSize().Width - Util.scaledWidth(5), Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(220));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laHVI = new AlertLabel();
            laHVI.Font = getSettings().getSmallFont;
            laHVI.Alignment = StringAlignment.Near;
            laHVI.Text = "n/a";
            laHVI.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laHVI.Location = new Point(x2, Util.scaledHeight(220));
            laHVI.AlertEnabled = true;
            etrayScreen.Controls.Add(laHVI);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "Error: ";
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(260));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laER = new AlertLabel();
            laER.Font = getSettings().getSmallFont;
            // The error and safety rows start from the ER_NONE and SC_NONE names, in the same
            // comma joined slot that processCanMessage later fills.
            laER.Text = Const.Error.ER_NONE.ToString();
            laER.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laER.Location = new Point(x2, Util.scaledHeight(260));
            laER.Alignment = StringAlignment.Near;
            laER.AlertEnabled = true;
            etrayScreen.Controls.Add(laER);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "SC: ";
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(300));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laSC = new AlertLabel();
            laSC.Font = getSettings().getSmallFont;
            laSC.Text = Const.Security.SC_NONE.ToString();
            laSC.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laSC.Location = new Point(x2, Util.scaledHeight(300));
            laSC.Alignment = StringAlignment.Near;
            laSC.AlertEnabled = true;
            etrayScreen.Controls.Add(laSC);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "LFra:";
            te.Size = new Size(te.GetPreferedSize().Width - Util.scaledWidth(5), Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(360));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            laLF = new AlertLabel();
            laLF.Font = getSettings().getSmallFont;
            laLF.Text = "n/a";
            laLF.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laLF.Location = new Point(x2, Util.scaledHeight(360));
            laLF.Alignment = StringAlignment.Near;
            laLF.AlertEnabled = true;
            etrayScreen.Controls.Add(laLF);

            te = new TextLabel();
            te.Font = getSettings().getSmallFont;
            te.Text = "Log:";
            te.Size = new Size(te.GetPreferedSize().Width, Util.scaledHeight(40));
            te.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(400));
            te.Alignment = StringAlignment.Near;
            etrayScreen.Controls.Add(te);

            // laLOG is written by both selftest and TDR block signals, so it shows whichever of
            // the two came last.
            laLOG = new AlertLabel();
            laLOG.Font = getSettings().getSmallFont;
            laLOG.Text = "n/a";
            laLOG.Size = new Size(getSettings().DisplaySize.Width - x2 - Util.scaledWidth(10), Util.scaledHeight(40));
            laLOG.Location = new Point(x2, Util.scaledHeight(400));
            laLOG.Alignment = StringAlignment.Near;
            laLOG.AlertEnabled = true;
            etrayScreen.Controls.Add(laLOG);

            laCID = new TextLabel();
            laCID.Font = getSettings().getSmallFont;
            laCID.Text = "n/a";
            laCID.Size = new Size(Util.scaledWidth(110), Util.scaledHeight(40));
            // Placed at DisplaySize.Width minus 120 scaled units with a width of 110, which leaves
            // the same 10 unit right margin as the value labels. Far alignment keeps the id
            // against that edge.
            laCID.Location = new Point(getSettings().DisplaySize.Width - Util.scaledWidth(120), Util.scaledHeight(10));
            laCID.Alignment = StringAlignment.Far;
            etrayScreen.Controls.Add(laCID);

            Panel pa = new Panel();
            pa.BackColor = Color.Black;
            pa.Size = new Size(getSettings().DisplaySize.Width - Util.scaledWidth(20), Util.scaledHeight(2));
            pa.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(55));
            etrayScreen.Controls.Add(pa);

            pa = new Panel();
            pa.BackColor = Color.Black;
            pa.Size = new Size(getSettings().DisplaySize.Width - Util.scaledWidth(20), Util.scaledHeight(2));
            pa.Location = new Point(Util.scaledWidth(10), Util.scaledHeight(350));
            etrayScreen.Controls.Add(pa);

            // Adds a log line each time the screen is built.
            new GenericLogging().AddTextToLog("CAN monitor started");
        }

        /// <summary>
        /// Picks the concrete signal class from SignalTyp and casts to it; signal types without a
        /// case are dropped without any change on screen. Each label is updated through Invoke, so
        /// setText runs on the thread that owns the label rather than on the caller's thread. Every
        /// label field is used here, so this must not run before initializeScreen.
        /// </summary>
        public override void processCanMessage(IOBoard.Signal signal)
        {
            switch (signal.SignalTyp)
            {
                case Const.Signal.SI_BOARDINFO:
                    BoardInfo bi = (BoardInfo)signal;
                    // Puts firmware version and release, control board revision and the raw
                    // revision value on one line.
                    laBI.Invoke(new UpdateTextCallback(laBI.setText), new object[] {
                        string.Format("FW {0}.{1} CTRLBD REV {2} VALUE {3}",
                        bi.SwVersion, bi.SwRelease, bi.BoardRevision, bi.CtrlBoardRevRaw) });
                    break;
                case Const.Signal.SI_ERRORLOG:
                    ErrorLog el = (ErrorLog)signal;
                    // Joins error, action and last command id with commas and no spaces; the
                    // safety and state rows use the same pattern.
                    laER.Invoke(new UpdateTextCallback(laER.setText), new object[] { el.Error.ToString() + ","
                                + el.Action.ToString() + "," + el.LastCommandID.ToString() });
                    break;
                case Const.Signal.SI_HVINFO:
                    HVInfo hvi = (HVInfo)signal;
                    // Prints the four HV values URef, IMon, UMon and USet, each with one decimal.
                    laHVI.Invoke(new UpdateTextCallback(laHVI.setText), new object[] { string.Format("UR: {0:0.0}, IM: {1:0.0}, UM: {2:0.0}, US: {3:0.0}", hvi.URef, hvi.IMon, hvi.UMon, hvi.USet) });
                    break;
                case Const.Signal.SI_SELFTEST:
                    SelftestInfo sti = (SelftestInfo)signal;
                    string modState = sti.moduleState.ToString();
                    // Error state and detail are appended in parentheses only when the module
                    // reports ST_Error.
                    if (sti.moduleState == Selftest_ModuleState.ST_Error)
                    {
                        modState += string.Format("({0},{1})", sti.errorState.ToString(), sti.errorDetail);
                    }
                    // Replace removes every "ST_" in the text, including any inside the appended
                    // error state name, so "ST_Error(...)" is shown as "Error(...)".
                    laLOG.Invoke(new UpdateTextCallback(laLOG.setText), new object[] { modState.Replace("ST_", "") });
                    break;
                case Const.Signal.SI_LVINFO:
                    LVInfo lvi = (LVInfo)signal;
                    // Adding 0.05 before formatting with one decimal shifts the rounding up by
                    // half a step: 12.34 becomes 12.39 and prints as 12.4, where it would print
                    // 12.3 without the offset. The temperature prints with no decimals and no
                    // offset, and the three rail voltages on laLVI2 get no offset either.
                    laLVI1.Invoke(new UpdateTextCallback(laLVI1.setText), new object[] { string.Format("BV: {0:0.0} EV: {1:0.0} T: {2:0}", lvi.BattVoltage + 0.05, lvi.ExtVoltage + 0.05, lvi.CtrlBdTemperature) });
                    laLVI2.Invoke(new UpdateTextCallback(laLVI2.setText), new object[] { string.Format("5V: {0:0.0} 12V: {1:0.0} 24V: {2:0.0}", lvi.IOVoltage5V, lvi.IOVoltage12V, lvi.IOVoltage24V) });
                    break;
                case Const.Signal.SI_SAFETY_CIRCUIT:
                    SafetyCircit sc = (SafetyCircit)signal;
                    laSC.Invoke(new UpdateTextCallback(laSC.setText), new object[] { sc.Safety.ToString() + ","
                                + sc.Action.ToString() + "," + sc.LastCommandID.ToString() });
                    break;
                case Const.Signal.SI_STATE:
                    State st = (State)signal;
                    // Same comma pattern as the error row, followed by the HVPS mode that
                    // getHVPSMode decodes from the state's Flags.
                    laST.Invoke(new UpdateTextCallback(laST.setText), new object[] { st.HVState.ToString() + ","
                                + st.Action.ToString() + "," + st.LastCommandID.ToString() + ", HVPS MODE: " +
                                getHVPSMode(st.Flags)});
                    break;
                case Const.Signal.SI_TDR_Block:
                    // TDR blocks appear in the log row through their own ToString.
                    laLOG.Invoke(new UpdateTextCallback(laLOG.setText), new object[] { signal.ToString() });
                    break;
            }
        }

        /// <summary>
        /// Tests bit 11 (mask 2048) first and bit 10 (mask 1024) second, so when both bits are set
        /// the result is "Full Range". Flags 0x0C00 give "Full Range", 0x0400 gives "Low Range" and
        /// 0 gives "Neither Range"; all other bits are ignored.
        /// </summary>
        public string getHVPSMode(int flags)
        {
            if ((flags & (1 << 11)) == (1 << 11))
            {
                return "Full Range";
            }
            else if ((flags & (1 << 10)) == (1 << 10))
            {
                return "Low Range";
            }
            else
            {
                return "Neither Range";
            }
        }


        /// <summary>
        /// The down key moves to the previous entry and the up key, below, moves to the next; laCmd
        /// follows through the valueChanged handler.
        /// </summary>
        public override void downPressEvent(object sender, EventArgs ea)
        {
            cmds.prev();
        }

        public override void upPressEvent(object sender, EventArgs ea)
        {
            cmds.next();
        }

        /// <summary>
        /// Runs the selected command when OK is released. If the connector is in remote mode,
        /// remote mode is cleared and CM_Aquire is sent first, so that message goes out ahead of
        /// the chosen command. This handover and the log line happen for every entry, Return
        /// included. Most cases wrap a CAN_CMD in a CanMessage and pass it to sendCMD, while the
        /// two speed cases call the controller and send nothing here.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (HardwareControllerSingleton.getInstance().Connector.Remote)
            {
                HardwareControllerSingleton.getInstance().Connector.Remote = false;
                sendCMD(new CanMessage(CAN_CMD.CM_Aquire));
            }
            // Logs the enum name of the chosen key, for example "CAN monitor command: CMD_TDR".
            new GenericLogging().AddTextToLog("CAN monitor command: " + ((CMD)cmds.Current.Key).ToString());
            switch ((CMD)cmds.Current.Key)
            {
                case (CMD.CMD_HVStrikerUp):
                        sendCMD(new CanMessage(CAN_CMD.CM_HVStrikerUp));
                    break;
                case (CMD.CMD_HVStrikerDown):
                    sendCMD(new CanMessage(CAN_CMD.CM_HVStrikerDown));
                    break;
                case (CMD.CMD_DischargeStrikerUp):
                    sendCMD(new CanMessage(CAN_CMD.CM_DischargeStrikerUp));
                    break;
                case (CMD.CMD_DischargeStrikerDown):
                    sendCMD(new CanMessage(CAN_CMD.CM_DischargeStrikerDown));
                    break;
                case (CMD.CMD_BothStrikersUp):
                    sendCMD(new CanMessage(CAN_CMD.CM_BothStrikersUp));
                    break;
                case (CMD.CMD_BothStrikersDown):
                    sendCMD(new CanMessage(CAN_CMD.CM_BothStrikersDown));
                    break;
                case (CMD.CMD_SwitchToARM):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchToARM));
                    break;
                case (CMD.CMD_SwitchToDirect):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchToDirect));
                    break;
                case (CMD.CMD_SwitchToParallel):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchToParallel));
                    break;
                case (CMD.CMD_SwitchToSerial):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchToSerial));
                    break;
                case (CMD.CMD_SwitchToCapBypass):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchToCapBypass));
                    break;
                case (CMD.CMD_BackfeedSwitchOpen):
                    sendCMD(new CanMessage(CAN_CMD.CM_BackfeedSwitchOpen));
                    break;
                case (CMD.CMD_BackfeedSwitchClose):
                    sendCMD(new CanMessage(CAN_CMD.CM_BackfeedSwitchClose));
                    break;
                case (CMD.CMD_BackfeedEnable):
                    sendCMD(new CanMessage(CAN_CMD.CM_BackfeedEnable));
                    break;
                case (CMD.CMD_BackfeedDisable):
                    sendCMD(new CanMessage(CAN_CMD.CM_BackfeedDisable));
                    break;
                case (CMD.CMD_REFERENCEVALUE_1PERCENT):
                    // Each reference value is a fraction of UnitSettings.Voltage passed through
                    // Util.calculateHVSetVoltage. With a setting of 8000, the 1, 50 and 100
                    // percent entries pass 80, 4000 and 8000.
                    sendCMD(MessageUtil.CreateRefenceVoltageMessage(
                        Util.calculateHVSetVoltage(getSettings().UnitSettings.Voltage / 100.0)));
                    break;
                case (CMD.CMD_REFERENCEVALUE_50PERCENT):
                    sendCMD(MessageUtil.CreateRefenceVoltageMessage(
                        Util.calculateHVSetVoltage(getSettings().UnitSettings.Voltage / 2.0)));
                    break;
                case (CMD.CMD_REFERENCEVALUE_100PERCENT):
                    sendCMD(MessageUtil.CreateRefenceVoltageMessage(Util.calculateHVSetVoltage(getSettings().UnitSettings.Voltage)));
                    break;
                case (CMD.CMD_ARM):
                    sendCMD(new CanMessage(CAN_CMD.CM_ARM));
                    break;
                case (CMD.CMD_ENABLE_HV):
                    sendCMD(new CanMessage(CAN_CMD.CM_EnableHv));
                    break;
                case (CMD.CMD_HIPOT):
                    sendCMD(new CanMessage(CAN_CMD.CM_Hipot));
                    break;
                case (CMD.CMD_HV_OFF):
                    sendCMD(new CanMessage(CAN_CMD.CM_HvOff));
                    break;
                case (CMD.CMD_SWITCHOFF):
                    sendCMD(new CanMessage(CAN_CMD.CM_SwitchOff));
                    break;
                case (CMD.CMD_PINPOINTING):
                    sendCMD(new CanMessage(CAN_CMD.CM_Pinpointing));
                    break;
                case (CMD.CMD_REQUEST_STATE):
                    // The full and the small state request are both built by MessageUtil; sendCMD
                    // only shows the connector's return value, and any state shown on screen comes
                    // later through processCanMessage.
                    sendCMD(MessageUtil.CreateRequestStateMessage());
                    break;
                case (CMD.CMD_REQUEST_STATE_SMALL):
                    sendCMD(MessageUtil.CreateRequestStateSmallMessage());
                    break;
                case (CMD.CMD_SET_SETTINGS):
                    sendCMD(MessageUtil.CreateSetSettingsMessage());
                    break;
                case (CMD.CMD_SELFTEST):
                    // The payload is two bytes: 0x00 followed by the numeric board revision taken
                    // from the controller's BoardInfo.
                    sendCMD(new CanMessage(CAN_CMD.CM_Selftest, new byte[] { 0x00,
                                            HardwareControllerSingleton.getInstance().BoardInfo.BoardRevisionNumeric }));
                    break;
                case (CMD.CMD_HVPS_FULL_RANGE):
                    // The HPD flag is false for full range and true for the lower range.
                    sendCMD(MessageUtil.CreateHpdMessage(false));
                    break;
                case (CMD.CMD_HVPS_LOWER_RANGE):
                    sendCMD(MessageUtil.CreateHpdMessage(true));
                    break;
                case (CMD.CMD_TDR):
                    sendCMD(new CanMessage(CAN_CMD.CM_TDR));
                    break;
                case (CMD.CMD_CAPTURE):
                    // Built from a numeric id and a payload from Util.tdr instead of from a
                    // CAN_CMD member.
                    sendCMD(new CanMessage(58, Util.tdr(0, 0, 1,0,0,256,0)));
                    break;
                case (CMD.CMD_CAPTURE_ABOURT):
                    sendCMD(new CanMessage(CAN_CMD.CM_CaptureAbort));
                    break;
                case (CMD.CMD_TESTBYTES):
                    // Goes straight to the connector instead of through sendCMD, so laCID keeps
                    // the value from the previous message.
                    HardwareControllerSingleton.getInstance().Connector.sendMessage(
                        new CanMessage(65535, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
                    break;
                case(CMD.CMD_ENABLE_BOOTMANAGER):
                    // Enable bootmanager and hard reset both send CM_CommandBlock with two bytes
                    // that differ only in the second byte.
                    sendCMD(new CanMessage(CAN_CMD.CM_CommandBlock, new byte[] { 0x00, 0x03 }));
                    break;
                case (CMD.CMD_RELEASE_SHOOT):
                    sendCMD(new CanMessage(CAN_CMD.CM_ReleaseShoot));
                    break;
                case (CMD.CMD_RESET):
                    // MessageUtil builds the reset message with false as its argument.
                    sendCMD(MessageUtil.CreateResetMessage(false));
                    break;
                case (CMD.CMD_FULL_SPEED):
                    // Changes the controller's baud rate without sending anything through sendCMD,
                    // so laCID keeps its previous text.
                    HardwareControllerSingleton.getInstance().changeBaudRate(Const.CANBaudRateLabel.FullSpeed);
                    break;
                case (CMD.CMD_NOMINAL_SPEED):
                    HardwareControllerSingleton.getInstance().changeBaudRate(Const.CANBaudRateLabel.NominalSpeed);
                    break;

                case (CMD.CMD_HARD_RESET):
                    sendCMD(new CanMessage(CAN_CMD.CM_CommandBlock, new byte[] { 0x00, 0x01 }));
                    break;
                case (CMD.RETURN):
                    // Leaves the screen through leaveScreenEvent with new, empty ScreenEventArgs;
                    // nothing is sent for this entry apart from a possible CM_Aquire from the
                    // remote handover above.
                    leaveScreenEvent(new ScreenEventArgs());
                    break; ;
            }
        }

        /// <summary>
        /// Sends the message through the controller's connector and shows the returned value as
        /// text in laCID. Every message okReleaseEvent sends goes through here, except the test
        /// bytes one.
        /// </summary>
        private void sendCMD(CanMessage cm)
        {
            laCID.Text = HardwareControllerSingleton.getInstance().Connector.sendMessage(cm).ToString();
        }
    }
}
