using System.Collections.Generic;

namespace etray_core.Capture
{
    /// <summary>
    /// ICE capture of the stand-alone TDR units. They have no surge generator of their own whose
    /// release could give the signal trigger, so the capture is armed on the trigger input that
    /// the transient of the external surge fires.
    /// </summary>
    public class LegacyT3090ICEStrategy : ILegacyICEStrategy
    {
        /// <summary>
        /// Builds the options in this order: full capture, trigger, then pre-trigger.
        /// </summary>
        public CaptureConfig createICECaptureConfig()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new FullCaptureOption());
            captureOptions.Add(new TriggerCaptureOption());
            captureOptions.Add(new PreTriggerCaptureOption());
            return new CaptureConfig(captureOptions);
        }
    }
}
