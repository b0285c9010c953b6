namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// A transformer the analyzer found on the trace: its position (trace time, as the
        /// plotter converts buffer indices) and how likely the find is (0..100).
        /// </summary>
        public class TransformerData
        {
            public TransformerData(double position, int likelyHood)
            {
                Position = position;
                LikelyHood = likelyHood;
            }

            public double Position { get; private set; }

            public int LikelyHood { get; private set; }
        }
    }
}
