namespace etray_core.Capture
{
    public static class FaultAcquisitionStrategyFactory
    {
        public enum FaultAcquisitionStrategyType
        {
            /// <summary>Capture armed on the trigger of the HV release (ARM).</summary>
            ARM_STRATEGY,
            /// <summary>Immediate capture while the burn ARM holds the arc.</summary>
            BURN_ARM_STRATEGY,
            /// <summary>Continuous captures during a burn ARM.</summary>
            BURN_ARM_LIVE_STRATEGY
        }

        /// <summary>
        /// The burn ARM screen captures immediately, as the arc is already burning when the
        /// capture is sent; every other screen arms the capture on the trigger of the HV release.
        /// This matches the HV release strategy chosen for the same screen.
        /// </summary>
        public static FaultAcquisitionStrategy createFaultAcquisitionStrategy(ScreenKey screenKey)
        {
            if (screenKey == ScreenKey.BurnARMScreen)
            {
                return createFaultAcquisitionStrategy(FaultAcquisitionStrategyType.BURN_ARM_STRATEGY);
            }
            return createFaultAcquisitionStrategy(FaultAcquisitionStrategyType.ARM_STRATEGY);
        }

        public static FaultAcquisitionStrategy createFaultAcquisitionStrategy(FaultAcquisitionStrategyType type)
        {
            switch (type)
            {
                case FaultAcquisitionStrategyType.BURN_ARM_STRATEGY:
                    return new BurnARMStrategy();
                case FaultAcquisitionStrategyType.BURN_ARM_LIVE_STRATEGY:
                    return new BurnARMLiveStrategy();
                default:
                    return new ARMStrategy();
            }
        }
    }
}
