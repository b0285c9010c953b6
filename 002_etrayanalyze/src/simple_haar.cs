using System.Collections;

namespace etray_analyze
{
    /// <summary>
    /// Haar wavelet transform of a signal whose length is a power of two. After wavelet_calc, coef
    /// holds double[] arrays by level: the first is the overall average, then the detail
    /// coefficients from the coarsest level to the finest, so the last array has half the length
    /// of the input.
    /// </summary>
    public class simple_haar
    {
        public ArrayList coef;

        public void wavelet_calc(double[] values)
        {
            coef = new ArrayList();
            double[] averages = values;
            while (averages.Length > 1)
            {
                int half = averages.Length / 2;
                double[] next = new double[half];
                double[] detail = new double[half];
                for (int i = 0; i < half; i++)
                {
                    next[i] = (averages[2 * i] + averages[2 * i + 1]) / 2.0;
                    detail[i] = (averages[2 * i] - averages[2 * i + 1]) / 2.0;
                }
                coef.Insert(0, detail);
                averages = next;
            }
            coef.Insert(0, averages);
        }
    }
}
