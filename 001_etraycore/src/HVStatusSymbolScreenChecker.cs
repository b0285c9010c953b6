/*
 * Decides whether the HV status symbol is hidden on a screen by looking the screen key up in a
 * fixed list. The list names the main screen and the settings, setup, cable list, trace list, unit
 * settings, calibration, test, log, filtering and locate configuration screens. Any screen key not
 * named in it keeps the symbol. The class holds no state beyond the list, so one instance can
 * serve every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public class HVStatusSymbolScreenChecker
    {
        /// <summary>
        /// Only membership matters, so order and duplicates change nothing, and Contains scans the
        /// list from the start on each call. The field is protected and mutable, so a subclass can
        /// add or remove screens, for example in its constructor. That changes the result of every
        /// call on that instance.
        /// </summary>
        protected List<ScreenKey> _hideHVSymbolForTheseScreens = new List<ScreenKey>
        {
            ScreenKey.Main,
            ScreenKey.SettingsAuthenticationScreen,
            ScreenKey.SettingsAuthenticationFaildScreen,
            ScreenKey.SettingsMain,
            ScreenKey.SetupDate,
            ScreenKey.RunModeScreen,
            ScreenKey.SetupLanguage,
            ScreenKey.MeasurementSettingsScreen,
            ScreenKey.SetupMeasuringUnitLength,
            ScreenKey.SetupMeasuringRateFactor,
            ScreenKey.MeasurementSettingsV2,
            ScreenKey.MeasurementSettingsNVP,
            ScreenKey.TDRModeScreen,
            ScreenKey.MeasurementSettingsRange,
            ScreenKey.MeasurementStartAutomaticScreen,
            ScreenKey.MeasurementVoltageAutomaticScreen,
            ScreenKey.SheathVoltageLimitScreen,
            ScreenKey.ContinouosHipotOnOffScreen,
            ScreenKey.SetupStartMarkerScreen,
            ScreenKey.CableListOptionScreen,
            ScreenKey.CableListSetupScreen,
            ScreenKey.CableListImportScreen,
            ScreenKey.CableListExportScreen,
            ScreenKey.CableListDeleteScreen,
            ScreenKey.DefaultUserModeScreen,
            ScreenKey.LogoSettings,
            ScreenKey.SystemBackLightSettingsScreen,
            ScreenKey.SystemShutdownTimeoutSettingScreen,
            ScreenKey.TraceListFunctionScreen,
            ScreenKey.ExportTraceToUSBScreen,
            ScreenKey.DeleteTraceScreen,
            ScreenKey.SoftwareUpdate,
            ScreenKey.SystemInformationScreen,
            ScreenKey.ChangeCustomPasswordPin,
            ScreenKey.UnitSettingsScreen,
            ScreenKey.UnitSettingsUnitChoiceScreen,
            ScreenKey.UnitSettingsSTHipotVoltageScreen,
            ScreenKey.UnitSettingsSTThumpingVoltageScreen,
            ScreenKey.UnitSettingsDualStageScreen,
            ScreenKey.UnitSettingsHipotBurningDualRangeScreen,
            ScreenKey.UnitSettingsOvertempDetectionScreen,
            ScreenKey.UnitSettingsVrefIgnoreSecScreen,
            ScreenKey.UnitSettingsCapacitorScreen,
            ScreenKey.UnitSettingsCaptureBoardScreen,
            ScreenKey.UnitSettingsCapOverpressureScreen,
            ScreenKey.UnitSettingsHVPSCutoffScreen,
            ScreenKey.UnitSettingsHipotScreen,
            ScreenKey.UnitSettingsLocateScreen,
            ScreenKey.UnitSettingsSectionalizingScreen,
            ScreenKey.UnitSettingsThumpingScreen,
            ScreenKey.UnitSettingsLongDischargeTimeScreen,
            ScreenKey.UnitSettingsUpgradeScreen,
            ScreenKey.UnitSettingsTDRScreen,
            ScreenKey.UnitSettingsSheathfaultScreen,
            ScreenKey.UnitSettingsBrennenScreen,
            ScreenKey.UnitSettingsSheathtestScreen,
            ScreenKey.UnitSettingsICEScreen,
            ScreenKey.CalibrateSelectionScreen,
            ScreenKey.CalibrateTdrBoardScreen,
            ScreenKey.ScopeCalibrationScreen,
            ScreenKey.EtrayTrackerScreen,
            ScreenKey.SerialNumberInputScreen,
            ScreenKey.LogfileScreen,
            ScreenKey.LogfileCopyToUSBScreen,
            ScreenKey.LoglevelSetupScreen,
            ScreenKey.IOTestScreen,
            ScreenKey.MicroSDCardTestScreen,
            ScreenKey.USBTestScreen,
            ScreenKey.LocateOptionSettingsScreen,
            ScreenKey.FilterSelectionScreen,
            ScreenKey.FilterPropertiesScreen,
            ScreenKey.FilteringCutoffScreen,
            ScreenKey.FilteringMethodScreen,
            ScreenKey.FilteringKValueScreen,
            ScreenKey.FilteringCoefficientsScreen,
            ScreenKey.LocateOptionSettingsSelectModeScreen,
            ScreenKey.LocateOptionSettingsSelectOptionScreen,
            ScreenKey.LocateConfigExportScreen,
            ScreenKey.LocateConfigImportScreen,
            ScreenKey.SystemMemInfoScreen
        };

        /// <summary>
        /// Returns true exactly when the key is in the list. For example, ScreenKey.Main gives true
        /// and any key not listed gives false.
        /// </summary>
        public bool shouldHideSymbolForScreen(ScreenKey screenKey)
        {
            if (_hideHVSymbolForTheseScreens.Contains(screenKey))
            {
                return true;
            }
                        
            return false;
        }
    }
}
