/*
 * Chooses how to step through the traces of a multishot fault capture. A reopened trace takes its
 * modes from the saved TraceContainer, while a new capture takes the TDR mode, iterator mode and
 * range from the args. Automatic mode picks a single or dual compound-trace strategy, and manual
 * mode wraps an index-selector strategy in the manual iterator.
 */
using System;

namespace etray_core.Capture
{
    public class FaultTraceIteratorStrategyFactory
    {
        public enum AutoIteratorMode
        {
            SingleCompoundTrace,
            DualCompoundTrace
        }

        public static IFaultTraceIteratorStrategy createMultishotFaultTraceIteratorStrategy(FaultTraceIteratorStrategyArgs args)
        {
            // For a reopened trace, the container's stored modes decide, and any iterator mode
            // other than dual gets the single-trace strategy.
            if (args.IsReopenedTrace)
            {
                if (args.TraceContainer.TDRMode == Settings.TDRMode.Automatic)
                {
                    if (args.TraceContainer.AutoIteratorMode == AutoIteratorMode.DualCompoundTrace)
                    {
                        return new AutoModeDualFaultTraceIteratorStrategy(args.TraceContainer);
                    }
                    else
                    {
                        return new AutoModeFaultTraceIteratorStrategy(args.TraceContainer);
                    }
                }
                else
                {
                    // The manual branch for a reopened trace uses the default index selector and
                    // never reads args.Range.
                    IFaultTraceIndexSelectorStrategy strategy = new DefaultFaultTraceIndexSelectorStrategy();
                    return new ManualModeFaultTraceIteratorStrategy(args.TraceContainer, strategy);
                }
            }
            switch (args.TDRMode)
            {
                case Settings.TDRMode.Automatic:
                    if (args.IteratorMode == AutoIteratorMode.SingleCompoundTrace)
                    {
                        return new AutoModeFaultTraceIteratorStrategy(args.TraceContainer);
                    }
                    else if (args.IteratorMode == AutoIteratorMode.DualCompoundTrace)
                    {
                        return new AutoModeDualFaultTraceIteratorStrategy(args.TraceContainer);
                    }
                    else
                    {
                        // Null comes back for an iterator mode outside the enum, as it does from
                        // the default case for an unknown TDR mode, so callers get no strategy in
                        // those cases.
                        return null;
                    }
                case Settings.TDRMode.Manual:
                    IFaultTraceIndexSelectorStrategy strategy = new RangeDependentFaultTraceIndexSelectorStrategy(args.Range);
                    return new ManualModeFaultTraceIteratorStrategy(args.TraceContainer, strategy);
                default:
                    return null;
            }
        }
    }
}
