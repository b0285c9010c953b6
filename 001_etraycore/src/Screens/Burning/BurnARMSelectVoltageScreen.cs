/*
 * Voltage selection screen for BurnARM that reuses the burning voltage screen with its own screen
 * key and a caption from the message table.
 */
namespace etray_core.Screens.Burning {

    using etray_core.gui.screen;

    public class BurnARMSelectVoltageScreen: BurningSelectVoltageScreen {

        public BurnARMSelectVoltageScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.BurnARMSelectVoltageScreen, size, etrayScreen) {
                captionText = Screen.getMessage("BurnARM.Caption");
        }
    }
}
