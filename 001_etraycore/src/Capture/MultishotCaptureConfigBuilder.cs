/*
 * Builds capture configurations for a multishot board. Each method fills a new list of capture
 * options and wraps it in a new CaptureConfig, so callers never share a list. Some configurations
 * come out the same: TDRLiveUpdateHighSens and TDRLiveUpdate both hold a TDR option and a
 * live-update option, and CancelJobs and TDRFullTrace both hold only a TDR option. ARM, ICE and
 * BurnARMLive each hold a single trigger-type option.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class MultishotCaptureConfigBuilder  : ICaptureConfigBuilder
	{
		/// <summary>
		/// Holds the same two options as TDRLiveUpdate. No sensitivity option is added here.
		/// </summary>
		public CaptureConfig TDRLiveUpdateHighSens()
		{
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new TDRCaptureOption());
            captureOptions.Add(new LiveUpdateCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        /// <summary>
        /// Holds the same option set as TDRFullTrace: only a TDR option.
        /// </summary>
        public CaptureConfig CancelJobs()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new TDRCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        public CaptureConfig TDRFullTrace()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new TDRCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        /// <summary>
        /// Holds a plain trigger option, unlike ICE, which uses the signal-trigger option.
        /// </summary>
        public CaptureConfig ARM()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new TriggerCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        public CaptureConfig TDRLiveUpdate()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new TDRCaptureOption());
            captureOptions.Add(new LiveUpdateCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        public CaptureConfig ICE()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new SigTriggerCaptureOption());

            return new CaptureConfig(captureOptions);
        }

        public CaptureConfig BurnARMLive()
        {
            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new BurnARMCaptureOption());

            return new CaptureConfig(captureOptions);
        }
    }
}
