/*
 * Fulfils the HV release role with no action. The connector argument is ignored.
 */
namespace etray_core
{
    public class NoOpHVReleaseStrategy : IHVReleaseStrategy
    {
        public NoOpHVReleaseStrategy(BackendConnector connector) { }
        public void releaseHV()
        {
            //No Operation
        }
    }
}
