/*
 * Shows the three high-voltage calibration offsets as editable table rows, followed by a Return
 * entry, and preselects the first row. Each row shows the offset label and the stored value
 * converted from hundredths of a kV. The list is drawn as a ScrollingTable centred across the
 * display, and fewer lines are visible when navigation is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace etray_core.gui.screen
{
    class HipotCalibrationScreen : DefaultScrollingMenuScreen
    {
        public enum Field
        {
            OneKv,
            MaxKv,
            OffsetMetering,
            Return
        }

        public HipotCalibrationScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.HvCalibrationScreen, size, etrayScreen)
        {
            Settings s = Screen.getSettings();
            // Stored offsets are integers in hundredths of a kV, so dividing by 100 gives kV: a
            // stored 25 shows as "0.25kV". This row is added first, which is why it becomes the
            // initial selection below.
            menuItems.Add(new MenuItem()
            {
                key = Field.MaxKv,
                value = new TableRowSettings() { IsEditable = true, Value = new String[] { String.Format("Offset {0}kV", s.UnitSettings.Voltage), String.Format("{0}kV", Convert.ToDouble(SettingsSingleton.getInstance().HvOffsetMaxkV) / 100) } }.ToString(),
                text = "Reference point at maximum voltage"
            });
            menuItems.Add(new MenuItem()
            {
                key = Field.OneKv,
                value = new TableRowSettings() { IsEditable = true, Value = new String[] { String.Format("Offset {0}kV", 1), String.Format("{0}kV", Convert.ToDouble(SettingsSingleton.getInstance().HvOffset1kV) / 100) } }.ToString(),
                text = "Reference point at 1 kV"
            });
            menuItems.Add(new MenuItem()
            {
                key = Field.OffsetMetering,
                value = new TableRowSettings() { IsEditable = true, Value = new String[] { String.Format("Offset Metering", s.UnitSettings.Voltage), String.Format("{0}kV", Convert.ToDouble(SettingsSingleton.getInstance().MeteringOffset) / 100) } }.ToString(),
                text = "Match metering to externally measured HV"
            });
            menuItems.Add(new MenuItem()
            {
                key = Field.Return,
                value = "Return",
                text = "Back to the meter screen"
            });
            // Index 0 is the maximum-voltage row because it was added first.
            this.selectedMenuItems = menuItems[0];
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOn();

            // Centres the list: the x position is half the display width minus half the list
            // width; the y position is scaled from 110.
            this.sil.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));
            this.CaptionLabel.Text = Screen.getMessage("HV Calibration");
        }

        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, String>> list)
        {
            // The rows are shown as table cells rather than plain scrolling text, matching the
            // TableRowSettings values built in the constructor.
            return new ScrollingTable(list.ToArray(), Screen.getSettings().getDefaultFont);
        }

        protected override int drawableLines()
        {
            // Without navigation there is room for three rows; with the navigation label shown,
            // only two are drawn.
            if (!Screen.getSettings().NavigationEnabled) return 3;
            return 2;
        }
    }
}
