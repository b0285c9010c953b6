/*
 * Coefficient calculation setting: reports the old level and possible values, and saves a new one.
 */
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public interface IFilteringCoefficientCalculationMethod
    {
        CoefficientCalculationMethod getOldLevel();

        List<CoefficientCalculationMethod> getPossibleValues();

        void save(CoefficientCalculationMethod newValue);
    }
}
