/*
 * Shows a high-voltage status picture: each subclass constructor loads its bitmap from
 * ResourceManager into img, and the shared OnPaint draws it unscaled at the top-left without any
 * text.
 */
using System.Windows.Forms;
using static etray_core.Const;
using System.Drawing;

namespace etray_core
{
	public class HVStatusSymbol : TextLabel
	{
        /// <summary>
        /// The base class leaves this null, so a subclass must assign it before painting.
        /// </summary>
        protected Bitmap img;

		public HVStatusSymbol()
		{
		}

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawImage(img, 0, 0);
        }        
	}

    public class HVActiveStatusSymbol : HVStatusSymbol
    {
        public HVActiveStatusSymbol()
        {
            img = ResourceManager.HVActive;
        }
    }

    public class DischargedStatusSymbol : HVStatusSymbol
    {
        public DischargedStatusSymbol()
        {
            img = ResourceManager.Discharged;
        }
    }
}
