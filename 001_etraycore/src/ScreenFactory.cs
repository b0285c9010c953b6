/*
 * Turns a ScreenKey into a newly constructed GUI or measuring screen and hands it the display size
 * and the owning EtrayScreen. A single static method holds one switch, and each case builds one
 * concrete Screen type. The factory keeps no state and returns a new object from every case, so it
 * never hands back an earlier instance. Most keys map one to one onto a class, but several pass
 * the key on so that one class can serve more than one key. The sectionalizing key picks its class
 * from the current unit settings when the screen is created. A key without a case throws an
 * exception rather than yielding a null screen.
 */
using System;
using System.Drawing;

namespace etray_core
{
    /// <summary>
    /// Has no fields and no instance members, so callers use ScreenFactory.create directly; making
    /// a ScreenFactory object adds nothing.
    /// </summary>
    public class ScreenFactory
    {
        /// <summary>
        /// Returns a new Screen for key and passes size and etrayScreen unchanged to its
        /// constructor. Two calls with the same key give two separate screens, so per-instance
        /// state in an earlier screen is not carried over unless the caller keeps that instance.
        /// For an unmapped key the method throws instead of returning null, so callers need no null
        /// check but must expect an exception.
        /// </summary>
        public static Screen create(ScreenKey key, Size size, EtrayScreen etrayScreen)
        {
            // Adding a value to ScreenKey also needs a case here; until one exists, opening that
            // key reaches the default branch and throws. The compiler rejects a key listed twice,
            // so each key has at most one target.
            switch (key)
            {
                // Both motor test keys build the same class. The key is the third argument, so
                // MotorTestScreen receives which of the two it was opened for.
                case ScreenKey.ModeMotorTestScreen:
                case ScreenKey.CapMotorTestScreen:
                    return new gui.screen.MotorTestScreen(size, etrayScreen, key);
                // Unlike the two keys above, this key has its own class and passes no key
                // argument.
                case ScreenKey.MotorTestTypeSelectionScreen:
                    return new gui.screen.MotorTestTypeSelectionScreen(size, etrayScreen);

                case ScreenKey.ExportTraceToUSBScreen:
                    return new gui.screen.ExportTraceToUSBScreen(size, etrayScreen);

                case ScreenKey.ExportMeasurementsToCSVScreen:
                    return new gui.screen.ExportMeasurementsToCSVScreen(size, etrayScreen);

                // The key is spelled BackfeedWarningScreen while the class is
                // BackFeedWarningScreen, so a case-sensitive search by the key name alone will not
                // find the class.
                case ScreenKey.BackfeedWarningScreen:
                    return new gui.screen.BackFeedWarningScreen(size, etrayScreen);

                // The five cable list keys each map to their own class in gui.screen, and none of
                // them passes the key on.
                case ScreenKey.CableListOptionScreen:
                    return new gui.screen.CableListOptionScreen(size, etrayScreen);
                case ScreenKey.CableListExportScreen:
                    return new gui.screen.CableListExportScreen(size, etrayScreen);
                case ScreenKey.CableListImportScreen:
                    return new gui.screen.CableListImportScreen(size, etrayScreen);
                case ScreenKey.CableListSetupScreen:
                    return new gui.screen.CableListSetupScreen(size, etrayScreen);
                case ScreenKey.CableListDeleteScreen:
                    return new gui.screen.CableListDeleteScreen(size, etrayScreen);
                case ScreenKey.ErrorWarningScreen:
                    return new gui.screen.ErrorWarningScreen(size, etrayScreen);

                case ScreenKey.DeleteTraceScreen:
                    return new gui.screen.DeleteTraceScreen(size, etrayScreen);

                case ScreenKey.FOhmHintScreen:
                    return new gui.screen.FOhmHintScreen(size, etrayScreen);


                case ScreenKey.FirmwareUpdateScreen:
                    return new gui.screen.FirmwareUpdateScreen(size, etrayScreen);

                // ScreenKey.Main builds MainScreen and, like most cases, gives it only size and
                // etrayScreen.
                case ScreenKey.Main:
                    return new gui.screen.MainScreen(size, etrayScreen);

                case ScreenKey.ExceptionScreen:
                    return new gui.screen.ExceptionScreen(size, etrayScreen);

                // Hipot voltage selection, test time selection and the hipot test are three
                // separate classes, each created fresh. The factory holds no chosen value between
                // them.
                case ScreenKey.HipotSelectVoltageScreen:
                    return new gui.screen.HipotSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.HipotSelectTesttimeScreen:
                    return new gui.screen.HipotSelectTesttimeScreen(size, etrayScreen);

                // HvCalibrationScreen is served by HipotCalibrationScreen, not by a class with the
                // key's name; the hot offset keys further down use HvCalibrationScreenHot instead.
                case ScreenKey.HvCalibrationScreen:
                    return new gui.screen.HipotCalibrationScreen(size, etrayScreen);

                case ScreenKey.HipotTestScreen:
                    return new gui.screen.HipotTestScreen(size, etrayScreen);

                // The hipot and burning TDR test keys each have a dedicated class rather than one
                // shared class selected by key.
                case ScreenKey.HipotTDRTestScreen:
                    return new gui.screen.HipotTDRTestScreen(size, etrayScreen);

                case ScreenKey.BurningTDRTestScreen:
                    return new gui.screen.BurningTDRTestScreen(size, etrayScreen);
                
                // LocateChargingScreen is a class apart from LocateNew, which the locate key below
                // builds.
                case ScreenKey.LocateChargingScreen:
                    return new gui.screen.LocateChargingScreen(size, etrayScreen);

                // This key and LocateSelectVoltageScreen further down both build
                // LocateSelectVoltageScreen with the same arguments, so the created screen cannot
                // tell which key was used.
                case ScreenKey.LocateSelectVoltageScreenNew:
                    return new gui.screen.LocateSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.LogfileScreen:
                    return new gui.screen.LogfileScreen(size, etrayScreen);

                // The IO, microSD card and USB test keys each build a test screen of the matching
                // name.
                case ScreenKey.IOTestScreen:
                    return new gui.screen.IOTestScreen(size, etrayScreen);

                case ScreenKey.MicroSDCardTestScreen:
                    return new gui.screen.MicroSDCardTestScreen(size, etrayScreen);

                case ScreenKey.USBTestScreen:
                    return new gui.screen.USBTestScreen(size, etrayScreen);
                // Log level setup and copying the log file to USB have screens of their own,
                // separate from LogfileScreen above.
                case ScreenKey.LoglevelSetupScreen:
                    return new gui.screen.LoglevelSetupScreen(size, etrayScreen);
                case ScreenKey.LogfileCopyToUSBScreen:
                    return new gui.screen.LogfileCopyToUSBScreen(size, etrayScreen);

                // The sectionalizing implementation is picked from the current unit settings each
                // time the screen is created. A value of 2 selects SectionalizingIxbeVel and any
                // other value selects SectionalizingNew. A settings change therefore takes effect
                // the next time this key is opened, not on a screen that is already open.
                case ScreenKey.SectionalizingScreenNew:
                    if (SettingsSingleton.getInstance().UnitSettings.Sectionalizing == 2)
                    {
                        return new MeasuringMethods.SectionalizingIxbeVel(size, etrayScreen);
                    }
                    else
                        return new MeasuringMethods.SectionalizingNew(size, etrayScreen);

                // LocateNew is built through two constructors. This case calls the one without a
                // key, while the BurnARMScreen case below passes its key.
                case ScreenKey.LocateScreenNew:
                    return new MeasuringMethods.LocateNew(size, etrayScreen);

                // The BurnARM key reuses LocateNew rather than a burning class. The key passed as
                // the first argument is the only difference visible here from the LocateNew case
                // above.
                case ScreenKey.BurnARMScreen:
                    return new MeasuringMethods.LocateNew(key, size, etrayScreen);

                // AutomaticScreen is a class apart from the automatic measurement start and
                // voltage screens further down, which have keys of their own.
                case ScreenKey.AutomaticScreen:
                    return new gui.screen.AutomaticScreen(size, etrayScreen);

                // TDRStepByStep comes from MeasuringMethods, not gui.screen, like the other
                // measuring method classes built here.
                case ScreenKey.TDRStepByStep:
                    return new MeasuringMethods.TDRStepByStep(size, etrayScreen);
                
                case ScreenKey.ThumpingTDRTestScreen:
                    return new gui.screen.ThumpingTDRTestScreen(size, etrayScreen);

                case ScreenKey.LocateOptionSettingsScreen:
                    return new gui.screen.LocateOptionSettingsScreen(size, etrayScreen);

                case ScreenKey.PinpointingSelectVoltageScreen:
                    return new gui.screen.PinpointingSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.PinpointingSurgeRateScreen:
                    return new gui.screen.PinpointingSurgeRateScreen(size, etrayScreen);

                case ScreenKey.PinpointingTestScreen:
                    return new gui.screen.PinpointingTestScreen(size, etrayScreen);

                case ScreenKey.SerialNumberInputScreen:
                   return new gui.screen.SerialNumberInputScreen(size, etrayScreen);

                // SettingsMain and the Setup keys for date, language, length unit and rate factor
                // each map to a screen of their own.
                case ScreenKey.SettingsMain:
                    return new gui.screen.SettingsMainScreen(size, etrayScreen);

                case ScreenKey.SetupDate:
                    return new gui.screen.SetupDateScreen(size, etrayScreen);

                case ScreenKey.SetupLanguage:
                    return new gui.screen.SetupLanguageScreen(size, etrayScreen);

                case ScreenKey.SetupMeasuringUnitLength:
                    return new gui.screen.SetupMeasuringUnitLengthScreen(size, etrayScreen);

                case ScreenKey.SetupMeasuringRateFactor:
                    return new gui.screen.SetupMeasuringRateFactorScreen(size, etrayScreen);

                // The authentication screen and its failure screen are separate keys, so showing
                // the failure screen means creating it through this factory like any other.
                case ScreenKey.SettingsAuthenticationScreen:
                    return new gui.screen.SettingsAuthenticationScreen(size, etrayScreen);

                case ScreenKey.SettingsAuthenticationFaildScreen:
                    return new gui.screen.SettingsAuthenticationFaildScreen(size, etrayScreen);

                case ScreenKey.SetupTime:
                    return new gui.screen.SetupTimeScreen(size, etrayScreen);
                case ScreenKey.RunModeScreen:
                    return new gui.screen.RunModeScreen(size, etrayScreen);

                // The UnitSettings keys from here on each map to one class. Some classes are named
                // with the full etray_core.gui.screen path and others with gui.screen, both
                // written from inside namespace etray_core.
                case ScreenKey.UnitSettingsScreen:
                    return new gui.screen.UnitSettingsScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsUnitChoiceScreen:
                    return new gui.screen.UnitSettingsUnitChoiceScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsVoltageScreen:
                    return new gui.screen.UnitSettingsVoltageScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsDualStageScreen:
                    return new gui.screen.UnitSettingsDualStageScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsCapOverpressureScreen:
                    return new etray_core.gui.screen.UnitSettingsCapOverpressureScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsCapacitorScreen:
                    return new gui.screen.UnitSettingsCapacitorScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsUpgradeScreen:
                    return new gui.screen.UnitSettingsUpgradeScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsBackfeedScreen:
                    return new gui.screen.UnitSettingsBackfeedScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsHipotScreen:
                    return new gui.screen.UnitSettingsHipotScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsLocateScreen:
                    return new gui.screen.UnitSettingsLocateScreen(size, etrayScreen);              
                case ScreenKey.UnitSettingsBurnARMScreen:
                    return new etray_core.gui.screen.UnitSettingsBurnARMScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsHVPSCutoffScreen:
                    return new etray_core.gui.screen.UnitSettingsHVPSCutoffScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsVrefIgnoreSecScreen:
                    // The key ends in VrefIgnoreSecScreen but the class it builds is
                    // UnitSettingsVrefIgnoreScreen.
                    return new etray_core.gui.screen.UnitSettingsVrefIgnoreScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsBurnARMCooldownScreen:
                    return new etray_core.gui.screen.UnitSettingsBurnARMCooldownScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsBurnARMTimeoutScreen:
                    return new etray_core.gui.screen.UnitSettingsBurnARMTimeoutScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsMinBurnXfmrVoltageScreen:
                    return new etray_core.gui.screen.UnitSettingsMinBurnXfmrVoltageScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsSectionalizingScreen:
                    return new gui.screen.UnitSettingsSectionalizingScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsTDRScreen:
                    return new gui.screen.UnitSettingsTDRScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsCaptureBoardScreen:
                    return new gui.screen.UnitSettingsCaptureBoardScreen(size, etrayScreen);            
                case ScreenKey.UnitSettingsExtendedRangeScreen:
                    return new etray_core.gui.screen.UnitSettingsExtendedRangeScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsLongDischargeTimeScreen:
                    return new etray_core.gui.screen.UnitSettingsLongDischargeTimeScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsICEScreen:
                    return new etray_core.gui.screen.UnitSettingsICEScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsBrennenScreen:
                    return new etray_core.gui.screen.UnitSettingsBrennenScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsHipotBurningDualRangeScreen:
                    return new etray_core.gui.screen.UnitSettingsHipotBurningDualRangeScreen(size, etrayScreen);
                case ScreenKey.UnitSettingsOvertempDetectionScreen:
                    return new etray_core.gui.screen.UnitSettingsOvertempDetectionScreen(size, etrayScreen);

                // SoftwareUpdate builds UpdateScreen, which is a different class from the
                // FirmwareUpdateScreen built above.
                case ScreenKey.SoftwareUpdate:
                    return new gui.screen.UpdateScreen(size, etrayScreen);

                case ScreenKey.SystemInformationScreen:
                    return new gui.screen.SystemInformationScreen(size, etrayScreen);

                case ScreenKey.CanMonitor:
                    return new gui.screen.CanMonitor(size, etrayScreen);

                case ScreenKey.SystemBackLightSettingsScreen:
                    return new gui.screen.SystemBackLightSettingsScreen(size, etrayScreen);

                case ScreenKey.SystemBacklightContrastSettingScreen:
                    return new gui.screen.SystemBacklightContrastSettingScreen(size, etrayScreen);

                case ScreenKey.TraceListDateScreen:
                    return new gui.screen.TraceListDateScreen(size, etrayScreen);

                case ScreenKey.TraceListFunctionScreen:
                    return new gui.screen.TraceListFunctionScreen(size, etrayScreen);

                case ScreenKey.NoTraceAvailableScreen:
                    return new gui.screen.NoTraceAvailableScreen(size, etrayScreen);

                case ScreenKey.SelectSpecialCharacterCodeScreen:
                    return new gui.screen.SelectSpecialCharacterCodeScreen(size, etrayScreen);

                // SpecialCharacterScreen builds SpecialCharacterSettingsScreen, while
                // SelectSpecialCharacterCodeScreen just above has its own class.
                case ScreenKey.SpecialCharacterScreen:
                    return new gui.screen.SpecialCharacterSettingsScreen(size, etrayScreen);

                // ShutdownScreen and ExitScreen are distinct classes under distinct keys.
                case ScreenKey.ShutdownScreen:
                    return new gui.screen.ShutdownScreen(size, etrayScreen);

                case ScreenKey.ExitScreen:
                    return new gui.screen.ExitScreen(size, etrayScreen);

                case ScreenKey.SystemShutdownTimeoutSettingScreen:
                    return new gui.screen.SystemShutdownTimeoutSettingScreen(size, etrayScreen);

                case ScreenKey.MeasurementStartAutomaticScreen:
                    return new gui.screen.MeasurementStartAutomaticScreen(size, etrayScreen);

                case ScreenKey.MeasurementVoltageAutomaticScreen:
                    return new gui.screen.MeasurementVoltageAutomaticScreen(size, etrayScreen);

                // The key is written ContinouosHipotOnOffScreen and the class
                // ContinuousHipotOnOffScreen, so both names must be used as they stand.
                case ScreenKey.ContinouosHipotOnOffScreen:
                    return new gui.screen.ContinuousHipotOnOffScreen(size, etrayScreen);

                // This option screen and the one for ICESelectOptionScreen below are different
                // MeasuringMethods classes.
                case ScreenKey.MeasuringMethodSelectOptionScreen:
                    return new MeasuringMethods.MeasuringMethodSelectOptionScreen(size, etrayScreen);

                case ScreenKey.JogdialReverseScreen:
                    return new gui.screen.JogdialReverseScreen(size, etrayScreen);

                case ScreenKey.DefaultUserModeScreen:
                    return new gui.screen.DefaultUserModeScreen(size, etrayScreen);

                case ScreenKey.SheathVoltageLimitScreen:
                    return new gui.screen.SheathVoltageLimitScreen(size, etrayScreen);

                case ScreenKey.TraceViewScreen:
                    return new gui.screen.TraceViewScreen(size, etrayScreen);

                case ScreenKey.ChangeCustomPasswordPin:
                    return new gui.screen.ChangeCustomPasswordPin(size, etrayScreen);

                case ScreenKey.SampleStateScreen:
                    return new MeasuringMethods.SampleStateScreen(size, etrayScreen);

                case ScreenKey.TDRICE:
                    return new MeasuringMethods.TDRICE(size, etrayScreen);

                // TDRLeaveChoiseScreen builds TDRFinishScreen, so the class name does not follow
                // the key.
                case ScreenKey.TDRLeaveChoiseScreen:
                    return new gui.screen.TDRFinishScreen(size, etrayScreen);

                case ScreenKey.LocateOptionSettingsSelectModeScreen:
                    return new gui.screen.LocateOptionSettingsSelectModeScreen(size, etrayScreen);

                case ScreenKey.LocateOptionSettingsSelectOptionScreen:
                    return new gui.screen.LocateOptionSettingsSelectOptionScreen(size, etrayScreen);
                case ScreenKey.LocateOptionSettingsSetOptionTypeScreen:
                    return new gui.screen.LocateOptionSettingsSetOptionTypeScreen(size, etrayScreen);

                case ScreenKey.LocateConfigImportScreen:
                    return new gui.screen.LocateConfigImportScreen(size, etrayScreen);
                case ScreenKey.LocateConfigExportScreen:
                    return new gui.screen.LocateConfigExportScreen(size, etrayScreen);

                case ScreenKey.SetupFullTrace2USB:
                    return new gui.screen.SetupFullTrace2USB(size, etrayScreen);

                // MoveTraceY uses the generic DefaultLinearSelectableValueScreen and passes the
                // key constant, so that shared class receives which key it is serving.
                case ScreenKey.MoveTraceY:
                    return new gui.screen.DefaultLinearSelectableValueScreen(ScreenKey.MoveTraceY, size, etrayScreen);

                case ScreenKey.LogoSettings:
                    return new gui.screen.LogoSetupScreen(size, etrayScreen);

                case ScreenKey.SystemMemInfoScreen:
                    return new gui.screen.SystemMemInfoScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsSTHipotVoltageScreen:
                    return new gui.screen.UnitSettingsSTHipotVoltageScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsSTThumpingVoltageScreen:
                    return new gui.screen.UnitSettingsSTThumpingVoltageScreen(size, etrayScreen);

                // Burning voltage selection and the burning test are two classes, and
                // BurningTDRTestScreen above is a third.
                case ScreenKey.BurningSelectVoltageScreen:
                    return new gui.screen.BurningSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.BurningTestScreen:
                    return new gui.screen.BurningTestScreen(size, etrayScreen);

                // The sheath fault, sheath test and sheath pinpointing keys each get their own
                // screen. The sheath fault voltage selection class below comes from
                // Screens.SheathPinpointing instead of gui.screen.
                case ScreenKey.SheathFaultInfoScreen:
                    return new gui.screen.SheathFaultInfoScreen(size, etrayScreen);

                case ScreenKey.SheathTestInfoScreen:
                    return new gui.screen.SheathTestInfoScreen(size, etrayScreen);

                case ScreenKey.SheathPinpointingSelectVoltageScreen:
                    return new gui.screen.SheathPinpointingSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.SheathPinpointingTestScreen:
                    return new gui.screen.SheathPinpointingTestScreen(size, etrayScreen);

                case ScreenKey.ICESelectVoltageScreen:
                    return new gui.screen.ICESelectVoltageScreen(size, etrayScreen);

                case ScreenKey.ICEChargingScreen:
                    return new gui.screen.ICEChargingScreen(size, etrayScreen);

                // ICEScreen builds MeasuringMethods.ICE, which is a class apart from the TDRICE
                // built above.
                case ScreenKey.ICEScreen:
                    return new MeasuringMethods.ICE(size, etrayScreen);

                // Same class and arguments as the LocateSelectVoltageScreenNew case above.
                case ScreenKey.LocateSelectVoltageScreen:
                    return new gui.screen.LocateSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.SheathfaultSelectVoltageScreen:
                    return new etray_core.Screens.SheathPinpointing.SheathfaultSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsSheathfaultScreen:
                    return new gui.screen.UnitSettingsSheathfaultScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsSheathtestScreen:
                    return new gui.screen.UnitSettingsSheathtestScreen(size, etrayScreen);

                case ScreenKey.UnitSettingsThumpingScreen:
                    return new gui.screen.UnitSettingsThumpingScreen(size, etrayScreen);

                case ScreenKey.MeasurementPlaceHolderScreen:
                    return new gui.screen.MeasurementPlaceHolderScreen(size, etrayScreen);

                case ScreenKey.SheathtestSelectVoltageScreen:
                    return new gui.screen.SheathtestSelectVoltageScreen(size, etrayScreen);

                case ScreenKey.SheathtestSelectTesttimeScreen:
                    return new gui.screen.SheathTestSelectTesttimeScreen(size, etrayScreen);

                case ScreenKey.SheathtestTestScreen:
                    return new gui.screen.SheathtestTestScreen(size, etrayScreen);

                case ScreenKey.SheathThumpingTestScreen:
                    return new gui.screen.SheathThumpingTestScreen(size, etrayScreen);

                // ICESelectOptionScreen builds ICEMeasuringMethodSelectOptionScreen, a class apart
                // from the MeasuringMethodSelectOptionScreen used for the general option key.
                case ScreenKey.ICESelectOptionScreen:
                    return new MeasuringMethods.ICEMeasuringMethodSelectOptionScreen(size, etrayScreen);

                case ScreenKey.SmartThumpTDR:
                    return new MeasuringMethods.SmartThumpTDR(size, etrayScreen);

                case ScreenKey.TDRUsedOnUnit:
                    return new gui.screen.TDRUsedOnUnit(size, etrayScreen);
               
                // The three hot offset keys share HvCalibrationScreenHot, and each passes its own
                // key constant as the third argument, the only thing that differs between them
                // here. For example, HvOffsetScreenMaxkV yields an HvCalibrationScreenHot built
                // with HvOffsetScreenMaxkV.
                case ScreenKey.HvOffsetScreen1kV:
                    return new gui.screen.HvCalibrationScreenHot(size, etrayScreen, ScreenKey.HvOffsetScreen1kV);
                case ScreenKey.HvOffsetScreenMaxkV:
                    return new gui.screen.HvCalibrationScreenHot(size, etrayScreen, ScreenKey.HvOffsetScreenMaxkV);
                case ScreenKey.HvOffsetMeteringScreen:
                    return new gui.screen.HvCalibrationScreenHot(size, etrayScreen, ScreenKey.HvOffsetMeteringScreen);
                // The MeasurementSettings keys map to their own screens; MeasurementSettingsRange
                // is handled further down.
                case ScreenKey.MeasurementSettingsScreen:
                    return new gui.screen.MeasurementSettingsScreen(size, etrayScreen);
                case ScreenKey.MeasurementSettingsNVP:
                    return new gui.screen.MeasurementSettingsNVP(size, etrayScreen);
                case ScreenKey.MeasurementSettingsV2:
                    return new gui.screen.MeasurementSettingsV2(size, etrayScreen);
                case ScreenKey.MeasurementSettingsDelayTime:
                    return new gui.screen.MeasurementSettingsDelayTime(size, etrayScreen);
                case ScreenKey.MeasurementSettingsFaultDelay:
                    return new gui.screen.MeasurementSettingsFaultDelay(size, etrayScreen);

                // Start marker setup and TDR board calibration are MeasuringMethods screens, not
                // gui.screen classes.
                case ScreenKey.SetupStartMarkerScreen:
                    return new MeasuringMethods.SetupStartMarkerScreen(size, etrayScreen);

                case ScreenKey.CalibrateTdrBoardScreen:
                    return new MeasuringMethods.CalibrateTdrBoardScreen(size, etrayScreen);

                case ScreenKey.MeasurementSettingsRange:
                    return new gui.screen.MeasurementSettingsRange(size, etrayScreen);

                case ScreenKey.CableListScreen:
                    return new gui.screen.CableListScreen(size, etrayScreen);

                // BackfeedSwitchTestScreen is taken from the Screens.Test namespace rather than
                // gui.screen.
                case ScreenKey.BackfeedSwitchTestScreen:
                    return new etray_core.Screens.Test.BackfeedSwitchTestScreen(size, etrayScreen);

                // The tracker and filter keys each build one class. FilteringCoefficientsScreen
                // builds FilteringCoefficientScreen, without the plural s.
                case ScreenKey.EtrayTrackerScreen:
                    return new gui.screen.EtrayTrackerScreen(size, etrayScreen);
                case ScreenKey.FilterSelectionScreen:
                    return new gui.screen.FilterSelectionScreen(size, etrayScreen);
                case ScreenKey.FilterPropertiesScreen:
                    return new gui.screen.FilterPropertiesScreen(size, etrayScreen);
                case ScreenKey.FilteringCutoffScreen:
                    return new gui.screen.FilteringCutoffScreen(size, etrayScreen);
                case ScreenKey.FilteringMethodScreen:
                    return new gui.screen.FilteringMethodScreen(size, etrayScreen);
                case ScreenKey.FilteringCoefficientsScreen:
                    return new gui.screen.FilteringCoefficientScreen(size, etrayScreen);
                case ScreenKey.FilteringKValueScreen:
                    return new gui.screen.FilteringKValueScreen(size, etrayScreen);
                case ScreenKey.ZeroETrayTrackerItemScreen:
                    return new gui.screen.ZeroETrayTrackerItemScreen(size, etrayScreen);

                // Calibration selection and scope calibration are MeasuringMethods classes.
                case ScreenKey.CalibrateSelectionScreen:
                    return new MeasuringMethods.CalibrateSelectionScreen(size, etrayScreen);

                case ScreenKey.ScopeCalibrationScreen:
                    return new MeasuringMethods.ScopeCalibrationScreen(size, etrayScreen);

                // The pinpointing surge rate limit and duty cycle screens are separate from the
                // PinpointingSurgeRateScreen above.
                case ScreenKey.PinpointingSurgeRateLimitScreen:
                    return new gui.screen.PinpointingSurgeRateLimitScreen(size, etrayScreen);
                case ScreenKey.PinpointingDutyCycleScreen:
                    return new gui.screen.PinpointingDutyCycleScreen(size, etrayScreen);
                case ScreenKey.TDRModeScreen:
                    return new gui.screen.TDRModeScreen(size, etrayScreen);

                // Both BurnARM classes in these last cases come from the Screens.Burning
                // namespace.
                case ScreenKey.BurnARMSelectVoltageScreen:
                    return new etray_core.Screens.Burning.BurnARMSelectVoltageScreen(size, etrayScreen);

                // BurnARMChargingScreen builds BurnARMTestScreen and passes the key on, so the
                // test screen receives that it was opened for the charging key.
                case ScreenKey.BurnARMChargingScreen:
                    return new etray_core.Screens.Burning.BurnARMTestScreen(key, size, etrayScreen);

                // Any ScreenKey value without a case reaches here, including an integer cast to
                // ScreenKey that names no member. The exception is the base System.Exception type,
                // so only a handler for Exception catches it. Its message is the key's ToString
                // followed by the fixed text, so a member named X gives "X undefined in
                // ScreenFactory!" and an unnamed value shows as its number.
                default:
                    throw new Exception(key + " undefined in ScreenFactory!");
            }
        }
    }
}
