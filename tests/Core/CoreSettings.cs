using System.Globalization;
using System.Threading;
using etray_core;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// The program keeps its settings, memory and hardware controller in process-wide singletons,
    /// so every test class that reads them runs in this one collection, one test at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CoreSettings
    {
        public const string Name = "etray_core singletons";

        /// <summary>
        /// Fresh default settings (the settings file is not loaded) with the unit given.
        /// </summary>
        public static Settings Fresh(Const.UnitType unitType = Const.UnitType.UN_NONE, short voltage = 0,
            short hiVoltage = 0, short thVoltage = 0, bool dualStage = false)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            Settings s = new Settings();
            SettingsSingleton.setInstance(s);
            s.UnitSettings.UnitType = unitType;
            s.UnitSettings.Voltage = voltage;
            s.UnitSettings.HiVoltage = hiVoltage;
            s.UnitSettings.ThVoltage = thVoltage;
            s.UnitSettings.DualStage = dualStage;
            return s;
        }
    }
}
