/*
 * Base visitor over the ten capture option types, with one abstract visit overload each, so a
 * subclass decides what each option does. The constructor copies the start, range and range
 * visitor from a parameter object once, and the read-only properties expose them; subclasses may
 * change the protected fields while visiting.
 */
namespace etray_core.Capture
{
    public abstract class FullCaptureOptionVisitor : ICaptureOptionVisitor
    {
        protected int _start;
        protected AbstractRange _range;
        protected AbstractRangeVisitor _rangeVisitor;
        
        public abstract void visit(FullCaptureOption fco);
        public abstract void visit(TriggerCaptureOption tco);
        public abstract void visit(CalibrateCaptureOption tco);
        public abstract void visit(PreTriggerCaptureOption ptco);
        public abstract void visit(LiveUpdateCaptureOption luco);
        public abstract void visit(SigTriggerCaptureOption stco);
        public abstract void visit(ForceCaptureOption fco);
        public abstract void visit(TDRCaptureOption tco);
        public abstract void visit(ImmediateCaptureOption ico);
        public abstract void visit(BurnARMCaptureOption baco);

        public int Start { get { return _start; } }

        public AbstractRange Range { get { return _range; } }

        public AbstractRangeVisitor RangeVisitor { get { return _rangeVisitor; } }
        
        /// <summary>
        /// A null fcovParams throws NullReferenceException here.
        /// </summary>
        public FullCaptureOptionVisitor(FullCaptureOptionVisitorParams fcovParams)
        {
            _range = fcovParams.Range;
            _start = fcovParams.Start;
            _rangeVisitor = fcovParams.RangeVisitor;
        }
    }
}
