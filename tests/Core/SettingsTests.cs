using System;
using System.IO;
using System.Reflection;
using etray_core;
using etray_core.gui.screen;
using Xunit;

namespace etray.tests.Core
{
    /// <summary>
    /// The unit settings the user or service changes, as they are stored and come back.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class SettingsTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "etray-settings-" + Guid.NewGuid());

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            SettingsSingleton.makeNull();
        }

        /// <summary>
        /// A unit change made through a clone of the unit settings keeps the values it does not
        /// touch, and the sheath voltage of a unit without hipot and thumping voltages comes back
        /// after a restart.
        /// </summary>
        [Fact]
        public void StoredUnitSettingsComeBackOnReload()
        {
            Settings stored = InFolder(CoreSettings.Fresh(Const.UnitType.UN_EZThump, 4));
            stored.UnitSettings.BurnARMCooldownMinutes = 3;
            stored.UnitSettings.LowPassFilteringKValue = 0.4;
            stored.SheathVoltage = 2.5;
            stored.ChangedUnitSettings = stored.UnitSettings.Clone;
            stored.store();

            Settings loaded = InFolder(new Settings());
            SettingsSingleton.setInstance(loaded);
            loaded.load();
            Assert.Equal(Const.UnitType.UN_EZThump, loaded.UnitSettings.UnitType);
            Assert.Equal(3, loaded.UnitSettings.BurnARMCooldownMinutes);
            Assert.Equal(0.4, loaded.UnitSettings.LowPassFilteringKValue);
            Assert.Equal(2.5, loaded.SheathVoltage);
        }

        /// <summary>
        /// The filter's k value changes only when the user confirms it with ok.
        /// </summary>
        [Fact]
        public void FilterKValueIsTakenOnlyOnOk()
        {
            Settings settings = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            settings.DisplaySize = new System.Drawing.Size(640, 480);
            EtrayScreen etrayScreen = new EtrayScreen();
            try
            {
                etray_core.Screen screen = ScreenFactory.create(ScreenKey.FilteringKValueScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
                ScreenKeyValueMap map = new ScreenKeyValueMap();
                map.Add(FilterParameters.FILTER_SELECTION, FilterSelection.HighPass);
                screen.initializeScreen(map);
                screen.focus();
                screen.downPressEvent(null, EventArgs.Empty);
                Assert.Equal(Const.TDR_KVALUE_MAX, settings.UnitSettings.HighPassFilteringKValue);
                screen.okReleaseEvent(null, EventArgs.Empty);
                Assert.Equal(Const.TDR_KVALUE_MAX - Const.TDR_KVALUE_INCREMENT, settings.UnitSettings.HighPassFilteringKValue, 6);
            }
            finally
            {
                etrayScreen.Close();
            }
        }

        // the settings file of this test's own folder
        private Settings InFolder(Settings settings)
        {
            typeof(Settings).GetField("configPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, folder + Path.DirectorySeparatorChar);
            return settings;
        }
    }
}
