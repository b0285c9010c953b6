/*
 * Narrows OptionAccessConfig for ICE mode. Only SIMPLE option types can pass. The cursors and
 * trace memory still go through the base rules, zoom, rate factor, gain and move trace are always
 * allowed, storing the current trace needs a received trigger, and every other option is refused.
 */
namespace etray_core
{
    /// <summary>
    /// Option access configuration used while working in ICE mode,
    /// only a small set of simple options is offered there.
    /// </summary>
    public class ICEOptionAccessConfig : OptionAccessConfig
    {
        public override bool isAllowed(Const.Option option, Const.OptionType optionTyp, OptionContext lc)
        {
            if (optionTyp == Const.OptionType.SIMPLE)
            {
                switch (option)
                {
                    case Const.Option.POSITION_CURSOR_ONE:
                    case Const.Option.POSITION_CURSOR_TWO:
                    case Const.Option.OPEN_TRACE_MEMORY:
                        // Defers to the base class, so the operator mode mask, reopened-trace
                        // limits and all-access rules still apply to these.
                        return base.isAllowed(option, optionTyp, lc);
                    case Const.Option.ZOOM:
                    case Const.Option.CHANGE_RATE_FACTOR:
                    case Const.Option.GAIN:
                        return true;
                    case Const.Option.MOVE_TRACE:
                        return true;
                    case Const.Option.STORE_CURRENT_TRACE:
                        // The context is read without a null check here; without a trigger, the
                        // break leads to the final return false.
                        if (lc.TriggerReceived)
                        {
                            return true;
                        }
                        break;
                    default:
                        return false;
                }
            }
            return false;
        }
    }
}
