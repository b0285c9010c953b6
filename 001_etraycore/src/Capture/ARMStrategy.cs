/*
 * Gets the fault-command capture configuration by calling the builder's ARM method.
 */
namespace etray_core.Capture
{
    public class ARMStrategy : FaultAcquisitionStrategy
    {
        public CaptureConfig getFaultCommandCaptureConfig(ICaptureConfigBuilder ccBuilder)
        {
            return ccBuilder.ARM();
        }
    }
}
