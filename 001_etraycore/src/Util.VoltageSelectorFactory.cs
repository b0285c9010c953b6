namespace etray_core
{
    public static partial class Util
    {
        public static class VoltageSelectorFactory
        {
            /// <summary>
            /// Smallest voltage the pickers offer in kV.
            /// </summary>
            public const double MIN_VOLTAGE_KV = 0.1;

            /// <summary>
            /// Step of a slow turn in kV.
            /// </summary>
            public const double SMALL_STEP_KV = 0.1;

            /// <summary>
            /// The selector of the test voltage pickers: 0.1 kV per slow turn between 0.1 kV and
            /// maxVoltage; fast turns take 0.5 kV on units up to 10 kV, 1 kV above.
            /// </summary>
            public static AbstractVoltageSelector CreateVoltageSelector(double maxVoltage)
            {
                double bigStep = maxVoltage > 10.0 ? 1.0 : 0.5;
                return new CalibrationVoltageSelector(maxVoltage, MIN_VOLTAGE_KV, SMALL_STEP_KV, bigStep);
            }
        }
    }
}
