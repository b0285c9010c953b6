using System;
using System.Drawing;
using etray_core;
using etray_core.MeasuringMethods;
using Xunit;
using Screen = etray_core.Screen;

namespace etray.tests.Core
{
    /// <summary>
    /// The measuring screen's state handed to the next screen and back.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class MeasuringScreenStateTests : IDisposable
    {
        private readonly EtrayScreen etrayScreen;

        public MeasuringScreenStateTests()
        {
            Settings settings = CoreSettings.Fresh(Const.UnitType.UN_SmartThump_V2, 20, 20, 16);
            settings.DisplaySize = new System.Drawing.Size(640, 480);
            settings.SimulateBackend = true;
            HardwareController hw = new HardwareController();
            HardwareControllerSingleton.setInstance(hw);
            hw.init();
            etrayScreen = new EtrayScreen();
            etrayScreen.Show();
        }

        public void Dispose()
        {
            etrayScreen.Close();
            HardwareControllerSingleton.makeNull();
            SettingsSingleton.makeNull();
        }

        /// <summary>
        /// Back from the trace memory with no trace chosen, a TDR screen whose cable end was
        /// confirmed shows the trace with the buttons after the confirmation, and hands the
        /// confirmation on again when it opens the trace memory.
        /// </summary>
        [Fact]
        public void ConfirmedCableEndIsKeptInTheSavedScreenState()
        {
            ScreenKeyValueMap back = new ScreenKeyValueMap();
            back.Add(MeasuringMethodScreen.KEY_MEASURING_SETTINGS, new MeasuringMethodScreen.LocateScreenState { JustTDRCableEndConfirmed = true });
            back.Add(MeasuringMethodScreen.KEY_SELECTED_OPTION, Const.Option.NONE);
            Screen screen = ScreenFactory.create(ScreenKey.SmartThumpTDR, etrayScreen.ClientRectangle.Size, etrayScreen);
            ScreenKeyValueMap left = null;
            screen.processEvent += (s, e) => left = (ScreenKeyValueMap)((ScreenEventArgs)e).StatePersistenz;
            Assert.True(Poll.Until(() => HardwareControllerSingleton.getInstance().HardwareState == HardwareState.INIT_OK));
            screen.initializeScreen(back);
            screen.focus();

            Assert.True(Poll.Until(() => Description() == Screen.getMessage("General.LeaveTest"), screen.update), Description());
            screen.upPressEvent(null, EventArgs.Empty);
            screen.okReleaseEvent(null, EventArgs.Empty); // adjust manually
            Assert.True(Poll.Until(() => Description() == Screen.getMessage("General.Continue"), screen.update), Description());
            string open = Screen.getMessage("LocateOption.Description.OpenTraceMemory");
            for (int i = 0; i < 20 && Description() != open; i++)
            {
                screen.downPressEvent(null, EventArgs.Empty);
            }
            screen.okReleaseEvent(null, EventArgs.Empty);
            Assert.True(Poll.Until(() => left != null, screen.update), Description());
            Assert.True(((MeasuringMethodScreen.LocateScreenState)left.Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS)).JustTDRCableEndConfirmed);
        }

        /// <summary>
        /// A trace box that grows after its first paint draws the trace at the new width, and
        /// leaves the trace free for the next paint.
        /// </summary>
        [Fact]
        public void TraceBoxRedrawsTheTraceAfterGrowingWider()
        {
            Util.TraceData trace = new Util.TraceData(SettingsSingleton.getInstance().TdrRangeSize);
            for (int i = 0; i < trace.TraceBuffer.Length; i++)
            {
                trace.TraceBuffer[i] = (byte)(i % 2 == 0 ? 100 : 160); // a zig-zag: every sample a new line
            }
            trace.Count = trace.TraceBuffer.Length;
            trace.Filled = true;
            using (TracePlotterPictureBox box = new TracePlotterPictureBox())
            using (Bitmap bitmap = new Bitmap(600, 200))
            {
                box.TraceContainer = new TraceContainer { PrimaryWellTrace = trace };
                box.setSize(new Size(150, 200));
                box.DrawToBitmap(bitmap, new Rectangle(0, 0, 150, 200));
                box.setSize(new Size(600, 200));
                box.DrawToBitmap(bitmap, new Rectangle(0, 0, 600, 200));
                Assert.False(trace.Locked);
            }
        }

        // the text under the navigation buttons
        private string Description()
        {
            return ((TextLabel)etrayScreen.Controls["descriptionLabel"]).Text;
        }
    }
}
