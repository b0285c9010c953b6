/*
 * Chooses a trace updater implementation from the capture board type. The five listed single-shot
 * boards share one updater built from the given parameters. The multishot board gets an updater
 * paired with a new TraceDataDiscriminator. Any other board type yields null, so callers must
 * check the result.
 */
namespace etray_core
{
    public class TraceUpdaterFactory
    {
        public static TraceUpdater createTraceUpdater(Const.CaptureBoardType pulseboard, TraceUpdaterParams traceUpdaterParams)
        {
            TraceUpdater traceUpdater;

            switch (pulseboard)
            {
                case Const.CaptureBoardType.PB_R3:
                case Const.CaptureBoardType.PB_R3_Ext:
                case Const.CaptureBoardType.PB_R4_4P:
                case Const.CaptureBoardType.PB_R4_8P:
                case Const.CaptureBoardType.MP1:
                    traceUpdater = new SingleShotTraceUpdater(traceUpdaterParams);
                    break;
                case Const.CaptureBoardType.MULTISHOT:
                    traceUpdater = new MultishotTraceUpdater(traceUpdaterParams, new TraceDataDiscriminator());
                    break;
                default:
                    return null;
            }
            return traceUpdater;
        }
    }
}
