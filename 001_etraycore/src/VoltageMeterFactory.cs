/*
 * Picks the voltage meter pointer strategy by exact size. 640 by 480 gives the five-inch one, 800
 * by 480 the seven-inch one, and any other size gives null.
 */
using System.Drawing;

namespace etray_core
{
    public class VoltageMeterFactory
    {
        public static VoltageMeterPointerStrategy createPointerStrategy(Size size)
        {
            if (size.Width == 640 && size.Height == 480)
                return new FiveInchVoltageMeterPointerStrategy();
            else if (size.Width == 800 && size.Height == 480)
                return new SevenInchVoltageMeterPointerStrategy();
             
            return null;

        }
    }
}
