/*
 * Shows two cable setup hints in turn on one message screen. initializeScreen shows the HV output
 * text. The first OK press swaps in the HV return text and advances site. Only the second press
 * goes to the base OK handling.
 */
using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    internal class SheathFaultInfoScreen : DefaultMessageScreen
    {
        /// <summary>
        /// Which hint is shown: 0 for HV output, 1 after the first OK press; initializeScreen does
        /// not reset it.
        /// </summary>
        private int site = 0;

        public SheathFaultInfoScreen(Size size, EtrayScreen etrayScreen) : this(ScreenKey.SheathFaultInfoScreen, size, etrayScreen){ }

        public SheathFaultInfoScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
        {
            caption = getMessage("SheathFaultTest.SetupCable.Caption");
        }
        public override void initializeScreen()
        {
            base.initializeScreen();

            InformationLabel.Text = Screen.getMessage("SheathFaultTest.SetupCable.Info.HVOutput.InformationLabel");
            InformationSecondLabel.Text = Screen.getMessage("SheathFaultTest.SetupCable.Info.HVOutput.InformationSecondLabel");

            enableNavigation(DefaultMessageScreen.Navigation.OK, DefaultMessageScreen.Button.OK);
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            if (site == 0)
            {
                InformationLabel.Text = Screen.getMessage("SheathFaultTest.SetupCable.Info.HVReturn.InformationLabel");
                InformationSecondLabel.Text = Screen.getMessage("SheathFaultTest.SetupCable.Info.HVReturn.InformationSecondLabel");
                site++;
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }
    }
}
