namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Outcome of a hipot test, handed from the hipot screen to the following screens (e.g.
        /// to start locating at a voltage above the breakdown voltage).
        /// </summary>
        public class HipotResult
        {
            public enum ResultType
            {
                Unknown,
                NoFlashOver,
                CableNotChargeable,
                BreakdownDetected
            }

            public HipotResult()
            {
                Result = ResultType.Unknown;
            }

            public ResultType Result { get; set; }

            /// <summary>
            /// Voltage in kV at which the breakdown happened (BreakdownDetected only).
            /// </summary>
            public double BreakdownDetectedAtVoltage { get; set; }

            /// <summary>
            /// Test voltage in kV the cable was charged to.
            /// </summary>
            public double ReferenceVoltageForTest { get; set; }
        }
    }
}
