/*
 * Supplies the K value range, step and stored value for the low-pass and high-pass filters. The
 * abstract base fills the maximum, minimum and increment from Const, the same for both filters.
 * Each subclass reads and writes its own UnitSettings property, and a factory picks the subclass
 * from a FilterSelection, returning null for any other.
 */
namespace etray_core.gui.screen
{
    public class KValueSettingFactory
    {
        public static IKValueSetting CreateKValueSetting(FilterSelection fs)
        {
            switch (fs)
            {
                case (FilterSelection.LowPass):
                    return new LPFKValueSetting();

                case (FilterSelection.HighPass):
                    return new HPFKValueSetting();

                default:
                    return null;                    
            }
        }
    }

    public abstract class KValueSetting : IKValueSetting
    {
        /// <summary>
        /// Set by the subclass constructors; only the base getOldValue reads it, and both
        /// subclasses override that method.
        /// </summary>
        protected double _oldValue;

        protected double _maxValue;

        protected double _minValue;

        protected double _incrementalValue;

        public KValueSetting()
        {
            this._maxValue = Const.TDR_KVALUE_MAX;
            this._minValue = Const.TDR_KVALUE_MIN;
            this._incrementalValue = Const.TDR_KVALUE_INCREMENT;
        }

        public virtual double getOldValue()
        {
            return _oldValue;
        }

        public virtual double getMaxValue()
        {
            return _maxValue;
        }

        public virtual double getMinValue()
        {
            return _minValue;
        }

        public virtual double getIncrementalValue()
        {
            return _incrementalValue;
        }

        /// <summary>
        /// The base save does nothing; each subclass overrides it.
        /// </summary>
        public virtual void save(double newValue)
        {
        }
    }

    public class LPFKValueSetting: KValueSetting
    {
        public LPFKValueSetting()
        {
            this._oldValue = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringKValue;
        }

        /// <summary>
        /// Reads the live setting instead of _oldValue, so a value saved on ok counts as the old
        /// value from then on.
        /// </summary>
        public override double getOldValue()
        {
            return SettingsSingleton.getInstance().UnitSettings.LowPassFilteringKValue;
        }

        public override void save(double newValue)
        {
            // Assigns the UnitSettings property, and from then on getOldValue returns the new
            // value.
            SettingsSingleton.getInstance().UnitSettings.LowPassFilteringKValue = newValue;            
        }
    }

    public class HPFKValueSetting : KValueSetting
    {
        public HPFKValueSetting()
        {
            this._oldValue = SettingsSingleton.getInstance().UnitSettings.HighPassFilteringKValue;
        }

        /// <summary>
        /// As in the low-pass version, this reads the live high-pass setting, so a saved value
        /// becomes the old value.
        /// </summary>
        public override double getOldValue()
        {
            return SettingsSingleton.getInstance().UnitSettings.HighPassFilteringKValue;
        }

        public override void save(double newValue)
        {
            SettingsSingleton.getInstance().UnitSettings.HighPassFilteringKValue = newValue;
        }
    }
}
