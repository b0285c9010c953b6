/*
 * Shows the available locales as a scrolling list of icons and text and saves the chosen one as
 * the device locale. initializeScreen fills the list from LanguageManager and preselects the
 * stored locale. Up and down scroll the list, and its first-item and last-item events turn the
 * navigation arrows off and on. OK stores the selection, logs it and leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using etray_core.gui;

namespace etray_core.gui.screen
{
    class SetupLanguageScreen : Screen
    {
        /// <summary>
        /// Created in initializeScreen; the key handlers and finishLanguage use it, so
        /// initializeScreen must run first.
        /// </summary>
        ScrollingIconTextItemList sitil = null;

        public SetupLanguageScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SetupLanguage, size, etrayScreen)
        {
        }
              
        public override void focus()
        {
       
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            etrayScreen.turnNavigationLabelOn();

            Settings settings = Screen.getSettings();

            LanguageManager lm = LanguageManager.getInstance();
            List<ScrollingIconTextItemList.IconText> iconTextItems = new List<ScrollingIconTextItemList.IconText>();

            List<string> availableLocales = lm.GetAvailableLocales();
            // A null locale list leaves iconTextItems empty, so the list is built with no entries.
            if (availableLocales != null)
            {
                foreach (string locale in availableLocales)
                {
                    ScrollingIconTextItemList.IconText iconTextItem = new ScrollingIconTextItemList.IconText();
                    // The locale string is the item key; finishLanguage casts Current.Key back to
                    // string to store it.
                    iconTextItem.key = locale;
                    iconTextItem.icon = lm.GetLocaleSymbol(locale);
                    iconTextItem.text = lm.GetNativeName(locale);
                    iconTextItems.Add(iconTextItem);
                }
            }

            sitil = new ScrollingIconTextItemList(iconTextItems.ToArray(), settings.getDefaultFont);
            // The height is two rows of 96 when navigation is enabled and three otherwise (192
            // versus 288 before scaling); the width leaves a scaled margin of 60.
            sitil.Size = new Size(settings.DisplaySize.Width - Util.scaledHeight(60), Util.scaledHeight((settings.NavigationEnabled ? 2 : 3) * 96)); 
            sitil.Location = new Point(settings.DisplaySize.Width / 2 - sitil.Size.Width / 2, Util.scaledHeight(110));
            sitil.firstItemSelected += new EventHandler<EventArgs>(firstItemSelected); ;
            sitil.lastItemSelected += new EventHandler<EventArgs>(lastItemSelected);
            sitil.firstItemNotSelected += new EventHandler<EventArgs>(firstItemNotSelected);
            sitil.lastItemNotSelected += new EventHandler<EventArgs>(lastItemNotSelected);
            sitil.initialize();
            // Preselects the stored locale and pairs it with its native name, built the same way
            // as the list entries.
            sitil.Current = new KeyValuePair<object,string>(settings.Locale, lm.GetNativeName(settings.Locale));


            etrayScreen.Controls.Add(sitil);

            // One particular service user type sees the fixed English caption instead of the
            // translated message.
            CaptionLabel.Text = SettingsSingleton.getInstance().LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE ? "Language" : getMessage("Language.Caption");
        }

        private void fieldChangeEvent(Object sender, EventArgs ea)
        {
        }

        public override void upPressEvent(Object sender, System.EventArgs ea)
        {
            sitil.scrollUp();
        }

        public override void downPressEvent(Object sender, System.EventArgs ea)
        {
            sitil.scrollDown();
        }

        public override void okReleaseEvent(Object sender, System.EventArgs ea)
        {
            finishLanguage();
        }


        private void firstItemSelected(Object sender, EventArgs e)
        {
            // At the top of the list the up arrow is disabled and the navigation cursor moves to
            // Ok; firstItemNotSelected turns the arrow back on.
            getNavigationLabel().EnableUpLabel = false;
            getNavigationLabel().Current = CmdLabel.Field.Ok;
        }

        private void firstItemNotSelected(Object sender, EventArgs e)
        {
            getNavigationLabel().EnableUpLabel = true;
        }

        private void lastItemSelected(Object sender, EventArgs e)
        {
            // Mirrors firstItemSelected for the bottom of the list and the down arrow.
            getNavigationLabel().EnableDownLabel = false;
            getNavigationLabel().Current = CmdLabel.Field.Ok;
        }

        private void lastItemNotSelected(Object sender, EventArgs e)
        {
            getNavigationLabel().EnableDownLabel = true;
        }

        /// <summary>
        /// select language and leave the screen
        /// </summary>
        private void finishLanguage()
        {
            Settings settings = SettingsSingleton.getInstance();
            settings.Locale = (string) sitil.Current.Key;
            // Persists the settings after the locale change, then logs the locale code in upper
            // case.
            settings.store();
            new GenericLogging().AddTextToLog("Language changed: " + settings.Locale.ToUpper()); 

            leaveScreenEvent(new ScreenEventArgs());
        }
    }
}
