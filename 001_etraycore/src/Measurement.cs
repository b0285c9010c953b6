/*
 * Records a run of high-voltage and low-voltage samples and turns them into charging-state events.
 * Each sample pair goes through Add, which appends it to measurementList and tracks whether the
 * battery has dropped below a fraction of its first reading. The query members (LastMeasurment,
 * avg, chargingAlmostDone, MaxMeasuredValue) all read that one shared list. PinpointingMeasurement
 * layers a tolerance-band latch and breakdown checks on top. Call startMeasurment before adding
 * samples so the list and start time are fresh.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static etray_core.IOBoard;


namespace etray_core
{
    public class Measurement
    {
        public enum Event
        {
            CABLE_NOT_CHARGEABLE,
            NOVALUE_CHANGE,
            LOWRESISTENCE,
            BREAKDOWN,
            NO_BREAKDOWN,
            REFVALUE_REACHED,
            TOLERANCE_RANGE_REACHED,
            SUBVOLTAGE_REACHED,
            LOW_BATTERY,
            HVPS_OVERTEMP,
            HVPS_FAILURE,
            NOTHING,
        }

        public class LVHVInfo
        {
            public LVHVInfo(HVInfo HVInfo, LVInfo LVInfo)
            {
                this.HVInfo = HVInfo;
                this.LVInfo = LVInfo;
            }

            public HVInfo HVInfo { get; set; }
            public LVInfo LVInfo { get; set; }
        }

        /// <summary>
        /// Set in ticks by startMeasurment; checkChargingUp uses it to report NOVALUE_CHANGE when
        /// no sample has arrived for a while.
        /// </summary>
        protected long startTime;
        /// <summary>
        /// Target kV level. PinpointingMeasurement compares sample kV values against it both
        /// directly and scaled by TOLERANCE_VOLTAGE_FACTOR.
        /// </summary>
        protected double URef;

        public double SubVoltage;

        protected List<LVHVInfo> measurementList = new List<LVHVInfo>();

        //Anything about battery
        protected double startBatteryVoltage = -1;
        protected bool batteryVoltageToLow;
        protected long batteryVoltageEvent = -1;

        public Measurement(double URef)
        {
            this.URef = URef;
        }

        /// <summary>
        /// The first sample that carries LVInfo only records the start voltage. Later samples
        /// compare against it, and a sample with null LVInfo leaves the battery state untouched.
        /// </summary>
        public virtual void Add(LVHVInfo lvhvinfo)
        {
            measurementList.Add(lvhvinfo);
            //Anything about battery
            if (startBatteryVoltage == -1 && lvhvinfo.LVInfo != null)
                startBatteryVoltage = lvhvinfo.LVInfo.BattVoltage;
            else
            {
                if (lvhvinfo.LVInfo != null)
                {
                    // The threshold is the first battery reading times the constant. For example,
                    // with a start of 12.0 and a factor of 0.9, any reading below 10.8 counts as
                    // too low.
                    bool isVTL = lvhvinfo.LVInfo.BattVoltage < startBatteryVoltage * Const.BatteryLevelHVChargingInProcent;
                    if (isVTL != batteryVoltageToLow)
                    {
                        batteryVoltageToLow = isVTL;
                        // The timestamp is taken only on the switch to low, so LOW_BATTERY waits
                        // from the moment the drop first happened.
                        if (isVTL)
                            batteryVoltageEvent = DateTime.Now.Ticks;
                    }
                }
            }
        }

        /// <summary>
        /// Resets only the sample list and start time. The battery start voltage and low-battery
        /// flag carry over into the next measurement.
        /// </summary>
        public virtual void startMeasurment()
        {
            startTime = DateTime.Now.Ticks;
            measurementList = new List<LVHVInfo>();
            GC.Collect();
        }

        /// <summary>
        /// Returns null when there are no samples. It also yields null when the newest entry has no
        /// HVInfo.
        /// </summary>
        public HVInfo LastMeasurment
        {
            get
            {
                if (measurementList == null || measurementList.Count < 1)
                    return null;
                return measurementList[measurementList.Count - 1].HVInfo;
            }
        }

        public virtual Event checkChargingUp()
        {
            return Event.NOTHING;
        }
 
        /// <summary>
        /// Walks backwards from the newest sample and sums kV until the first sample that
        /// Util.lastEventOlderThan reports as older than the window. For example, recent samples
        /// 10, 11 and 12 give 11.
        /// </summary>
        protected double avg(long lastMilliSecounds)
        {
            double sum = 0;
            int c = 0;

            for (int i = measurementList.Count - 1; i >= 0 ; i--)
            {
                if (Util.lastEventOlderThan(measurementList[i].HVInfo.TimeStamp, lastMilliSecounds))
                    break;                
                sum += measurementList[i].HVInfo.kV;
                c++;
            }
            // If even the newest sample is outside the window, its kV is returned as is. An empty
            // list returns -1.
            if (c == 0)
                if (measurementList.Count > 0)
                    return measurementList[measurementList.Count - 1].HVInfo.kV;
                else return -1;
            else
                return sum/c;
        }

        /// <summary>
        /// The loop leaves s on the newest sample that is older than the window. If every sample is
        /// still inside the window, s becomes -1 and the result is false.
        /// </summary>
        public bool chargingAlmostDone(long checkLastMilliSec, double hyst)
        {
            if (measurementList.Count == 0)
                return false;

            int s;

            for (s = measurementList.Count - 1; s >= 0; s--)
                if (Util.lastEventOlderThan(measurementList[s].HVInfo.TimeStamp, checkLastMilliSec))
                    break;

            if (s < 0)
                return false;

            if ((measurementList[s].HVInfo.kV) < hyst)
                return false;

            // Returns true when the voltage has risen by less than hyst since that older sample.
            // For example, old 9.6 and latest 10.0 with hyst 0.5 gives 10.1 > 10.0, so the result
            // is true.
            if ((measurementList[s].HVInfo.kV) + hyst > (measurementList[measurementList.Count - 1].HVInfo.kV))
                return true;

            return false;
        }


        /// <summary>
        /// Strict &gt; keeps the earliest of equal maxima. Returns null for an empty list.
        /// </summary>
        public HVInfo MaxMeasuredValue
        {
            get
            {
                HVInfo max = null;
                HVInfo hvi;
                foreach (LVHVInfo lvhvi in measurementList)
                {
                    hvi = lvhvi.HVInfo;
                    if (max == null || hvi.kV > max.kV)
                        max = hvi;
                }
                return max;
            }
        }

        /// <summary>
        /// Builds one line per changed value. Each HV or LV text is printed only when it differs
        /// from the last one printed of its kind.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (measurementList != null)
            {
                if (measurementList.Count > 0)
                {
                    string hvi, localHVI = null; 
                    string lvi, localLVI = null;
                    foreach (LVHVInfo lvhvi in measurementList)
                    {
                        if (lvhvi.HVInfo != null)
                        {
                            hvi = lvhvi.HVInfo.ToString();
                            // The continue also skips this entry's LVInfo, so an LV change is not
                            // printed while the HV text is unchanged.
                            if (hvi.Equals(localHVI))
                                continue;
                            sb.AppendLine(String.Format("{0}: {1}", Util.ts2str(lvhvi.HVInfo.TimeStamp), hvi));
                            localHVI = hvi;
                        }
                        if (lvhvi.LVInfo != null)
                        {
                            lvi = lvhvi.LVInfo.ToString();
                            if (!lvi.Equals(localLVI))
                            {
                                sb.AppendLine(String.Format("{0}: {1}", Util.ts2str(lvhvi.LVInfo.TimeStamp), lvi));
                                localLVI = lvi;
                            }
                        }
                    }
                }                
            }
            return sb.ToString();
        }

    }

    public class PinpointingMeasurement : Measurement
    {
        private IOBoard.HVInfo lastHVInfoBeforeShoot;
        private long toleranceBandReachedAtTime;
        private bool toleranceBandReached;

        
        public PinpointingMeasurement(double URef) : base(URef)
        {
        }

        public override void startMeasurment()
        {
            base.startMeasurment();
            lastHVInfoBeforeShoot = null;
            toleranceBandReached = false;
        }

        /// <summary>
        /// Captures the newest sample as the baseline for checkForBreakDown, so it must be called
        /// after at least one Add.
        /// </summary>
        public void prepareForShoot()
        {
            lastHVInfoBeforeShoot = LastMeasurment;
        }

        public override void Add(LVHVInfo lvhvinfo)
        {
            base.Add(lvhvinfo);
            // The band is latched once per measurement and only cleared by startMeasurment. This
            // Add requires a non-null HVInfo.
            if (lvhvinfo.HVInfo.kV >= URef * Const.TOLERANCE_VOLTAGE_FACTOR && toleranceBandReached == false)
            {                
                toleranceBandReached = true;
                toleranceBandReachedAtTime = DateTime.Now.Ticks;
            }      
        }

        /// <summary>
        /// Checks run in strict priority order: hardware flags first, then missing or stale
        /// samples, breakdown, reference reached, tolerance timeout and low battery. The first
        /// match wins.
        /// </summary>
        public override Event checkChargingUp()
        {
            HVInfo last = LastMeasurment;

            //Anything about errors
            if ((HardwareControllerSingleton.getInstance().Flags & Const.STATE_HVPS_UREF_OVERTEMP) != 0)
                return Event.HVPS_OVERTEMP;
            if ((HardwareControllerSingleton.getInstance().Flags & Const.STATE_HVPS_UREF_FAILED) != 0)
                return Event.HVPS_FAILURE;


            if (Util.lastEventOlderThan(startTime, 5000) && last == null)
                return Event.NOVALUE_CHANGE;

            // When the newest sample has stopped updating, the result depends on whether it
            // reached the tolerance level.
            if (last != null)
                if (Util.lastEventOlderThan(last.TimeStamp, 3000))
                    if (last.kV >= URef * Const.TOLERANCE_VOLTAGE_FACTOR)
                        return Event.TOLERANCE_RANGE_REACHED;
                    else
                        return Event.NOVALUE_CHANGE;

            if (last == null)
                return Event.NOTHING;

            // For example, with a maximum of 10 and a latest value of 8.9, hyst is 1 and 9.9 < 10,
            // so the result is BREAKDOWN.
            double hyst = MaxMeasuredValue.kV < 4 ? 0.5 : 1;
            if (last.kV + hyst < (MaxMeasuredValue).kV)
                return Event.BREAKDOWN;

            if (last.kV >= URef)
                return Event.REFVALUE_REACHED;


            if (toleranceBandReached && Util.lastEventOlderThan(toleranceBandReachedAtTime, 500))
                return Event.TOLERANCE_RANGE_REACHED;

            //Anything about battery
            if (batteryVoltageToLow && Util.lastEventOlderThan(batteryVoltageEvent, 5000))
                return Event.LOW_BATTERY;

            return Event.NOTHING;
        }

        /// <summary>
        /// For example, with 9 before the shot and 6 now, 6 &lt;= 6 gives BREAKDOWN. A missing
        /// baseline or an empty list throws NullReferenceException, which is logged and reported as
        /// NO_BREAKDOWN.
        /// </summary>
        public Event checkForBreakDown()
        {
            try
            {
                if (LastMeasurment.kV <= lastHVInfoBeforeShoot.kV * 2.0 / 3.0)
                    return Event.BREAKDOWN;                
                else
                    return Event.NO_BREAKDOWN;                
            }
            catch (Exception e)
            {
                TraceMonitor.LogException(e);
                TraceMonitor.Flush();
            }
            return Event.NO_BREAKDOWN;
        }
    }
}
