/*
 * Picks the charge monitor by run mode: the timing controller in Development, the do-nothing one
 * in Production, and null for any other mode.
 */
namespace etray_core
{
    public static class ChargeMonitorControllerFactory
    {
        public static AbstractChargeMonitorController createChargeMonitorController(Settings.RunMode runmode)
        {
            switch (runmode)
            {
                case Settings.RunMode.Development:
                    return new ChargeMonitorController();

                case Settings.RunMode.Production:
                    return new NullChargeMonitorController();
            }

            return null;
        }

    }
}
