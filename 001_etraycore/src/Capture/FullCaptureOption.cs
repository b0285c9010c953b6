/*
 * Capture option that hands itself to the visitor's full-capture overload of visit.
 */
namespace etray_core.Capture
{
    public class FullCaptureOption : ICaptureOption
    {

        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
