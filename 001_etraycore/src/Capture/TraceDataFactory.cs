/*
 * Both factory methods hand out the same hardware controller singleton, so trace data and fault
 * trace collection always come from one shared hardware object.
 */
using static etray_core.IOBoard;
namespace etray_core.Capture
{
    public class TraceDataFactory
    {
        public static ITraceDataSource createTraceDataSource()
        {
            return HardwareControllerSingleton.getInstance();
        }

        public static ITraceDataCollectionSource createFaultTraceSource()
        {
            return HardwareControllerSingleton.getInstance();
        }
    }
}
