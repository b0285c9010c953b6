
/*
 * Declares one visit overload per capture option type, so a visitor is called with the concrete
 * option once that option runs acceptCaptureOptionVisitor. A new option type needs a new overload
 * here, and every implementing visitor must then add it.
 */
namespace etray_core.Capture
{
    public interface ICaptureOptionVisitor
    {
        void visit(ForceCaptureOption fco);

        void visit(SigTriggerCaptureOption stco);

        void visit(LiveUpdateCaptureOption luco);

        void visit(PreTriggerCaptureOption ptco);

        void visit(CalibrateCaptureOption cco);

        void visit(TriggerCaptureOption tco);

        void visit(FullCaptureOption fco);

        void visit(TDRCaptureOption tco);

        void visit(ImmediateCaptureOption ico);

        void visit (BurnARMCaptureOption baco);
    }
}
