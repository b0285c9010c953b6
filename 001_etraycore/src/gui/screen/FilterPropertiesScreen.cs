/*
 * Shows one menu entry per property of the chosen filter and hands the picked property on when the
 * user confirms. initializeScreen takes the filter type from the state map and has a strategy
 * supply the property list and text tag. It builds each entry through the menu item factory and
 * only then runs the base initialization. The selection is kept in a field because okReleaseEvent
 * needs it again when the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    class FilterPropertiesScreen : DefaultScrollingMenuScreen
    {
        public static readonly String FILTER_SELECTION = "FilterProperties";

        private FilterSelection filterSelection;

        public FilterPropertiesScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilterPropertiesScreen, size, etrayScreen)
        {
        }
        public override void initializeScreen(ScreenStatePersistenz ssp)
        {
            // Direct cast, so a state object of another type throws InvalidCastException.
            ScreenKeyValueMap m = (ScreenKeyValueMap)ssp;
			
	        filterSelection = (FilterSelection)m.Value(FILTER_SELECTION);

            // get needed filter properties depending on the type of the filter
            FilterPropertyStrategy fps = FilterPropertiesStrategyFactory.CreateFilterPropertyStrategy(filterSelection);

            // CreateFilterPropertyStrategy returns null for selections other than LowPass and
            // HighPass, so this call needs one of those two.
            List<FilterProperty> filterProperties = fps.getFilterProperties();
            MenuItemContainer tmpMic;
            // just for speed up: get the modifier which is returned by accessing the filter trough the strategy pattern, therefore this call is outside the loop
            String filterTextModifier = fps.getFilterTextModifier();
            foreach (FilterProperty tmpFP in filterProperties)
            {
                tmpMic = FilterPropertyMenuItemFactory.CreateFilterPropertyMenuItem(tmpFP, filterTextModifier);
                // The MenuItem key holds the FilterProperty that okReleaseEvent casts back from
                // the current item.
                menuItems.Add(new MenuItem() { key = tmpMic.key, value = tmpMic.value, text = tmpMic.text });
            }
            base.initializeScreen();
        }

        public override void okReleaseEvent(object sender, EventArgs e)
        {
            leaveScreenEvent(new FilterPropertiesEventArgs(filterSelection, (FilterProperty)sil.Current.Key));
        }
    }
    public class FilterPropertiesEventArgs : ScreenEventArgs
    {
        protected FilterSelection _filterSelection;
        protected FilterProperty _filterProperty;
        public FilterPropertiesEventArgs(FilterSelection fs, FilterProperty fp)
        {
            _filterSelection = fs;
            _filterProperty = fp;
        }
        /// <summary>
        /// Leaves FilterProperty at its enum default.
        /// </summary>
        public FilterPropertiesEventArgs(FilterSelection fs)
        {
            _filterSelection = fs;
        }
        public FilterSelection FilterSelection
        {
            get { return _filterSelection; }
        }
        public FilterProperty FilterProperty
        {
            get { return _filterProperty; }
        }
    }
}
