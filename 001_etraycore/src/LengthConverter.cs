/*
 * Turns measured times in microseconds into formatted length strings in the unit chosen in
 * settings, and supplies the range and step sizes used to edit the cable velocity factor. Setting
 * MeasuringUnit builds a translation key and caches a format string and a unit string, which
 * valueToString and rateFactorValueToString then fill through string.Format. The constructor reads
 * unit and rate factor from settings once, while the velocity value itself is read from Memory on
 * every access. Range and step properties return NaN unless the unit is Meter or Feet.
 */
using System;
using etray_core;



namespace etray_core 
{
    public class LengthConverter
    {
        private Settings.MeasuringUnit measuringUnit;
        public Settings.MeasuringUnit MeasuringUnit
        {
            get
            {
                return measuringUnit;
            }
            set
            {
                // The field is stored before the lookups below so the setter's own comparisons use
                // the new unit.
                measuringUnit = value;

                // Key building, for example: Feet gives "Format.Length.Feet" for the value format
                // and "Format.Length.Feet.Unit" for the unit text; an enum value not listed leaves
                // the bare prefix as the key.
                string format = "Format.Length.";
                switch (measuringUnit)
                {
                    case Settings.MeasuringUnit.Time:
                    format += "Time";            
                    break;
                    case Settings.MeasuringUnit.Feet:
                    format += "Feet";
                    break;
                    case Settings.MeasuringUnit.Meter:
                    format += "Meter";
                    break;
                }

                this.format = SettingsSingleton.getInstance().Translator.getTranslation(format);
                this.unit = SettingsSingleton.getInstance().Translator.getTranslation(format + ".Unit");

                // For time the translated unit is itself a format string; its {0} placeholder
                // receives the micro character from the settings character codes.
                if (measuringUnit == Settings.MeasuringUnit.Time)
                {
                    unit = string.Format(unit, Convert.ToChar(SettingsSingleton.getInstance().SpecialCharacterCodes.Micro));
                }
                    
            }

        }

        /// <summary>
        /// Ticks of the last StepRateFactorValue read in NVP mode; it decides between the normal
        /// and the small NVP step.
        /// </summary>
        private long lastEvent = 0;

        private Settings.RateFactor rateFactor;
        public Settings.RateFactor RateFactor
        {
            set
            {
                rateFactor = value;
            }
            get
            {
                return rateFactor;
            }

        }
        private string format;
        private string unit;
        
        public LengthConverter()
        {    
            // Assigned through the property, not the field, so the format and unit strings are
            // loaded before first use.
            MeasuringUnit = SettingsSingleton.getInstance().MeasuringUnitLength;
            RateFactor = SettingsSingleton.getInstance().RateUnit;
        }

        /// <summary>
        /// Time passes the value through unchanged; Meter and Feet scale it by the velocity value
        /// chosen by the settings rate unit, then Feet converts meters to feet.
        /// </summary>
        public string valueToString(double timeInMicroseconds)
        {
            double convertedValue = timeInMicroseconds;
            if (MeasuringUnit != Settings.MeasuringUnit.Time)
            {
                // The branch is picked from the settings RateUnit, not from this instance's
                // RateFactor property.
                if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.VF)
                {
                    convertedValue *= RateFactorValue;
                }
                else if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.NVP)
                {
                    // NVP scales by the speed of light per microsecond times half the velocity
                    // value.
                    convertedValue *= Const.SPEED_OF_LIGHT_METERS_PER_USEC * (RateFactorValue / 2d);
                }


                if (MeasuringUnit == Settings.MeasuringUnit.Feet)
                {
                    // Meters to feet: 100 m becomes 328.08 ft.
                    convertedValue *= 3.2808;
                }
            }

            // The format receives the converted number as {0} and the unit text as {1}.
            return string.Format(format, convertedValue, unit);
        }

        /// <summary>
        /// Converts a plain length without any velocity scaling; only the feet conversion applies.
        /// </summary>
        public string rateFactorValueToString(double value)
        {
            double convertedValue = value;

            if (MeasuringUnit == Settings.MeasuringUnit.Feet)
            {
                convertedValue *= 3.2808;
            }

            return string.Format(format, convertedValue, unit);
        }

        public double RateFactorValue
        {
            get
            {
                // Read from Memory on every access, so changes stored there show up immediately.
                return Memory.getInstance().CableVelocityValue;
            }
            set
            {
            }
        }

        public double MaxRateFactorValue
        {
            get
            {
                // Time, or any unit other than Meter and Feet, has no velocity range and yields
                // NaN.
                if (MeasuringUnit != Settings.MeasuringUnit.Meter && MeasuringUnit != Settings.MeasuringUnit.Feet)
                {                  
                    return double.NaN;
                }
                if (RateFactor == Settings.RateFactor.VF)
                {
                    return Const.V2_Max;
                }
                else
                {
                    return Const.NVP_Max;
                }
              
            }
        }
        public double MinRateFactorValue
        {
            get
            {
                if (MeasuringUnit != Settings.MeasuringUnit.Meter && MeasuringUnit != Settings.MeasuringUnit.Feet)
                {
                    return double.NaN;
                }

                if (RateFactor == Settings.RateFactor.VF)
                {
                    return Const.V2_Min;
                }
                else
                {
                    return Const.NVP_Min;
                }
            }
        }

        public double StepRateFactorValue
        {
            get
            {
                if (MeasuringUnit != Settings.MeasuringUnit.Meter && MeasuringUnit != Settings.MeasuringUnit.Feet)
                {
                    return double.NaN;
                }

                if (RateFactor == Settings.RateFactor.VF)
                {
                    // The VF step follows the settings length unit rather than this instance's
                    // MeasuringUnit.
                    if (SettingsSingleton.getInstance().MeasuringUnitLength != Settings.MeasuringUnit.Feet)
                    {
                        return Const.V2_StepWitdh_Meter;
                    }
                    else
                    {
                        return Const.V2_StepWitdh_Feet;
                    }
                }
                else
                {
                    // Each NVP read stamps lastEvent, so reads that follow quickly on one another
                    // get NVP_StepWidth and a read after a pause of more than 150 gets
                    // NVP_SmallStepWidth; reading this property therefore changes state.
                    if (!Util.lastEventOlderThan(lastEvent, 150L))
                    {
                        lastEvent = DateTime.Now.Ticks;
                        return Const.NVP_StepWidth;
                    }
                    else
                    {
                        lastEvent = DateTime.Now.Ticks;
                        return Const.NVP_SmallStepWidth;
                    }
                }
            }
        }

        public double StepSmallRateFactorValue
        {
            get
            {
                if (MeasuringUnit != Settings.MeasuringUnit.Meter && MeasuringUnit != Settings.MeasuringUnit.Feet)
                {
                    return double.NaN;
                }

                // Like valueToString, this checks the settings RateUnit, not the RateFactor
                // property.
                if (SettingsSingleton.getInstance().RateUnit == Settings.RateFactor.VF)
                {
                    return Const.V2_SmallStepWitdh;
                }
                else
                {
                    return Const.NVP_SmallStepWidth;
                }
            }

        }

        public bool ExtendedRangeMode
        {
            get;
            set;
        }
    }
}
