/*
 * Two strategies, one for low-pass and one for high-pass filtering, offer the same choice between
 * Dynamic and Static coefficient calculation and write the chosen method back into UnitSettings.
 * Each caches the stored value at construction as its old level, which a screen compares against
 * before saving. The factory picks the strategy from a FilterSelection and returns null for any
 * other selection, such as Return.
 */
using System.Collections.Generic;

namespace etray_core.gui.screen
{
    public class LPFCoefficientCalculationSetting : IFilteringCoefficientCalculationMethod
    {
        /// <summary>
        /// Read from UnitSettings when the object is built and refreshed after each save.
        /// </summary>
        protected CoefficientCalculationMethod _oldLevel;
        protected List<CoefficientCalculationMethod> _possibleValues;

        public LPFCoefficientCalculationSetting()
        {
            this._oldLevel = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCoefficientCalculation;
            this._possibleValues = new List<CoefficientCalculationMethod>();
            this._possibleValues.Add(CoefficientCalculationMethod.Dynamic);
            this._possibleValues.Add(CoefficientCalculationMethod.Static);
        }

        public CoefficientCalculationMethod getOldLevel()
        {
            return _oldLevel;
        }

        public List<CoefficientCalculationMethod> getPossibleValues()
        {
            return _possibleValues;
        }

        public void save(CoefficientCalculationMethod newValue)
        {
            // Writes the setting, persists it with store(), then reads it back so that _oldLevel
            // matches what was stored. A caller comparing against getOldLevel() can then skip a
            // second save of the same value.
            SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCoefficientCalculation = newValue;
            SettingsSingleton.getInstance().store();
            _oldLevel = SettingsSingleton.getInstance().UnitSettings.LowPassFilteringCoefficientCalculation;
        }
    }

    public class HPFCoefficientCalculationSetting : IFilteringCoefficientCalculationMethod
    {
        protected CoefficientCalculationMethod _oldLevel;
        protected List<CoefficientCalculationMethod> _possibleValues;

        public HPFCoefficientCalculationSetting()
        {
            this._oldLevel = SettingsSingleton.getInstance().UnitSettings.HighPassFilteringCoefficientCalculation;
            this._possibleValues = new List<CoefficientCalculationMethod>();
            this._possibleValues.Add(CoefficientCalculationMethod.Dynamic);
            this._possibleValues.Add(CoefficientCalculationMethod.Static);
        }

        public CoefficientCalculationMethod getOldLevel()
        {
            return _oldLevel;
        }

        public List<CoefficientCalculationMethod> getPossibleValues()
        {
            return _possibleValues;
        }

        public void save(CoefficientCalculationMethod newValue)
        {
            // This follows the same write, store and reread sequence as the low-pass version, on
            // the high-pass property.
            SettingsSingleton.getInstance().UnitSettings.HighPassFilteringCoefficientCalculation = newValue;
            SettingsSingleton.getInstance().store();
            _oldLevel = SettingsSingleton.getInstance().UnitSettings.HighPassFilteringCoefficientCalculation;
        }
    }

    public class CoefficientCalculationSettingFactory
    {
        /// <summary>
        /// Builds a new instance on each call, so its old level is the setting as stored at that
        /// moment.
        /// </summary>
        public static IFilteringCoefficientCalculationMethod CreateCoefficientCalculationSetting(FilterSelection fs)
        {
            switch (fs)
            {
                case (FilterSelection.LowPass):
                    return new LPFCoefficientCalculationSetting();

                case (FilterSelection.HighPass):
                    return new HPFCoefficientCalculationSetting();

                default:
                    return null;
            }
        }
    }
}
