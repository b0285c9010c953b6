/*
 * Chooses the trace plot updater for a picture box: the instrument updater when running as the
 * instrument application, and the demo updater otherwise.
 */
namespace etray_core
{
    public class TracePlotterPictureBoxUpdaterFactory
    {
        public static TracePlotterPictureBoxUpdater createTracePlotterPictureBoxUpdater(bool forInstrumentApplication, TracePlotterPictureBox withThisTracePlotterPictureBox)
        {
            if (forInstrumentApplication)
            {
                return new InstrumentTracePlotterPictureBoxUpdater(withThisTracePlotterPictureBox);
            }
            else
            {
                return new DemoTracePlotterPictureBoxUpdater(withThisTracePlotterPictureBox);
            }
        }
    }
}
