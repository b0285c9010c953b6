/*
 * Chooses the fault-trace selector for a capture. The board type decides first; for multishot
 * boards the TDR mode decides next, and in automatic mode the algorithm choice picks one of five
 * selector classes. Manual mode on a multishot board gets the fixed-index selector whatever
 * algorithm is passed. Callers can receive null and must handle it.
 */
namespace etray_core.Capture
{
    public class FaultTraceSelectorFactory
    {
        /// <summary>
        /// Consulted only for MULTISHOT boards in Auto mode, where each member maps to exactly one
        /// selector class below.
        /// </summary>
        public enum MSAutoAlgorithmType
        {
            MostCommon,
            MostDominantEnergy,
            MostDominantDifferenceEnergy,
            FirstPeakDifferenceEnergy,
            MultishotGroupedTraceSelector
        }

        public static IFaultTraceSelector createFaultTraceSelector(Const.CaptureBoardType pulseboard, Settings.TDRMode tdrMode, MSAutoAlgorithmType msAutoAlgoType)
        {
            switch (pulseboard)
            {
                case Const.CaptureBoardType.MULTISHOT:
                    if (Settings.TDRMode.Manual == tdrMode)
                    {
                        return new MultishotManualFixedIndexFaultTraceSelector();
                    }
                    else if (Settings.TDRMode.Auto == tdrMode)
                    {
                        if (msAutoAlgoType == MSAutoAlgorithmType.MostCommon)
                        {
                            return new MultishotAutoFaultTraceSelector();
                        }
                        else if (msAutoAlgoType == MSAutoAlgorithmType.MostDominantEnergy)
                        {
                            return new MultishotHighEnergyFaultTraceSelector();
                        }
                        else if (msAutoAlgoType == MSAutoAlgorithmType.MostDominantDifferenceEnergy)
                        {
                            return new MultishotMaxDifferenceEnergyTraceSelector();
                        }
                        else if (msAutoAlgoType == MSAutoAlgorithmType.FirstPeakDifferenceEnergy)
                        {
                            return new MultishotFirstPeakDifferenceEnergyTraceSelector();
                        }
                        else if (msAutoAlgoType == MSAutoAlgorithmType.MultishotGroupedTraceSelector)
                        {
                            return new MultishotGroupedTraceSelector();
                        }
                    }
                    // Reached for a MULTISHOT board whose mode is neither Manual nor Auto, or in
                    // Auto mode with an algorithm value outside this enum; the caller then gets
                    // null.
                    return null;
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    // These boards ignore mode and algorithm and receive a NullFaultTraceSelector
                    // instance rather than null.
                    return new NullFaultTraceSelector();
            }

            // Board types not listed in the switch fall through to null.
            return null;
        }
    }
}
