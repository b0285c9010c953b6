/*
 * Picks the manual default view-position strategy for the given measuring unit and rate factor. It
 * starts from the manual TDR range, which settings store in feet. Metric strategies get that
 * length converted and rounded to whole meters, and any combination not matched returns null.
 */
using System;
using etray_core;
using static etray_core.Const;
using etray_core.gui.screen;
using System.Drawing.Drawing2D;
using etray_analyze;
using System.Windows.Forms;

namespace etray_core.Capture
{
	public class ManualDefaultViewPosFactory : IDefaultViewPosFactory
	{
		public IDefaultViewPosStrategy createDefaultViewPosStrategy(Settings.MeasuringUnit measuringUnit, Settings.RateFactor rateFactor)
        {
			int manualCableLengthFeet = SettingsSingleton.getInstance().ManualTDRRangeFeet;

			switch (measuringUnit) {
			case Settings.MeasuringUnit.Feet:
				switch (rateFactor) {
				case Settings.RateFactor.V2:
					return new ManualImperialV2DefaultStrategy (manualCableLengthFeet);
				case Settings.RateFactor.NVP:
					return new ManualImperialNVPDefaultStrategy (manualCableLengthFeet);
				}

				break;
			case Settings.MeasuringUnit.Meter:
				switch (rateFactor) {
				case Settings.RateFactor.V2:
					// Math.Round with zero digits uses round-half-to-even, so a converted 152.5
					// becomes 152 and 153.5 becomes 154.
					int meter = Convert.ToInt32(Math.Round(Util.FeetInMeter(manualCableLengthFeet), 0)); 
					return new ManualMetricV2DefaultStrategy (meter);
				case Settings.RateFactor.NVP:
					int meter1 = Convert.ToInt32(Math.Round(Util.FeetInMeter(manualCableLengthFeet), 0)); 
					return new ManualMetricNVPDefaultStrategy (meter1);
				}

				break;
			}

			// Reached for a unit or rate factor not handled above, for example a feet unit with
			// another rate factor, which falls out of the inner switch through break.
			return null;
		}

	}
}
