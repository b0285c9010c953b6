/*
 * Edits the fault delay sample count through a private data source that steps one sample at a time
 * between Const.FaultDelaySamples_Min and Const.FaultDelaySamples_Max, so the inherited values
 * list stays empty. focus loads the current count from SettingsSingleton into the data source.
 * finishScreen writes the selected key back and stores settings on every exit, whether or not the
 * count changed.
 */
using System.Collections.Generic;
using System;

namespace etray_core.gui.screen
{

    internal class MeasurementSettingsFaultDelay : DefaultLinearSelectableValueScreen
    {

        public MeasurementSettingsFaultDelay(System.Drawing.Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.MeasurementSettingsV2, size, etrayScreen)
        {
            this.captionText = Screen.getMessage("MeasurementSettingsScreen.FaultDelay");
            this.specificationText = "Samples:";
            this.values = new List<KeyValuePair<Int32, String>>();

        }

        public override void focus()
        {
            // This overwrites the count the data source read when it was constructed, so editing
            // starts from the setting as it stands at focus time.
            this.rl.DataSource.setCurrentKey(SettingsSingleton.getInstance().FaultDelaySamples);
            this.rl.focusOn();
        }

        public override string getDescriptionText(KeyValuePair<Int32, String> currentSelected)
        {
            return String.Format("Set Fault Delay to {0} samples", currentSelected.Value);
        }

        protected override IDataSource initDataSource()
        {
            return new DataSource();
        }

        public override void finishScreen()
        {
            SettingsSingleton.getInstance().FaultDelaySamples = this.rl.Current.Key;
            SettingsSingleton.getInstance().store();
            this.leaveScreenEvent(new ScreenEventArgs());
        }

        private class DataSource : IDataSource
        {

            public event EventHandler<EventArgs> valueChanged;

            /// <summary>
            /// Field initializer: reads the setting once, when initDataSource creates this object.
            /// </summary>
            private Int32 currentFaultDelaySamples = SettingsSingleton.getInstance().FaultDelaySamples;
            
            public bool hasNext()
            {
                return this.currentFaultDelaySamples < Const.FaultDelaySamples_Max;
            }

            public bool hasPrev()
            {
                return this.currentFaultDelaySamples > Const.FaultDelaySamples_Min;
            }

            /// <summary>
            /// At the maximum the count stays put, but valueChanged still fires and the same value
            /// is returned. prevValue behaves the same way at the minimum.
            /// </summary>
            public KeyValuePair<Int32, String> nextValue()
            {
                if (hasNext())
                {
                    this.currentFaultDelaySamples++;
                }
                this.valueChangedEvent();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> prevValue()
            {
                if (hasPrev())
                {
                    this.currentFaultDelaySamples--;
                }
                this.valueChangedEvent();
                return this.currentValue();
            }

            public KeyValuePair<Int32, String> currentValue()
            {
                // Key and label carry the same number, e.g. 12 samples gives key 12 and text "12".
                KeyValuePair<Int32, String> kvp = new KeyValuePair<Int32, String>(
                    this.currentFaultDelaySamples,
                    String.Format("{0}", this.currentFaultDelaySamples)
                );
                return kvp;
            }

            /// <summary>
            /// Returns the maximum as text, the longest string stepping can produce.
            /// </summary>
            public String getLongestValue()
            {
                return String.Format("{0}", Const.FaultDelaySamples_Max);
            }

            public Int32 getCurrentKey()
            {
                return this.currentFaultDelaySamples;
            }

            public void setCurrentKey(Int32 key)
            {
                // No range check is made here: any key, including one outside min and max, is
                // taken as is.
                this.currentFaultDelaySamples = key;
                this.valueChangedEvent();
            }

            protected void valueChangedEvent()
            {
                EventHandler<EventArgs> handler = valueChanged;
                if (handler != null)
                {
                    EventArgs a = new EventArgs();
                    handler(this, a);
                }
            }

            public bool containsKey(Int32 key)
            {
                return true;
            }
        }
    }
}
