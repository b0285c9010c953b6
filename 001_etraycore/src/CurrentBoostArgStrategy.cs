/*
 * Returns the constant current-boost enable argument on every call.
 */
namespace etray_core
{
    public class CurrentBoostArgStrategy : ICurrentBoostArgStrategy
    {
        public byte getCurrentBoostArg()
        {
            return Const.CURRENT_BOOST_ENABLE_ARG;
        }
    }
}
