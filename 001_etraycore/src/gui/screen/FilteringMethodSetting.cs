/*
 * Provides the low-pass filtering method setting: the choices Bidirectional and Forward, the value
 * stored in UnitSettings as the old level, and a save that stores and rereads it. The factory
 * returns this setting for LowPass and null for every other FilterSelection.
 */
using etray_analyze;
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public class LowPassFilteringMethodSetting : IFilteringMethodSetting
    {
        protected FilteringMethod _oldLevel;
        protected List<FilteringMethod> _list;

        public LowPassFilteringMethodSetting()
        {
            this._oldLevel = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringMethod;
            this._list = new List<FilteringMethod>();
            this._list.Add(FilteringMethod.Bidirectional);
            this._list.Add(FilteringMethod.Forward);
        }

        public FilteringMethod getOldLevel()
        {
            return this._oldLevel;
        }

        public List<FilteringMethod> getPossibleValues() 
        {
            return this._list;
        }

        /// <summary>
        /// After store() the value is read back, so getOldLevel reports what was saved.
        /// </summary>
        public void save(FilteringMethod newFilteringMethod)
        {
            SettingsSingleton.getInstance().UnitSettings.LowPassFilteringMethod = newFilteringMethod;
            SettingsSingleton.getInstance().store();
            _oldLevel = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringMethod;
        }
    }

    public class FilteringMethodSettingFactory
    {
        public static IFilteringMethodSetting CreateFilteringMethodSetting(FilterSelection fs)
        {
            switch (fs)
            {
                case(FilterSelection.LowPass):
                    return new LowPassFilteringMethodSetting();

                default:
                    return null;
            }
        }
    }
}
