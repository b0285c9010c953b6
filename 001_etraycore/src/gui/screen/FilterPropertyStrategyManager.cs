/*
 * Decides which properties each filter type exposes and turns each property into a menu entry. A
 * strategy subclass fills an ordered property list in its constructor and names a short tag.
 * FilterPropertiesStrategyFactory picks the strategy from a FilterSelection.
 * FilterPropertyMenuItemFactory builds a container with a title and a description that embeds the
 * tag. Both factories return null for values their switch does not list.
 */
using System;
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public abstract class FilterPropertyStrategy : IFilterPropertiesStrategy, IFilterTextModifierStrategy
    {
        /// <summary>
        /// Stays null unless a subclass constructor fills it; getFilterProperties hands out this
        /// same list, not a copy, so a caller that edits it changes the strategy's list.
        /// </summary>
        protected List<FilterProperty> _filterPropertiesList;

        public FilterPropertyStrategy()
        {
        }

        public List<FilterProperty> getFilterProperties()
        {
            return _filterPropertiesList;
        }

        /// <summary>
        /// With this empty default the description gets a double space, e.g. "Change " + "" + "
        /// cutoff frequency" gives "Change  cutoff frequency".
        /// </summary>
        public virtual String getFilterTextModifier()
        {
            return String.Empty;
        }
    }

    public class LowPassFilterPropertyStrategy : FilterPropertyStrategy
    {
        public LowPassFilterPropertyStrategy() : base()
        {
            // List order becomes menu order, with Return kept last.
            _filterPropertiesList = new List<FilterProperty>();
            _filterPropertiesList.Add(FilterProperty.CutoffFrequency);
            _filterPropertiesList.Add(FilterProperty.FilteringMethod);
            _filterPropertiesList.Add(FilterProperty.Return);
        }
        public override String getFilterTextModifier()
        {
            return "LPF";
        }
    }
    public class HighPassFilterPropertyStrategy : FilterPropertyStrategy
    {
        public HighPassFilterPropertyStrategy() : base()
        {
            _filterPropertiesList = new List<FilterProperty>();
            _filterPropertiesList.Add(FilterProperty.CutoffFrequency);
            _filterPropertiesList.Add(FilterProperty.CoefficientCalculation);
            _filterPropertiesList.Add(FilterProperty.KValue);
            _filterPropertiesList.Add(FilterProperty.Return);
        }
        public override String getFilterTextModifier()
        {
            return "HPF";
        }
    }

    public class FilterPropertiesStrategyFactory
    {
        public static FilterPropertyStrategy CreateFilterPropertyStrategy(FilterSelection fs)
        {
            switch (fs)
            {
                case FilterSelection.LowPass: return new LowPassFilterPropertyStrategy();
                case FilterSelection.HighPass: return new HighPassFilterPropertyStrategy();
            }
            return null;
        }
    }

    public class FilterPropertyMenuItemFactory
    {
        public static MenuItemContainer CreateFilterPropertyMenuItem(FilterProperty fp, String textModifier)
        {
            switch (fp)
            {
                case FilterProperty.CutoffFrequency: 
                case FilterProperty.Attenuation:
                    // Attenuation shares this entry. Example: CutoffFrequency with tag LPF gives
                    // key CutoffFrequency, title "Cutoff Frequency" and text "Change LPF cutoff
                    // frequency".
                    return new MenuItemContainer(fp, "Cutoff Frequency", "Change " + textModifier + " cutoff frequency");
                case FilterProperty.FilteringMethod:
                    return new MenuItemContainer(fp, "Filtering Method", "Change " + textModifier + " filtering approach");
                case FilterProperty.CoefficientCalculation:
                    return new MenuItemContainer(fp, "Coefficient Calculation", "Change " + textModifier + " coeff. calculation approach");
                case FilterProperty.KValue:
                    return new MenuItemContainer(fp, "K Value", "Change " + textModifier + " K Value");
                case FilterProperty.Return:
                    // Return ignores the tag.
                    return new MenuItemContainer(fp, "Return", "Return to previous menu");
            }
            return null;
        }
    }

    /// <summary>
    /// Plain holder: key is the property, value the display title, text the description.
    /// </summary>
    public class MenuItemContainer
    {
        public object key;
        public object value;
        public String text;

        public MenuItemContainer(object key, object value, String text)
        {
            this.key = key;
            this.value = value;
            this.text = text;
        }
    }
}
