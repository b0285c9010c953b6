/*
 * Capture option visitor that ORs a bit from FunctionFlags into a byte for each option that has
 * one; the other options leave the byte unchanged. Flags accumulate over every visit and are never
 * cleared, so after a set of options has been visited, Flags holds their union.
 */
using System;

namespace etray_core.Capture
{
    public class MultishotFlagBuilder : ICaptureOptionVisitor
    {
        public virtual byte Flags
        {
            get { return _flags; }
	    }

        /// <summary>
        /// Each value is a distinct power of two, so the flags combine with OR without overlapping.
        /// </summary>
        public enum FunctionFlags : byte { TDR = 1, ARM = 2, ICE = 4, LiveUpdate = 8, BurnARM = 16, BurnARMLive = 32 }
        protected byte _flags;

        public void visit(TDRCaptureOption tco)
        {
            // The literal 1 is the same bit as FunctionFlags.TDR.
            _flags |= 1;
        }
        public void visit(FullCaptureOption fco)
        {
        }
        public void visit(CalibrateCaptureOption cco)
        {
        }
        public void visit(PreTriggerCaptureOption ptco)
        {
        }
        public void visit(LiveUpdateCaptureOption luco)
        {
            // For example, visiting the live update and trigger options gives 8 | 2 = 10.
            this._flags |= (byte)FunctionFlags.LiveUpdate;
        }
        public void visit(SigTriggerCaptureOption stco)
        {
            this._flags |= (byte)FunctionFlags.ICE;
        }
        public void visit(ForceCaptureOption fco)
        {
        }
        public void visit(TriggerCaptureOption tco)
        {
            this._flags |= (byte)FunctionFlags.ARM;
        }
        public void visit(ImmediateCaptureOption ico)
        {
            this._flags |= (byte)FunctionFlags.BurnARM;
        }
        public void visit(BurnARMCaptureOption baco)
        {
            this._flags |= (byte)FunctionFlags.BurnARMLive;
        }
    }
}
