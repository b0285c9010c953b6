/*
 * Abstract visitor with one visit overload for each of the four range kinds; subclasses implement
 * them and set the protected _step exposed through Step, keeping the divisor passed at
 * construction.
 */
namespace etray_core.Capture
{
    public abstract class AbstractRangeVisitor : IRangeVisitor
    {
        protected int _stepDivisor;

        public AbstractRangeVisitor(int stepDivisor)
        {
            _stepDivisor = stepDivisor;
        }
        public abstract void visit(LegacyStandardRange lsr);
        public abstract void visit(LegacyExtendedRange ler);
        public abstract void visit(MultishotRange mr);
        public abstract void visit(IceMultishotRange iceMr);

        protected byte _step;
        public byte Step
        {
            get { return _step; }
        }
    }

}
