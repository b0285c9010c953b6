using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// The program's main window. Every screen draws onto its Controls and clears them when it
    /// takes over, so the window itself only owns the navigation panel (a CmdLabel) and turns the
    /// keyboard into the jog dial key events the screens understand.
    /// </summary>
    public class EtrayScreen : Form
    {
        /// <summary>
        /// Raised for every jog dial key with a KeyDownEventArgs on press and a KeyUpEventArgs on
        /// release, the two types Screen.processLeft/Right/Enter tell apart.
        /// </summary>
        public event EventHandler<KeyEventArgs> userKeyEvent;

        private CmdLabel navigationPanel;

        /// <summary>
        /// The client area takes the display size of the settings, so the screens' layout
        /// (which uses Settings.DisplaySize) fills the window exactly.
        /// </summary>
        public EtrayScreen()
        {
            Settings settings = SettingsSingleton.getInstance();

            this.Text            = "eTray";
            this.BackColor       = Color.White;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox     = false;
            this.StartPosition   = FormStartPosition.CenterScreen;
            this.ClientSize      = settings.DisplaySize;
            // The form sees the keys before the focused control, so no screen control swallows
            // the jog dial.
            this.KeyPreview      = true;

            navigationPanel = new CmdLabel();
            navigationPanel.initialize();
            navigationPanel.Visible = false;
        }

        /// <summary>
        /// The same panel for the whole run: the ViewController subscribes to its click events
        /// once, and the screens switch its arrows on and off.
        /// </summary>
        public CmdLabel getNavigationPanel()
        {
            return navigationPanel;
        }

        /// <summary>
        /// Shows the navigation panel centred at the bottom, above the description line. A screen
        /// clears the controls in initializeScreen, so the panel is added again on every call. With
        /// navigation disabled in the settings the panel stays hidden.
        /// </summary>
        public void turnNavigationLabelOn()
        {
            if (!SettingsSingleton.getInstance().NavigationEnabled)
            {
                turnNavigationLabelOff();
                return;
            }

            if (!Controls.Contains(navigationPanel))
            {
                Controls.Add(navigationPanel);
            }

            int descriptionHeight = (int) (SettingsSingleton.getInstance().getSmallFont.Size + Util.scaledHeight(20));
            navigationPanel.Location = new Point((ClientSize.Width - navigationPanel.Width) / 2,
                                                 ClientSize.Height - descriptionHeight - navigationPanel.Height);
            navigationPanel.Visible = true;
            navigationPanel.BringToFront();
        }

        public void turnNavigationLabelOff()
        {
            navigationPanel.Visible = false;
        }

        /// <summary>
        /// Key down arrives here before any control can use the arrows or Enter for focus moves.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys key = jogDialKey(keyData);
            if (key != Keys.None)
            {
                raiseUserKeyEvent(new KeyDownEventArgs(new KeyEventArgs(key)));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Keys key = jogDialKey(e.KeyData);
            if (key != Keys.None)
            {
                raiseUserKeyEvent(new KeyUpEventArgs(new KeyEventArgs(key)));
                e.Handled = true;
                return;
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Left/Right turn the jog dial and Enter presses it. On a PC keyboard Down and Up turn the
        /// dial as well: Down like Left (the down handlers), Up like Right (the up handlers).
        /// Any other key returns Keys.None.
        /// </summary>
        private static Keys jogDialKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Left:
                case Keys.Down:
                    return Keys.Left;
                case Keys.Right:
                case Keys.Up:
                    return Keys.Right;
                case Keys.Enter:
                    return Keys.Enter;
                default:
                    return Keys.None;
            }
        }

        private void raiseUserKeyEvent(KeyEventArgs kea)
        {
            if (userKeyEvent != null)
            {
                userKeyEvent(this, kea);
            }
        }
    }
}
