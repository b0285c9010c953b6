using System;
using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// Creates the appropriate battery symbol based on the requested battery charge level 
    /// </summary>
    public class BatterySymbolFactory
    {
        /// <summary>
        /// Creates the appropriate battery symbol. 
        /// </summary>
        public static BatterySymbol CreateBatterySymbol(BatteryChargeLevel chargeLevel)
        {
            // Any level not listed here gives null, so callers must check for it.
            switch (chargeLevel)
            {
                case BatteryChargeLevel.OneQuarter:
                    return new QuarterChargeBatterySymbol();

                case BatteryChargeLevel.Half:
                    return new HalfChargedBatterySymbol();

                case BatteryChargeLevel.ThreeQuarters:
                    return new ThreeQuartersChargedBatterySymbol();

                case BatteryChargeLevel.Full:
                    return new FullyChargedBatterySymbol();

                default:
                    return null;
            }
        }
    }
}
