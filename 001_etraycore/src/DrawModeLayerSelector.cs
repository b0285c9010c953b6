namespace etray_core
{
    /// <summary>
    /// Chooses the plotter's drawing layers for a capture. A capture configuration with a live
    /// update option redraws the trace continuously, which needs the given layer mode; a capture
    /// without one leaves the plotter's mode as it is.
    /// </summary>
    public class DrawModeLayerSelector
    {
        private TracePlotterPictureBox _tppb;
        private GraphicalTracePlotter.DrawMode _liveUpdateDrawMode;

        public DrawModeLayerSelector(TracePlotterPictureBox tppb, GraphicalTracePlotter.DrawMode liveUpdateDrawMode)
        {
            _tppb = tppb;
            _liveUpdateDrawMode = liveUpdateDrawMode;
        }

        /// <summary>
        /// Called once for every live update option of the capture configuration.
        /// </summary>
        public void liveUpdateRequested()
        {
            if (_tppb != null)
            {
                _tppb.DrawMode = _liveUpdateDrawMode;
            }
        }
    }
}
