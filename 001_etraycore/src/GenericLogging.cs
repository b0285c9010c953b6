/*
 * A SystemLogging subclass that adds nothing beyond a public parameterless constructor.
 */
namespace etray_core
{
    public class GenericLogging :SystemLogging
    {
        public GenericLogging() { }
    }
}
