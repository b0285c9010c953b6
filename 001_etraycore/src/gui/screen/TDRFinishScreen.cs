/*
 * Builds the TDR finish menu, registered under ScreenKey.TDRLeaveChoiseScreen, with Leave and
 * Locate entries and an optional Sectionalizing entry. Unlike the other menus here, it has no
 * Return entry.
 */
using System.Drawing;
using etray_analyze;
using System.Windows.Forms;
using static etray_core.Util;

namespace etray_core.gui.screen
{
    class TDRFinishScreen : DefaultScrollingMenuScreen
    {
        public enum Field
        {
            Leave, Locate, Sectionalizing
        };

        public TDRFinishScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.TDRLeaveChoiseScreen, size, etrayScreen)
        {
            this.menuItems.Add(new MenuItem() { key = Field.Leave, value = Screen.getMessage("TDRFinish.Leave"),
                text = Screen.getMessage("TDRFinish.Leave.Description") });
            this.menuItems.Add(new MenuItem() { key = Field.Locate, value = Screen.getMessage("TDRFinish.Locate"),
                text = Screen.getMessage("TDRFinish.Locate.Description") });
            // Sectionalizing is offered only when the unit setting is positive; a value of 0 or
            // below leaves just Leave and Locate.
            if (Screen.getSettings().UnitSettings.Sectionalizing > 0)
            {
                this.menuItems.Add(new MenuItem()
                    {
                        key = Field.Sectionalizing,
                        value = Screen.getMessage("TDRFinish.Sectionalizing"),
                        text = Screen.getMessage("TDRFinish.Sectionalizing.Description")
                    });
            }
        }

        public override void initializeScreen()
        {
            // Base initialization runs first, then the down label is turned on and the up label
            // off.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

    }
}
