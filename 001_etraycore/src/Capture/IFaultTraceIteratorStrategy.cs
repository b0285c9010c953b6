/*
 * Steps backward and forward through fault traces. The has methods report whether a step is
 * possible, and the other members give the selected trace and its caption.
 */
using static etray_core.Util;

namespace etray_core.Capture
{
    public interface IFaultTraceIteratorStrategy
    {
        bool hasPrevFaultTrace();
        bool hasNextFaultTrace();
        void nextFaultTrace();
        void prevFaultTrace();
        string getCaptionText();
        TraceData getSelectedFaultTrace();
    }
}
