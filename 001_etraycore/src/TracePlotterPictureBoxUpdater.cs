/*
 * Base for objects that refresh a given trace plotter picture box; subclasses supply the refresh.
 */
namespace etray_core
{
    public abstract class TracePlotterPictureBoxUpdater
    {
        protected TracePlotterPictureBox _tppb;

        public abstract void updateTracePlotterPictureBox();

        public TracePlotterPictureBoxUpdater(TracePlotterPictureBox tppb)
        {
            _tppb = tppb;
        }
    }
}
