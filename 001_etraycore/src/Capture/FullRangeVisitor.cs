namespace etray_core.Capture
{
    /// <summary>
    /// Sets step 4 for legacy ranges; multishot ranges keep the step untouched.
    /// </summary>
    public class FullRangeVisitor : AbstractRangeVisitor
    {
        public FullRangeVisitor(int stepDivisor)
            : base(stepDivisor)
        {
        }
        public override void visit(LegacyStandardRange lsr)
        {
            _step = 4;
        }

        public override void visit(LegacyExtendedRange lsr)
        {
            _step = 4;
        }

        public override void visit(MultishotRange mr)
        {
            //Step does not make sense here, as we capture
            //the full Multishot two wave immediately
        }

        public override void visit(IceMultishotRange iceMr)
        {
            //Step does not make sense here, as we capture
            //the full Multishot two wave immediately
        }
    }
}
