using System;

namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Rounding to the steps the pickers offer.
        /// </summary>
        public static class Round
        {
            /// <summary>
            /// Rounds to the nearest half after the decimal point, the metric cable velocity
            /// step: 80.3 gives 80.5, 80.2 gives 80.0.
            /// </summary>
            public static double RoundToHalfAfterKomma(double value)
            {
                return Math.Round(value * 2.0, MidpointRounding.AwayFromZero) / 2.0;
            }
        }
    }
}
