/*
 * Times each charge cycle against minimum and maximum limits and logs the results.
 * handle_startTest reads the two limits from settings; handle_charging then starts one thread per
 * limit and records the start time, and each thread waits out its limit and raises its timeout
 * event unless it is aborted first. handle_chargingComplete stops both threads, records the
 * elapsed time and logs an average every 100 charges. The min-timeout, no-breakdown and system
 * aborts log the reason and stop both threads; the min-timeout, max-timeout and no-breakdown
 * aborts raise chargingTooFast, chargingTooSlow or noBreakdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;

namespace etray_core
{
    public class ChargeMonitorController : AbstractChargeMonitorController
    {

        /// <summary>
        /// Threads are built here but not started, so a stop call before the first handle_charging
        /// has a target; joining an unstarted thread throws ThreadStateException, which the stop
        /// methods swallow.
        /// </summary>
        public ChargeMonitorController()
        {
            _minimumSurgeRate = 0;
            _maximumSurgeRate = 0;
            _logger = ChargeMonitorLoggerSingleton.getInstance();
            _chargeTimeList = new List<double>();

            _areMinChargeTimeout = new AutoResetEvent(false);
            _minChargeTimeThread = new Thread(minChargeTimeMonitor);

            _areMaxChargeTimeout = new AutoResetEvent(false);
            _maxChargeTimeThread = new Thread(maxChargeTimeMonitor);
        }

        protected void minChargeTimeMonitor()
        {
            // Waits for the limit in milliseconds, e.g. 2.5 s becomes 2500 ms; the event is raised
            // whether the wait timed out or the handle was set.
            _areMinChargeTimeout.WaitOne(Convert.ToInt32(1000 * _minimumSurgeRate),
                                            false);
            sendOnMinChargingTimeout();
        }

        protected void maxChargeTimeMonitor()
        {
            _areMaxChargeTimeout.WaitOne(Convert.ToInt32(1000 * _maximumSurgeRate),
                                            false);
            sendOnMaxChargingTimeout();
        }

        public override void handle_startTest()
        {
            _minimumSurgeRate = SettingsSingleton.getInstance().UnitSettings.MinimumSurgeRate;
            _maximumSurgeRate = SettingsSingleton.getInstance().UnitSettings.MaximumSurgeRate;

            _logger.write("Start Test Run," +
                            "time=" + DateTime.Now + "," +
                            "minChargeRate=" + _minimumSurgeRate + "," +
                            "maxChargeRate=" + _maximumSurgeRate);

        }

        public override void handle_charging()
        {
            // Fresh threads are needed each cycle, since a Thread can't be started twice.
            _minChargeTimeThread = new Thread(minChargeTimeMonitor);
            _minChargeTimeThread.Start();

            _maxChargeTimeThread = new Thread(maxChargeTimeMonitor);
            _maxChargeTimeThread.Start();

            // Start tick count that handle_chargingComplete subtracts from.
            Interlocked64<long>.Exchange(ref _startTime, DateTime.Now.Ticks);

        }

        public override void handle_chargingComplete()
        {
            long endTime = 0;
            Interlocked64<long>.Exchange(ref endTime, DateTime.Now.Ticks);

            TimeSpan ts = TimeSpan.FromTicks(endTime - _startTime);
            // Seconds from the Seconds and Milliseconds parts, e.g. 2 s 350 ms gives 2.35.
            _elapsedTime = Convert.ToDouble(ts.Milliseconds / 1000.0) + Convert.ToDouble(ts.Seconds);

            _chargeTimeList.Add(_elapsedTime);
            
            // After 100 charges the mean is rounded to one decimal, logged, and the list emptied,
            // so each logged figure covers one block of 100.
            if (_chargeTimeList.Count >= 100)
            {
                _avgChargeTime = Math.Round(_chargeTimeList.Average(), 1);
                _logger.write("avgChargeTime=" + _avgChargeTime);
                _chargeTimeList.Clear();
            }


            stopMinChargeTimer();
            stopMaxChargeTimer();
        }

        public override void handle_systemAbort()
        {
            _logger.write("Stopped Test Run at " + DateTime.Now.ToString()
                            + ", Reason=" + ChargingEvent.SystemAbort);

            stopMinChargeTimer();
            stopMaxChargeTimer();

        }

        public override void handle_minTimeoutAbort()
        {
            _logger.write("Stopped Test Run at " + DateTime.Now.ToString()
                            + ", Reason=" + ChargingEvent.MinChargingTimeout);

            stopMinChargeTimer();
            stopMaxChargeTimer();

            // Both threads have ended before chargingTooFast is raised, so neither raises a later
            // timeout event.
            sendOnChargingTooFast();
        }

        public override void handle_maxTimeoutAbort()
        {
            _logger.write("Stopped Test Run at " + DateTime.Now.ToString()
                            + ", Reason=" + ChargingEvent.MaxChargingTimeout);

            sendOnChargingTooSlow();

        }

        public override void handle_noBreakdownAbort()
        {
            _logger.write("Stopped Test Run at " + DateTime.Now.ToString()
                            + ", Reason=" + ChargingEvent.NoBreakdown);

            stopMinChargeTimer();
            stopMaxChargeTimer();

            sendOnNoBreakdown();
        }

        protected void stopMinChargeTimer()
        {
            try
            {

                // Join(0) returns false while the thread is still running; Abort and a blocking
                // Join make sure it has ended before this method returns.
                if (_minChargeTimeThread.Join(0) == false)
                {
                    _minChargeTimeThread.Abort();
                    _minChargeTimeThread.Join();
                }
            }
            catch (ThreadStateException tse)
            {
                string s = tse.Message;
            }

        }

        protected void stopMaxChargeTimer()
        {
            try
            {
                if (_maxChargeTimeThread.Join(0) == false)
                {
                    _maxChargeTimeThread.Abort();
                    _maxChargeTimeThread.Join();
                }
            }
            catch (ThreadStateException tse)
            {
                string s = tse.Message;
            }
        }

    }
}
