/*
 * Builds capture configurations for static TDR traces, and each call returns a new config over a
 * new option list.
 */
using System.Collections.Generic;

namespace etray_core.Capture
{
    public class TDRStaticTraceStrategy : ILiveUpdateStrategy
    {
        public CaptureConfig createTDRCaptureConfig()
        {
            List<ICaptureOption> tdrStaticTrace = new List<ICaptureOption>();
            tdrStaticTrace.Add(new ForceCaptureOption());
            return new CaptureConfig(tdrStaticTrace);
        }

        public CaptureConfig createTDRHighSensCaptureConfig()
        {
            List<ICaptureOption> tdrStaticTraceHighSens = new List<ICaptureOption>();
            tdrStaticTraceHighSens.Add(new ForceCaptureOption());
            // The high-sensitivity variant keeps the force option first and adds the calibrate
            // option after it.
            tdrStaticTraceHighSens.Add(new CalibrateCaptureOption());
            return new CaptureConfig(tdrStaticTraceHighSens);
        }
    }
}
