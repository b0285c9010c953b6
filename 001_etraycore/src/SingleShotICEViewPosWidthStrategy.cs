namespace etray_core
{
    /// <summary>
    /// Default ICE view width for the single-shot boards: the whole trace of the current range.
    /// </summary>
    public class SingleShotICEViewPosWidthStrategy : IDefaultICEViewPosWidthStrategy
    {
        protected AbstractRange _range;

        public SingleShotICEViewPosWidthStrategy(AbstractRange range)
        {
            _range = range;
        }

        /// <summary>
        /// A single-shot board captures one trace over the range, so the view opens on all of its
        /// samples.
        /// </summary>
        public double calculateDefaultICEViewPosWidth()
        {
            return _range.SamplesPerTrace;
        }
    }
}
