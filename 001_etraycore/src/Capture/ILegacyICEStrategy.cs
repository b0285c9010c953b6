/*
 * Strategy contract whose single method builds a CaptureConfig for ICE capture.
 */
namespace etray_core.Capture
{
    public interface ILegacyICEStrategy
    {
        CaptureConfig createICECaptureConfig();
    }
}
