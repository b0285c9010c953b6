/*
 * Supplies no burn voltage meter: Create ignores the reference voltage and returns null.
 */
using System.Windows.Forms;

namespace etray_core.Screens.Burning
{
    public class BurnArmVoltmeter : BurnVoltmeter
    {
        public override VoltageMeter Create(double referenceVoltage)
        {
            return null;
        }
    }
}
