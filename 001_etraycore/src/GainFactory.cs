/*
 * Chooses the gain model for a capture board type: the listed legacy boards share LegacyGain, and
 * MULTISHOT gets MultishotGain.
 */
namespace etray_core
{
    public class GainFactory
    {
        public static AbstractGain createGain(Const.CaptureBoardType pulseboard)
        {
            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new LegacyGain();
                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotGain();
            }
            // Any other board type yields null, so callers must check the result.
            return null;
        }
    }
}
