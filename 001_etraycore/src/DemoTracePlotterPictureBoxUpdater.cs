/*
 * Asks the wrapped picture box to handle a trace buffer update, passing true.
 */
namespace etray_core
{
    public class DemoTracePlotterPictureBoxUpdater : TracePlotterPictureBoxUpdater
    {
        public DemoTracePlotterPictureBoxUpdater(TracePlotterPictureBox tppb) : base(tppb)
        {
        }

        public override void updateTracePlotterPictureBox()
        {
            _tppb.TraceBufferUpdated(true);
        }
    }
}
