namespace etray_analyze
{
    /// <summary>
    /// A transformer reflection found by SearchTransformer: its buffer index and how likely the
    /// find is, in percent.
    /// </summary>
    public struct Transformer
    {
        public int position;
        public int likelyhood;

        public Transformer(int position, int likelyhood)
        {
            this.position = position;
            this.likelyhood = likelyhood;
        }
    }
}
