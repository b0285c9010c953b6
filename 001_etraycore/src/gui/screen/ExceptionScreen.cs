using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    /// <summary>
    /// Shown when a screen threw, when the unit reported errors or when it cannot be reached. It
    /// takes every queued hardware error off the controller (the ViewController would come back
    /// here while any is left) and names the last one. OK leaves; the ViewController then goes to
    /// the settings after a hardware error, else to the main menu.
    /// </summary>
    public class ExceptionScreen : DefaultMessageScreen
    {
        /// <summary>
        /// What went wrong, handed over by the ViewController when a screen threw.
        /// </summary>
        public class ExceptionScreenStatePersistenz : ScreenStatePersistenz
        {
            public HardwareController.ErrorTyp ErrorTyp { get; set; }
            public Exception Exception { get; set; }
        }

        private ExceptionScreenStatePersistenz exceptionState;

        public ExceptionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ExceptionScreen, size, etrayScreen)
        {
            this.caption = Screen.getMessage("ExceptionScreen.Caption");
        }

        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            exceptionState = ssp as ExceptionScreenStatePersistenz;
            initializeScreen();
        }

        public override void initializeScreen()
        {
            base.initializeScreen();

            HardwareController hw = HardwareControllerSingleton.getInstance();
            IOBoard.ErrorLog lastError = null;
            int errorCount = 0;
            while (hw.HasError())
            {
                IOBoard.ErrorLog error = hw.NextError();
                TraceMonitor.Debug("ExceptionScreen: " + error.ToString());
                lastError = error;
                errorCount++;
            }

            if (exceptionState != null && exceptionState.Exception != null)
            {
                InformationLabel.Text = Screen.getMessage("ExceptionScreen.Information.Exception");
                InformationSecondLabel.Text = exceptionState.Exception.GetType().Name + ": " + exceptionState.Exception.Message;
            }
            else if (lastError != null)
            {
                InformationLabel.Text = Screen.getMessage("ExceptionScreen.Information.HardwareError");
                InformationSecondLabel.Text = (errorCount > 1)
                    ? String.Format("{0} (+{1})", lastError.Error.ToString(), errorCount - 1)
                    : lastError.Error.ToString();
            }
            else if (!hw.HardwareAvailable)
            {
                InformationLabel.Text = Screen.getMessage("ExceptionScreen.Information.NoConnection");
                InformationSecondLabel.Text = Screen.getMessage("ExceptionScreen.InformationSecond.NoConnection");
            }
            else
            {
                InformationLabel.Text = Screen.getMessage("ExceptionScreen.Information.Unknown");
                InformationSecondLabel.Text = "";
            }
            InformationLabel.Visible = true;
            InformationSecondLabel.Visible = true;
            descriptionLabel.Text = Screen.getMessage("ExceptionScreen.Description");

            enableNavigation(Navigation.OK, Button.OK);
        }
    }
}
