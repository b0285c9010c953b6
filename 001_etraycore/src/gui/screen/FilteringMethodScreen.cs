/*
 * Lets the user pick the filtering method for the filter named in the incoming screen state. The
 * IFilteringMethodSetting from FilteringMethodSettingFactory lists the choices, supplies the
 * stored one and saves a change. initializeScreen fills the list, focus shows the stored method,
 * and ok saves and leaves.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class FilteringMethodScreen : DefaultRotatingSelectableValueScreen 
    {
        protected FilterSelection _filterSelection;
        protected SelectableValueScreenText _textSource;
        protected IFilteringMethodSetting _iFilteringMethodSetting;

        public FilteringMethodScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilteringMethodScreen, size, etrayScreen)
        {}

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            ScreenKeyValueMap screenKeyValuMap = (ScreenKeyValueMap)sea;

            // diese Daten werden durch den Aufrufer zuvor gesetzt
            _filterSelection = (FilterSelection)screenKeyValuMap.Value(FilterParameters.FILTER_SELECTION);

            _textSource = SelectableValueScreenTextFactory.CreateFilteringMethodScreenText(_filterSelection);

            captionText = _textSource.CaptionText;
            specificationText = _textSource.SpecificationText;

            values = new List<KeyValuePair<int, string>>();            
            // The factory builds a setting only for FilterSelection.LowPass and returns null for
            // any other selection.
            _iFilteringMethodSetting = FilteringMethodSettingFactory.CreateFilteringMethodSetting(_filterSelection); 

            foreach (FilteringMethod valueItem in this._iFilteringMethodSetting.getPossibleValues())
            {
                // Each method is listed under its int value with its enum name as text, e.g.
                // Forward as "Forward".
                values.Add(new KeyValuePair<int, string>((int)valueItem, valueItem.ToString()));
            }

            base.initializeScreen();
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += new EventHandler<EventArgs>(
                (object sender, EventArgs ea) =>
                {
                    // The description is the prefix text followed by the name of the method under
                    // the current key.
                    descriptionLabel.Text = _textSource.DescriptionText + ((FilteringMethod)rl.Current.Key).ToString();
                }
            );

            rl.DataSource.setCurrentKey((int)_iFilteringMethodSetting.getOldLevel());
            rl.focusOn();
        }

        public override void finishScreen()
        {
            FilteringMethod newFilteringMethod = (FilteringMethod)rl.Current.Key;

            // Saves only when the choice differs from the stored method.
            if (_iFilteringMethodSetting.getOldLevel() != newFilteringMethod)
            {
                _iFilteringMethodSetting.save(newFilteringMethod);
            }
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            // Saves first, then leaves with the filter selection as the chosen item.
            finishScreen();
            DefaultScrollingMenuScreen.ChosenMenuItemEventArgs cliea = new DefaultScrollingMenuScreen.ChosenMenuItemEventArgs();
            cliea.ChosenItem = _filterSelection;
            leaveScreenEvent(cliea);
        }
    }
}
