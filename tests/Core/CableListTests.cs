using System.IO;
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

        /// <summary>
        /// An instruction file whose TDR mode holds only a trace screen, with its text before the
        /// live trace switch: the text and the switch are both read, and the mode has no actions.
        /// </summary>
        [Fact]
        public void InstructionTraceScreenKeepsItsTextBeforeTheLiveTraceSwitch()
        {
            string file = Path.Combine(CoreSettings.Fresh().InstructionsPath, "TraceScreen.xml");
            File.WriteAllText(file, "<instructions unitname=\"Test\"><mode type=\"tdr\">"
                + "<screen type=\"tdrtrace\" cancancel=\"yes\" cangoback=\"no\">Watch the trace.<livetrace>true</livetrace></screen>"
                + "</mode></instructions>");
            try
            {
                Mode tdr = new InstructionFileReader().parse("TraceScreen.xml", false).getModeByKey("tdr");
                TdrTraceInstructionScreen screen = (TdrTraceInstructionScreen)Assert.Single(tdr.InstructionScreens);
                Assert.Equal("Watch the trace.", screen.Message);
                Assert.True(screen.Livetrace);
                Assert.Null(tdr.getActionByKey("prepare"));
            }
            finally
            {
                File.Delete(file);
                SettingsSingleton.makeNull();
            }
        }
    }
}
