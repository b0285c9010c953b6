/*
 * Builds the log file menu with three translated entries (copy log file, log level settings and
 * Return) and configures the navigation panel on initialization.
 */
using System.Drawing;

namespace etray_core.gui.screen
{
    class LogfileScreen : DefaultScrollingMenuScreen
    {

        public enum Field
        {
            CopyLogFile, LogSettings, Return
        }

        public LogfileScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.LogfileScreen, size, etrayScreen)
        {
            // Read once and used for all three translation lookups.
            Settings settings = Screen.getSettings();

            this.menuItems.Add(new MenuItem()
            {
                key = Field.CopyLogFile,
                value = settings.Translator.getTranslation("LogfileSettings.CopyToUSB"),
                text = settings.Translator.getTranslation("LogfileSettings.CopyToUSB.Description")
            });

            this.menuItems.Add(new MenuItem()
            {
                key = Field.LogSettings,
                value = settings.Translator.getTranslation("LogfileSettings.Loglevel"),
                text = settings.Translator.getTranslation("LogfileSettings.Loglevel.Description")
            });



            // Return uses the same General translation keys as the cable list option screen.
            this.menuItems.Add(new MenuItem()
            {
                key = Field.Return,
                value = settings.Translator.getTranslation("General.Return"),
                text = settings.Translator.getTranslation("General.Return.Description")
            });
        }
        public override void initializeScreen()
        {
            // Base initialization runs first, then only the down navigation label is enabled.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

    }
}
