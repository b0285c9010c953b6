/*
 * Shows one fixed battery-level picture per subclass: each subclass constructor picks a bitmap
 * from ResourceManager into img, and the shared OnPaint copies it unscaled to the top-left corner
 * without drawing any text.
 */
using System.Windows.Forms;
using static etray_core.Const;
using System.Drawing;

namespace etray_core
{
	public class BatterySymbol : TextLabel
	{
        /// <summary>
        /// The base constructor leaves this null, so a subclass constructor must assign it before
        /// the first paint.
        /// </summary>
        protected Bitmap img;

		public BatterySymbol()
		{
		}


        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawImage(img, 0, 0);
        }        
	}

    public class QuarterChargeBatterySymbol : BatterySymbol
    {
        public QuarterChargeBatterySymbol()
        {
            img = ResourceManager.QuarterChargedBattery;
        }
    }

    public class HalfChargedBatterySymbol : BatterySymbol
    {
        public HalfChargedBatterySymbol()
        {
            img = ResourceManager.HalfChargedBattery;
        }
    }

    public class ThreeQuartersChargedBatterySymbol : BatterySymbol
    {
        public ThreeQuartersChargedBatterySymbol()
        {
            img = ResourceManager.ThreeQuartersChargedBattery;
        }
    }

    public class FullyChargedBatterySymbol : BatterySymbol
    {
        public FullyChargedBatterySymbol()
        {
            img = ResourceManager.FullyChargedBattery;
        }
    }
}
