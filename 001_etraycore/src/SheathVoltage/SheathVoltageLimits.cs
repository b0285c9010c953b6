/*
 * Subclasses supply the maximum and minimum sheath voltage. The default is 5.0 capped at the
 * maximum, so a subclass with a 3.0 maximum gets 3.0, and the minimum plays no part.
 */
namespace etray_core.SheathVoltage
{
    public abstract class SheathVoltageLimits
    {
        public abstract double getMaxSheathVoltage();
        public abstract double getMinSheathVoltage();

        public virtual double getDefaultSheathVoltage()
        {
            double defaultSheathVoltage = 5.0;

            if (defaultSheathVoltage > getMaxSheathVoltage())
            {
                return getMaxSheathVoltage();
            }
            else
            {
                return defaultSheathVoltage;
            }
        }
    
    }
}
