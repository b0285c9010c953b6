/*
 * Holds a start value, a range and a range visitor. All three are set once in the constructor and
 * exposed through read-only properties. Subclasses can still change the protected fields.
 */
namespace etray_core.Capture {

    public class FullCaptureOptionVisitorParams {
        protected int _start;
        protected AbstractRange _range;
        protected AbstractRangeVisitor _rangeVisitor;

        public FullCaptureOptionVisitorParams(int start, AbstractRange range, AbstractRangeVisitor rangeVisitor) {
            _start = start;
            _range = range;
            _rangeVisitor = rangeVisitor;
        }

        public int Start {
            get { return _start; }
        }

        public AbstractRange Range {
            get { return _range; }
        }

        public AbstractRangeVisitor RangeVisitor {
            get { return _rangeVisitor; }
        }
    }

}
