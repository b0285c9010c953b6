/*
 * Base for screens that need a USB stick before doing their work. It waits for the user to
 * confirm, then polls for a stick on a background thread while an animated progress bar runs, and
 * finally hands over to processDoing(), which subclasses override. Control passes through one
 * State value: okReleaseEvent() and scanForUSB() set it, and the periodic update() turns states
 * written by the scan thread into UI changes. processError() and processFinish() let a worker
 * report back the same way. initializeScreen() must run first, since the other methods use the
 * progress bar it creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using etray_core.gui;
using etray_core.gui.screen;




namespace etray_core.gui.screen
{
    public class USBLogicScreen : DefaultMessageScreen
    {
        /// <summary>
        /// USB_* values track the stick search, COPY marks running work, THREAD_FINISH and
        /// THREAD_ERROR are reported through processFinish() and processError(), and FINISH ends
        /// the work.
        /// </summary>
        public enum State
        {
            USB_UNKNOWN,

            USB_SCAN,
            USB_SCAN_CANCEL,
            USB_AVAILABLE,
            USB_NOT_AVAILABLE,

            START,
            ABORTED,
            COPY,

            THREAD_FINISH,
            THREAD_ERROR,

            FINISH
        }

        //start static section
        private static readonly object state_Lock = new object();
        //end static section

        private System.Threading.Thread usbScanThread;


        protected AnimatedProgressBar apb;
        /// <summary>
        /// Written from both the screen side and the scan thread; changeState() writes it under a
        /// lock shared by all instances.
        /// </summary>
        protected USBLogicScreen.State state;
        
        public USBLogicScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen)
            : base(screenKey, size, etrayScreen)
        {

        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            apb = new AnimatedProgressBar();
            apb.Font = getSettings().getDefaultFont;
            apb.Text = Screen.getMessage("USB.ScanForUSB");

            // The width is the bar's preferred width plus 50 scaled units and the height is fixed
            // at 96. The location centres the bar: for example, an 800-wide display and a 300-wide
            // bar give x = 400 - 150 = 250.
            apb.Size = new Size(apb.GetPreferedSize().Width+Util.scaledWidth(50) , 96);
            apb.Location = new Point(getSettings().DisplaySize.Width / 2 - apb.Size.Width / 2, getSettings().DisplaySize.Height / 2 - apb.Size.Height / 2);
            apb.Visible = false;
            apb.EnableTimer = false;

            etrayScreen.Controls.Add(apb);
        }

        public override void Dispose(Boolean disposeAll)
        {
            // The timer is stopped before the bar is released, so it no longer animates.
            apb.EnableTimer = false;
            apb = null;
            base.Dispose(disposeAll);
        }

        //Start easy to use Section

        protected void changeState(USBLogicScreen.State newState)
        {
            lock (state_Lock)
            {
                state = newState;
            }
        }

        //End easy to use Section


        public override void okReleaseEvent(object sender, EventArgs ea)
        {

            // Pressing OK while scanning only requests cancellation; scanForUSB() checks for it on
            // each 10 ms step and ends with USB_NOT_AVAILABLE.
            if (state == USBLogicScreen.State.USB_SCAN)
            {
                changeState(USBLogicScreen.State.USB_SCAN_CANCEL);                
            }
            else if (state == USBLogicScreen.State.USB_UNKNOWN && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.SMALL_CANCEL)
            {

                CancelScreenEventArgs sea = new CancelScreenEventArgs();
                leaveScreenEvent(sea);
            }
            else if (state == USBLogicScreen.State.USB_UNKNOWN && navigation[Navigation.OK_SMALL_CANCEL].Current == Button.OK)
            {
                // A stick that is already present skips the scan thread; update() then picks up
                // USB_AVAILABLE.
                if (Util.isUsbAvailable())
                {
                    changeState(USBLogicScreen.State.USB_AVAILABLE);
                }
                else
                {
                    scanForUSBPre();

                    usbScanThread = new Thread(scanForUSB);
                    usbScanThread.Start();
                }
            }
            else if (state == USBLogicScreen.State.COPY)
            {
                //do nothing
            }
            else if (state == USBLogicScreen.State.FINISH)
            {
                //do nothing
            }            
        }

        protected virtual void scanForUSBPre()
        {
            InformationLabel.Visible = false;
            InformationSecondLabel.Visible = false;

            apb.Visible = true;
            apb.EnableTimer = true;

            // During initial install no button is enabled, so the scan cannot be cancelled.
            if (Const.initialInstall)
            {
                enableNavigation(Navigation.NONE, Button.NONE);
            }
            else
            {
                enableNavigation(Navigation.CANCEL, Button.CANCEL);
            }
        }

        protected virtual void scanForUSBPost()
        {
            apb.EnableTimer = false;
            apb.Visible = false;
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;

            if (state == USBLogicScreen.State.USB_NOT_AVAILABLE)
            {
                InformationLabel.Text = Screen.getMessage("ErrorMSG.Usb.NoUsbStick.Information");
                InformationSecondLabel.Text = Screen.getMessage("ErrorMSG.Usb.NoUsbStick.InformationSecond");

                if (Const.initialInstall)
                {
                    enableNavigation(Navigation.OK,Button.OK);
                }
                else
                {
                    enableNavigation(Navigation.OK_SMALL_CANCEL, Button.OK);
                }
            }
        }

        protected virtual USBLogicScreen.State processDoing()
        {           
            return USBLogicScreen.State.FINISH;
        }

        protected void scanForUSB()
        {
            changeState(USBLogicScreen.State.USB_SCAN);

            Boolean usbAvailable = false;
            // Up to 1000 steps of 10 ms, about 10 seconds in all. The stick is queried on every
            // 100th step (i = 0, 100, ..., 900), so at most ten checks roughly a second apart.
            for(int i = 0; i<1000; i++)
            {
                if (i % 100 == 0)
                {
                    usbAvailable = Util.isUsbAvailable();
                    if (usbAvailable)
                    {
                        break;
                    }
                }

                if (state == USBLogicScreen.State.USB_SCAN_CANCEL)
                {
                    break;
                }

                Thread.Sleep(10);                
            }

            if (usbAvailable)
            {
                changeState(USBLogicScreen.State.USB_AVAILABLE);
            }
            else
            {
                changeState(USBLogicScreen.State.USB_NOT_AVAILABLE);
            }

        }
        

        public override void update()
        {
            if (state == USBLogicScreen.State.USB_NOT_AVAILABLE)
            {

                scanForUSBPost();

                // Back to USB_UNKNOWN, so the next OK press starts a new scan.
                state = USBLogicScreen.State.USB_UNKNOWN;
                             
            }
            else if (state == USBLogicScreen.State.USB_AVAILABLE)
            {
                apb.Visible = false;
                apb.EnableTimer = false;

                // processDoing() runs here and returns the follow-up state, FINISH in this base
                // class.
                changeState(processDoing());
            }
        }

        public override void processError()
        {
            state = USBLogicScreen.State.THREAD_ERROR;
        }

        public override void processFinish()
        {
            state = USBLogicScreen.State.THREAD_FINISH;
        }


    }
}
