/*
 * Picks the default ICE view position/width strategy for a capture board. It first builds the
 * board's range through RangeFactory, using the ICE mode flag from the Memory singleton.
 * Single-shot boards get a SingleShot strategy around that range. MULTISHOT also receives the
 * default distance of 10000 feet and 262 feet per microsecond. Unknown boards return null.
 */
using System;

namespace etray_core
{
    public class DefaultICEViewPosWidthStrategyFactory
    {
        protected static double MULTISHOT_ICE_VIEW_DEFAULT_DISTANCE_FEET = 10000.0;
        protected static double MULTISHOT_ICE_VIEW_DEFAULT_VP_FEET_PER_USEC = 262.0;

        public static IDefaultICEViewPosWidthStrategy
        createICEViewPosWidthStrategy(Const.CaptureBoardType pulseboard,
                                      bool legacyExtendedRangeEnabled)
        {
            // The range is built before the switch, so RangeFactory runs and reads Memory even for
            // board types that end up returning null.
            AbstractRange range = RangeFactory.createRange(pulseboard,
                                                           legacyExtendedRangeEnabled,
                                                           Memory.getInstance().IsIceMode);

            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new SingleShotICEViewPosWidthStrategy(range);

                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotICEViewPosWidthStrategy(range,
                                                                DefaultICEViewPosWidthStrategyFactory.MULTISHOT_ICE_VIEW_DEFAULT_DISTANCE_FEET,
                                                                DefaultICEViewPosWidthStrategyFactory.MULTISHOT_ICE_VIEW_DEFAULT_VP_FEET_PER_USEC);

                default:
                    return null;
            }
        }
    }
}
