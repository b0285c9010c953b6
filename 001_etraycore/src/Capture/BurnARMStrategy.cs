/*
 * Ignores the given builder and returns a new capture configuration on each call, holding only an
 * ImmediateCaptureOption.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class BurnARMStrategy : FaultAcquisitionStrategy
    {
        public CaptureConfig getFaultCommandCaptureConfig(ICaptureConfigBuilder ccBuilder)
        {
            List<ICaptureOption> options = new List<ICaptureOption> {
                new ImmediateCaptureOption()
            };
            
            return new CaptureConfig(options);
        }
    }
}
