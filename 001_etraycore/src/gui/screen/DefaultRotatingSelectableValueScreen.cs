/*
 * Specializes the selectable-value screen by handing the inherited values list to a
 * RingBufferDataSource, which the base screen wraps in its RotatingLabel during initializeScreen.
 */
using System.Windows.Forms;

using System.Drawing;


namespace etray_core.gui.screen
{
    public class DefaultRotatingSelectableValueScreen : DefaultSelectableValueScreen
    {
        protected DefaultRotatingSelectableValueScreen() { }

        public DefaultRotatingSelectableValueScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen) { }

        protected override IDataSource initDataSource()
        {
            return new RingBufferDataSource(values);
        }
    }
}
