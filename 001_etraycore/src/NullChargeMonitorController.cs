/*
 * Inherits every empty handler, so it monitors nothing and never raises events.
 */
namespace etray_core
{
    public class NullChargeMonitorController : AbstractChargeMonitorController
    {

        public NullChargeMonitorController()
        {
        }

    }
}
