/*
 * Builds and drives a unit settings menu. Depending on the logged-in user type, it fills menuItems
 * with rows whose value strings encode an editable flag, a caption and the current setting. It
 * then filters OK presses so that only rows with a real choice reach the base menu handler.
 * Picking the Return row does not leave at once: it sets _settingsState to SendSettings, and
 * update walks a small state machine that hides the list, asks the hardware controller to apply
 * the settings, waits for HardwareState to report INIT_OK or INIT_ERROR, shows and logs the
 * outcome, and then passes an OK press to the base handler. initializeScreen fills _hw when it is
 * null, and the service-mode rows and the HipotBurnDualRange check both read _hw.BoardInfo.
 */
using etray_core.gui.screen;
using static etray_core.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Represents the ETRAY IV's unit settings menu
    /// </summary>
    public class UnitSettingsScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// Hardware controller used for board information and for applying settings. It is only
        /// assigned in initializeScreen, and only when it is still null, so a value set earlier by
        /// a subclass is kept.
        /// </summary>
        protected HardwareController _hw;
        /// <summary>
        /// Progress of the apply-settings sequence, shared by three methods. okReleaseEvent sets
        /// SendSettings when Return is pressed, update advances it, and initializeScreen resets it
        /// to Unknown, in which update does nothing.
        /// </summary>
        private UpdateSettingsState _settingsState = UpdateSettingsState.Unknown;

        /// <summary>
        /// Used only in the Complete step, where a log entry is added only if GetInfo returns a
        /// non-null result.
        /// </summary>
        private SystemInformationLogging systemInfoLogging = new SystemInformationLogging();

        /// <summary>
        /// Only hands the screen key, size and owning screen to the base class; no rows exist until
        /// initializeScreen runs.
        /// </summary>
        public UnitSettingsScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.UnitSettingsScreen, size, etrayScreen)
        {
        }

        /// <summary>
        /// Keys stored in each MenuItem.key and cast back in okReleaseEvent to pick the check for
        /// the selected row. Some members, such as Mantel and ViewMode, are never added as rows by
        /// the shown loaders.
        /// </summary>
        public enum Field
        {
            Unit,
            Voltage,
            HiVoltage,
            ThVoltage,
            DualStage,
            HVPS_VRefStartupIgnoreSeconds,
            BurnARMCooldownTimeout,
            BurnARMTimeout,

            MinBurnXfmrVoltage,

            HipotBurnDualRange,
            OvertempDetection,

            Capacitor,
            Upgrade,
            Backfeed,
            Hipot,
            Locate,
            Sheathfault,
            Thumping,
            Sectionalizing,
            Brennen,
            ICE,
            Mantel,
            Sheathtest,
            TDR,
           

            ViewMode,
            CaptureBoardRevision,
            CapOverpressureSwitch,
            MinBattLevelForHVPS,
            ControlBoardVersion,
            ExtendedRange,
            LongDischargeTime,
            BurnARM,
            Return
        }

        /// <summary>
        /// Decides whether an OK press reaches the base handler. For each listed field, the press
        /// goes through only when the unit type (and, for some fields, the current voltages or
        /// capacitor) allows editing and offers more than one possible value; otherwise it returns
        /// early and the press is ignored. For example, if possibleVoltageValues returns a list
        /// with a single entry, Count &gt; 1 fails and pressing OK on Voltage does nothing. Fields
        /// not listed here, such as TDR, ICE or ExtendedRange, fall to the default case and reach
        /// the base handler unchecked.
        /// </summary>
        public override void okReleaseEvent(object sender, EventArgs e)
        {
            // The selected row's key is the Field value stored when the row was built, so this
            // cast relies on every row using a Field key.
            Field currentField = (Field)selectedMenuItems.key;
            switch (currentField)
            {
                // The null test comes before Count, so a null list also blocks the press instead
                // of throwing.
                case Field.Voltage:
                    if (PossibleHardwareConfigurations.isVoltageEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleVoltageValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleVoltageValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                case Field.HiVoltage:
                    if (PossibleHardwareConfigurations.isHiVoltageEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleHiVoltageValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleHiVoltageValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // The choices for the surge voltage depend on the current DC voltage (HiVoltage),
                // so changing HiVoltage can change whether this row responds.
                case Field.ThVoltage:
                    if (PossibleHardwareConfigurations.isHiVoltageEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleThVoltageValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.HiVoltage) != null &&
                        PossibleHardwareConfigurations.possibleThVoltageValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.HiVoltage).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // The dual-stage choices depend on all three voltages, so the answer here can
                // change after any of them is edited.
                case Field.DualStage:
                    if (PossibleHardwareConfigurations.isDualStageEditable(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage) &&
                        PossibleHardwareConfigurations.possibleDualStageValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.HiVoltage, Screen.getSettings().UnitSettings.ThVoltage, Screen.getSettings().UnitSettings.Voltage) != null &&
                        PossibleHardwareConfigurations.possibleDualStageValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.HiVoltage, Screen.getSettings().UnitSettings.ThVoltage, Screen.getSettings().UnitSettings.Voltage).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // Only the editable test is used here, with no list of values; the inhibit flag
                // comes from the board information held by _hw, so _hw must already be set.
                case Field.HipotBurnDualRange:
                    var hipotBurnDualRangeInhibited = _hw.BoardInfo.HipotBurnDualRangeInhibited;
                    if (PossibleHardwareConfigurations.isHipotBurningDualRangeEditable(Screen.getSettings().UnitSettings, hipotBurnDualRangeInhibited))
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // The capacitor choices depend on the unit type and all three voltage settings.
                case Field.Capacitor:
                    if (PossibleHardwareConfigurations.isCapacitorEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleCapacitorValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage, Screen.getSettings().UnitSettings.HiVoltage, Screen.getSettings().UnitSettings.ThVoltage) != null &&
                        PossibleHardwareConfigurations.possibleCapacitorValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage, Screen.getSettings().UnitSettings.HiVoltage, Screen.getSettings().UnitSettings.ThVoltage).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // Upgrade editability and choices both depend on the currently set capacitor
                // value.
                case Field.Upgrade:
                    if (PossibleHardwareConfigurations.isUpgradeEditable(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Capacitor) &&
                        PossibleHardwareConfigurations.possibleUpgradeValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Capacitor) != null &&
                        PossibleHardwareConfigurations.possibleUpgradeValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Capacitor).Count > 1)
                    {
                        // proceed
                    }
                    else
                    {
                        return;
                    }
                    break;
                case Field.Backfeed:
                    if (PossibleHardwareConfigurations.isBackfeedEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleBackfeedValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleBackfeedValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                case Field.Hipot:
                    if (PossibleHardwareConfigurations.isHipotEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleHipotValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleHipotValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                case Field.Locate:
                    if (PossibleHardwareConfigurations.isLocateEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleLocateValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleLocateValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                case Field.Thumping:
                    if (PossibleHardwareConfigurations.isThumpingEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleThumpingValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleThumpingValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                case Field.Sectionalizing:
                    if (PossibleHardwareConfigurations.isSectionalizingEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleSectionalizingValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleSectionalizingValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // The Brennen row is checked with the Burning configuration methods, matching the
                // Burning setting it displays.
                case Field.Brennen:
                    if (PossibleHardwareConfigurations.isBurningEditable(Screen.getSettings().UnitSettings.UnitType) &&
                        PossibleHardwareConfigurations.possibleBurningValues(Screen.getSettings().UnitSettings.UnitType) != null &&
                        PossibleHardwareConfigurations.possibleBurningValues(Screen.getSettings().UnitSettings.UnitType).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // The editable test and the list both depend on the voltage, so the same unit type
                // can allow or block this edit at different voltages.
                case Field.LongDischargeTime:
                    if (PossibleHardwareConfigurations.isLongDischargeTimeEditable(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage) &&
                        PossibleHardwareConfigurations.possibleLongDischargeTimeValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage) != null &&
                        PossibleHardwareConfigurations.possibleLongDischargeTimeValues(Screen.getSettings().UnitSettings.UnitType, Screen.getSettings().UnitSettings.Voltage).Count > 1)
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // Only the editable test applies; there is no list of possible values for
                // Sheathfault.
                case Field.Sheathfault:
                    if (PossibleHardwareConfigurations.isSheathfaultEditable(Screen.getSettings().UnitSettings.UnitType))
                    {
                        // proceed
                    }
                    else
                        return;
                    break;
                // Rows without their own check land here. Only Return is intercepted; every other
                // key breaks out and reaches the base handler.
                default:
                    // This reads the key from sil.Current, not from selectedMenuItems as the
                    // switch does.
                    if ((Field)sil.Current.Key == Field.Return) 
                    {
                        // Returning here skips the base handler; leaving the screen is left to
                        // update, which walks the apply sequence and calls the base handler in its
                        // Exit step.
                        _settingsState = UpdateSettingsState.SendSettings;
                        return;
                    }
                    break;
            }

            // Reached only when the field's checks passed or the field has no checks.
            base.okReleaseEvent(sender, e);
        }

        /// <summary>
        /// Steps of the apply sequence. Unknown is idle, and each step other than Updating and Exit
        /// moves on after a single update call.
        /// </summary>
        private enum UpdateSettingsState
        {
            Unknown,
            SendSettings,
            Updating,
            Complete,
            Failed,
            Exit
        }
        /// <summary>
        /// Moves the apply sequence forward by at most one state per call. Updating is the only
        /// state that can last over several calls, because it waits on the hardware.
        /// </summary>
        public override void update()
        {
            switch(_settingsState)
            {
                // The list is hidden and disabled and the navigation label is turned off while the
                // request runs, so the user sees only the two information labels.
                case UpdateSettingsState.SendSettings:
                    sil.Visible = false;
                    sil.Enabled = false;
                    InformationLabel.Text = "Applying settings";
                    InformationSecondLabel.Text = "Please wait";
                    this.etrayScreen.turnNavigationLabelOff();
                    // The request is issued once; the state is switched to Updating right after,
                    // so later calls only watch HardwareState.
                    _hw.requestSetSettings();
                    _settingsState = UpdateSettingsState.Updating;
                    break;
                // Any HardwareState other than INIT_ERROR or INIT_OK leaves the state at Updating,
                // so the screen keeps waiting.
                case UpdateSettingsState.Updating:
                    switch (_hw.HardwareState)
                    {
                        case HardwareState.INIT_ERROR:
                            _settingsState = UpdateSettingsState.Failed;
                            break;
                        case HardwareState.INIT_OK:
                            _settingsState = UpdateSettingsState.Complete;
                            break;
                    }
                    break;
                case UpdateSettingsState.Complete:
                    InformationLabel.Text = "Settings applied successfully!";
                    InformationSecondLabel.Visible = false;
                    // Exit is set before logging, so the next update leaves the screen whether or
                    // not a log entry is added.
                    _settingsState = UpdateSettingsState.Exit;
                    //add the information that this was modified to the system information log
                    if(systemInfoLogging.GetInfo("Settings modified; updated system information") != null)
                    {
                        systemInfoLogging.AddToLog();
                    }
                    break;
                // The second label stays visible here, unlike in Complete, so the power-cycle
                // advice is shown alongside the error text.
                case UpdateSettingsState.Failed:
                    InformationLabel.Text = "Error applying settings";
                    InformationSecondLabel.Text = "Please turn unit off/on before operating";
                    _settingsState = UpdateSettingsState.Exit;
                    // Because the label was set just above, the text logged is the fixed error
                    // message.
                    new GenericLogging().AddTextToLog(InformationLabel.Text);
                    break;
                case UpdateSettingsState.Exit:
                    // A null sender and empty EventArgs stand in for a real key event;
                    // _settingsState is not changed in this step.
                    base.okReleaseEvent(null, new EventArgs());
                    break;
                default:break;
            }
        }

        /// <summary>
        /// Builds the rows for the logged-in user type. A user type that is neither CUSTOMER nor
        /// TORTEDOR_SERVICE gets only the Return row.
        /// </summary>
        public override void initializeScreen()
        {
            // Fetched before the loaders run, because loadServiceModeUnitSettings reads
            // _hw.BoardInfo for the HipotBurnDualRange and ControlBoard rows.
            if (_hw == null)
            {
                _hw = HardwareControllerSingleton.getInstance();
            }
            Settings s = Screen.getSettings();
       
            // Resetting to Unknown keeps update idle until Return is pressed again.
            _settingsState = UpdateSettingsState.Unknown;

            // A user type that matches neither branch adds no setting rows at all.
            if (s.LoggedInUser == Settings.LoggedInUserType.CUSTOMER)
            {
                loadCustomerUnitSettings();
            }
            else if (s.LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE)
            {
                loadServiceModeUnitSettings();
            }

            // Return is always appended last, after any setting rows.
            menuItems.Add(new MenuItem() { key = Field.Return, value = "Return", text = "" });

            // The first row is selected. When the user type matched neither branch, that row is
            // Return.
            selectedMenuItems = menuItems[0];


            // The rows and the selection are set before the base initialization runs, and the
            // navigation label, turned off during an apply, is switched back on after it.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
        }

       

        /// <summary>
        /// Builds a short list for customers: TDR, Sheathfault, Burning, Sheathtest, BurnARM with
        /// its timeout, ICE and Extended Range, each added only when its needed check or condition
        /// holds. Each row's editable flag comes from the matching editable check, except Extended
        /// Range and the timeout, which are always editable.
        /// </summary>
        protected void loadCustomerUnitSettings()
        {
            Settings s = SettingsSingleton.getInstance();

            // Every row has the same shape: a Field key, a value made by
            // TableRowSettings.ToString, and empty text. With TDR set and editable, the value is
            // "Y;TDR;Yes".
            if (PossibleHardwareConfigurations.isTDRNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.TDR, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isTDREditable(s.UnitSettings.UnitType), Value = new string[] { "TDR", s.UnitSettings.TDR ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isSheathfaultNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Sheathfault, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isSheathfaultEditable(s.UnitSettings.UnitType), Value = new string[] { "Sheathfault", s.UnitSettings.Sheathfault ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isBurningNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Brennen, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isBurningEditable(s.UnitSettings.UnitType), Value = new string[] { "Burning", s.UnitSettings.Burning ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isSheathtestNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Sheathtest, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isSheathtestEditable(s.UnitSettings.UnitType), Value = new string[] { "Sheathtest", s.UnitSettings.Sheathtest ? "Yes" : "No" } }.ToString(), text = "" });
            // The timeout row is added right after the BurnARM row, so in customer mode the two
            // always appear together.
            if (PossibleHardwareConfigurations.isBurnARMNeeded(s.UnitSettings.UnitType)) 
            {
                menuItems.Add(new MenuItem() { key = Field.BurnARM, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isBurnARMEditable(s.UnitSettings.UnitType),
                    Value = new string[] { s.Translator.getTranslation("BurnARM.Caption"), s.UnitSettings.BurnARM ? "Yes" : "No" } }.ToString(), text = "" });
                addBurnARMTimeout(s);
            }                     
            if (PossibleHardwareConfigurations.isICENeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.ICE, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isICEEditable(s.UnitSettings.UnitType), Value = new string[] { "ICE", s.UnitSettings.ICE ? "Yes" : "No" } }.ToString(), text = "" });
            // Extended Range is offered only when the capture board type is not MULTISHOT.
            if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType != Const.CaptureBoardType.MULTISHOT)
                menuItems.Add(new MenuItem() { key = Field.ExtendedRange, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "Extended Range", s.UnitSettings.ExtendedRange ? "Yes" : "No" } }.ToString(), text = ""});
        }

        /// <summary>
        /// Builds the full service list in a fixed order: unit type and voltages, dual-stage items,
        /// HVPS options, BurnARM timing, capacitor and upgrade, board settings, then the function
        /// flags. It also writes LongDischargeTime into the settings when only one value is
        /// possible. Reads _hw.BoardInfo, so _hw must be set first.
        /// </summary>
        protected void loadServiceModeUnitSettings()
        {
            Settings s = SettingsSingleton.getInstance();

            // The Unit row is always present and always editable, and it shows the unit type
            // through Format.formatUnitTypeName.
            menuItems.Add(new MenuItem() { key = Field.Unit, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "Unit", Format.formatUnitTypeName(s.UnitSettings.UnitType) } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isVoltageNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Voltage, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isVoltageEditable(s.UnitSettings.UnitType), Value = new string[] { "Voltage", string.Format("{0}{1}", s.UnitSettings.Voltage, Screen.getMessage("Format.kV")) } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isHiVoltageNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.HiVoltage, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isHiVoltageEditable(s.UnitSettings.UnitType), Value = new string[] { "DC Voltage", string.Format("{0}{1}", s.UnitSettings.HiVoltage, Screen.getMessage("Format.kV")) } }.ToString(), text = "" });
            // This row appears only when the unit can pinpoint, and it is editable only when there
            // is more than one surge-voltage choice for the current DC voltage, matching the check
            // in okReleaseEvent.
            if (PossibleHardwareConfigurations.unitCanPinpoint(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.ThVoltage, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isThVoltageEditable(s.UnitSettings.UnitType) && PossibleHardwareConfigurations.possibleThVoltageValues(s.UnitSettings.UnitType, s.UnitSettings.HiVoltage) != null && PossibleHardwareConfigurations.possibleThVoltageValues(s.UnitSettings.UnitType, s.UnitSettings.HiVoltage).Count > 1, Value = new string[] { "Surge Voltage", string.Format("{0}{1}", s.UnitSettings.ThVoltage, Screen.getMessage("Format.kV")) } }.ToString(), text = "" });
            // Shown according to the unit type and voltage; editable only when the dual-stage list
            // for the current voltages has more than one entry.
            if (PossibleHardwareConfigurations.isDualStageNeeded(s.UnitSettings.UnitType, s.UnitSettings.Voltage)) menuItems.Add(new MenuItem() { key = Field.DualStage, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isDualStageEditable(s.UnitSettings.UnitType, s.UnitSettings.Voltage) && PossibleHardwareConfigurations.possibleDualStageValues(s.UnitSettings.UnitType, s.UnitSettings.HiVoltage, s.UnitSettings.ThVoltage, s.UnitSettings.Voltage) != null && PossibleHardwareConfigurations.possibleDualStageValues(s.UnitSettings.UnitType, s.UnitSettings.HiVoltage, s.UnitSettings.ThVoltage, s.UnitSettings.Voltage).Count > 1, Value = new string[] { "DualStage", s.UnitSettings.DualStage ? "Yes" : "No" } }.ToString(), text = "" });

            // HipotBurnDualRange is added whenever DualStage is set, with no separate needed
            // check; its editable flag also depends on the board's inhibit flag.
            if (s.UnitSettings.DualStage)
            {
                var hipotBurnDualRangeInhibited = _hw.BoardInfo.HipotBurnDualRangeInhibited;
                menuItems.Add(new MenuItem()
                {
                    key = Field.HipotBurnDualRange,
                    value = new TableRowSettings()
                    {
                        IsEditable = PossibleHardwareConfigurations.isHipotBurningDualRangeEditable(s.UnitSettings, hipotBurnDualRangeInhibited),
                        Value = new string[] { "HipotBurnDualRange", s.UnitSettings.HipotBurningDualRange ? "Yes" : "No" }
                    }.ToString(), text = ""
                });
            }

            // Overtemp Detection is display-only: IsEditable is false, so it is encoded as "N;..."
            // regardless of the unit.
            if (PossibleHardwareConfigurations.isHVPSOvertempPossible(s.UnitSettings))
            {
                menuItems.Add(new MenuItem()
                {
                    key = Field.OvertempDetection,
                    value = new TableRowSettings() { IsEditable = false, Value = new string[] { "Overtemp. Detection", s.UnitSettings.OvertempDetection ? "Yes" : "No" } }.ToString(),
                    text = ""
                });
            }


            // The VRef ignore row depends on the full unit settings rather than on the unit type
            // alone, and shows the value as, for example, "3 seconds".
            if(PossibleHardwareConfigurations.isVRefStartupDelayRequired(s.UnitSettings))
            {
                menuItems.Add(new MenuItem() { key = Field.HVPS_VRefStartupIgnoreSeconds, value = new TableRowSettings() { IsEditable = true,
                    Value = new string[] { "VRef ignore", string.Format("{0} seconds", s.UnitSettings.VRefStartIgnoreSeconds) } }.ToString(), text = "" });                
            }
            // In service mode the timeout row comes before the cooldown row. The BurnARM row
            // itself is added much later, after Locate.
            if (PossibleHardwareConfigurations.isBurnARMNeeded(s.UnitSettings.UnitType))
            {
                addBurnARMTimeout(s);
                menuItems.Add(new MenuItem() { key = Field.BurnARMCooldownTimeout, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "BurnARM Cooldown", string.Format("{0} mins.", s.UnitSettings.BurnARMCooldownMinutes) } }.ToString(), text = "" });
                
            }

            // A separate check on the same condition adds the minimum burn transformer voltage,
            // shown for example as "12 kV".
            if (PossibleHardwareConfigurations.isBurnARMNeeded(s.UnitSettings.UnitType))
            {
                menuItems.Add(new MenuItem() { key = Field.MinBurnXfmrVoltage, value = new TableRowSettings()
                    {
                        IsEditable = true,
                        Value = new string[] { "Min. Burn Xfmr Voltage", string.Format("{0} kV", s.UnitSettings.MinBurnXfmrVoltageKV) }
                    }.ToString(), text = "" });
            }

            // The unit suffix comes from the Format.Capacity message, so its text depends on the
            // message table.
            if (PossibleHardwareConfigurations.isCapacitorNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Capacitor, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isCapacitorEditable(s.UnitSettings.UnitType), Value = new string[] { "Capacitor", string.Format("{0}{1}", s.UnitSettings.Capacitor, Screen.getMessage("Format.Capacity")) } }.ToString(), text = "" });
            // Upgrade editability is evaluated against the capacitor value held when the row is
            // built.
            if (PossibleHardwareConfigurations.isUpgradeNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Upgrade, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isUpgradeEditable(s.UnitSettings.UnitType, s.UnitSettings.Capacitor), Value = new string[] { "Upgrade", s.UnitSettings.Upgrade ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isBackfeedNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Backfeed, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isBackfeedEditable(s.UnitSettings.UnitType), Value = new string[] { "Backfeed", s.UnitSettings.Backfeed ? "Yes" : "No" } }.ToString(), text = "" });
            // always show TDR Board settings
            menuItems.Add(new MenuItem() { key = Field.CaptureBoardRevision, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "TDRBoard", s.UnitSettings.CaptureBoardType.ToString() } }.ToString(), text = "" });
            // The TDRBoard row before it and this Cap OVP Switch row are added for every unit type
            // and are always editable.
            menuItems.Add(new MenuItem() { key = Field.CapOverpressureSwitch, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "Cap OVP Switch", s.UnitSettings.CapOverpressureSwitch ? "Yes" : "No" } }.ToString(), text = "" });
            
            // The battery-level row depends on the full unit settings and shows MinBattLevelForHV
            // through its ToString.
            if (PossibleHardwareConfigurations.isMinBattLevelForHVPSNeeded(s.UnitSettings))
            {
                menuItems.Add(new MenuItem() { key = Field.MinBattLevelForHVPS, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "HV Min Batt Level", s.UnitSettings.MinBattLevelForHV.ToString() } }.ToString(), text = "" });
            }
         
            // Display-only row showing the board revision read from the hardware controller.
            menuItems.Add(new MenuItem() { key = Field.ControlBoardVersion, value = new TableRowSettings() { IsEditable = false, Value = new string[] { "ControlBoard", _hw.BoardInfo.BoardRevision } }.ToString(), text = "" });
            
            // if capture board type is not multi shot, we can set ExtendedRange. if MULTISHOT, ExtendedRange makes no sense.
            if (SettingsSingleton.getInstance().UnitSettings.CaptureBoardType != Const.CaptureBoardType.MULTISHOT)
                menuItems.Add(new MenuItem() { key = Field.ExtendedRange, value = new TableRowSettings() { IsEditable = true, Value = new string[] { "Extended Range", s.UnitSettings.ExtendedRange ? "Yes" : "No" } }.ToString(), text = "" });

            if (PossibleHardwareConfigurations.isHipotNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Hipot, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isHipotEditable(s.UnitSettings.UnitType), Value = new string[] { "Hipot", s.UnitSettings.Hipot ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isLocateNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Locate, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isLocateEditable(s.UnitSettings.UnitType), Value = new string[] { "Locate", s.UnitSettings.Locate ? "Yes" : "No" } }.ToString(), text = "" });
            
            // Uses a translated caption, unlike the fixed captions of most other rows.
            if (PossibleHardwareConfigurations.isBurnARMNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.BurnARM, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isBurnARMEditable(s.UnitSettings.UnitType), Value = new string[] { s.Translator.getTranslation("BurnARM.Caption"), s.UnitSettings.BurnARM ? "Yes" : "No" } }.ToString(), text = "" });
            
            // Sectionalizing is stored as a number. 0 is shown as "No", 1 as "Yes" and 2 as the
            // third label; any other value leaves the text empty.
            if (PossibleHardwareConfigurations.isSectionalizingNeeded(s.UnitSettings.UnitType))
            {
                var sectionalizing = "";
                switch(s.UnitSettings.Sectionalizing)
                {
                    case 0: sectionalizing = "No"; break;
                    case 1: sectionalizing = "Yes"; break;
                    case 2: sectionalizing = "IxbeVel"; break;
                    default: break;
                }


                menuItems.Add(new MenuItem() { key = Field.Sectionalizing, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isSectionalizingEditable(s.UnitSettings.UnitType),
                    Value = new string[] { "Sectionalizing", sectionalizing } }.ToString(), text = "" });

            }
            if (PossibleHardwareConfigurations.isThumpingNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Thumping, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isThumpingEditable(s.UnitSettings.UnitType), Value = new string[] { "Thumping", s.UnitSettings.Thumping ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isICENeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.ICE, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isICEEditable(s.UnitSettings.UnitType), Value = new string[] { "ICE", s.UnitSettings.ICE ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isBurningNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Brennen, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isBurningEditable(s.UnitSettings.UnitType), Value = new string[] { "Burning", s.UnitSettings.Burning ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isSheathtestNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Sheathtest, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isSheathtestEditable(s.UnitSettings.UnitType), Value = new string[] { "Sheathtest", s.UnitSettings.Sheathtest ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isSheathfaultNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.Sheathfault, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isSheathfaultEditable(s.UnitSettings.UnitType), Value = new string[] { "Sheathfault", s.UnitSettings.Sheathfault ? "Yes" : "No" } }.ToString(), text = "" });
            if (PossibleHardwareConfigurations.isTDRNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.TDR, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isTDREditable(s.UnitSettings.UnitType), Value = new string[] { "TDR", s.UnitSettings.TDR ? "Yes" : "No" } }.ToString(), text = "" });

            //There is only 1 possible value, set the Long Discharge Time
            List<Boolean> longDischargeTimeValues = PossibleHardwareConfigurations.possibleLongDischargeTimeValues(s.UnitSettings.UnitType, s.UnitSettings.Voltage);
            // When exactly one value is possible, it is written into the settings before the row
            // is built, so the row shows that forced value. With two or more values the stored
            // setting is left as it is.
            if (longDischargeTimeValues.Count == 1)
            {
                s.UnitSettings.LongDischargeTime = longDischargeTimeValues[0];
            }
            // The row is shown by unit type, but whether it is editable also depends on the
            // voltage, the same test that okReleaseEvent applies.
            if (PossibleHardwareConfigurations.isLongDischargeTimeNeeded(s.UnitSettings.UnitType)) menuItems.Add(new MenuItem() { key = Field.LongDischargeTime, value = new TableRowSettings() { IsEditable = PossibleHardwareConfigurations.isLongDischargeTimeEditable(s.UnitSettings.UnitType, s.UnitSettings.Voltage),
                    Value = new string[] { "Long Discharg. Time", s.UnitSettings.LongDischargeTime ? "Yes" : "No" } }.ToString(), text = "" });
        }

        /// <summary>
        /// Appends the BurnARM timeout row; both loaders call this. The caption joins two looked-up
        /// messages with a space, and a value of 5 minutes is shown as "5 mins.".
        /// </summary>
        private void addBurnARMTimeout(Settings s)
        {
            menuItems.Add(new MenuItem() { key = Field.BurnARMTimeout, value = new TableRowSettings() {
                    IsEditable = true,
                    Value = new string[] { Screen.getMessage("BurnARM.Caption") + " " + Screen.getMessage("General.Timeout"), string.Format("{0} mins.", s.UnitSettings.BurnARMTimeoutMinutes) } }.ToString(), text = "" });
        }

        /// <summary>
        /// Holds one row's editable flag and its text cells, and turns them into the value string
        /// stored on each menu item.
        /// </summary>
        public class TableRowSettings
        {
            public Boolean IsEditable { get; set; }
            public string[] Value { get; set; }

            /// <summary>
            /// Encodes the row as the editable flag followed by each cell, each cell preceded by
            /// ';'. IsEditable true with cells {"Unit", "X"} gives "Y;Unit;X"; a null or empty cell
            /// array gives just "Y" or "N".
            /// </summary>
            override public string ToString()
            {
                StringWriter text = new StringWriter();
                text.Write(this.IsEditable ? "Y" : "N");
                // The null and length test keeps a row without cells from throwing and leaves only
                // the flag letter.
                if (Value != null && Value.Length > 0)
                {
                    foreach (string value in Value)
                    {
                        text.Write(";");
                        text.Write(value);
                    }
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Makes this screen use the list type that renders table rows with enabled and disabled
        /// states, copying the key/value pairs into an array and using the settings' default font.
        /// </summary>
        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list)
        {
            return new ScrollingTableEnabledDisabledItemList(list.ToArray(), Screen.getSettings().getDefaultFont);
        }

        /// <summary>
        /// Only delegates to the base overload. Unlike the parameterless initializeScreen, it
        /// neither builds rows nor resets _settingsState.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            base.initializeScreen(ssp);
        }
    }
}
