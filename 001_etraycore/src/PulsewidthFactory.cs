/*
 * Maps a capture board type to a pulse width implementation. The six listed board types share one
 * concrete implementation, and any other value yields null.
 */
namespace etray_core
{
    /// <summary>
    /// Fabrik Methode für die Erstellung von AbstractPulsewidth Implementationen.
    /// </summary>
    public class PulsewidthFactory
    {
        public static AbstractPulsewidth createPulsewidth(etray_core.Const.CaptureBoardType pulseBoardType)
        {
            switch(pulseBoardType)
            {
                    case Const.CaptureBoardType.PB_R3:
                    case Const.CaptureBoardType.PB_R3_Ext:
                    case Const.CaptureBoardType.PB_R4_4P:
                    case Const.CaptureBoardType.PB_R4_8P:
                    case Const.CaptureBoardType.MP1:
                    case Const.CaptureBoardType.MULTISHOT:
                        return new ConcretePulsewidth();

            }
            // Reached for any board type not listed above, so callers must be ready for null.
            return null;
        }
    }
}
