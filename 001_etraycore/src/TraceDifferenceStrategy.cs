/*
 * Selects unipolar or bipolar trace differencing; Unipolar comes first, so it is the default.
 */
namespace etray_core
{
    public enum TraceDifferenceStrategy
    {
        Unipolar,
        Bipolar
    }
}
