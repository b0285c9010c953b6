/*
 * Cutoff setting contract: old value, a FilterCutoffFrequency-to-String map of possible values,
 * and save.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public interface IFilterCutoffSetting
    {
        FilterCutoffFrequency getOldCutoffFrequency();

        Dictionary<FilterCutoffFrequency, String> getPossibleCutoffFrequencies();

        void save(FilterCutoffFrequency newCutoffFrequency);
    }
}
