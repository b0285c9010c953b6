/*
 * A hipot test screen under the sheath-test key whose message keys get a "Sheathtest." prefix, so
 * "Title" becomes "Sheathtest.Title".
 */
using System;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class SheathtestTestScreen : HipotTestScreen
    {
        public SheathtestTestScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.SheathtestTestScreen, size, etrayScreen)
        {
        }

        public override String createMessageKey(string keypart)
        {
            return String.Format("{0}.{1}", "Sheathtest", keypart);
        }
    }
}
