using System;

namespace etray_core
{
    public static partial class Util
    {
        public static partial class HVPS
        {
            /// <summary>
            /// URef monitor for units whose reference needs a start-up time (see
            /// PossibleHardwareConfigurations.isVRefStartupDelayRequired): after the configured
            /// ignore time the reference readings are averaged and compared with the monitor
            /// voltage calibrated at full voltage (Settings.FullVoltageMon), which equals the
            /// reference of a healthy HVPS. The tray's own flags are honoured as well.
            /// </summary>
            public class SampledURefMonitor : AbstractURefMonitor
            {
                /// <summary>
                /// Share of the calibrated value the reference must reach.
                /// </summary>
                public const double MIN_UREF_FACTOR = 0.9;

                private readonly int settlingTimeMs;
                private readonly bool overtempDetection;
                private readonly double expectedURef;

                private double sum;
                private int count;
                private long lastTimeStamp;
                private URefStatus flagStatus;

                /// <param name="settlingTimeMs">Time the reference is ignored after power-up.</param>
                /// <param name="expectedURef">Calibrated reference in volts; 0 when the unit is
                /// not calibrated, then only the flags count.</param>
                public SampledURefMonitor(int settlingTimeMs, bool overtempDetection, double expectedURef)
                {
                    this.settlingTimeMs = settlingTimeMs;
                    this.overtempDetection = overtempDetection;
                    this.expectedURef = expectedURef;
                }

                protected override int SettlingTimeMs
                {
                    get { return settlingTimeMs; }
                }

                protected override void reset()
                {
                    sum = 0;
                    count = 0;
                    lastTimeStamp = 0;
                    flagStatus = URefStatus.Valid;
                }

                /// <summary>
                /// Takes each new HV report once (by its time stamp) and the flags of every pass.
                /// </summary>
                protected override void sample()
                {
                    HardwareController hw = HardwareControllerSingleton.getInstance();
                    URefStatus reported = statusFromFlags(hw.Flags, overtempDetection);
                    if (reported == URefStatus.UrefLessThanExpected || (reported == URefStatus.Overtemp && flagStatus == URefStatus.Valid))
                    {
                        flagStatus = reported;
                    }

                    IOBoard.HVInfo hvInfo = hw.HVInfo;
                    if (hvInfo != null && hvInfo.TimeStamp != lastTimeStamp)
                    {
                        lastTimeStamp = hvInfo.TimeStamp;
                        sum += hvInfo.URef;
                        count++;
                    }
                }

                protected override URefStatus evaluate()
                {
                    if (flagStatus != URefStatus.Valid)
                    {
                        return flagStatus;
                    }
                    if (expectedURef > 0 && count > 0 && (sum / count) < expectedURef * MIN_UREF_FACTOR)
                    {
                        return URefStatus.UrefLessThanExpected;
                    }
                    return URefStatus.Valid;
                }
            }
        }
    }
}
