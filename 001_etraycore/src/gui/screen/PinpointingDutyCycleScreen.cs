/*
 * Lets the user pick a duty cycle time in minutes for one boundary and saves it.
 * initializeScreen() reads the boundary from the screen state, sets the caption and picks the
 * setting object through factories. focus() then loads that setting into the list, and
 * finishScreen() writes the chosen key back and leaves with the boundary. The list steps through
 * DutyCycleDataSource, which keeps values between Const.DutyCycleMinutes_Min and
 * Const.DutyCycleMinutes_Max. OffDutyCycleSetting reads and writes the unit settings and stores
 * them on each change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace etray_core.gui.screen
{
    public class PinpointingDutyCycleScreen : DefaultLinearSelectableValueScreen
    {
        protected DutyCycleSetting dutyCycleSetting;
        protected DutyCycleParameter boundary;
        public readonly static string DUTY_CYCLE_BOUNDARY = "DutyCycleBoundary"; //off, rest

        public PinpointingDutyCycleScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.PinpointingDutyCycleScreen, size, etrayScreen)
        {
            values = new List<KeyValuePair<int, string>>();
        }

        /// <summary>
        /// dutyCycleSetting is only assigned in initializeScreen(sea), so that call must come
        /// before focus() and finishScreen().
        /// </summary>
        public override void focus()
        {
            rl.DataSource.setCurrentKey(dutyCycleSetting.Minutes);
            rl.focusOn();
        }

        protected override IDataSource initDataSource()
        {
            return new DutyCycleDataSource();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            ScreenKeyValueMap sm = ((ScreenKeyValueMap)sea);
            // The state passed in must be a ScreenKeyValueMap holding a DutyCycleParameter under
            // DUTY_CYCLE_BOUNDARY; the casts throw if it holds other types.
            boundary = ((DutyCycleParameter)sm.Value(DUTY_CYCLE_BOUNDARY));

            CaptionLabelTextSource srts = DutyCycleCaptionFactory.CreateTextSource(boundary);
            CaptionLabel.Text = srts.CaptionLabelText;
            dutyCycleSetting = DutyCycleSettingsStorageFactory.CreateDutyCycleSetting(boundary);
        }

        public override void finishScreen()
        {
            dutyCycleSetting.Minutes = rl.Current.Key;
            leaveScreenEvent(new DutyCycleEventArgs(boundary));
        }
    }

    public class DutyCycleEventArgs : ScreenEventArgs
    {
        public DutyCycleParameter DutyCycleParameter { get; set; }

        public DutyCycleEventArgs(DutyCycleParameter dutyCycleParameter)
        {
            this.DutyCycleParameter = dutyCycleParameter;
        }
    }
    class DutyCycleDataSource : IDataSource
    {
        /// <summary>
        /// Starts at the minimum, so the list shows Const.DutyCycleMinutes_Min until
        /// setCurrentKey() is called.
        /// </summary>
        int value = Const.DutyCycleMinutes_Min;
        #region event handling

        public event EventHandler<EventArgs> valueChanged;

        #endregion
        #region IDataSource
        public bool hasNext() // thiss function should have no side effects
        {
            return value < Const.DutyCycleMinutes_Max;
        }
        public bool hasPrev() // thiss function should have no side effects
        {
            return value > Const.DutyCycleMinutes_Min;
        }
        /// <summary>
        /// Steps by Const.DutyCycleMinutes_Step only while below the maximum and raises
        /// valueChanged only when it steps; at the maximum it just returns the current value.
        /// </summary>
        public KeyValuePair<int, string> nextValue() // Change state
        {
            if (hasNext())
            {
                value += Const.DutyCycleMinutes_Step;
                valueChangedEvent();
            }
            return currentValue();
        }

        public KeyValuePair<int, string> prevValue() // Change State
        {
            if (hasPrev())
            {
                value -= Const.DutyCycleMinutes_Step;
                valueChangedEvent();
            }
            return currentValue();
        }

        public KeyValuePair<int, string> currentValue() // owner knows what has to be returned
        {
            KeyValuePair<int, string> kvp = new KeyValuePair<int, string>(value, value.ToString());
            return kvp;
        }

        /// <summary>
        /// The text of the maximum, not of the current value.
        /// </summary>
        public string getLongestValue()
        {
            return Const.DutyCycleMinutes_Max.ToString();
        }

        public int getCurrentKey()
        {
            return value;
        }

        /// <summary>
        /// A key outside Min..Max is replaced by Min rather than clamped, so a key above the
        /// maximum also becomes the minimum. valueChanged fires even when the value is unchanged.
        /// </summary>
        public void setCurrentKey(int key)
        {
            value = key;
            if (value < Const.DutyCycleMinutes_Min || value > Const.DutyCycleMinutes_Max)
            {
                value = Const.DutyCycleMinutes_Min;
            }
            valueChangedEvent();
        }
        protected void valueChangedEvent()
        {
            if (valueChanged != null)
            {
                EventArgs e = new EventArgs();
                valueChanged(this, e);
            }
        }
        /// <summary>
        /// Always true, so any key counts as contained.
        /// </summary>
        public bool containsKey(int key)
        {
            return true;
        }
        #endregion
    }
    public class DutyCycleSetting
    {
        public virtual int Minutes { get; set; }
    }
    public class OffDutyCycleSetting : DutyCycleSetting
    {
        public override int Minutes
        {
            get
            {
                return SettingsSingleton.getInstance().UnitSettings.DutyCycleOffTimeMins;
            }
            // Each assignment also calls store() on the settings, so the value is saved at once.
            set
            {
                SettingsSingleton.getInstance().UnitSettings.DutyCycleOffTimeMins = value;
                SettingsSingleton.getInstance().store();
            }
        }

    }
}
