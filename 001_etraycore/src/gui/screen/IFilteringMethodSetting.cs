/*
 * Filtering method setting: old level, possible values, and saving a new choice.
 */
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public interface IFilteringMethodSetting
    {
        FilteringMethod getOldLevel();

        List<FilteringMethod> getPossibleValues();

        void save(FilteringMethod newFilteringMethod);
    }
}
