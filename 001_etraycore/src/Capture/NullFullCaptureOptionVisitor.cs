/*
 * Do-nothing capture option visitor: every visit overload is empty, so passing it to any option
 * leaves the start, range and range visitor exactly as the parameter object supplied them. Use it
 * where a visitor is required but no option should alter the capture.
 */
namespace etray_core.Capture
{
    public class NullFullCaptureOptionVisitor : FullCaptureOptionVisitor
    {
        public NullFullCaptureOptionVisitor(FullCaptureOptionVisitorParams fcovParams)
            :base(fcovParams)
        {
        }

        public override void visit(FullCaptureOption fco)
        {
        }

        public override void visit(SigTriggerCaptureOption stco)
        {
        }

        public override void visit(LiveUpdateCaptureOption luco)
        {
        }

        public override void visit(PreTriggerCaptureOption ptco)
        {
        }

        public override void visit(CalibrateCaptureOption cco)
        {
        }

        public override void visit(TriggerCaptureOption tco)
        {
        }

        public override void visit(ForceCaptureOption fco)
        {
        }

        public override void visit(TDRCaptureOption tco)
        {
        }

        public override void visit(ImmediateCaptureOption ico)
        {
        }

        public override void visit(BurnARMCaptureOption baco)
        {
        }
    }
}
