namespace etray_core.Capture
{
    public class BurnARMLiveStrategy : FaultAcquisitionStrategy
    {
        /// <summary>
        /// Hands the whole configuration to the builder's burn ARM live preset, so the traces keep
        /// coming while the burn ARM runs.
        /// </summary>
        public CaptureConfig getFaultCommandCaptureConfig(ICaptureConfigBuilder ccBuilder)
        {
            return ccBuilder.BurnARMLive();
        }
    }
}
