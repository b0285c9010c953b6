namespace etray_core
{
    public static class AbstractFilterFactory
    {
        /// <summary>
        /// The filter is made for the capture's pulse width and step; its cutoff, method and
        /// coefficient come from the unit settings as they are now, so a changed setting applies
        /// from the next capture on.
        /// </summary>
        public static AbstractFilter CreateLowPassFilter(int pulsewidthNanoseconds, byte step)
        {
            Settings.UnitConfig unit = SettingsSingleton.getInstance().UnitSettings;
            return new LowPassFilter(unit.LowPassFilteringCutoffFrequency,
                                     unit.LowPassFilteringMethod,
                                     unit.LowPassFilteringCoefficientCalculation,
                                     unit.LowPassFilteringKValue,
                                     pulsewidthNanoseconds, step);
        }

        public static AbstractFilter CreateHighPassFilter(int pulsewidthNanoseconds, byte step)
        {
            Settings.UnitConfig unit = SettingsSingleton.getInstance().UnitSettings;
            return new HighPassFilter(unit.HighPassFilteringAttenuation,
                                      unit.HighPassFilteringCoefficientCalculation,
                                      unit.HighPassFilteringKValue,
                                      pulsewidthNanoseconds, step);
        }
    }
}
