
/*
 * Asks the wrapped picture box to handle a trace buffer update with no argument.
 */
namespace etray_core
{
    public class InstrumentTracePlotterPictureBoxUpdater : TracePlotterPictureBoxUpdater
    {
        public InstrumentTracePlotterPictureBoxUpdater(TracePlotterPictureBox tppb) : base(tppb)
        {
        }

        public override void updateTracePlotterPictureBox()
        {
            _tppb.TraceBufferUpdated();
        }
    }
}
