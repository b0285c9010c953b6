/*
 * Option-selection screen under the ICE screen key whose menu is filtered through its own
 * ICEOptionAccessConfig when the screen parameters supply no option config.
 */
using System.Drawing;

namespace etray_core.MeasuringMethods
{
    class ICEMeasuringMethodSelectOptionScreen: MeasuringMethodSelectOptionScreen
    {
        private ICEOptionAccessConfig optionConfig = new ICEOptionAccessConfig();
        public ICEMeasuringMethodSelectOptionScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ICESelectOptionScreen,size, etrayScreen)
        {

        }

        public override OptionAccessConfig getOptionConfig()
        {
            return optionConfig;
        }
    }
}
