/*
 * Reuses the two-step sheath fault setup hints under the SheathTestInfoScreen key.
 */
using System.Drawing;

namespace etray_core.gui.screen
{
    internal class SheathTestInfoScreen : SheathFaultInfoScreen
    {
        public SheathTestInfoScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SheathTestInfoScreen, size, etrayScreen) { }
    }
}
