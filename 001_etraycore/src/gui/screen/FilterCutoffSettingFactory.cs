/*
 * Maps a FilterSelection to a new low-pass or high-pass cutoff frequency setting and returns null
 * for any other selection; each call builds a fresh instance.
 */
namespace etray_core.gui.screen
{
    public class FilterCutoffSettingFactory
    {
        public static IFilterCutoffSetting CreateNewFilterCutoffSetting(FilterSelection filterSelection)
        {
            switch (filterSelection)
            {
                case (FilterSelection.LowPass):
                    return new LPFCutoffFrequencySetting();

                case (FilterSelection.HighPass):
                    return new HPFCutoffFrequencySetting();

                default:
                    return null;
            }
        }
    }
}
