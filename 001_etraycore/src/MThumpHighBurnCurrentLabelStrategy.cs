/*
 * Formats the metered burn current as a green label, rounding up to whole milliamps and capping
 * the text above 1000 mA.
 */
using System;
using System.Drawing;
namespace etray_core
{
    public class MThumpHighBurnCurrentLabelStrategy : BurningCurrentLabelStrategy
    {
        protected double _meteredCurrent_mA;


        public MThumpHighBurnCurrentLabelStrategy(double meteredCurrent_mA)
        {
            _meteredCurrent_mA = meteredCurrent_mA;
        }

        public string getLabelText()
        {
            double currentCeiling = Math.Ceiling(_meteredCurrent_mA);

            // E.g. 999.2 rounds up to 1000 and shows "1000mA", while 1000.4 rounds up to 1001 and
            // shows ">1000mA".
            if (currentCeiling <= 1000)
            {
                return string.Format("{0}mA", currentCeiling);
            }

            return string.Format(">1000mA", currentCeiling); 
        }

        public SolidBrush getLabelSolidBrush()
        {
            return new SolidBrush(Color.Green);
        }

    }
}
