/*
 * Maps a screen key to its burn label strategy: the burning test screen gets BurnLabel, the
 * BurnARM charging screen gets BurnArmLabel, and any other key gets null.
 */
using etray_core.Screens.Burning;

namespace etray_core.gui.screen
{
    public class BurnLabelStrategy
    {
        public IBurnLabelStrategy Create(ScreenKey screenKey)
        {
            switch (screenKey)
            {
                case ScreenKey.BurningTestScreen:
                    return new BurnLabel();
                case ScreenKey.BurnARMChargingScreen:
                    return new BurnArmLabel();                   
            }
            return null;
        }
    }
}
