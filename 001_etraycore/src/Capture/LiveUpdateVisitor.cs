/*
 * Reacts to only one kind of capture option. When a config is walked with this visitor, each live
 * update option in it makes one liveUpdateRequested call on the layer selector. Every other option
 * type is ignored.
 */
namespace etray_core.Capture
{
    public class LiveUpdateVisitor : ICaptureOptionVisitor
    {
        protected DrawModeLayerSelector _dmLayerSelector;

        public LiveUpdateVisitor(DrawModeLayerSelector dmLayerSelector)
        {
            _dmLayerSelector = dmLayerSelector;
        }

        public void visit(ForceCaptureOption fco) { }
        public void visit(SigTriggerCaptureOption stco) { }
        public void visit(LiveUpdateCaptureOption luco)
        {
            _dmLayerSelector.liveUpdateRequested();
        }
        public void visit(PreTriggerCaptureOption ptco) { }
        public void visit(CalibrateCaptureOption cco) { }
        public void visit(TriggerCaptureOption tco) { }
        public void visit(FullCaptureOption fco) { }
        public void visit(TDRCaptureOption tco) { }
        public void visit(ImmediateCaptureOption ico) { }
        public void visit(BurnARMCaptureOption baco) { }
    }
}
