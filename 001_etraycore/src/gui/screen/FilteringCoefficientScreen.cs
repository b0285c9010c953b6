/*
 * Lets the user pick the coefficient calculation method for the filter named in the incoming
 * screen state, and saves it when ok is released. initializeScreen reads the filter from the state
 * map, picks the texts and the matching strategy, and lists its methods under integer keys. focus
 * then shows the stored method, and finishScreen writes the value only if it changed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class FilteringCoefficientScreen : DefaultRotatingSelectableValueScreen
    {
        protected FilterSelection _filterSelection;
        protected SelectableValueScreenText _textSource;
        protected IFilteringCoefficientCalculationMethod _iCoefficientStrategy;

        public FilteringCoefficientScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilteringCoefficientsScreen, size, etrayScreen)
        {}

        public override void initializeScreen(ScreenStatePersistenz sea)
        {          
            // The cast throws InvalidCastException unless the caller passed a ScreenKeyValueMap.
            ScreenKeyValueMap screenKeyValuMap = (ScreenKeyValueMap)sea;

            // diese Daten werden durch den Aufrufer zuvor gesetzt
            _filterSelection = (FilterSelection)screenKeyValuMap.Value(FilterParameters.FILTER_SELECTION);

            _textSource = SelectableValueScreenTextFactory.CreateCoefficientScreenText(_filterSelection);
            captionText = _textSource.CaptionText;
            specificationText = _textSource.SpecificationText;

            values = new List<KeyValuePair<int, string>>();
            _iCoefficientStrategy = CoefficientCalculationSettingFactory.CreateCoefficientCalculationSetting(_filterSelection);

            foreach (CoefficientCalculationMethod valueItem in this._iCoefficientStrategy.getPossibleValues())
            {
                // Enum values are stored as int keys with their names as text, e.g. Static becomes
                // (int)Static with the text "Static"; finishScreen casts the key back.
                values.Add(new KeyValuePair<int, string>((int)valueItem, valueItem.ToString()));
            }

            base.initializeScreen();
        }

        public override void focus()
        {
            // The handler is attached before the stored key is applied. Any valueChanged raised by
            // setCurrentKey therefore already refreshes the description with the prefix and the
            // method name.
            rl.DataSource.valueChanged += new EventHandler<EventArgs>(
                (object sender, EventArgs ea) =>
                {
                    descriptionLabel.Text = _textSource.DescriptionText + ((CoefficientCalculationMethod)rl.Current.Key).ToString();
                }
            );
            rl.DataSource.setCurrentKey((int)_iCoefficientStrategy.getOldLevel());
            rl.focusOn();
        }

        public override void finishScreen()
        {
            CoefficientCalculationMethod newSetting = (CoefficientCalculationMethod)rl.Current.Key;

            // Saves only when the chosen method differs from the stored one.
            if (_iCoefficientStrategy.getOldLevel() != newSetting)
            {
                _iCoefficientStrategy.save(newSetting);
            }
        }


        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            // Saves before leaving; the chosen item passed on is the filter selection, not the
            // method.
            finishScreen();
            DefaultScrollingMenuScreen.ChosenMenuItemEventArgs cliea = new DefaultScrollingMenuScreen.ChosenMenuItemEventArgs();
            cliea.ChosenItem = _filterSelection;
            leaveScreenEvent(cliea);
        }
    }
}
