/*
 * Generic form of the setting contracts, adding a default value and a typed save.
 */
namespace etray_core.gui.screen
{
    public interface ISetting<T>
    {
        T getOldValue();

        T getMaxValue();

        T getMinValue();

        T getIncrementalValue();

        void save(T newValue);

        T getDefaultValue();
    }
}
