/*
 * Shows a message screen for failed settings authentication; each time the screen gets focus it
 * fills its three text labels from message keys and offers only an OK navigation.
 */
namespace etray_core.gui.screen {
    using System.Drawing;
    
    
    internal class SettingsAuthenticationFaildScreen : DefaultMessageScreen {
        
        public SettingsAuthenticationFaildScreen(Size size, EtrayScreen etrayScreen) : 
                base(etray_core.ScreenKey.SettingsAuthenticationFaildScreen, size, etrayScreen) {
            // The caption reuses the authentication screen's message key instead of a key of its
            // own.
            this.caption = Screen.getMessage("SettingsAuthenticationScreen.Caption");
        }
        
        public override void focus() {
            this.InformationLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.Information");
            this.InformationSecondLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.InformationSecon");
            this.descriptionLabel.Text = Screen.getMessage("SettingsAuthenticationFaildScreen.Description");
            this.enableNavigation((Navigation.OK), Button.OK);
        }
    }
}
