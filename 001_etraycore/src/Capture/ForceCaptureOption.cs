/*
 * A capture option with no data that hands itself to the visitor's overload for its own type.
 */
namespace etray_core.Capture {

    public class ForceCaptureOption: ICaptureOption {

        public void acceptCaptureOptionVisitor(ICaptureOptionVisitor visitor) {
            visitor.visit(this);
        }
    }
}
