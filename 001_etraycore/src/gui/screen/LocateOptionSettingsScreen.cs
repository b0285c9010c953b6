/*
 * Builds the top-level menu for locate option settings: setup, export and import of the option
 * configuration, and Return, with a trace-filter entry put first for service logins. Each item
 * carries a Field key that the base scrolling menu screen works with. This class only fills the
 * list in the constructor and adjusts the navigation labels during initialization.
 */
namespace etray_core.gui.screen {
    public class LocateOptionSettingsScreen : DefaultScrollingMenuScreen {

        public enum Field : int {
            SetupOptions,
            ExportOptionConfig,
            ImportOptionConfig,
            FilterOptions,
            Return
        }

        public LocateOptionSettingsScreen(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.LocateOptionSettingsScreen, size, etrayScreen) {
            Settings settings = Screen.getSettings();
            
            // Filter options appear only for TORTEDOR_SERVICE logins on boards other than
            // MULTISHOT, and then as the first entry.
            if (settings.LoggedInUser == Settings.LoggedInUserType.TORTEDOR_SERVICE && Const.CaptureBoardType.MULTISHOT != settings.UnitSettings.CaptureBoardType) {
                // Added before the other items, so it is the first entry whenever the condition
                // holds. Its caption and description are fixed English text rather than message
                // lookups.
                this.menuItems.Add(new MenuItem { key = Field.FilterOptions, value = "Filter Options", text = "Select TDR Trace Filtering" });
            }

            this.menuItems.Add(new MenuItem { key = Field.SetupOptions, value = Screen.getMessage("LocateOptionSetup.Configure"), text = Screen.getMessage("LocateOptionSetup.Configure.Description") });
            this.menuItems.Add(new MenuItem { key = Field.ExportOptionConfig, value = Screen.getMessage("LocateOptionSetup.Export"), text = Screen.getMessage("LocateOptionSetup.Export.Description") });
            this.menuItems.Add(new MenuItem { key = Field.ImportOptionConfig, value = Screen.getMessage("LocateOptionSetup.Import"), text = Screen.getMessage("LocateOptionSetup.Import.Description") });
            this.menuItems.Add(new MenuItem { key = Field.Return, value = Screen.getMessage("General.Return"), text = Screen.getMessage("General.Return.Description") });
        }

        public override void initializeScreen() {
            base.initializeScreen();
            // After the base setup, the navigation labels are shown with only the down arrow
            // enabled.
            this.etrayScreen.turnNavigationLabelOn();
            this.etrayScreen.getNavigationPanel().EnableDownLabel = true;
            this.etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }
    }
}
