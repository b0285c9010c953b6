using System.Collections.Generic;
namespace etray_core.Capture
{
    public class CaptureOptionCollectorFactory
    {
        /// <summary>
        /// The condition is inverted: an enabled live capture gets an empty option list, and
        /// LiveUpdateCaptureOption is added only when live capture is disabled.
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
