using System;
using System.Drawing;
using System.Threading;

namespace etray_core.gui.screen
{
    /// <summary>
    /// I/O test of the USB port: waits for a stick like the other USB screens, then runs a
    /// read/write test in the stick's root folder and shows the result. OK afterwards returns to
    /// the I/O test menu.
    /// </summary>
    public class USBTestScreen : USBLogicScreen
    {
        private StorageReadWriteTest test;
        private Thread testThread;

        public USBTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.USBTestScreen, size, etrayScreen)
        {
            this.caption = "USB Test";
        }

        public override void focus()
        {
            InformationLabel.Text = "Read/write test";
            InformationSecondLabel.Text = Screen.getMessage("CopyToUsb.InsertUsbStick");
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (state == USBLogicScreen.State.FINISH)
            {
                leaveScreenEvent(new ScreenEventArgs());
                return;
            }
            base.okReleaseEvent(sender, ea);
        }

        /// <summary>
        /// Runs once the stick was found.
        /// </summary>
        protected override USBLogicScreen.State processDoing()
        {
            test = new StorageReadWriteTest(Util.getUsbRoot().FullName);
            testThread = new Thread(test.run);
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            InformationLabel.Text = "Testing ...";
            InformationSecondLabel.Text = "";
            enableNavigation(Navigation.NONE, Button.NONE);
            testThread.Start();
            return USBLogicScreen.State.COPY;
        }

        public override void update()
        {
            base.update();

            if (state == USBLogicScreen.State.COPY && test != null && test.Finished)
            {
                InformationLabel.Text = test.ResultText;
                InformationSecondLabel.Text = test.ResultDetails;
                descriptionLabel.Text = "OK returns to the I/O tests";
                enableNavigation(Navigation.OK, Button.OK);
                changeState(USBLogicScreen.State.FINISH);
            }
        }

        public override bool possibleSwitchOff()
        {
            return state != USBLogicScreen.State.COPY;
        }
    }
}
