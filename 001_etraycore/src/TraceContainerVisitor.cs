/*
 * Visitor over a TraceContainer, with a single overload unlike ICaptureOptionVisitor.
 */
using static etray_core.Util;

namespace etray_core
{
    public interface TraceContainerVisitor
    {
        void visit(TraceContainer tc);
    }
}
