/*
 * Always supplies 0 as the current boost argument.
 */
namespace etray_core
{
    public class NullCurrentBoostArgStrategy : ICurrentBoostArgStrategy
    {
        public byte getCurrentBoostArg()
        {
            return 0;
        }
    }
}
