/*
 * Strategy contract with two factories returning CaptureConfig objects for TDR and TDRHighSens
 * capture.
 */
namespace etray_core.Capture
{
    public interface ILiveUpdateStrategy
    {
        CaptureConfig createTDRCaptureConfig();

        CaptureConfig createTDRHighSensCaptureConfig();
    }
}
