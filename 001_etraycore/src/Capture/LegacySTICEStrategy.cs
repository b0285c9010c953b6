/*
 * Builds a new capture configuration on each call with three options in this order:
 * FullCaptureOption, SigTriggerCaptureOption and PreTriggerCaptureOption.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class LegacySTICEStrategy : ILegacyICEStrategy 
    {
        public CaptureConfig createICECaptureConfig()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new FullCaptureOption());
            captureOptions.Add(new SigTriggerCaptureOption());
            captureOptions.Add(new PreTriggerCaptureOption());
            return new CaptureConfig(captureOptions);
        }
    }
}
