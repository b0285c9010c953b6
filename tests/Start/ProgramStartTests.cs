using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using etray_core;
using etray.tests.Core;
using Xunit;

namespace etray.tests.Start
{
    [Collection(CoreSettings.Name)]
    public class ProgramStartTests
    {
        private static string ActiveScreen(ViewController viewController)
        {
            try
            {
                return viewController.ScreenName;
            }
            catch (NullReferenceException)
            {
                return null; // no screen active yet
            }
        }

        /// <summary>
        /// Joins the classes as Main does, with the settings file shipped beside the program
        /// (simulated unit), and waits for the main menu. From there the burn-down voltage screen
        /// pressed OK twice before it is left still starts the burn-down test. (The view
        /// controller's timer outlives its window, which ends the program; it is stopped here so
        /// that it does not run on into later tests.)
        /// </summary>
        [Fact]
        public void MainBringsUpTheMainMenuOnTheMainWindow()
        {
            HardwareController hw = ShippedUnit();
            Assert.True(SettingsSingleton.getInstance().SimulateBackend);
            EtrayScreen etrayScreen = new EtrayScreen();
            ViewController viewController = new ViewController(etrayScreen, hw);
            try
            {
                etrayScreen.Show();
                Poll.Until(() => hw.HardwareState == HardwareState.INIT_OK && ActiveScreen(viewController) == "MainScreen");
                Assert.Equal(HardwareState.INIT_OK, hw.HardwareState);
                Assert.Equal("MainScreen", ActiveScreen(viewController));
                // the menu list is on the window
                Assert.Contains(etrayScreen.Controls.Cast<Control>(), c => c.Visible && c is ScrollingItemList);

                viewController.activateScreen(ScreenKey.BurningSelectVoltageScreen);
                Assert.True(Poll.Until(() => ActiveScreen(viewController) == "BurningSelectVoltageScreen"), ActiveScreen(viewController));
                for (int i = 0; i < 2; i++)
                {
                    viewController.userEvent(etrayScreen, new KeyDownEventArgs(new KeyEventArgs(Keys.Enter)));
                    viewController.userEvent(etrayScreen, new KeyUpEventArgs(new KeyEventArgs(Keys.Enter)));
                }
                Assert.True(Poll.Until(() => ActiveScreen(viewController) != "BurningSelectVoltageScreen"));
                Assert.Equal("BurningTestScreen", ActiveScreen(viewController));
            }
            finally
            {
                Close(etrayScreen, viewController);
            }
        }

        /// <summary>
        /// The settings file shipped beside the program (simulated unit), as Main reads it: other
        /// tests store their own settings there.
        /// </summary>
        internal static HardwareController ShippedUnit()
        {
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "001_etraycore", "data", "etray-settings.xml");
            File.Copy(shipped, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "etray-settings.xml"), true);
            SettingsSingleton.makeNull();
            HardwareControllerSingleton.makeNull();
            return HardwareControllerSingleton.getInstance();
        }

        internal static void Close(EtrayScreen etrayScreen, ViewController viewController)
        {
            etrayScreen.Close();
            ((Timer)typeof(ViewController).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewController)).Stop();
            HardwareControllerSingleton.makeNull();
            SettingsSingleton.makeNull();
        }
    }
}
