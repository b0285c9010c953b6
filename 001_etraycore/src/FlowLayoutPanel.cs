using System.Windows.Forms;
using System.Drawing;

namespace etray_core
{
    /// <summary>
    /// Just a very small example of a self made FlowLayoutPanel so you can see how to create your own Containers
    /// </summary>
    public class FlowLayoutPanel : Panel
    {
        public FlowLayoutPanel()
        {
            // We need a white Background so it would match all other screens
            BackColor = Color.White;
        }

        /// <summary>
        /// Width is the sum of the children's widths and height is the tallest child. With no
        /// children the result is 0×0.
        /// </summary>
        public Size GetPreferedSize
        {
            get
            {
                Size size = new Size(0, 0);
                ControlCollection labelPanels = this.Controls;
                for (int i = 0; i < labelPanels.Count; i++)
                {
                    size.Width += labelPanels[i].Size.Width;

                    if (size.Height < labelPanels[i].Size.Height)
                        size.Height = labelPanels[i].Size.Height;
                }

                return size;

            }
        }

        /// <summary>
        /// This just aligns the childs of this Container
        /// </summary>
        public void processLayout()
        {
            Size size = GetPreferedSize;
            ControlCollection labelPanels = this.Controls;

            int xSize = 0;  // nur eine einfache Variable merk sich die strechung
            for (int i = 0; i < labelPanels.Count; i++)
            {
                // Places the children left to right with no gap, each centred vertically in the
                // tallest height.
                labelPanels[i].Location = new Point(xSize, size.Height / 2 - labelPanels[i].Size.Height / 2);
                xSize += labelPanels[i].Size.Width;
            }
            // Resizes the panel so it fits exactly around its children.
            Size = size;
        }
    }
}
