/*
 * Builds the input/output test menu from hard-coded English labels rather than translations. The
 * microSD and USB test entries are always present. The motor test entry appears only in
 * development run mode on certain unit variants, and Return is added last.
 */
using System.Drawing;

namespace etray_core.gui.screen
{
    public class IOTestScreen : DefaultScrollingMenuScreen
    {

        public enum Field
        {
            microSDTests, USBTests, MotorTests, Return
        }

        public IOTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.IOTestScreen, size, etrayScreen)
        {
            this.menuItems.Add(new MenuItem()
            {
                key = Field.microSDTests,
                value = "microSD Card Tests",
                text = "read/write tests for microSD card"
            });

            this.menuItems.Add(new MenuItem()
            {
                key = Field.USBTests,
                value = "USB Tests",
                text = "read/write tests for USB"
            });

            // The motor test entry needs both development run mode and a match on one of the six
            // UnitDecoder checks below. In any other run mode it is skipped without checking the
            // unit at all.
            if (SettingsSingleton.getInstance().DefaultRunMode == Settings.RunMode.Development)
            {
                if (Util.UnitDecoder.isSmartThump25() || Util.UnitDecoder.isSmartThump16_20V2() ||
                    Util.UnitDecoder.isMThump5_SingleStage() || Util.UnitDecoder.isEZThumpV2_3KV_Dual() ||
                    Util.UnitDecoder.isEZThumpV3_3KV_Dual() || Util.UnitDecoder.isSmartThump16())
                {
                    this.menuItems.Add(new MenuItem()
                    {
                        key = Field.MotorTests,
                        value = "Motor Tests",
                        text = "Actuate the motors"
                    });
                }
            }

            this.menuItems.Add(new MenuItem()
            {
                key = Field.Return,
                value = "Return",
                text = "Return to Settings Screen"
            });

        }

        public override void initializeScreen()
        {
            // Same navigation setup as the other menu screens: base initialization, then the down
            // label on and the up label off.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

    }
}
