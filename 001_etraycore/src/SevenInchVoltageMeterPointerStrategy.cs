/*
 * Supplies fixed pointer constants for a voltage meter; every property returns a literal, and two
 * of the divisors share the value 1.55.
 */
namespace etray_core
{
    public class SevenInchVoltageMeterPointerStrategy : VoltageMeterPointerStrategy
    {
        public float divisorOne { get { return 1.49f; } }
        public float divisorTwo { get { return 1.55f; } }
        public float divisorThree { get { return 1.55f; } }
        public float divisorFour { get { return 1.56f; } }
        public float radius { get { return 1700; } }
        public float halfAngleDegrees { get { return 2.85f; } }
    }
}
