/*
 * Picks the capture configuration for a fault command by asking the given builder for one of its
 * configurations.
 */
namespace etray_core.Capture
{
    public interface FaultAcquisitionStrategy
    {
        CaptureConfig getFaultCommandCaptureConfig(ICaptureConfigBuilder ccb);
    }
}
