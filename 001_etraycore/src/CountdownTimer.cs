using System;
using System.Threading;

namespace etray_core
{
    /// <summary>
    /// Counts down whole seconds. Tick is raised once a second with the seconds left, and
    /// TimerExpired once when zero is reached. Both events come from a thread-pool thread, so
    /// handlers that touch controls must marshal to the UI thread.
    /// </summary>
    public class CountdownTimer
    {
        public event EventHandler<CountdownTimerEventArgs> Tick;
        public event EventHandler TimerExpired;

        protected readonly int _durationSeconds;
        protected int _secondsRemaining;
        protected System.Threading.Timer _timer;
        protected readonly object _lock = new object();

        public CountdownTimer(int durationSeconds)
        {
            _durationSeconds = durationSeconds < 0 ? 0 : durationSeconds;
            _secondsRemaining = _durationSeconds;
        }

        public int SecondsRemaining
        {
            get
            {
                lock (_lock)
                {
                    return _secondsRemaining;
                }
            }
        }

        public bool Running
        {
            get
            {
                lock (_lock)
                {
                    return _timer != null;
                }
            }
        }

        /// <summary>
        /// Starts from the full duration; a running countdown is restarted. The first Tick comes
        /// one second after the start.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                disposeTimer();
                _secondsRemaining = _durationSeconds;
                _timer = new System.Threading.Timer(onTimer, null, 1000, 1000);
            }
        }

        /// <summary>
        /// Stops without raising TimerExpired; calling it when not running does nothing.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                disposeTimer();
            }
        }

        private void onTimer(object state)
        {
            int remaining;
            lock (_lock)
            {
                // A callback already queued when Stop ran finds no timer and does nothing.
                if (_timer == null)
                {
                    return;
                }
                if (_secondsRemaining > 0)
                {
                    _secondsRemaining--;
                }
                remaining = _secondsRemaining;
                if (remaining == 0)
                {
                    disposeTimer();
                }
            }

            // Events are raised outside the lock, so a handler may call Stop or Start.
            EventHandler<CountdownTimerEventArgs> tick = Tick;
            if (tick != null)
            {
                tick(this, new CountdownTimerEventArgs(remaining));
            }

            if (remaining == 0)
            {
                EventHandler expired = TimerExpired;
                if (expired != null)
                {
                    expired(this, EventArgs.Empty);
                }
            }
        }

        private void disposeTimer()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
