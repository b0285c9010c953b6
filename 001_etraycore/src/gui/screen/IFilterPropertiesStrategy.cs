/*
 * Strategy contract supplying the ordered list of FilterProperty entries.
 */
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public interface IFilterPropertiesStrategy
    {
        List<FilterProperty> getFilterProperties();
    }
}
