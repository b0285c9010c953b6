/*
 * Chooses the capture configuration builder for a combination of board and unit type. It returns
 * null for any combination it does not handle, so callers must check the result.
 */
namespace etray_core.Capture
{
    public static class CaptureConfigBuilderFactory
    {
        public static ICaptureConfigBuilder createCaptureConfigBuilder(Const.CaptureBoardType pulseBoardType, Const.UnitType unitType)
        {
            switch (pulseBoardType)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    // Legacy boards need an ICE strategy chosen by unit type and a TDR live update
                    // strategy. A unit outside the listed ones returns null, even on a supported
                    // board.
                    ILegacyICEStrategy ice;
                    ILiveUpdateStrategy lu;
                    switch (unitType)
                    {
                        case Const.UnitType.UN_EZRestore:
                        case Const.UnitType.UN_EZThump:
                        case Const.UnitType.UN_SmartThump:
                        case Const.UnitType.UN_EZThump_V2:
                        case Const.UnitType.UN_SmartThump_V2:
                            ice = new LegacySTICEStrategy();
                            break;
                        case Const.UnitType.UN_TDR3050:
                        case Const.UnitType.UN_TDR3060:
                            ice = new LegacyT3090ICEStrategy();
                            break;
                        default:
                            return null;
                    }

                    // Every supported legacy board and unit pairing gets the same live update
                    // strategy type.
                    lu = new TDRLiveUpdateStrategy();
                    return new LegacyCaptureConfigBuilder(ice, lu);

                // Multishot boards get their builder regardless of unit type.
                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotCaptureConfigBuilder();

                default: return null;
            }
        }
    }
}
