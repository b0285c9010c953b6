/*
 * Specializes the selectable-value screen by handing the inherited values list to a
 * LinearBufferDataSource; layout, key handling and description updates all come from the base
 * class.
 */
using System.Windows.Forms;

using System.Drawing;

using etray_analyze;

namespace etray_core.gui.screen
{
    public class DefaultLinearSelectableValueScreen : DefaultSelectableValueScreen
    {
        protected DefaultLinearSelectableValueScreen() { }

        public DefaultLinearSelectableValueScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen) { }

        protected override IDataSource initDataSource()
        {
            return new LinearBufferDataSource(values);
        }
    }
}
