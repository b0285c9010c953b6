using System;

namespace etray_core
{
    /// <summary>
    /// Keeps the pulse width selection in step with the chosen range. The strategy that maps range
    /// to pulse width depends on the capture board type and is fixed when the mediator is built.
    /// </summary>
    public class PulsewidthRangeMediator
    {
        protected AbstractPulsewidth _pulsewidth;
        protected AbstractRange _range;

        protected IPulsewidthStrategy _pulsewidthStrategy;

        /// <summary>
        /// Constructs a new instance
        /// </summary>
        /// <param name="pulsewidth">It represents the combo box inside GUI to choose the pulsewidth</param>
        /// <param name="range">It represents the combo box inside GUI to choose the range</param>
        /// <param name="pulseBoardType">The type of the pulse board</param>
        public PulsewidthRangeMediator(AbstractPulsewidth pulsewidth, AbstractRange range, Const.CaptureBoardType pulseBoardType)
        {
            _pulsewidth = pulsewidth;
            _range = range;
            // The strategy is chosen once here. If the board type changes later, a new mediator is
            // needed.
            _pulsewidthStrategy = PulsewidthStrategyFactory.createPulsewidthStrategy(pulseBoardType);
        }

        /// <summary>
        /// Sets the pulsewidth index based on the given range of the range selection dropdown
        /// </summary>
        public void setRecommendedPulsewidthForRange()
        {
            // The recommendation is based only on the range's SamplesPerTrace. It overwrites
            // whatever pulse width index was selected before.
            _pulsewidth.Index = _pulsewidthStrategy.recommendPulsewidthForRange(_range.SamplesPerTrace);
        }
    }
}
