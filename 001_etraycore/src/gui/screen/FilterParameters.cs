/*
 * Two string constants naming the filter selection and filter property keys; the class holds no
 * state.
 */
using System;

namespace etray_core.gui.screen
{
    public class FilterParameters
    {
        public static readonly String FILTER_SELECTION = "FilterSelection";
        public static readonly String FILTER_PROPERTY = "FilterProperty";

        public FilterParameters()
        {
        }
    }
}
