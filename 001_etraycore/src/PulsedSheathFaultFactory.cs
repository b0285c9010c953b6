/*
 * Returns a new DefaultPulsedSheathFaultSettings on each call.
 */
namespace etray_core
{
    public class PulsedSheathFaultFactory
    {
        public static PulsedSheathFaultSettings createSettings()
        {
            return new DefaultPulsedSheathFaultSettings();
        }
    }
}
