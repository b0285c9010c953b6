namespace etray_core
{
    public static partial class Util
    {
        /// <summary>
        /// Steps a voltage picker up or down from the selected value. Subclasses keep the
        /// Environment.TickCount of the last turn in each direction to tell fast from slow
        /// turns of the jog dial.
        /// </summary>
        public abstract class AbstractVoltageSelector
        {
            /// <summary>
            /// Masked Environment.TickCount of the last left (down) turn.
            /// </summary>
            protected int _millisecondsAtLastLeftTurn;

            /// <summary>
            /// Masked Environment.TickCount of the last right (up) turn.
            /// </summary>
            protected int _millisecondsAtLastRightTurn;

            public abstract double nextValue(double selectedVoltage);

            public abstract double prevValue(double selectedVoltage);
        }
    }
}
