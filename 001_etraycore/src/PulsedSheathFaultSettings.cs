/*
 * Supplies on and off durations in milliseconds for a pulsed sheath fault.
 */
namespace etray_core
{
    public interface PulsedSheathFaultSettings
    {
        int getOnTimeMSec();

        int getOffTimeMSec();
    }
}
