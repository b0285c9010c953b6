/*
 * Labels a burn current given in mA as a whole number in black.
 */
using System;
using System.Drawing;

namespace etray_core
{
    public class MThumpNominalBurnCurrentLabelStrategy : BurningCurrentLabelStrategy
    {
        protected double _meteredCurrent_mA;

        public MThumpNominalBurnCurrentLabelStrategy(double meteredCurrent_mA)
        {
            _meteredCurrent_mA = meteredCurrent_mA;
        }
        /// <summary>
        /// Math.Round uses banker's rounding by default, so 12.6 shows as 13mA but 12.5 shows as
        /// 12mA.
        /// </summary>
        public string getLabelText()
        {
            // Display burn current as whole numbers:
            return string.Format("{0}mA", Math.Round(_meteredCurrent_mA, 0));
        }
        /// <summary>
        /// Returns a new SolidBrush on each call.
        /// </summary>
        public System.Drawing.SolidBrush getLabelSolidBrush()
        {
            return new SolidBrush(Color.Black);
        }
    }
}
