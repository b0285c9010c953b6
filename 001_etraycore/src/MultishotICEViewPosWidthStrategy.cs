namespace etray_core
{
    /**
    * \brief MultishotICEViewPosWidthStrategy
    *
    * Holds the functionality for calculation of a default ICE ViewPosWidth (in samples) for MULTISHOT mode
    *
    */
    public class MultishotICEViewPosWidthStrategy : IDefaultICEViewPosWidthStrategy
    {
        protected AbstractRange _range;
        protected double _desiredDistanceInFeet;
        protected double _cableVelocityFeetPerUSec;

        /**
        * \brief MultishotICEViewPosWidthStrategy C'tor
        * 
        * @param range providing information about sample interval of the current range
        * @param desiredDistanceInFeet the acquisition length around the position cursor.
        * @param VpOver2_ft_per_uSec current calibrated cable velocity value.
        * 
        */
        public MultishotICEViewPosWidthStrategy(AbstractRange range, double desiredDistanceInFeet, double VpOver2_ft_per_uSec)
        {
            _range = range;
            _desiredDistanceInFeet = desiredDistanceInFeet;
            _cableVelocityFeetPerUSec = VpOver2_ft_per_uSec;
        }

        /**
        * \brief calculateDefaultICEViewPosWidth
        * 
        * Calculates the default number of ICE_VIEW_POS_WIDTH samples for full diagnostics mode for MULTISHOT mode
        * which is sent to the LCM initially.
        * 
        * @return Returns the number of samples.
        */
        public double calculateDefaultICEViewPosWidth()
        {
            // Samples = distance / (velocity × sample period); e.g. 100 ft / (0.5 ft/µs × 0.01 µs)
            // = 20000 samples. A zero velocity or period divides by zero and gives Infinity or NaN
            // rather than an exception.
            return (_desiredDistanceInFeet / (_cableVelocityFeetPerUSec * _range.MIN_SAMPLE_PERIOD_USEC));
        }
    }
}
