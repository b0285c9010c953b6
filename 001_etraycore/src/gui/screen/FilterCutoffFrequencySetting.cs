/*
 * Gives a screen the current value of one filter cutoff setting and the choices it may offer, then
 * writes a chosen value back. The base class starts from None and an empty choice map. The low
 * pass and high pass subclasses replace both in their constructors: they read the current value
 * from the settings singleton's UnitSettings and fill the map with enum value to display label
 * pairs. On save a subclass assigns the new value, stores the settings, then reads the value back,
 * so getOldCutoffFrequency reflects what was persisted.
 */
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public abstract class FilterCutoffFrequencySetting : IFilterCutoffSetting
    {

        /// <summary>
        /// Holds the value in effect when the screen opened or after the last save; it is None
        /// until a subclass constructor reads the stored setting.
        /// </summary>
        protected FilterCutoffFrequency _oldCutoffFrequency;
        protected Dictionary<FilterCutoffFrequency, string> _dictPossibleCutoffFrequencies;
        public FilterCutoffFrequencySetting()
        {
            _oldCutoffFrequency = FilterCutoffFrequency.None;
            _dictPossibleCutoffFrequencies = new Dictionary<FilterCutoffFrequency, string>();
        }
        public virtual FilterCutoffFrequency getOldCutoffFrequency()
        {
            return _oldCutoffFrequency;
        }
        public virtual Dictionary<FilterCutoffFrequency, string> getPossibleCutoffFrequencies()
        {
            return _dictPossibleCutoffFrequencies;
        }
        /// <summary>
        /// Does nothing here, so a subclass that does not override it never persists a choice.
        /// </summary>
        public virtual void save(FilterCutoffFrequency newCutoffFrequency)
        {
        }
    }

    public class LPFCutoffFrequencySetting : FilterCutoffFrequencySetting
    {
        public LPFCutoffFrequencySetting()
        {
            // Runs after the base constructor, so this replaces its None default and the map built
            // there.
            _oldCutoffFrequency = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCutoffFrequency;
            _dictPossibleCutoffFrequencies = new Dictionary<FilterCutoffFrequency, string>();
            _dictPossibleCutoffFrequencies.Add(FilterCutoffFrequency.Low, "6.25 MHz");
            _dictPossibleCutoffFrequencies.Add(FilterCutoffFrequency.Medium, "12.5 MHz");
            _dictPossibleCutoffFrequencies.Add(FilterCutoffFrequency.High, "25 MHz");
        }
        public override void save(FilterCutoffFrequency newCutoffFrequency)
        {
            SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCutoffFrequency = newCutoffFrequency;
            SettingsSingleton.getInstance().store();
            _oldCutoffFrequency = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCutoffFrequency;
        }
    }

    public class HPFCutoffFrequencySetting : FilterCutoffFrequencySetting
    {
        public HPFCutoffFrequencySetting()
        {
            // Reads and writes UnitSettings.HighPassFilteringAttenuation, and the map below offers
            // only None and Enabled as choices.
            _oldCutoffFrequency = SettingsSingleton.getInstance().UnitSettings.HighPassFilteringAttenuation;
            _dictPossibleCutoffFrequencies = new Dictionary<FilterCutoffFrequency, string>();
            _dictPossibleCutoffFrequencies.Add(FilterCutoffFrequency.None, "None");
            _dictPossibleCutoffFrequencies.Add(FilterCutoffFrequency.Enabled, "Enabled");
        }
        public override void save(FilterCutoffFrequency newLevel)
        {
            SettingsSingleton.getInstance().UnitSettings.HighPassFilteringAttenuation = newLevel;
            SettingsSingleton.getInstance().store();
            _oldCutoffFrequency = SettingsSingleton.getInstance().UnitSettings.HighPassFilteringAttenuation;           
        }
    }
}
