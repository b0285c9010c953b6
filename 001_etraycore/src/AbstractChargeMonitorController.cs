/*
 * Defines the charge-monitor contract and a template base that implements it with no behaviour.
 * IChargeMonitorController lists the test-phase handlers, IChargeTimerExpired the two
 * charging-timeout events, and IChargingAborted the abort events plus the same abort handlers, so
 * one override satisfies both interfaces. The base class gives every handler an empty virtual
 * body, so a subclass overrides only the phases it needs, and offers protected sendOn methods that
 * raise each event. Its protected fields hold state a subclass shares between handlers: the
 * surge-rate limits, the timeout threads and their wait handles, the logger and the charge-time
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace etray_core
{
    public interface IChargeMonitorController
    {
        void handle_startTest();
        void handle_charging();
        void handle_chargingComplete();
        void handle_minTimeoutAbort();
        void handle_maxTimeoutAbort();
        void handle_systemAbort();
        void handle_noBreakdownAbort();
    }

    public interface IChargeTimerExpired
    {
        event EventHandler MinChargingTimeout;
        event EventHandler MaxChargingTimeout;
    }

    public interface IChargingAborted
    {
        event EventHandler chargingTooFast;
        event EventHandler chargingTooSlow;
        event EventHandler noBreakdown;

        void handle_minTimeoutAbort();
        void handle_maxTimeoutAbort();
        void handle_systemAbort();
        void handle_noBreakdownAbort();

    }


    // Template-pattern
    public abstract class AbstractChargeMonitorController : IChargeMonitorController, IChargeTimerExpired, IChargingAborted
    {
        
        public event EventHandler MinChargingTimeout;
        public event EventHandler MaxChargingTimeout;

        public event EventHandler chargingTooFast;
        public event EventHandler chargingTooSlow;
        public event EventHandler noBreakdown;


        /// <summary>
        /// Timeout limits; ChargeMonitorController multiplies them by 1000 to get milliseconds, so
        /// they are in seconds.
        /// </summary>
        protected double _minimumSurgeRate;
        protected double _maximumSurgeRate;
        protected Thread _minChargeTimeThread;
        protected Thread _maxChargeTimeThread;
        protected AutoResetEvent _areMinChargeTimeout;
        protected AutoResetEvent _areMaxChargeTimeout;

        protected ChargeMonitorLogger _logger;
        /// <summary>
        /// Start tick count of the current charge, and per-charge durations in seconds that feed
        /// the running average.
        /// </summary>
        protected long _startTime;
        protected double _elapsedTime;
        protected List<double> _chargeTimeList;
        protected double _avgChargeTime;

        protected virtual void sendOnMinChargingTimeout()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call can't cause a null invocation; the other sendOn methods
            // follow the same pattern.
            EventHandler minTimeout = this.MinChargingTimeout;

            if (minTimeout != null)
            {
                minTimeout(this, new EventArgs());
            }
        }

        protected virtual void sendOnMaxChargingTimeout()
        {
            EventHandler maxTimeout = this.MaxChargingTimeout;

            if (maxTimeout != null)
            {
                maxTimeout(this, new EventArgs());
            }
        }

        protected virtual void sendOnChargingTooFast()
        {
            EventHandler minTimeout = this.chargingTooFast;

            if (minTimeout != null)
            {
                minTimeout(this, new EventArgs());
            }
        }

        protected virtual void sendOnChargingTooSlow()
        {
            EventHandler maxTimeout = this.chargingTooSlow;

            if (maxTimeout != null)
            {
                maxTimeout(this, new EventArgs());
            }
        }

        protected virtual void sendOnNoBreakdown()
        {
            EventHandler noBreakdownOver = this.noBreakdown;

            if (noBreakdownOver != null)
            {
                noBreakdownOver(this, new EventArgs());
            }
        }

        /// <summary>
        /// Empty so that a subclass such as NullChargeMonitorController can inherit a controller
        /// that ignores every phase.
        /// </summary>
        public virtual void handle_startTest()
        {
        }

        public virtual void handle_charging()
        { }

        public virtual void handle_chargingComplete()
        { }

        public virtual void handle_minTimeoutAbort()
        { }

        public virtual void handle_maxTimeoutAbort()
        { }

        public virtual void handle_systemAbort()
        { }

        public virtual void handle_noBreakdownAbort()
        { }

    }
}
