/*
 * KValue setting: old, maximum, minimum and incremental double values, and a save call.
 */
namespace etray_core.gui.screen
{
    public interface IKValueSetting
    {
        double getOldValue();

        double getMaxValue();

        double getMinValue();

        double getIncrementalValue();

        void save(double newValue);
    }
}
