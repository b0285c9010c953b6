/*
 * Times the on and off phases of a duty cycle with background threads. handle_on and handle_off
 * compute an expiry moment from the configured minutes and start a thread that polls the clock
 * each second. That thread then raises the matching event itself. handle_cancelled stops whichever
 * of these threads is still running.
 */
using System;
using System.Threading;

namespace etray_core.Testing.DutyCycle
{
    public class DutyCycleController : AbstractDutyCycleController
    {
        private long _onTimeExpiryTicks = 0;
        private long _offTimeExpiryTicks = 0;
        private Thread _onTimeThreadMonitor = null;
        private Thread _offTimeThreadMonitor = null;
        public DutyCycleController()
        {

        }

        public override void handle_on()
        {
            // Expiry is stored as UTC ticks. With an on time of 5 minutes started at 10:00:00 UTC,
            // the thread raises OnTimeExpired at its first check at or after 10:05:00.
            this._onTimeExpiryTicks = DateTime.UtcNow.AddMinutes(Convert.ToDouble(SettingsSingleton.getInstance().UnitSettings.DutyCycleOnTimeMins)).Ticks;
            this._onTimeThreadMonitor = new Thread(OnTimeThread);
            this._onTimeThreadMonitor.Start();
        }

        public override void handle_waitForThumpComplete()
        {
        }

        public override void handle_off()
        {
            this._offTimeExpiryTicks = DateTime.UtcNow.AddMinutes(Convert.ToDouble(SettingsSingleton.getInstance().UnitSettings.DutyCycleOffTimeMins)).Ticks;
            this._offTimeThreadMonitor = new Thread(OffTimeThread);
            this._offTimeThreadMonitor.Start();
        }

        public override void handle_cancelled()
        {
            if (this._offTimeThreadMonitor != null)
            {
                try
                {
                    // Join(0) returns true at once if the thread has already ended; only a live
                    // thread is aborted and then joined until it stops.
                    if (false == this._offTimeThreadMonitor.Join(0))
                    {
                        this._offTimeThreadMonitor.Abort();
                        this._offTimeThreadMonitor.Join();
                    }
                }
                catch (ThreadStateException tse)
                {
                    String message = tse.Message;
                }
            }

            if (this._onTimeThreadMonitor != null)
            {
                try
                {
                    if (false == this._onTimeThreadMonitor.Join(0))
                    {
                        this._onTimeThreadMonitor.Abort();
                        this._onTimeThreadMonitor.Join();
                    }
                }
                catch (ThreadStateException tse)
                {
                    String message = tse.Message;
                }
            }
        }

        /// <summary>
        /// Monitoring solely for On-Time expiry.
        /// </summary>
        private void OnTimeThread()
        {
            // Because the clock is polled once per second, the event can come up to about a second
            // after the expiry time.
            while(DateTime.UtcNow.Ticks < this._onTimeExpiryTicks)
                Thread.Sleep(1000);

        	sendOnTimeExpired();
        }

        private void OffTimeThread()
        {
            while (DateTime.UtcNow.Ticks < this._offTimeExpiryTicks)
                Thread.Sleep(1000);

        	sendOffTimeExpired();
        }
    }
}
