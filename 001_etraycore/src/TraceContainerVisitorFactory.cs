/*
 * Chooses the visitor that picks the fault trace from multishot captures. Automatic TDR mode
 * builds grouped and binned selectors according to the algorithm choice. Manual mode uses a
 * selector driven by the given range. Any other mode, or an unmatched choice, yields null.
 */
using etray_core.Capture;

namespace etray_core
{
    public class TraceContainerVisitorFactory
    {
        public enum FaultSelectionAlgo { GroupedThenBinned, BinnedThenGrouped, Grouped, Binned }

        public static TraceContainerVisitor createMultishotTraceContainerVisitor(Settings.TDRMode tdrMode, FaultSelectionAlgo algo, AbstractRange range)
        {
            // TDR
            switch (tdrMode)
            {
                // Automatic TDR mode
                case Settings.TDRMode.Automatic:
                    {
                        // The combined visitors get both selectors, passed in the order the
                        // algorithm name gives them; Grouped and Binned each get a single
                        // selector.
                        if (FaultSelectionAlgo.GroupedThenBinned == algo)
                        {
                            // Select Fault using Grouped, then binned
                            IFaultTraceSelector gsta = new MultishotGroupedTraceSelector();
                            IFaultTraceSelector bsta = new MultishotFirstPeakDifferenceEnergyTraceSelector();
                            return new GroupedThenBinnedTraceContainerVisitor(gsta, bsta);
                        }
                        else if (FaultSelectionAlgo.BinnedThenGrouped == algo)
                        {
                            // Select Fault using Binned, then grouped
                            IFaultTraceSelector bsta = new MultishotFirstPeakDifferenceEnergyTraceSelector();
                            IFaultTraceSelector gsta = new MultishotGroupedTraceSelector();
                            return new BinnedThenGroupedTraceContainerVisitor(bsta, gsta);
                        }
                        else if (FaultSelectionAlgo.Grouped == algo)
                        {
                            // Select Fault using only grouped
                            IFaultTraceSelector gsta = new MultishotGroupedTraceSelector();
                            return new GroupedTraceContainerVisitor(gsta);
                        }
                        else if (FaultSelectionAlgo.Binned == algo)
                        {
                            // Select Fault using only binned
                            IFaultTraceSelector bsta = new MultishotFirstPeakDifferenceEnergyTraceSelector();
                            return new BinnedTraceContainerVisitor(bsta);
                        }
                        // Reached only if algo matches none of the four cases; it falls through to
                        // return null.
                        break;
                    }
                // Manual TDR mode
                case Settings.TDRMode.Manual:
                    {
                        // Manual mode ignores algo, and only here is the range read, by the index
                        // strategy.
                        IFaultTraceIndexSelectorStrategy indexstrategy = new RangeDependentFaultTraceIndexSelectorStrategy(range);
                        IFaultTraceSelector msta = new MultishotManualRangeDependentFaultTraceSelector(indexstrategy);
                        return new MultishotManualTraceContainerVisitor(msta);
                    }
                default:
                    {
                        break;
                    }
            }
            // Callers get null for modes other than Automatic and Manual and must check for it.
            return null;
        }
    }
}
