namespace etray_core
{
    public static partial class Util
    {
        public static partial class HVPS
        {
            /// <summary>
            /// Picks the URef monitor for a unit.
            /// </summary>
            public static class URefMonitorFactory
            {
                /// <summary>
                /// Units that need a reference start-up delay get the sampling monitor with the
                /// configured ignore time; all others rely on the tray's flags. Overtemperature
                /// is only reported where the unit has the detection and it is switched on.
                /// </summary>
                /// <param name="voltage">The unit voltage (the hipot voltage on SmartThumps, as
                /// UnitConfig.Voltage gives it).</param>
                public static AbstractURefMonitor createURefMonitor(Const.UnitType unitType, short voltage, short thVoltage)
                {
                    Settings settings = SettingsSingleton.getInstance();
                    Settings.UnitConfig current = settings.UnitSettings;

                    Settings.UnitConfig unit = new Settings.UnitConfig();
                    unit.UnitType = unitType;
                    unit.Voltage = voltage;
                    unit.HiVoltage = voltage;
                    unit.ThVoltage = thVoltage;
                    unit.DualStage = current.DualStage;
                    unit.OvertempDetection = current.OvertempDetection;

                    bool overtempDetection = current.OvertempDetection && PossibleHardwareConfigurations.isOvertempDetectionAvailable(unit);

                    if (PossibleHardwareConfigurations.isVRefStartupDelayRequired(unit))
                    {
                        return new SampledURefMonitor(current.VRefStartIgnoreSeconds * 1000, overtempDetection, settings.FullVoltageMon);
                    }
                    return new ReportedURefMonitor(overtempDetection);
                }
            }
        }
    }
}
