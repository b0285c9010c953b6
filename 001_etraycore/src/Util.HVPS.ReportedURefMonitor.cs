namespace etray_core
{
    public static partial class Util
    {
        public static partial class HVPS
        {
            /// <summary>
            /// URef monitor for units whose reference is ready at once: the result is what the
            /// tray reports in its state flags during the sampling time.
            /// </summary>
            public class ReportedURefMonitor : AbstractURefMonitor
            {
                private readonly bool overtempDetection;
                private URefStatus worst = URefStatus.Valid;

                public ReportedURefMonitor(bool overtempDetection)
                {
                    this.overtempDetection = overtempDetection;
                }

                protected override int SettlingTimeMs
                {
                    get { return 0; }
                }

                protected override void reset()
                {
                    worst = URefStatus.Valid;
                }

                /// <summary>
                /// Keeps the worst report seen: a failed reference outranks overtemperature.
                /// </summary>
                protected override void sample()
                {
                    URefStatus reported = statusFromFlags(HardwareControllerSingleton.getInstance().Flags, overtempDetection);
                    if (reported == URefStatus.UrefLessThanExpected || (reported == URefStatus.Overtemp && worst == URefStatus.Valid))
                    {
                        worst = reported;
                    }
                }

                protected override URefStatus evaluate()
                {
                    return worst;
                }
            }
        }
    }
}
