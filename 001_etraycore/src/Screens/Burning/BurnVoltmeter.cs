/*
 * Builds the voltage meter for burning. It starts hidden, spans the display width at 160 pixels
 * high and 100 pixels down, and is scaled to the reference voltage with its reading forced to 0.
 */
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.Screens.Burning
{
    public class BurnVoltmeter : IBurnVoltmeterStrategy
    {
        private VoltageMeter vm;

        public virtual VoltageMeter Create(double referenceVoltage)
        {
            vm = new VoltageMeter();
            vm.MaxKv = referenceVoltage;
            vm.VoltageValueForce = 0;
            vm.Size = new Size(Screen.getSettings().DisplaySize.Width, 160);
            vm.Location = new Point(0, 100);
            vm.Visible = false;

            return vm;
        }
    }
}
