/*
 * Computes a step for each kind of range by double dispatch and leaves it in the inherited _step
 * field, which the caller reads after the range accepts the visitor. Legacy ranges derive the step
 * from samples per trace and the divisor, multishot ranges look it up in a fixed table, and ICE
 * multishot ranges always get 1.
 */
using System.Collections.Generic;
namespace etray_core.Capture
{
    public class RangeVisitor : AbstractRangeVisitor
    {
        public RangeVisitor(int stepStepDivisor) : base(stepStepDivisor) { }

        public override void visit(LegacyStandardRange lsr)
        {
            this._step = this.legacyStepStrategy(lsr.SamplesPerTrace);
        }

        public override void visit(LegacyExtendedRange ler)
        {
            this._step = this.legacyStepStrategy(ler.SamplesPerTrace);
        }

        public override void visit(MultishotRange mr)
        {
            Dictionary<int,byte> msRangeStepMap = new Dictionary<int,byte>(){
                {8192, 1},
                {4096, 1},
                {2048, 1},
                {1024, 1},
                {512, 1},
                {256, 1},
                {128, 1}
            };

            // A SamplesPerTrace that is not one of the seven table keys throws
            // KeyNotFoundException.
            this._step = msRangeStepMap[mr.SamplesPerTrace];
        }
        public override void visit (IceMultishotRange iceMr)
        {
            this._step = 1;
        }

        /// <summary>
        /// Returns the smallest step, at least 1, for which divisor × step reaches samplesPerTrace.
        /// For example, with divisor 1024 and 3000 samples, 1024 and 2048 fall short but 3072 does
        /// not, so the step is 3.
        /// </summary>
        protected byte legacyStepStrategy(int samplesPerTrace)
        {
            byte step = 1;
            while (this._stepDivisor * step < samplesPerTrace)
            {
                ++step;
            }

            return step;
        }
    }
}
