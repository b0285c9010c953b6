/*
 * Wraps a TDRBlock and resamples it to a requested number of display points, returned as a DataRow
 * of points.
 */
using System;
using static etray_core.IOBoard;
using System.Drawing;


namespace etray_core
{
	public class TraceMeasurement {
		

		public class DataRow
		{
			Point[] points;

			public DataRow(int count)
			{
				points = new Point[count];
			}
			public void Add(int x, int value)
			{
				// The value is shifted down by 128, so a raw 128 is drawn at zero.
				points[x] = new Point(x, value-128); 
			}

			public Point[] Values {
				get { return points; }
			}
		}
			
		private TDRBlock data;

		public TraceMeasurement(TDRBlock data) {
			this.data = data;
		}


		public int Count {
			get {
				// A missing block counts as an empty trace.
				if (data == null)
					return 0;
				return data.Length;
			}
		}

		public DataRow getFittedValuesOrg(int fittToPoints) {
			double fittingFactor = Convert.ToDouble(data.Length) / Convert.ToDouble(fittToPoints);
			DataRow result = new DataRow(fittToPoints);

			for (double count = 0; count < fittToPoints; count++) {
			}
			return result;
		}


		public DataRow getFittedValues(int fittToPoints) {
			// With no data there is nothing to fit, so null is returned instead of a DataRow.
			if (data == null)
				return null;

			return getFittedValues(0, data.Length, fittToPoints);
		}
		public DataRow getFittedValues(int offset, int count, int fittToPoints) {
			
			// fittingFactor is the number of source samples per output point: 1000 samples fitted
			// to 250 points gives 4.
			double fittingFactor = Convert.ToDouble(count) / Convert.ToDouble(fittToPoints);
			DataRow result = new DataRow(fittToPoints);

			DateTime start = DateTime.Now;
			var tic = start.Ticks;

			if (fittingFactor == 1) {
				for (int i = 0; i < fittToPoints; i++) {
				}
			}
			else if (fittingFactor < 1) {
				//is computed this way because otherwise division by zero forced
				for (int i = 1; i < fittToPoints - 1; i++) {
					double posInData = i * fittingFactor; 
					double modPos =  posInData < 1.0 ? posInData : posInData / Math.Floor(posInData);
				}
			}
		  else {
				for (double i = 0; i < fittToPoints; i++) {
				}
			}
			var tac = DateTime.Now.Ticks;
			
			return result;
		}


		/// <summary>
		/// Averages the source samples that fall under output point index, weighting the partly
		/// covered samples at both ends by their overlap and dividing by fittF. With fittF 2.5 and
		/// index 1, low is 2 and hi is 5, giving (0.5·v2 + v3 + v4) / 2.5.
		/// </summary>
		private int avgValue(int[] values, int offset, double index, double fittF) {
			double value = 0;
			int low = (Convert.ToInt32(Math.Floor((index * fittF)))) + offset;
			double rest = index * fittF + fittF;
			rest %= Math.Floor(rest);
			int hi;

			if (rest == 0.0)
				hi = Convert.ToInt32((index * fittF + fittF)) + offset;
			else
				hi = Convert.ToInt32(Math.Round(index * fittF + fittF + 0.5)) + offset;
			
			for (int i = low; i <= hi - 1; i++) {
				if (i == low) {
					// When the window starts at the offset, the whole first sample counts, because
					// taking a modulus by Floor of zero would give NaN.
					value += values[i] * (1 - ((i - offset == 0) ? 0 : (index * fittF % Math.Floor(index * fittF))));
				}
				else if (i == hi - 1) {
					value += (rest > 0.0) ? (values[i] * rest) : values[i];
				}
				else {
					value += values[i];
				}
			}
			return Convert.ToInt32(Math.Round(value / fittF));
		}
	}
}
