using System;

namespace etray_core
{
    /// <summary>
    /// Event used to notify a Screenchange by an Exception.
    /// </summary>
    public class ScreenExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Stays null until a handler sets it.
        /// </summary>
        private ScreenKey screenKey;
        private Exception exception;

        /// <summary>
        /// Creates a ScreenExceptionEventArgs.
        /// </summary>
        /// <param name="e">throwed exception</param>
        public ScreenExceptionEventArgs(Exception e)
        {
                // The exception may be null; it is stored unchecked.
                exception = e;
        }

        /// <summary>
        /// Gets/Sets the ScreenKey for the screen to go to next.
        /// </summary>
        public ScreenKey ScreenKey
        {
            get { return screenKey; }
            set { screenKey = value; }
        }

        /// <summary>
        /// Gets/Sets the Exception.
        /// </summary>
        public Exception CatchedException
        {
            get { return exception; }
            set { exception = value; }
        }
    }
}
