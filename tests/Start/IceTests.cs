/*
 * Drives the impulse current measurement through the view controller as a user would, sending key
 * presses to the simulated unit from the shipped settings. After charging, releasing and
 * capturing, it reads the measuring screen's trace container by reflection, snapshots the captured
 * samples and gain index, raises the gain twice, then opens the trace shift, and checks that both
 * are still the snapshot's values. Helpers read the description label and the active screen's
 * caption to wait for each step before the next key.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using etray_core;
using etray.tests.Core;
using Xunit;
using Screen = etray_core.Screen;

namespace etray.tests.Start
{
    /// <summary>
    /// The impulse current measurement, from the voltage choice on, with the simulated unit.
    /// </summary>
    [Collection(CoreSettings.Name)]
    public class IceTests
    {
        /// <summary>
        /// Set by the test so the helper methods can reach the window and controller.
        /// </summary>
        private EtrayScreen etrayScreen;
        private ViewController viewController;

        /// <summary>
        /// Charged, released and captured, the trace keeps its capture and gain when the user
        /// raises the gain and then shifts the trace.
        /// </summary>
        [Fact]
        public void ShiftingTheTraceKeepsTheCapture()
        {
            HardwareController hw = ProgramStartTests.ShippedUnit();
            etrayScreen = new EtrayScreen();
            viewController = new ViewController(etrayScreen, hw);
            try
            {
                etrayScreen.Show();
                // No screen is activated until the simulated hardware reports INIT_OK.
                Assert.True(Poll.Until(() => hw.HardwareState == HardwareState.INIT_OK));
                viewController.activateScreen(ScreenKey.ICESelectVoltageScreen);
                Assert.True(Poll.Until(() => viewController.ScreenName == "ICESelectVoltageScreen"));
                Press(Keys.Enter);
                // Each Enter advances one step; the description text shows which step is now
                // active.
                Assert.True(Poll.Until(() => Description() == Screen.getMessage("charging.start.description")), Description());
                Press(Keys.Enter);
                Assert.True(Poll.Until(() => Description() == Screen.getMessage("General.ReleaseHV.ByButton")), Description());
                Press(Keys.Enter);
                Assert.True(Poll.Until(() => Description() == Screen.getMessage("ICE.adjustbyautomatic")), Description());

                TraceContainer traces = (TraceContainer)typeof(etray_core.MeasuringMethods.MeasuringMethodScreen)
                    .GetField("traceContainer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ActiveScreen());
                // Cloned so the final check compares against the capture as it was, not the live
                // array.
                byte[] captured = (byte[])traces.FaultTrace.TraceBuffer.Clone();
                int gainIndex = (int)traces.FaultTrace.GainIndex;
                Choose(Screen.getMessage("Locate.AdjustManually"));
                Assert.True(Poll.Until(() => Description() == Screen.getMessage("General.Continue")), Description());
                Choose(Screen.getMessage("LocateOption.Description.Gain"));
                Assert.True(Poll.Until(() => Caption().StartsWith("Gain")), Caption());
                // Two right presses, each waited out until the caption changes, so both are taken.
                for (int i = 0; i < 2; i++)
                {
                    string gain = Caption();
                    Press(Keys.Right);
                    Assert.True(Poll.Until(() => Caption() != gain), Caption());
                }
                Press(Keys.Enter);
                Assert.True(Poll.Until(() => Description() == Screen.getMessage("General.Continue")), Description());
                Choose(Screen.getMessage("LocateOption.Description.MoveTrace"));
                Assert.True(Poll.Until(() => Caption().StartsWith("Trace offset")), Caption());
                // Neither raising the gain nor opening the shift may alter the captured samples or
                // the gain index.
                Assert.Equal(captured, traces.FaultTrace.TraceBuffer);
                Assert.Equal(gainIndex, (int)traces.FaultTrace.GainIndex);
            }
            finally
            {
                // Stops the controller's timer and nulls the singletons even when an assert fails.
                ProgramStartTests.Close(etrayScreen, viewController);
            }
        }

        // turns the knob left until the text under the buttons is the one given, then presses it
        private void Choose(string description)
        {
            // At most 40 left turns; each waits for the description to change before the next.
            for (int i = 0; i < 40 && Description() != description; i++)
            {
                string shown = Description();
                Press(Keys.Left);
                Poll.Until(() => Description() != shown);
            }
            // Fails here if 40 turns never reached the wanted option.
            Assert.Equal(description, Description());
            Press(Keys.Enter);
        }

        private void Press(Keys key)
        {
            // Key down and key up both go through the controller, then pending messages are
            // processed.
            viewController.userEvent(etrayScreen, new KeyDownEventArgs(new KeyEventArgs(key)));
            viewController.userEvent(etrayScreen, new KeyUpEventArgs(new KeyEventArgs(key)));
            Application.DoEvents();
        }

        private Screen ActiveScreen()
        {
            return (Screen)typeof(ViewController).GetField("activeScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewController);
        }

        private string Caption()
        {
            return ActiveScreen().CaptionLabel.Text;
        }

        // the text under the navigation buttons
        private string Description()
        {
            return ((TextLabel)etrayScreen.Controls["descriptionLabel"]).Text;
        }
    }
}
