namespace etray_core
{
    /// <summary>
    /// Edge detector results under the names the screens use.
    /// </summary>
    public static class Edge
    {
        /// <summary>
        /// No edge: the last input equalled the one before.
        /// </summary>
        public const SignalUtils.EdgeStatus NONE = SignalUtils.EdgeStatus.SteadyState;
    }
}
