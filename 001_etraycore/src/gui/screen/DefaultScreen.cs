/*
 * Minimal screen base: initializeScreen hides the navigation icons and shows the caption, and the
 * up, down and OK handlers ignore input, so subclasses override only what they need.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class DefaultScreen : Screen
    {
        protected string caption = "DefaultScreen";

        public DefaultScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {
        }

        public override void focus()
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            etrayScreen.turnNavigationLabelOff(); // no direct manual navigation icons
            CaptionLabel.Text = caption;
        }

        public override void downPressEvent(object sender, EventArgs ea)
        {
        }
        public override void upPressEvent(object sender, EventArgs ea)
        {
        }
        public override void okReleaseEvent(object sender, EventArgs ea)
        {
        }

        /// <summary>
        /// Control.Invoke runs the text update on the label's owning thread and waits for it, so
        /// these setters may be called from worker threads.
        /// </summary>
        public virtual void setTlInformation(string text)
        {
            InformationLabel.Invoke(new UpdateTextCallback(InformationLabel.setText), text);
        }
        public virtual void setTlInformationSecond(string text)
        {
            InformationSecondLabel.Invoke(new UpdateTextCallback(InformationSecondLabel.setText), text);
        }
    }
}
