using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Shown instead of the main menu while the unit has reported a hardware error. The user can
    /// go on to the main menu anyway, open the settings (when logged in) or log in first.
    /// </summary>
    public class ErrorWarningScreen : DefaultScrollingMenuScreen
    {
        /// <summary>
        /// Leaves for the settings main menu.
        /// </summary>
        public class ToSettings : ScreenEventArgs
        {
        }

        /// <summary>
        /// Leaves for the main menu despite the error.
        /// </summary>
        public class ToMainScreen : ScreenEventArgs
        {
        }

        /// <summary>
        /// Leaves for the settings login.
        /// </summary>
        public class EnableExpertMode : ScreenEventArgs
        {
        }

        public enum Field
        {
            Login,
            Settings,
            MainScreen
        }

        public ErrorWarningScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ErrorWarningScreen, size, etrayScreen)
        {
            // The settings are open to a logged in user only; everybody else logs in first.
            if (Screen.getSettings().LoggedInUser == Settings.LoggedInUserType.NONE)
            {
                menuItems.Add(new MenuItem() { key = Field.Login, value = Screen.getMessage("ErrorWarningScreen.Login"), text = Screen.getMessage("ErrorWarningScreen.Login.Description") });
            }
            else
            {
                menuItems.Add(new MenuItem() { key = Field.Settings, value = Screen.getMessage("ErrorWarningScreen.Settings"), text = Screen.getMessage("ErrorWarningScreen.Settings.Description") });
            }
            menuItems.Add(new MenuItem() { key = Field.MainScreen, value = Screen.getMessage("ErrorWarningScreen.MainScreen"), text = Screen.getMessage("ErrorWarningScreen.MainScreen.Description") });
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            // The list starts below the caption.
            sil.Location = new Point(getSettings().DisplaySize.Width / 2 - sil.Size.Width / 2, Util.scaledHeight(110));

            CaptionLabel.SolidBrush = new SolidBrush(Color.Red);
            CaptionLabel.Text = Screen.getMessage("ErrorMSG.Warning");
            etrayScreen.getNavigationPanel().EnableDownLabel = true;
            etrayScreen.getNavigationPanel().EnableUpLabel = false;
        }

        /// <summary>
        /// One line fewer than a plain menu, because the caption takes the top of the display.
        /// </summary>
        protected override int drawableLines()
        {
            if (!getSettings().NavigationEnabled) return 3; else return 2;
        }

        /// <summary>
        /// The persisted menu position is of no use here: the entries depend on the login.
        /// </summary>
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            initializeScreen();
        }

        public override void okReleaseEvent(object sender, EventArgs e)
        {
            ScreenEventArgs sea;
            switch ((Field) sil.Current.Key)
            {
                case Field.Login:
                    sea = new EnableExpertMode();
                    break;
                case Field.Settings:
                    sea = new ToSettings();
                    break;
                default:
                    sea = new ToMainScreen();
                    break;
            }
            leaveScreenEvent(sea);
        }
    }
}
