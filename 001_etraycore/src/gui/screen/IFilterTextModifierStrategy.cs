/*
 * Strategy contract returning the filter text modifier as a String.
 */
using System;

namespace etray_core.gui.screen
{
    public interface IFilterTextModifierStrategy
    {
        String getFilterTextModifier();
    }
}
