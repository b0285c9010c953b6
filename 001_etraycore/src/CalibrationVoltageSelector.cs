/*
 * Steps a calibration voltage down or up one knob click at a time, rounding to two decimals and
 * clamping at the configured minimum or maximum. A click that comes more than 60 ms after the
 * previous click in the same direction moves by the small step, and a faster repeat moves by the
 * big step. Left and right turns each record their own timestamp.
 */
using System;
using static etray_core.Util;

namespace etray_core
{
    public class CalibrationVoltageSelector : Util.AbstractVoltageSelector
    {
        protected double _maxKV;
        protected double _minKV;
        protected double _smallStepKV;
        protected double _bigStepKV;

        protected TimeSource _timeSource;

        public CalibrationVoltageSelector(double maxVoltageKV, double minVoltageKV, 
                                          double smallStepVoltageKV, double bigStepVoltageKV)
        {
            _maxKV = maxVoltageKV;
            _minKV = minVoltageKV;
            _smallStepKV = smallStepVoltageKV;
            _bigStepKV = bigStepVoltageKV;

            // The field is protected, so a subclass can replace this clock.
            _timeSource = new EnvironmentTimeSource();
        }

        public override double prevValue(double selectedVoltage)
        {
            double prevV = selectedVoltage;
            // A slow left click takes the small step, and a fast one takes the big step.
            if (slowClickTimeoutExceedsMSec(_millisecondsAtLastLeftTurn, 60))
            {
                prevV -= _smallStepKV;
            }
            else
            {
                prevV -= _bigStepKV;
            }
            // Rounding removes floating-point drift from repeated steps. For example, 10.0 minus
            // 0.1 returns 9.9.
            prevV = Math.Round(prevV,2);

            if (prevV < this._minKV)
            {
                prevV = this._minKV;
                prevV = Math.Round(prevV, 2);
            }

            // The time is recorded after the step, so the next call measures the gap from this
            // click.
            _millisecondsAtLastLeftTurn = _timeSource.getElapsedMilliseconds();

            return prevV;
        }

        public override double nextValue(double selectedVoltage)
        {
            double v = selectedVoltage;
            if (slowClickTimeoutExceedsMSec(_millisecondsAtLastRightTurn, 60))
            {
                v += _smallStepKV;
            }
            else
            {
                v += _bigStepKV;
            }
            v = Math.Round(v, 2);

            if (v > this._maxKV)
            {
                v = this._maxKV;
                v = Math.Round(v, 2);
            }

            _millisecondsAtLastRightTurn = _timeSource.getElapsedMilliseconds();

            return v;
        }

        protected virtual bool slowClickTimeoutExceedsMSec(int millisecondsElapsed,
                                                           int millisecondsTimeout)
        {
            return Util.lastEnvironmentTicksOlderThan(millisecondsElapsed, millisecondsTimeout);
        }

    }
}
