using etray_core;
using Xunit;

namespace etray.tests.Core
{
    [Collection(CoreSettings.Name)]
    public class CableListTests
    {
        /// <summary>
        /// The selected cable list, read as the measuring screens read it, gives rows that name
        /// the cable by its attributes and velocity (the row text of the measuring screens' list).
        /// </summary>
        [Fact]
        public void CableRowsShowTypeAndVelocity()
        {
            Settings s = CoreSettings.Fresh();
            CableList cables = new CableListFileReader().readCableList(s.SelectedCableListFile);
            CableDef cable = cables.Cables[0];
            Assert.Equal("XLPE 84.0m/µs", string.Format("{0} {1:0.0}m/µs", cable.getCableAttr("TYPE"), cable.CableVelocity.Value));
        }
    }
}
