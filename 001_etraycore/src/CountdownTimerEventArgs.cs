/*
 * Carries a countdown timer event's remaining seconds, fixed at construction and exposed read-only
 * to handlers.
 */
using System;

namespace etray_core
{
    public class CountdownTimerEventArgs : EventArgs
    {
        protected int _secondsRemaining;

        public CountdownTimerEventArgs(int secondsRemaining)
        {
            _secondsRemaining = secondsRemaining;
        }

        public int SecondsRemaining
        {
            get { return _secondsRemaining; }
        }
    }
}
