/*
 * Maps duty-cycle and surge-rate parameters to setting objects and caption texts, and supplies a
 * stepping value source for the surge-rate limits. The setting subclasses shown here read from
 * SettingsSingleton's UnitSettings and call store() after each write, so a change is persisted as
 * soon as it is assigned. Each factory switches on an enum. The duty-cycle storage factory returns
 * null for an unrecognised parameter, while the caption and surge-rate factories fall back to the
 * off-time or minimum variant. SurgeRateLimitDataSource holds one double between
 * Const.SurgeRate_Min and Const.SurgeRate_Max. It exposes that value as an integer key in tenths
 * plus a one-decimal string, and raises valueChanged after every step or key set.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace etray_core.gui.screen
{
    /// <summary>
    /// Keeps no value of its own: every read and write of Minutes goes straight to the shared
    /// UnitSettings.DutyCycleOnTimeMins.
    /// </summary>
    public class OnDutyCycleSetting : DutyCycleSetting
    {
        public override int Minutes
        {
            get { return SettingsSingleton.getInstance().UnitSettings.DutyCycleOnTimeMins; }
            set
            {
                // The field is assigned before store() is called, so the stored settings already
                // include the new value.
                SettingsSingleton.getInstance().UnitSettings.DutyCycleOnTimeMins = value;
                SettingsSingleton.getInstance().store();
            }
        }
    }

    /// <summary>
    /// This class creates duty cycle setting objects backed by stored values (i.e. off duty cycle time setting).
    /// </summary>
    internal static class DutyCycleSettingsStorageFactory
    {
        public static DutyCycleSetting CreateDutyCycleSetting(
            DutyCycleParameter dutyCycleParameter)
        {
            switch (dutyCycleParameter)
            {
                case DutyCycleParameter.OffTimeMinutes:
                    return new OffDutyCycleSetting();

                case DutyCycleParameter.OnTimeMinutes:
                    return new OnDutyCycleSetting();

                default:
                    // Callers must handle null here, because unlike the other factories this one
                    // has no fallback setting.
                    return null;
            }
        }
    }

    internal static class DutyCycleCaptionFactory
    {
        public static CaptionLabelTextSource CreateTextSource(DutyCycleParameter dutyCycleParameter)
        {
            switch (dutyCycleParameter)
            {
                case DutyCycleParameter.OffTimeMinutes:
                    return new OffDutyCycleCaptionLabelSource();

                case DutyCycleParameter.OnTimeMinutes:
                    return new OnDutyCycleCaptionLabelSource();
                default:
                    // An unrecognised parameter gets the off-time caption, so this factory never
                    // returns null.
                    return new OffDutyCycleCaptionLabelSource();
            }
        }
    }

    internal static class SurgeRateTextSourceFactory
    {
        public static SurgeRateTextSource CreateTextSource(SurgeRateLimitBoundary surgeRateType)
        {
            switch (surgeRateType)
            {
                case SurgeRateLimitBoundary.MinSurgeRate:
                    return new MinSurgeRateTextSource();

                case SurgeRateLimitBoundary.MaxSurgeRate:
                    return new MaxSurgeRateTextSource();

                default:
                    // Falls back to the minimum caption, so this factory never returns null.
                    return new MinSurgeRateTextSource();
            }
        }
    }

    internal static class SurgeRateSettingsStorageFactory
    {
        public static SurgeRateSetting CreateSurgeRateSetting(SurgeRateLimitBoundary surgeRateType)
        {
            switch (surgeRateType)
            {
                case SurgeRateLimitBoundary.MinSurgeRate:
                    return new MinSurgeRateSetting();

                case SurgeRateLimitBoundary.MaxSurgeRate:
                    return new MaxSurgeRateSetting();

                default:
                    // Falls back to the minimum setting, so an unrecognised boundary reads and
                    // writes MinimumSurgeRate.
                    return new MinSurgeRateSetting();
            }
        }
    }

    /// <summary>
    /// Defines the way User Settings details are provided using saved configuration.
    /// </summary>
    public class SurgeRateSetting
    {
        /// <summary>
        /// The base property only keeps the value in memory; the subclasses below override it to
        /// persist through SettingsSingleton.
        /// </summary>
        public virtual double SurgeRate { get; set; }
    }

    public class MinSurgeRateSetting : SurgeRateSetting
    {
        public override double SurgeRate
        {
            get { return SettingsSingleton.getInstance().UnitSettings.MinimumSurgeRate; }
            set
            {
                // The value is written before store(), so the persisted settings hold it.
                SettingsSingleton.getInstance().UnitSettings.MinimumSurgeRate = value;
                SettingsSingleton.getInstance().store();
            }
        }
    }

    public class MaxSurgeRateSetting : SurgeRateSetting
    {
        public override double SurgeRate
        {
            get { return SettingsSingleton.getInstance().UnitSettings.MaximumSurgeRate; }
            set
            {
                SettingsSingleton.getInstance().UnitSettings.MaximumSurgeRate = value;
                SettingsSingleton.getInstance().store();
            }
        }
    }

    public class CaptionLabelTextSource
    {
        /// <summary>
        /// Virtual, so subclasses could redirect it; the caption subclasses below only set it in
        /// their constructors.
        /// </summary>
        public virtual string CaptionLabelText { get; set; }
    }

    public class OffDutyCycleCaptionLabelSource : CaptionLabelTextSource
    {
        public OffDutyCycleCaptionLabelSource()
        {
            this.CaptionLabelText = "Off Time (Minutes)";
        }
    }

    public class OnDutyCycleCaptionLabelSource : CaptionLabelTextSource
    {
        public OnDutyCycleCaptionLabelSource()
        {
            this.CaptionLabelText = "On Time (Minutes)";
        }
    }

    public class SurgeRateTextSource
    {
        public string CaptionLabelText { get; set; }
    }

    public class MaxSurgeRateTextSource : SurgeRateTextSource
    {
        public MaxSurgeRateTextSource()
        {
            this.CaptionLabelText = "Max. Surge Rate";
        }
    }

    public class MinSurgeRateTextSource : SurgeRateTextSource
    {
        public MinSurgeRateTextSource()
        {
            this.CaptionLabelText = "Min. Surge Rate";
        }
    }

    internal class SurgeRateLimitDataSource : IDataSource
    {
        /// <summary>
        /// Starts at the minimum rather than at a stored setting; call setCurrentKey to show an
        /// existing value.
        /// </summary>
        private double value = Const.SurgeRate_Min;
        public event EventHandler<EventArgs> valueChanged;

        public bool hasNext()
        {
            return value < Const.SurgeRate_Max;
        }
        public bool hasPrev()
        {
            return value > Const.SurgeRate_Min;
        }

        public KeyValuePair<int, string> nextValue()
        {
            value += Const.SurgeRate_Step;
            // Rounding removes floating-point drift from repeated steps. For example, with a step
            // of 0.1, 1.2 + 0.1 gives 1.3000000000000003, which rounds back to 1.3.
            value = Math.Round(value, 1);

            // Clamps an overshoot so that a step near the top lands exactly on the maximum.
            if (value > Const.SurgeRate_Max)
            {
                value = Const.SurgeRate_Max;
            }
            valueChangedEvent();
            return currentValue();
        }
        public KeyValuePair<int, string> prevValue()
        {
            value -= Const.SurgeRate_Step;
            value = Math.Round(value, 1);

            if (value < Const.SurgeRate_Min)
            {
                value = Const.SurgeRate_Min;
            }
            valueChangedEvent();
            return currentValue();
        }
        public KeyValuePair<int, string> currentValue()
        {
            // The key is the value in tenths, truncated to an int, and the text has one decimal.
            // For example, 2.5 gives (25, "2.5").
            KeyValuePair<int, string> retValue = new KeyValuePair<int, string>((int) (value*10), value.ToString("F1"));
            return retValue;
        }

        public string getLongestValue()
        {
            // Returns a fixed template for the widest expected display text, not a string
            // formatted from Const.SurgeRate_Max.
            return "XX.X";
        }

        public int getCurrentKey()
        {
            return (int)(value * 10);
        }
        /// <summary>
        /// Inverse of getCurrentKey: key 25 becomes 2.5. Subscribers are notified even when the
        /// value does not change.
        /// </summary>
        public void setCurrentKey(int key)
        {
            // round off to the nearest 0.1

            value = Math.Round((double)key / 10, 1);
            
            // An out-of-range key is not clamped to the nearest bound. A key above the maximum
            // also resets the value to the minimum.
            if (double.IsNaN(value) || value < Const.SurgeRate_Min || value > Const.SurgeRate_Max)
            {
                value = Const.SurgeRate_Min;
            }
            valueChangedEvent();
        }

        protected void valueChangedEvent()
        {
            // When there are no subscribers, raising the event does nothing.
            if (this.valueChanged != null)
            {
                EventArgs args = new EventArgs();
                valueChanged(this, args);
            }
        }

        public bool containsKey(int key)
        {
            // Reports every key as present, so range handling is left to setCurrentKey resetting
            // out-of-range keys to the minimum.
            return true;
        }
    }
}
