using System;
using etray_core.gui.screen;

namespace etray_core
{
    /// <summary>
    /// First-order low-pass (exponential smoothing): y[n] = y[n-1] + k * (x[n] - y[n-1]). A
    /// coefficient k of 1 passes the trace unchanged, smaller values smooth more. Run
    /// bidirectionally, the trace is filtered forwards and then backwards, which cancels the
    /// delay the filter adds to the echoes.
    /// </summary>
    public class LowPassFilter : AbstractFilter
    {
        protected FilterCutoffFrequency _cutoff;
        protected FilteringMethod _method;
        protected CoefficientCalculationMethod _coefficientCalculation;
        protected double _staticCoefficient;
        protected int _pulsewidthNanoseconds;

        public LowPassFilter(FilterCutoffFrequency cutoff, FilteringMethod method,
                             CoefficientCalculationMethod coefficientCalculation, double staticCoefficient,
                             int pulsewidthNanoseconds, byte step)
            : base(step)
        {
            _cutoff = cutoff;
            _method = method;
            _coefficientCalculation = coefficientCalculation;
            _staticCoefficient = staticCoefficient;
            _pulsewidthNanoseconds = pulsewidthNanoseconds;
        }

        /// <summary>
        /// Cutoff frequencies of the selectable levels; 0 means the filter is off.
        /// </summary>
        public static double cutoffFrequencyMHz(FilterCutoffFrequency cutoff)
        {
            switch (cutoff)
            {
                case FilterCutoffFrequency.Low:
                    return 6.25;
                case FilterCutoffFrequency.Medium:
                    return 12.5;
                case FilterCutoffFrequency.High:
                    return 25.0;
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Static takes the K value as it is. Dynamic works the coefficient out from the cutoff
        /// and the actual sample period, k = 1 - exp(-2 pi fc T); the cutoff is raised to at least
        /// 1 / pulse width, so that a short pulse is never smoothed away. Example: 25 MHz at step 1
        /// (T = 0.01 µs) gives k = 0.79.
        /// </summary>
        public double calculateCoefficient(double samplePeriodUSec)
        {
            if (_coefficientCalculation == CoefficientCalculationMethod.Static)
            {
                return Math.Max(0.0, Math.Min(1.0, _staticCoefficient));
            }
            double cutoffMHz = cutoffFrequencyMHz(_cutoff);
            if (_pulsewidthNanoseconds > 0)
            {
                cutoffMHz = Math.Max(cutoffMHz, 1000.0 / _pulsewidthNanoseconds);
            }
            return 1.0 - Math.Exp(-2.0 * Math.PI * cutoffMHz * samplePeriodUSec);
        }

        protected override void filterSamples(double[] samples, double samplePeriodUSec)
        {
            if (cutoffFrequencyMHz(_cutoff) <= 0.0 || samples.Length == 0)
            {
                return;
            }
            double k = calculateCoefficient(samplePeriodUSec);

            for (int n = 1; n < samples.Length; n++)
            {
                samples[n] = samples[n - 1] + k * (samples[n] - samples[n - 1]);
            }
            if (_method == FilteringMethod.Bidirectional)
            {
                for (int n = samples.Length - 2; n >= 0; n--)
                {
                    samples[n] = samples[n + 1] + k * (samples[n] - samples[n + 1]);
                }
            }
        }
    }
}
