/*
 * A scrolling menu that lets the user open the low-pass or high-pass filter settings or return.
 * The key of each entry is a FilterSelection value, the same enum that the filter setting screens
 * and factories switch on.
 */
using System.Windows.Forms;
using System.Drawing;

namespace etray_core.gui.screen
{
    class FilterSelectionScreen : DefaultScrollingMenuScreen
    {
        public FilterSelectionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilterSelectionScreen, size, etrayScreen)
        {
            menuItems.Add(new MenuItem()
            {
                key = FilterSelection.LowPass,
                value = "Low Pass Filtering",
                text = "Modify LPF Settings"
            });

            menuItems.Add(new MenuItem()
            {
                key = FilterSelection.HighPass,
                value = "High Pass Filtering",
                text = "Modify HPF Settings"
            });

            menuItems.Add(new MenuItem()
            {
                key = FilterSelection.Return,
                value = "Return",
                text = "Return to previous menu"
            });

            // The low-pass entry starts selected.
            selectedMenuItems = menuItems[0];
        }

        /// <summary>
        /// Adds no menu items; only the base constructor runs, with the given key.
        /// </summary>
        public FilterSelectionScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        // Implementierung von abstrakten Methoden der Basisklasse
        public override void initializeScreen()
        {
            base.initializeScreen();

            // On the navigation panel the down arrow is shown and the up arrow is hidden.
            etrayScreen.turnNavigationLabelOn();
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }
    }
}
