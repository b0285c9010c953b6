using System;
using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// The program's start. It joins the real classes the way they expect each other: the
    /// settings first (loaded from etray-settings.xml beside the program), then the hardware
    /// controller, whose BackendConnector reaches the unit (HardwareBackendSimulator when the
    /// settings say SimulateBackend, the CAN port otherwise), then the main window and the
    /// ViewController that shows the main screen on it and drives every screen from its timer.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Loaded before anything else: the hardware controller, the window size and every
            // screen read the settings, and their paths point at the data files beside the program.
            SettingsSingleton.getInstance();

            // Creates the BackendConnector and starts talking to the unit (init() runs inside).
            HardwareController hw = HardwareControllerSingleton.getInstance();

            EtrayScreen etrayScreen = new EtrayScreen();
            ViewController viewController = new ViewController(etrayScreen, hw);
            viewController.closeApplication += delegate { etrayScreen.Close(); };

            Application.Run(etrayScreen);

            // The controller is reached only through event handlers; keep it alive for the run.
            GC.KeepAlive(viewController);
        }
    }
}
