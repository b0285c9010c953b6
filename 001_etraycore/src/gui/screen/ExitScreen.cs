using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// The last screen while the program ends: it tells the user that the unit can be switched
    /// off and takes no more input, so nothing can start while the program closes.
    /// </summary>
    public class ExitScreen : DefaultMessageScreen
    {
        public ExitScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ExitScreen, size, etrayScreen)
        {
            this.caption = Screen.getMessage("ExitScreen.Caption");
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            InformationLabel.Text = Screen.getMessage("ExitScreen.Information");
            InformationSecondLabel.Text = Screen.getMessage("ExitScreen.InformationSecond");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            descriptionLabel.Text = "";
            enableNavigation(Navigation.NONE, Button.NONE);
        }
    }
}
