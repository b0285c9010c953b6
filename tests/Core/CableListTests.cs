using System.Linq;
using etray_core;
using etray_core.gui.screen;
using Xunit;

namespace etray.tests.Core
{
    [Collection(CoreSettings.Name)]
    public class CableListTests
    {
        /// <summary>
        /// The cable list screen names each cable of the selected list by its attributes, then its
        /// velocity.
        /// </summary>
        [Fact]
        public void CableRowsShowTypeAndVelocity()
        {
            CoreSettings.Fresh().DisplaySize = new System.Drawing.Size(640, 480);
            EtrayScreen etrayScreen = new EtrayScreen();
            etrayScreen.Show();
            try
            {
                Screen screen = ScreenFactory.create(ScreenKey.CableListScreen, etrayScreen.ClientRectangle.Size, etrayScreen);
                screen.initializeScreen();
                ScrollingItemList rows = etrayScreen.Controls.OfType<ScrollingItemList>().First(c => c.Visible);
                Assert.Equal("N;XLPE 15kV;84.0m/µs", rows.Current.Value);
            }
            finally
            {
                etrayScreen.Close();
                SettingsSingleton.makeNull();
            }
        }
    }
}
