/*
 * Duty-cycle controller that keeps every inherited no-op handler and raises no events.
 */
namespace etray_core.Testing.DutyCycle
{
    public class NullDutyCycleController : AbstractDutyCycleController
    {
        public NullDutyCycleController()
        {
        }
    }
}
