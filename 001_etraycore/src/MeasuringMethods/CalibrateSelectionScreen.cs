/*
 * Menu screen listing three calibration choices: classic graphical calibration, calibration with
 * an external scope, and return. Each item's key is a CalibrationMethod value, and the first item
 * starts selected. On initialization the navigation labels are shown with only the down label
 * enabled, which matches a selection that sits at the top of the list.
 */
using System.Drawing;
using etray_core.gui.screen;

namespace etray_core.MeasuringMethods
{
    internal class CalibrateSelectionScreen : DefaultScrollingMenuScreen
    {

        public CalibrateSelectionScreen(Size size, EtrayScreen etrayScreen)
            : base(etray_core.ScreenKey.CalibrateSelectionScreen, size, etrayScreen)
        {
            this.menuItems.Add(new DefaultScrollingMenuScreen.MenuItem() { key = CalibrationMethod.Classic, value = "Classic", text = "Classic Graphical Calibration" });
            this.menuItems.Add(new DefaultScrollingMenuScreen.MenuItem() { key = CalibrationMethod.Oscilloscope, value = "Oscilloscope", text = "Calibrate with external scope (for MP* pulse boards)" });
            this.menuItems.Add(new DefaultScrollingMenuScreen.MenuItem() { key = CalibrationMethod.Return, value = "Return", text = "Return to previous menu" });

            this.selectedMenuItems = menuItems[0];
        }

        /// <summary>
        /// This constructor takes a caller-supplied screen key, adds no menu items and selects
        /// nothing, unlike the constructor above.
        /// </summary>
        public CalibrateSelectionScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }
    }
}
