/*
 * Supplies fixed pointer-drawing constants for the voltage meter. VoltageMeterFactory returns this
 * strategy for a 640 by 480 size.
 */
namespace etray_core
{
    public class FiveInchVoltageMeterPointerStrategy : VoltageMeterPointerStrategy
    {
        public float divisorOne {
            get { return 1.51f; }
        }

        public float divisorTwo {
            get { return 1.57f; }
        }

        public float divisorThree {
            get { return 1.57f; }
        }

        public float divisorFour {
            get { return 1.58f; }
        }

        public float radius {
            get { return 1700; }
        }

        public float halfAngleDegrees {
            get { return 2.3f; }
        }
    }
}
