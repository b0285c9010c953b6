/*
 * Names the capture configurations an implementation can build; every method takes no arguments
 * and returns a CaptureConfig.
 */
namespace etray_core.Capture
{
    public interface ICaptureConfigBuilder
    {
        CaptureConfig ICE();
        CaptureConfig TDRLiveUpdate();
        CaptureConfig ARM();
        CaptureConfig TDRFullTrace();
        CaptureConfig CancelJobs();
        CaptureConfig TDRLiveUpdateHighSens();
        CaptureConfig BurnARMLive();
    }
}
