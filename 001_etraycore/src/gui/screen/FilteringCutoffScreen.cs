/*
 * Lets the user pick a cutoff frequency for the filter named in the incoming screen state, showing
 * the stored frequency first and saving a changed choice when ok is released. The setting object
 * from FilterCutoffSettingFactory supplies the offered frequencies with their display strings and
 * holds the stored one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class FilteringCutoffScreen : DefaultRotatingSelectableValueScreen
    {
        protected FilterSelection _filterSelection;
        protected SelectableValueScreenText _textSource;
        protected IFilterCutoffSetting _ifilterCutoffSetting;

        public FilteringCutoffScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilteringCutoffScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            // Throws InvalidCastException if the state is not a ScreenKeyValueMap; the filter
            // selection must already be in the map under FILTER_SELECTION.
            ScreenKeyValueMap screenKeyValuMap = (ScreenKeyValueMap)sea;

            // diese Daten werden durch den Aufrufer zuvor gesetzt
            _filterSelection = (FilterSelection)screenKeyValuMap.Value(FilterParameters.FILTER_SELECTION);

            _textSource = SelectableValueScreenTextFactory.CreateFilterCutoffScreenText(_filterSelection);
            captionText = _textSource.CaptionText;
            specificationText = _textSource.SpecificationText;

            _ifilterCutoffSetting = FilterCutoffSettingFactory.CreateNewFilterCutoffSetting(_filterSelection);

            //listbox
            values = new List<KeyValuePair<int, string>>();
            foreach (KeyValuePair<FilterCutoffFrequency, string> valueItem in _ifilterCutoffSetting.getPossibleCutoffFrequencies())
            {
                // The enum key is kept as an int for the list, and the display string comes from
                // the setting object rather than from the enum name.
                values.Add(new KeyValuePair<int, string>((int)valueItem.Key, valueItem.Value));
            }

            base.initializeScreen();
        }

        public override void focus()
        {
            rl.DataSource.valueChanged += new EventHandler<EventArgs>(
                (object sender, EventArgs ea) =>
                {
                    // Uses the display string of the current entry, whereas the coefficient and
                    // method screens print the enum name.
                    descriptionLabel.Text = _textSource.DescriptionText+ rl.Current.Value;
                }
            );

            //Listbox Focus
            rl.DataSource.setCurrentKey((int)_ifilterCutoffSetting.getOldCutoffFrequency());
            rl.focusOn();
        }

        public override void finishScreen()
        {
            FilterCutoffFrequency newValue = (FilterCutoffFrequency)rl.Current.Key;

            // Only a changed frequency is saved, so pressing ok on an unchanged value writes
            // nothing.
            if (_ifilterCutoffSetting.getOldCutoffFrequency() != newValue)
            {
                _ifilterCutoffSetting.save(newValue);
            }
        }

        public override void okReleaseEvent(object sender, EventArgs e)
        {
            // Saves, then leaves with the filter selection as the chosen item.
            finishScreen();
            DefaultScrollingMenuScreen.ChosenMenuItemEventArgs cliea = new DefaultScrollingMenuScreen.ChosenMenuItemEventArgs();
            cliea.ChosenItem = _filterSelection;
            leaveScreenEvent(cliea);
        }
    }
}
