/*
 * Capture option that hands itself to the visitor's TDR overload of visit.
 */
namespace etray_core.Capture
{
    public class TDRCaptureOption : ICaptureOption
    {

        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor)
        {
            visitor.visit(this);
        }
    }
}
