/*
 * Accumulates a TDR flag byte while visiting capture options. Calibrate, pre-trigger, trigger,
 * sig-trigger and live-update each OR in their own bit (8, 2, 4, 16 and 1). Visiting several of
 * them therefore combines their bits, and repeating one changes nothing. A force-capture option
 * sets no bit and instead raises the event wired to the constructor's handler. Full, TDR,
 * immediate and burn-ARM options leave the flags unchanged. Read TDRFlags once all options have
 * been visited.
 */
using System;
using static etray_core.Util;

namespace etray_core.Capture
{
    public class TDRFlagBuilder : ICaptureOptionVisitor
    {
        public byte TDRFlags
        {
            get
            {
                return this._tdrFlags;
            }
        }

        private event EventHandler OnForceCaptureOptionVisited;

        public TDRFlagBuilder(EventHandler forceCaptureHandler)
        {
            OnForceCaptureOptionVisited += forceCaptureHandler;
            this._tdrFlags = 0;
        }

        protected byte _tdrFlags;

        public void visit(FullCaptureOption fco)
        {
            //No changes
        }

        public void visit(ForceCaptureOption fco)
        {
            // Passing a null handler to the constructor leaves the event with no subscribers, and
            // this check covers that case.
            if (OnForceCaptureOptionVisited != null)
            {
                OnForceCaptureOptionVisited(this, new EventArgs());
            }
        }

        public void visit(CalibrateCaptureOption cco)
        {
            this._tdrFlags |= 8;
        }

        public void visit(PreTriggerCaptureOption ptco)
        {
            this._tdrFlags |= 2;
        }

        public void visit(TriggerCaptureOption tco)
        {
            this._tdrFlags |= 4;
        }

        public void visit(SigTriggerCaptureOption stco)
        {
            this._tdrFlags |= 16;
        }

        public void visit(LiveUpdateCaptureOption luco)
        {
            this._tdrFlags |= 1;
        }

        public void visit(TDRCaptureOption tco)
        {

        }

        public void visit(ImmediateCaptureOption ico)
        {

        }


        public void visit(BurnARMCaptureOption baco)
        {
            
        }
    }
}
