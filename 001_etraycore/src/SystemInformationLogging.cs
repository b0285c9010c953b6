/*
 * Builds the system information block of the log: device type, software and firmware, board
 * details, serial number, hardware options, enabled features, battery level and shot counter.
 * GetInfo reads the hardware controller and settings singletons, appends a header line and then
 * one formatted line per item through the SystemLogging base helpers, and returns the accumulated
 * Info.
 */
using System;
using static etray_core.Util;

namespace etray_core
{
    public class SystemInformationLogging: SystemLogging
    {
        protected override string Header
        {
            get
            {
                // Heading text this logger supplies to the SystemLogging base.
                return "System Information";
            }
        }

        protected override string LinePrefix
        {
            get
            {
                // Prefix text supplied to the base: seven tabs followed by a dash.
                return "\t\t\t\t\t\t\t- ";
            }
        }

        public override string GetInfo(string header)
        {
            HardwareController hwController = HardwareControllerSingleton.getInstance();

            // When the unit supports a battery but reports none, no block is built and null is
            // returned, so callers must allow for null.
            if (hwController.BatteryChargeLevel == Const.BatteryCharge.BAT_NO_BATTERY && hwController.SupportsBattery)
            {
                return null;
            }

            Settings settings = SettingsSingleton.getInstance();
            AddLine(header + ": ");
            AddFormattedLine("Device: " + Format.formatUnitTypeName(settings.UnitSettings.UnitType));
            // Firmware is shown as SwVersion.SwRelease, or N/A when no board info has been read;
            // the board revision line below uses the same fallback.
            AddFormattedLine("SW " + Const.SW_VERSION + " / FW " + (hwController.BoardInfo == null ? "N/A" : hwController.BoardInfo.SwVersion.ToString() + "." + hwController.BoardInfo.SwRelease.ToString()));
            AddFormattedLine("TDR board: " + settings.UnitSettings.CaptureBoardType);
            AddFormattedLine("Ctrl Board Rev: " + (hwController.BoardInfo == null ? "N/A" : hwController.BoardInfo.BoardRevision.ToString()));
            
            uint guiHWVersion = new GuiHwInformation().GetGuiHwVersion();
            // The upper 16 bits go before the dot and the lower 16 bits after it, so 0x00020005
            // prints as 2.5, while 0 prints N/A.
            AddFormattedLine("Core: " + (guiHWVersion == 0 ? "N/A" : (guiHWVersion >> 16 & 0xffff).ToString() + "." + (guiHWVersion & 0xffff).ToString()));
            AddFormattedLine("S/N: " + settings.SerialNumber);

            // Each option or feature below is listed only when the unit type can have it and the
            // setting enables it. The order of these checks fixes the order of the lines.
            if (PossibleHardwareConfigurations.isVoltageNeeded(settings.UnitSettings.UnitType))
            {
                AddFormattedLine("Voltage: " + settings.UnitSettings.Voltage + "KV");
            }
            if (PossibleHardwareConfigurations.isCapacitorNeeded(settings.UnitSettings.UnitType))
            {
                AddFormattedLine("Capacitor: " + settings.UnitSettings.Capacitor + "J");
            }
            
            // Dual-stage availability also depends on the configured voltage, and the same check
            // gates the hipot-burn dual-range line.
            if (PossibleHardwareConfigurations.isDualStageNeeded(settings.UnitSettings.UnitType, settings.UnitSettings.Voltage) && settings.UnitSettings.DualStage)
            {
                AddFormattedLine("Dual Stage");
            }
            if (PossibleHardwareConfigurations.isDualStageNeeded(settings.UnitSettings.UnitType, settings.UnitSettings.Voltage) && settings.UnitSettings.HipotBurningDualRange)
            {
                AddFormattedLine("Hipot Burn Dual Range");
            }
            if (PossibleHardwareConfigurations.isOvertempDetectionAvailable(settings.UnitSettings) && settings.UnitSettings.OvertempDetection)
            {
                AddFormattedLine("Overtemp. Detection");
            }
            if (PossibleHardwareConfigurations.isBackfeedNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Backfeed)
            {
                AddFormattedLine("Backfeed");
            }
            // Extended range is listed from the setting alone, whatever the unit type.
            if (settings.UnitSettings.ExtendedRange)
            {
                AddFormattedLine("Extended Range");
            }

            if (PossibleHardwareConfigurations.isHipotNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Hipot)
            {
                AddFormattedLine("HIPOT");
            }

            if (PossibleHardwareConfigurations.isLocateNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Locate)
            {
                AddFormattedLine("LOCATE");
            }
            if (PossibleHardwareConfigurations.isBurnARMNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.BurnARM)
            {
                AddFormattedLine("BURN LOCATE");
            }

            // Sectionalizing is numeric here and is listed only when above zero.
            if (PossibleHardwareConfigurations.isSectionalizingNeeded(settings.UnitSettings.UnitType) && (settings.UnitSettings.Sectionalizing > 0))
            {
                AddFormattedLine("SECTIONALIZING");
            }
            
            if (PossibleHardwareConfigurations.isICENeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.ICE)
            {
                AddFormattedLine("ICE");
            }
            if (PossibleHardwareConfigurations.isSheathfaultNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Sheathfault)
            {
                AddFormattedLine("SHEATHFAULT");
            }
            if (PossibleHardwareConfigurations.isSheathtestNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Sheathtest)
            {
                AddFormattedLine("SHEATH TEST");
            }
            if (PossibleHardwareConfigurations.isThumpingNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Thumping)
            {
                AddFormattedLine("THUMPING");
            }
            if (PossibleHardwareConfigurations.isBurningNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.Burning)
            {
                AddFormattedLine("BURNING");
            }

            if (PossibleHardwareConfigurations.isTDRNeeded(settings.UnitSettings.UnitType) && settings.UnitSettings.TDR)
            {
                AddFormattedLine("TDR");
            }

            // The battery level line appears only for units that support a battery.
            if (hwController.SupportsBattery)
            {
                AddFormattedLine("Battery level: " + hwController.BatteryChargeLevel);
            }

            // The shot counter, read from the tracker's can.cmd.releaseshoot value, is left out
            // for the TDR3050/3090 and TDR3060 units.
            if (!Util.UnitDecoder.isTDR3050_3090() && !Util.UnitDecoder.isTDR3060())
            {
                AddFormattedLine("Shot Counter: " + ETrayTrackerSingleton.getInstance().currentvalue("can.cmd.releaseshoot"));
            }

            return Info;
        }
    }
}
