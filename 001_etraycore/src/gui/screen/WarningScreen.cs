/*
 * Provides warning screens that turn the navigation label off and show a red flashing label across
 * the display width. The label is removed from the shared etrayScreen container and disposed
 * together with the screen. WarningScreen leaves on OK release. BackFeedWarningScreen ignores OK
 * presses and releases, and leaves only when update finds the backfeed flag cleared in the
 * hardware controller's flags.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen {
    class WarningScreen : Screen {
        protected FlashingLabel tb;

        public WarningScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen) {
        }

        /// <summary>
        /// Removes the label from etrayScreen before disposing it, then nulls the field. A second
        /// Dispose call therefore skips this block and runs only the base disposal.
        /// </summary>
        public override void Dispose(bool disposeAll) {
            if (tb != null) {
                etrayScreen.Controls.Remove(tb);
                tb.Dispose();
                tb = null;
            }
            base.Dispose(disposeAll);
        }

        public override void focus() {
        }

        public override void initializeScreen() {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOff();
            tb = new FlashingLabel();
            tb.Text = getMessage("ErrorMSG.Warning");
            tb.SolidBrush = new SolidBrush(Color.Red);
            tb.Font = getSettings().getBigFont;
            // Full display width and a scaled height of 80. The X computed next centres the label
            // on etrayScreen, which gives 0 when etrayScreen is exactly as wide as the display.
            tb.Size = new Size(getSettings().DisplaySize.Width, Util.scaledHeight(80));
            tb.Location = new Point(etrayScreen.Size.Width / 2 - tb.Size.Width / 2,
                Util.scaledHeight(100));
            tb.FlashingInterval = 400;
            etrayScreen.Controls.Add(tb);
        }

        public override void okReleaseEvent(System.Object sender, EventArgs ea) {
            leaveScreenEvent(new ScreenEventArgs());
        }
    }

    class BackFeedWarningScreen : WarningScreen {
        public BackFeedWarningScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.BackfeedWarningScreen, size, etrayScreen) {
        }

        public override void initializeScreen() {
            base.initializeScreen();
            this.CaptionLabel.Text = getMessage("Warning.Backfeed.Caption");
            this.tb.Text = getMessage("Warning.Backfeed.First");
            this.InformationSecondLabel.Text = getMessage("Warning.Backfeed.Second");
            // Both flags are turned on here; update turns Enabled off again just before leaving.
            this.tb.Enabled = true;
            this.tb.FlashingEnabled = true;
        }

        /// <summary>
        /// These empty handlers replace the inherited OK release behaviour, so OK cannot dismiss
        /// this warning and only update leaves it.
        /// </summary>
        public override void okPressEvent(System.Object sender, EventArgs ea) {
        }

        public override void okReleaseEvent(System.Object sender, EventArgs ea) {
        }

        public override void update() {
            // The mask test requires every bit of STATE_BACKFEED to be set. If any of those bits
            // is clear, the label is disabled and the screen is left.
            if ((HardwareControllerSingleton.getInstance().Flags & Const.STATE_BACKFEED) != Const.STATE_BACKFEED) {
                tb.Enabled = false;
                this.leaveScreenEvent(new ScreenEventArgs());
            }
        }
    }
}
