/*
 * Builds capture configurations for live TDR updates, each with a force option and a live-update
 * option. The high-sensitivity variant adds a calibrate option last. Each call builds a new option
 * list and a new CaptureConfig.
 */
namespace etray_core.Capture {

    using System.Collections.Generic;

    public class TDRLiveUpdateStrategy: ILiveUpdateStrategy {

        public CaptureConfig createTDRCaptureConfig() {
            List<ICaptureOption> options = new List<ICaptureOption>();

            options.Add(new ForceCaptureOption());
            options.Add(new LiveUpdateCaptureOption());

            return new CaptureConfig(options);
        }

        public CaptureConfig createTDRHighSensCaptureConfig() {
            List<ICaptureOption> options = new List<ICaptureOption>();

            options.Add(new ForceCaptureOption());
            options.Add(new LiveUpdateCaptureOption());
            options.Add(new CalibrateCaptureOption());

            return new CaptureConfig(options);
        }
    }

}
