/*
 * Current scales linearly: IMon equal to half of URef gives half of maxCurrentOutput_mA.
 */
namespace etray_core
{
    public class MThump5CurrentStrategy : HVPSCurrentStrategy
    {
        public double calculateMilliamps(double URef, double IMon, double maxCurrentOutput_mA)
        {
            // I ist proportional zu U
            return maxCurrentOutput_mA * IMon / URef;
        }
    }
}
