/*
 * Builds the cable list options menu. The constructor fills the inherited menu list with five
 * entries, each tagged with a Field value and given a translated label and description.
 * initializeScreen sets up the navigation panel when the screen is shown. Settings are read once
 * in the constructor, so the labels come from the translator in use when the screen is
 * constructed.
 */
using System.Drawing;

namespace etray_core.gui.screen
{
    class CableListOptionScreen : DefaultScrollingMenuScreen
    {

        /// <summary>
        /// Keys that identify each menu entry; the constructor adds one entry for each of the five
        /// values.
        /// </summary>
        public enum Field
        {
            SetUsedCableList, ImportCableList, ExportCableList, DeleteCableList, Return
        }

        public CableListOptionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.CableListOptionScreen, size, etrayScreen)
        {
            // Fetched once and reused for every translation lookup below.
            Settings settings = Screen.getSettings();
            this.menuItems.Add(new MenuItem()
            {
                key = Field.SetUsedCableList,
                value = settings.Translator.getTranslation("CableListOptionScreen.SelectUsed"),
                text = settings.Translator.getTranslation("CableListOptionScreen.SelectUsed.Description")
            });

            //load more list
            this.menuItems.Add(new MenuItem()
            {
                key = Field.ImportCableList,
                value = settings.Translator.getTranslation("CableListOptionScreen.Import"),
                text = settings.Translator.getTranslation("CableListOptionScreen.Import.Description")
            });

            //save cablelist
            this.menuItems.Add(new MenuItem()
            {
                key = Field.ExportCableList,
                value = settings.Translator.getTranslation("CableListOptionScreen.Export"),
                text = settings.Translator.getTranslation("CableListOptionScreen.Export.Description")
            });

            //delete cablelist
            this.menuItems.Add(new MenuItem()
            {
                key = Field.DeleteCableList,
                value = settings.Translator.getTranslation("CableListOptionScreen.Delete"),
                text = settings.Translator.getTranslation("CableListOptionScreen.Delete.Description")
            });


            // Return is added after the four cable list actions. It uses the shared General
            // translation keys rather than keys specific to this screen.
            this.menuItems.Add(new MenuItem()
            {
                key = Field.Return,
                value = settings.Translator.getTranslation("General.Return"),
                text = settings.Translator.getTranslation("General.Return.Description")
            });

        }

        public override void initializeScreen()
        {
            // Base setup runs first, so the navigation settings below are applied after whatever
            // it does.
            base.initializeScreen();
            this.etrayScreen.turnNavigationLabelOn();
            // Only the down navigation label is enabled; the up label is turned off.
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

    }
}
