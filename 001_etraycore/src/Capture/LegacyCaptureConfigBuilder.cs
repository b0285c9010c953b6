/*
 * Produces capture configurations for each acquisition mode. ICE and both TDR live-update modes
 * are delegated to the injected strategies. ARM, full TDR trace, job cancellation and burn ARM
 * each wrap one fixed capture option in a CaptureConfig built from a fresh list on every call.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class LegacyCaptureConfigBuilder : ICaptureConfigBuilder
    {
        /// <summary>
        /// Source of the ICE configuration; replacing it changes ICE captures without touching the
        /// other modes.
        /// </summary>
        protected ILegacyICEStrategy _ICEStrategy;
        /// <summary>
        /// Serves both TDRLiveUpdate and TDRLiveUpdateHighSens, so the normal and high-sensitivity
        /// live modes come from the same strategy.
        /// </summary>
        protected ILiveUpdateStrategy _liveUpdateStrategy;

        public LegacyCaptureConfigBuilder(ILegacyICEStrategy ICEStrategy, ILiveUpdateStrategy liveUpdateStrategy)
        {
            _ICEStrategy = ICEStrategy;
            _liveUpdateStrategy = liveUpdateStrategy;
        }

        public CaptureConfig ICE()
        {
            return _ICEStrategy.createICECaptureConfig();
        }

        public CaptureConfig TDRLiveUpdate()
        {
            return _liveUpdateStrategy.createTDRCaptureConfig();
        }

        public CaptureConfig ARM()
        {
            List<ICaptureOption> options = new System.Collections.Generic.List<ICaptureOption>();

            options.Add(new TriggerCaptureOption());

            return new CaptureConfig(options);
        }

        public CaptureConfig TDRFullTrace()
        {
            List<ICaptureOption> options = new System.Collections.Generic.List<ICaptureOption>();

            options.Add(new FullCaptureOption());

            return new CaptureConfig(options);
        }

        /// <summary>
        /// Cancelling jobs is expressed as a forced capture built from a ForceCaptureOption alone.
        /// </summary>
        public CaptureConfig CancelJobs()
        {
            List<ICaptureOption> options = new System.Collections.Generic.List<ICaptureOption>();
            options.Add(new ForceCaptureOption());
            return new CaptureConfig(options);
        }

        public CaptureConfig TDRLiveUpdateHighSens()
        {
            return _liveUpdateStrategy.createTDRHighSensCaptureConfig();
        }

        public CaptureConfig BurnARMLive()
        {
            List<ICaptureOption> options = new System.Collections.Generic.List<ICaptureOption>();
            options.Add(new BurnARMCaptureOption());
            return new CaptureConfig(options);
        }
    }
}
