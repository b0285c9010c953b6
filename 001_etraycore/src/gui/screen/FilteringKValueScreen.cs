/*
 * Edits the K value of the chosen filter as a number stepped up and down between limits supplied
 * by an IKValueSetting; the screen acts as its own data source for this. _KValue holds the number
 * on screen. nextValue and prevValue move it by one increment, round it to one decimal and raise
 * valueChanged, and OnValueChanged also shows or hides the navigation arrows. When ok is released
 * the value is saved if it differs from the stored one.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace etray_core.gui.screen
{
   public class FilteringKValueScreen : DefaultSelectableValueScreen, IDataSource
    {
        protected FilterSelection _filterSelection;
        protected SelectableValueScreenText _textSource;
        protected double _KValue;           // aktuell angezeigter Wert
        protected IKValueSetting _iKValueSetting;

        public FilteringKValueScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.FilteringKValueScreen, size, etrayScreen)
        {}

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            ScreenKeyValueMap screenKeyValuMap = (ScreenKeyValueMap)sea;

            // diese Daten werden durch den Aufrufer zuvor gesetzt
            _filterSelection = (FilterSelection)screenKeyValuMap.Value(FilterParameters.FILTER_SELECTION);

            _textSource = SelectableValueScreenTextFactory.CreateKValueScreenText(_filterSelection);
            captionText = _textSource.CaptionText;
            specificationText = _textSource.SpecificationText;

            _iKValueSetting = KValueSettingFactory.CreateKValueSetting(_filterSelection);
            // Starts from the stored value. The parameterless initializeScreen runs next, and then
            // OnValueChanged sets the arrows for this starting value.
            _KValue = _iKValueSetting.getOldValue();

            initializeScreen();
            OnValueChanged();
        }

        public override void focus()
        {
            rl.focusOn();
        }

        public override void finishScreen()
        {
            if (_KValue != _iKValueSetting.getOldValue())
            {
                _iKValueSetting.save(_KValue);
            }            
        }

        public override void okReleaseEvent(object sender, EventArgs ea)
        {
            finishScreen();
            DefaultScrollingMenuScreen.ChosenMenuItemEventArgs cliea = new DefaultScrollingMenuScreen.ChosenMenuItemEventArgs();
            cliea.ChosenItem = _filterSelection;
            leaveScreenEvent(cliea);
        }

        /// <summary>
        /// The screen supplies the values itself, so unlike the other filter screens it builds no
        /// list.
        /// </summary>
        protected override IDataSource initDataSource()
        {
            return this;
        }

        public bool hasNext()
        {
            // Tests the unrounded sum against the limit. With 1.0 current, a step of 0.5 and a
            // maximum of 2.0, steps to 1.5 and 2.0 are allowed, but at 2.0 the next sum would be
            // 2.5 and is refused.
            return (_KValue + _iKValueSetting.getIncrementalValue() <= _iKValueSetting.getMaxValue());
        }

        public bool hasPrev()
        {
            return (_KValue - _iKValueSetting.getIncrementalValue() >= _iKValueSetting.getMinValue());
        }

        public KeyValuePair<int, String> nextValue()
        {
            GC.Collect();
            // At a limit the value stays the same, no valueChanged is raised, and the unchanged
            // current value is returned.
            if (!hasNext())
            {
                return currentValue();
            }

            _KValue += _iKValueSetting.getIncrementalValue();
            // Rounding to one decimal stops repeated double additions from drifting: 0.1 + 0.2
            // gives 0.30000000000000004, which rounds to 0.3.
            _KValue = (double)Math.Round(_KValue, 1);

            OnValueChanged();
            return currentValue();
        }

        public KeyValuePair<int, String> prevValue()
        {
            GC.Collect();
            if (!hasPrev())
            {
                return currentValue();
            }

            _KValue -= _iKValueSetting.getIncrementalValue();
            _KValue = (double)Math.Round(_KValue, 1);

            OnValueChanged();
            return currentValue();
        }

        private event EventHandler<EventArgs> valueChangedEvent;

        protected virtual void OnValueChanged()
        {
            // The down arrow follows hasPrev and the up arrow follows hasNext, so each one hides
            // at its limit.
            this.getNavigationLabel().EnableDownLabel = this.hasPrev();
            this.getNavigationLabel().EnableUpLabel = this.hasNext();

            if (valueChangedEvent != null) 
            {
                valueChangedEvent(this, new EventArgs());
            }
        }

        public KeyValuePair<int, String> currentValue()
        {            
            // The key truncates toward zero, so 2.7 gives key 2, while the text keeps one decimal
            // as "2.7".
            return new KeyValuePair<int, String>((int)_KValue,
                String.Format("{0}", _KValue.ToString("0.0")));
        }

        /// <summary>
        /// This explicit interface event assigns the first handler directly and combines later
        /// ones; remove does nothing when no handler is attached.
        /// </summary>
        event EventHandler<EventArgs> IDataSource.valueChanged
        {
            add
            {
                if (valueChangedEvent != null)
                {
                    lock (valueChangedEvent) { valueChangedEvent += value; }
                }
                else
                {
                    valueChangedEvent = value;
                }
            }

            remove
            {
                if (valueChangedEvent != null)
                {
                    lock (valueChangedEvent) { valueChangedEvent -= value; }
                }
            }
        }

        public string getLongestValue()
        {
            // Formats the maximum with one decimal, e.g. a maximum of 5 gives "5.0".
            return String.Format("{0}", _iKValueSetting.getMaxValue().ToString("0.0"));
        }

        /// <summary>
        /// Key lookups return fixed answers: no key is stored, setCurrentKey has no effect, and
        /// every key counts as present. The value therefore changes only through initializeScreen,
        /// nextValue and prevValue.
        /// </summary>
        public int getCurrentKey()
        {
            return 0;
        }

        public void setCurrentKey(int key)
        {            
        }

        public bool containsKey(int key)
        {
            return true;
        }
    }
}
