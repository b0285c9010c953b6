using System.Linq;

namespace etray_core
{
    public class EZT3KVDCurrentStrategy : HVPSCurrentStrategy
    {
        /// <summary>
        /// Only IMon is used; URef and the maximum current output are ignored.
        /// </summary>
        public double calculateMilliamps(double URef, double IMon, double maxCurrentOutput_mA)
        {
            //This formula comes from an LT Spice simulation
            double retVal = 18.4f * IMon;

            return retVal;
        }
    }
}
