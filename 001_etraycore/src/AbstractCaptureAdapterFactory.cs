/*
 * Maps a capture board type to the adapter that drives it, giving each adapter the same TDR
 * transceiver; the five legacy board types share one adapter class.
 */
namespace etray_core
{
    public class AbstractCaptureAdapterFactory
    {

        public static AbstractCaptureAdapter createCaptureAdapter(Const.CaptureBoardType pulseBoardType, ITDRTransceiver tdrTransceiver)
        {
            switch(pulseBoardType)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    return new LegacyCaptureAdapter(tdrTransceiver);

                case Const.CaptureBoardType.MULTISHOT:
                    return new MultishotCaptureAdapter(tdrTransceiver);
            }

            // Any other board type yields null, so callers must check the result.
            return null;
        }

    }
}
