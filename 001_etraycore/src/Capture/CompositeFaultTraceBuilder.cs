using System;
using System.Collections.Generic;
using System.Linq;
using etray_core;

namespace etray_core.Capture
{
    /// <summary>
    /// Used to generate a new composite fault trace from a list of selected fault traces.
    /// </summary>
    public class CompositeFaultTraceBuilder : ICompositeFaultTraceBuilder
    {
        public CompositeFaultTraceBuilder()
        {
        }

        public etray_core.Util.TraceData buildCompositeFaultTrace(List<etray_core.Util.TraceData> selectedFaultTraces)
        {
            // The list must hold at least one trace, and every trace at least as many samples as
            // the first; an empty list throws on the first index.
            int count = selectedFaultTraces.Count; // Number of traces to be averaged.
            uint sum;
            etray_core.Util.TraceData composite = new etray_core.Util.TraceData(selectedFaultTraces[0].Count);

            for (int ix = 0; ix < selectedFaultTraces[0].Count; ix++)
            {
                sum = 0;
                for (int iy = 0; iy < selectedFaultTraces.Count; iy++)
                {
                    // A uint sum holds over sixteen million byte samples before it could wrap, so
                    // overflow needs far more traces than this would ever average.
                    sum += selectedFaultTraces[iy].TraceBuffer[ix];
                }
                // Integer division truncates, so samples 10, 11 and 11 average to 10.
                composite.TraceBuffer[ix] = (byte)(sum / (uint)count);
            }

            composite.Count = selectedFaultTraces[0].Count;
            composite.Filled = true;

            return composite;
        }
    }
}
