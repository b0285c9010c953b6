/*
 * Full trace strategy that captures every gain at every pulse width in index order.
 * nextPulseAndGain returns the current pair and then advances: gain rises to the last index, then
 * the pulse width advances and gain returns to 0. With 3 gains and 2 pulse widths it yields (0,0),
 * (0,1), (0,2), (1,0), (1,1), (1,2) and then returns false.
 */
using System;
using static etray_core.Util;

namespace etray_core
{
    public class MSFullTraceOvermodulationFirst : IFullTraceStrategy
    {
        protected AbstractGain _gain;

        protected AbstractPulsewidth _pulsewidth;

        protected Const.CaptureBoardType _pulseboardType;

        /// <summary>
        /// Number of calls left that return true; it starts at gains times pulse widths.
        /// </summary>
        protected int _totalTracesRemaining;

        /// <summary>
        /// Gain steps left before the pulse width advances. It is one less than the gain count
        /// because index 0 is already current.
        /// </summary>
        protected int _tracesRemainingForThisPulsewidth;

        public MSFullTraceOvermodulationFirst(FullTraceArgs fullTraceArgs,Const.CaptureBoardType pulseboard)
        {
            _gain = GainFactory.createGain(pulseboard);
            _pulsewidth = PulsewidthFactory.createPulsewidth(pulseboard);
            _pulsewidth.Index = 0;
            _gain.Index = 0;
            _totalTracesRemaining = getNumberOfImportantTraces();
            _tracesRemainingForThisPulsewidth = NumberOfGains()-1;
        }

        public int getNumberOfImportantTraces()
        {
            return NumberOfGains() * NumberOfPulsewidths();
        }

        public byte NumberOfGains()
        {
            return _gain.Count;
        }

        public byte NumberOfPulsewidths()
        {
            return _pulsewidth.Count;
        }

        public bool nextPulseAndGain(TraceData td, out byte newPulsewidthIndex, out byte newGainIndex)
        {
            newPulsewidthIndex = _pulsewidth.Index;
            newGainIndex = _gain.Index;
            if (_totalTracesRemaining > 0)
            {
                if (_tracesRemainingForThisPulsewidth > 0)
                {
                    _gain.Index++;
                    _tracesRemainingForThisPulsewidth--;
                }
                else
                {
                    _pulsewidth.Index++;
                    _gain.Index = 0;
                    _tracesRemainingForThisPulsewidth = NumberOfGains() - 1;
                }
                _totalTracesRemaining--;
                return true;
            }
            return false;
        }
    }
}
