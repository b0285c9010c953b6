using System.Collections.Generic;
namespace etray_core.Capture
{
    public class CaptureOptionCollectorFactory
    {
        /// <summary>
        /// The list holds the options to reject: an enabled live capture rejects none, and
        /// LiveUpdateCaptureOption is rejected only when live capture is disabled.
        /// </summary>
        public static CaptureOptionCollector createLiveUpdateCollector(bool liveCaptureEnabled)
        {
            if(true == liveCaptureEnabled)
            {
                return new CaptureOptionCollector(new List<ICaptureOption>());
            }

            List<ICaptureOption> captureOptions = new List<ICaptureOption>();
            captureOptions.Add(new LiveUpdateCaptureOption());
            return new CaptureOptionCollector(captureOptions);
        }
    }
}
