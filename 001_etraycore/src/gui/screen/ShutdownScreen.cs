using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Announces the switch-off (idle timeout, unit switched off or empty battery) and counts
    /// down. When the count reaches zero the screen leaves with a CancelScreenEventArgs and the
    /// ViewController closes the application. While the unit may still run, OK leaves with an
    /// OkScreenEventArgs and the ViewController returns to the main menu.
    /// </summary>
    public class ShutdownScreen : DefaultMessageScreen
    {
        /// <summary>
        /// Seconds from showing the screen to the switch-off.
        /// </summary>
        private const int SHUTDOWN_DELAY_SECONDS = 30;

        private long shownAt;
        private bool batteryIsLow = false;
        private bool left = false;
        private int lastShownSeconds = -1;

        public ShutdownScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ShutdownScreen, size, etrayScreen)
        {
            this.caption = Screen.getMessage("ShutdownScreen.Caption");
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            shownAt = DateTime.Now.Ticks;
            InformationLabel.Text = Screen.getMessage("ShutdownUnit.Info");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            updateNavigation();
        }

        /// <summary>
        /// The battery is too low to go on: the screen says so and offers no way back.
        /// </summary>
        public void setShowMessageBatteryIsLow()
        {
            if (batteryIsLow)
            {
                return;
            }
            batteryIsLow = true;
            InformationLabel.SolidBrush = new SolidBrush(Color.Red);
            InformationLabel.Text = Screen.getMessage("ShutdownScreen.Information.BatteryLow");
            updateNavigation();
        }

        public override void update()
        {
            if (left)
            {
                return;
            }

            // A switched off unit cannot be used any more, so the way back closes as well.
            if (HardwareControllerSingleton.getInstance().HardwareSwitchOff && currentNavigation != Navigation.NONE)
            {
                updateNavigation();
            }

            int remaining = SHUTDOWN_DELAY_SECONDS - (int) ((DateTime.Now.Ticks - shownAt) / TimeSpan.TicksPerSecond);
            if (remaining <= 0)
            {
                left = true;
                leaveScreenEvent(new CancelScreenEventArgs());
                return;
            }

            if (remaining != lastShownSeconds)
            {
                lastShownSeconds = remaining;
                InformationSecondLabel.Text = String.Format(Screen.getMessage("ShutdownScreen.InformationSecond"), remaining);
            }
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (left || currentNavigation == Navigation.NONE)
            {
                return;
            }
            left = true;
            leaveScreenEvent(new OkScreenEventArgs());
        }

        private bool canContinue()
        {
            return !batteryIsLow && !HardwareControllerSingleton.getInstance().HardwareSwitchOff;
        }

        private void updateNavigation()
        {
            if (canContinue())
            {
                enableNavigation(Navigation.OK, Button.OK);
                descriptionLabel.Text = Screen.getMessage("ShutdownScreen.Description");
            }
            else
            {
                enableNavigation(Navigation.NONE, Button.NONE);
                descriptionLabel.Text = "";
            }
        }
    }
}
