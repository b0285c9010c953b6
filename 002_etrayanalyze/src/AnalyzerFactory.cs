namespace etray_analyze
{
    /// <summary>
    /// Hands out the trace analyser the program uses.
    /// </summary>
    public static class AnalyzerFactory
    {
        public static IAnalyzer newAnalyzer()
        {
            return new Analyzer();
        }
    }
}
