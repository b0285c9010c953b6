using System;
using System.Drawing;
using System.Threading;

namespace etray_core.gui.screen
{
    /// <summary>
    /// I/O test of the microSD card: a read/write test in the card's root folder. OK starts the
    /// test, and after the result OK (or small cancel before it) returns to the I/O test menu.
    /// </summary>
    public class MicroSDCardTestScreen : DefaultMessageScreen
    {
        /// <summary>
        /// Root folder of the microSD card on the unit.
        /// </summary>
        private const string SD_CARD_ROOT = "/SDCard";

        private StorageReadWriteTest test;
        private Thread testThread;
        private bool resultShown = false;

        public MicroSDCardTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MicroSDCardTestScreen, size, etrayScreen)
        {
            this.caption = "microSD Card Test";
        }

        public override void focus()
        {
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            if (!Util.isSDCardAvailable())
            {
                InformationLabel.Text = "No microSD card found";
                InformationSecondLabel.Text = "";
                resultShown = true;
                enableNavigation(Navigation.OK, Button.OK);
                return;
            }
            InformationLabel.Text = "Read/write test";
            InformationSecondLabel.Text = String.Format("{0} kB test file", StorageReadWriteTest.TEST_FILE_SIZE / 1024);
            descriptionLabel.Text = "OK starts the test";
            enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (testThread != null && !resultShown)
            {
                // The test is running; it cannot be interrupted.
                return;
            }
            if (resultShown || navigation[currentNavigation].Current == Button.SMALL_CANCEL)
            {
                leaveScreenEvent(new ScreenEventArgs());
                return;
            }

            test = new StorageReadWriteTest(SD_CARD_ROOT);
            testThread = new Thread(test.run);
            InformationLabel.Text = "Testing ...";
            InformationSecondLabel.Text = "";
            descriptionLabel.Text = "";
            enableNavigation(Navigation.NONE, Button.NONE);
            testThread.Start();
        }

        public override void update()
        {
            if (test == null || resultShown || !test.Finished)
            {
                return;
            }
            resultShown = true;
            InformationLabel.Text = test.ResultText;
            InformationSecondLabel.Text = test.ResultDetails;
            descriptionLabel.Text = "OK returns to the I/O tests";
            enableNavigation(Navigation.OK, Button.OK);
        }

        /// <summary>
        /// Switching off while the test file is written could damage the card's file system.
        /// </summary>
        public override bool possibleSwitchOff()
        {
            return testThread == null || resultShown;
        }
    }
}
