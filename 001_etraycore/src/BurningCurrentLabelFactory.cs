namespace etray_core
{
    public class BurningCurrentLabelFactory
    {
        /// <summary>
        /// The M-thump has its own nominal and high current labels; every other unit shows the
        /// default label.
        /// </summary>
        public static BurningCurrentLabelStrategy createBurnCurrentLabelStrategy(Const.UnitType unitType, double currentReading_mA)
        {
            if (unitType == Const.UnitType.UN_MThump)
            {
                return MThumpBurnCurrentLabelFactory.create(currentReading_mA);
            }
            return new DefaultBurningCurrentLabelStrategy(currentReading_mA);
        }
    }
}
