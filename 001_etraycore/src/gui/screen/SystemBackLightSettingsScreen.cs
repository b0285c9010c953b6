/*
 * Shows the backlight settings as a table menu with a contrast row and a Return row, with the
 * first row preselected. The contrast row's value column is the translation of a key built from
 * the current contrast name. Layout and row count follow the same rules as the special character
 * table menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    class SystemBackLightSettingsScreen : DefaultScrollingMenuScreen
    {
        public enum Field { BacklightContrast, Return }

        public SystemBackLightSettingsScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SystemBackLightSettingsScreen, size, etrayScreen)
        {
            Settings settings = getSettings();

            // BacklightContrast is used as an index into Const.SelectableBacklightContrast, so it
            // must be a valid index for the row text to be built.
            menuItems.Add(new MenuItem { key = Field.BacklightContrast, value = new TableRowSettings() { IsEditable = true, Value = new string[] { settings.Translator.getTranslation("BacklightSettings.Contrast"), settings.Translator.getTranslation(String.Format("BacklightContrastSetting.Contrast.{0}", Const.SelectableBacklightContrast[settings.BacklightContrast] )) } }.ToString(), text = getMessage("BacklightSettings.Contrast.Description") });
            menuItems.Add(new MenuItem { key = Field.Return, value = getMessage("General.Return"), text = getMessage("General.Return.Description") });

            selectedMenuItems = menuItems[0];
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();
            // x centres the list on the display; for example, a display width of 320 and a list
            // width of 200 give 60.
            sil.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110) + 0);
            CaptionLabel.Text = getMessage("BacklightSettings.Caption");
        }


        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list)
        {
            return new ScrollingTable(list.ToArray(), getSettings().getDefaultFont);
        }

        protected override int drawableLines()
        {
            if(!getSettings().NavigationEnabled) return 3; else return 2;
        }

        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            base.initializeScreen(ssp);

        }
    }
}
