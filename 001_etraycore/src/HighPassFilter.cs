using System;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// Removes the slow drift and the offset of the trace around the zero line. Enabled runs a
    /// first-order high-pass, y[n] = k * (y[n-1] + x[n] - x[n-1]); ADCOffset only moves the whole
    /// trace so that its mean sits on the zero line; None leaves the trace unchanged.
    /// </summary>
    public class HighPassFilter : AbstractFilter
    {
        /// <summary>
        /// Time constant of the dynamic high-pass in pulse widths: long enough that the echo of
        /// the pulse keeps its shape.
        /// </summary>
        public const double TIME_CONSTANT_IN_PULSE_WIDTHS = 20.0;

        protected FilterCutoffFrequency _attenuation;
        protected CoefficientCalculationMethod _coefficientCalculation;
        protected double _staticCoefficient;
        protected int _pulsewidthNanoseconds;

        public HighPassFilter(FilterCutoffFrequency attenuation,
                              CoefficientCalculationMethod coefficientCalculation, double staticCoefficient,
                              int pulsewidthNanoseconds, byte step)
            : base(step)
        {
            _attenuation = attenuation;
            _coefficientCalculation = coefficientCalculation;
            _staticCoefficient = staticCoefficient;
            _pulsewidthNanoseconds = pulsewidthNanoseconds;
        }

        /// <summary>
        /// Static takes the K value as it is. Dynamic uses k = tau / (tau + T) with tau twenty
        /// pulse widths, e.g. 100 ns at step 1 gives tau 2 µs and k = 0.995.
        /// </summary>
        public double calculateCoefficient(double samplePeriodUSec)
        {
            if (_coefficientCalculation == CoefficientCalculationMethod.Static)
            {
                return Math.Max(0.0, Math.Min(1.0, _staticCoefficient));
            }
            double tauUSec = TIME_CONSTANT_IN_PULSE_WIDTHS * Math.Max(1, _pulsewidthNanoseconds) / 1000.0;
            return tauUSec / (tauUSec + samplePeriodUSec);
        }

        protected override void filterSamples(double[] samples, double samplePeriodUSec)
        {
            if (samples.Length == 0)
            {
                return;
            }
            switch (_attenuation)
            {
                case FilterCutoffFrequency.None:
                    return;
                case FilterCutoffFrequency.ADCOffset:
                    removeOffset(samples);
                    return;
                default:
                    highPass(samples, calculateCoefficient(samplePeriodUSec));
                    return;
            }
        }

        protected void removeOffset(double[] samples)
        {
            double mean = 0.0;
            foreach (double sample in samples)
            {
                mean += sample;
            }
            mean /= samples.Length;
            for (int n = 0; n < samples.Length; n++)
            {
                samples[n] -= mean;
            }
        }

        /// <summary>
        /// The first output is the first input, so a trace starting on the zero line starts
        /// there after filtering too.
        /// </summary>
        protected void highPass(double[] samples, double k)
        {
            double previousInput = samples[0];
            for (int n = 1; n < samples.Length; n++)
            {
                double input = samples[n];
                samples[n] = k * (samples[n - 1] + input - previousInput);
                previousInput = input;
            }
        }
    }
}
