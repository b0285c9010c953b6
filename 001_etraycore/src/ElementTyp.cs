namespace etray_core
{
    /// <summary>
    /// Kind of a marked element on the trace plotters; it selects the caption text, colour and
    /// font of the element's caption flag.
    /// </summary>
    public enum ElementTyp
    {
        TRANSFORMER,
        FAULT,
        CURSOR,
        MARKER,
        ZEROPOINT,
        CABLEEND
    }
}
