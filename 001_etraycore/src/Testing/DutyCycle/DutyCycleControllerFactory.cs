/*
 * Maps the run mode to a controller: Development gets the timed DutyCycleController, Production
 * the no-op NullDutyCycleController, and any other mode gets null.
 */
namespace etray_core.Testing.DutyCycle
{
    using global::DutyCycle;
    public static class DutyCycleControllerFactory
    {
        public static AbstractDutyCycleController createDutyCycleController(Settings.RunMode runmode)
        {
            switch (runmode)
            {
                case Settings.RunMode.Development:
                    return new DutyCycleController();

                case Settings.RunMode.Production:
                    return new NullDutyCycleController();
                default:
                    return null;
            }
        }
    }
}
