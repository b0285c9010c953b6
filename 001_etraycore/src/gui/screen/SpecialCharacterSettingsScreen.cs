/*
 * Shows the special character settings as a two-column table menu with Ohm, Micro and Return rows.
 * Each value row pairs a translated caption with the character for its stored code. The list
 * widget is a ScrollingTable, centred horizontally below the caption, and shows one row fewer when
 * navigation is enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    class SpecialCharacterSettingsScreen : DefaultScrollingMenuScreen
    {
        public enum Field { Ohm, Micro, Return }

        public SpecialCharacterSettingsScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SpecialCharacterScreen, size, etrayScreen)
        {
            Settings settings = getSettings();

            // The second column converts the stored Ohm code to a char with Convert.ToChar and
            // passes that one-character string through the translator. TableRowSettings.ToString
            // packs both columns into the entry's value string.
            menuItems.Add(new MenuItem { key = Field.Ohm, value = new TableRowSettings() { IsEditable = true, Value = new string[] { settings.Translator.getTranslation("SpecialCharacter.Ohm") , settings.Translator.getTranslation(String.Format("{0}", Convert.ToChar( Screen.getSettings().SpecialCharacterCodes.Ohm ))) } }.ToString(), text = getMessage("SpecialCharacter.Ohm.Description") });
            menuItems.Add(new MenuItem { key = Field.Micro, value = new TableRowSettings() { IsEditable = true, Value = new string[] { settings.Translator.getTranslation("SpecialCharacter.Micro"), settings.Translator.getTranslation(String.Format("{0}", Convert.ToChar(Screen.getSettings().SpecialCharacterCodes.Micro))) } }.ToString(), text = getMessage("SpecialCharacter.Micro.Description") });
            menuItems.Add(new MenuItem { key = Field.Return, value = "Return", text = getMessage("General.Return.Description") });
            selectedMenuItems = menuItems[0];
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();
            // Centres the list horizontally: x is half the display width minus half the list
            // width, so a width of 320 and a list of 200 give 60. y is the scaled height for 110.
            sil.Location = new Point(Screen.getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110) + 0);
            CaptionLabel.Text = getMessage("SpecialCharacter.Caption");
        }


        protected override ScrollingItemList intanziateScrollingItemList(List<KeyValuePair<object, string>> list)
        {
            return new ScrollingTable(list.ToArray(), getSettings().getDefaultFont);
        }

        protected override int drawableLines()
        {
            // One row fewer is drawn when navigation is enabled.
            if (!getSettings().NavigationEnabled) return 3; 
            else return 2;
        }

        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            base.initializeScreen(ssp);

        }
    }
}
