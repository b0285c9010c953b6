/*
 * Strategy contract computing an unsigned integer energy value for one TraceData instance.
 */
using etray_core.Capture;
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface ITraceDataEnergyCalculator
    {
        uint calculateTraceEnergy(TraceData td);
    }
}
