/*
 * Builds the burning current label text and a black brush for it. The reading gets two integer
 * digits, one decimal and the translated mA unit, e.g. 7.34 gives 07.3.
 */
using System;
using System.Drawing;
using static etray_core.Util;

namespace etray_core
{
    public class DefaultBurningCurrentLabelStrategy : BurningCurrentLabelStrategy
    {
        protected double _currentReading_mA;

        public DefaultBurningCurrentLabelStrategy(double currentReading_mA)
        {
            _currentReading_mA = currentReading_mA;
        }

        public String getLabelText()
        {
            Settings settings = SettingsSingleton.getInstance();
            
            // Within 0.2 mA of the maximum output the value is rounded to whole mA, e.g. with a
            // maximum of 60 a reading of 59.85 shows as 60.0.
            return String.Format(
                "{0:00.0}{1}",
                (_currentReading_mA >= settings.UnitSettings.MaxCurrentOutputMilliamps - 0.2)
                ? Math.Round(_currentReading_mA, 0) : _currentReading_mA,
                SettingsSingleton.getInstance().Translator.getTranslation("Format.mA"));
        }
        public SolidBrush getLabelSolidBrush()
        {
            return new SolidBrush(Color.Black);
        }
    }
}
