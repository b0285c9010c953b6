using System;

namespace etray_core
{
    public static partial class Util
    {
        public static partial class HVPS
        {
            /// <summary>
            /// Checks the HVPS reference once HV is on (ST_HVON_DISCHARGED): the screen calls
            /// Start on entering that state, then processFSM on every pass until it reports
            /// URefComplete, then Stop and checkURef. After Stop, processFSM keeps reporting the
            /// finished result, so a screen that polls again sees the same outcome.
            /// </summary>
            public abstract class AbstractURefMonitor
            {
                /// <summary>
                /// How long readings are collected after the settling time.
                /// </summary>
                protected const int SAMPLING_TIME_MS = 500;

                private readonly object monitorLock = new object();
                private URefMonitorState state = URefMonitorState.Idle;
                private URefStatus status = URefStatus.Valid;
                private long phaseStartTicks;

                /// <summary>
                /// Milliseconds the reference needs after power-up before it may be judged.
                /// </summary>
                protected abstract int SettlingTimeMs { get; }

                /// <summary>
                /// Called on every pass of the sampling phase to collect a reading.
                /// </summary>
                protected abstract void sample();

                /// <summary>
                /// Judges the collected readings once the sampling time is over.
                /// </summary>
                protected abstract URefStatus evaluate();

                /// <summary>
                /// Discards collected readings before a new check.
                /// </summary>
                protected abstract void reset();

                public void Start()
                {
                    lock (monitorLock)
                    {
                        reset();
                        status = URefStatus.Valid;
                        phaseStartTicks = DateTime.Now.Ticks;
                        state = SettlingTimeMs > 0 ? URefMonitorState.Settling : URefMonitorState.Sampling;
                    }
                }

                /// <summary>
                /// Ends an unfinished check (back to Idle); a finished result is kept.
                /// </summary>
                public void Stop()
                {
                    lock (monitorLock)
                    {
                        if (state != URefMonitorState.URefComplete)
                        {
                            state = URefMonitorState.Idle;
                        }
                    }
                }

                /// <summary>
                /// Advances the check by one step and reports where it stands.
                /// </summary>
                public URefMonitorState processFSM()
                {
                    lock (monitorLock)
                    {
                        switch (state)
                        {
                            case URefMonitorState.Settling:
                                if (lastEventOlderThan(phaseStartTicks, SettlingTimeMs))
                                {
                                    phaseStartTicks = DateTime.Now.Ticks;
                                    state = URefMonitorState.Sampling;
                                }
                                break;
                            case URefMonitorState.Sampling:
                                sample();
                                if (lastEventOlderThan(phaseStartTicks, SAMPLING_TIME_MS))
                                {
                                    status = evaluate();
                                    state = URefMonitorState.URefComplete;
                                }
                                break;
                            default:
                                break;
                        }
                        return state;
                    }
                }

                /// <summary>
                /// Result of the last finished check; Valid while no check has finished.
                /// </summary>
                public URefStatus checkURef()
                {
                    lock (monitorLock)
                    {
                        return status;
                    }
                }

                /// <summary>
                /// The tray reports an overheated or failed reference in its state flags; both
                /// monitors honour these reports.
                /// </summary>
                protected static URefStatus statusFromFlags(int flags, bool overtempDetection)
                {
                    if (overtempDetection && (flags & Const.STATE_HVPS_UREF_OVERTEMP) == Const.STATE_HVPS_UREF_OVERTEMP)
                    {
                        return URefStatus.Overtemp;
                    }
                    if ((flags & Const.STATE_HVPS_UREF_FAILED) == Const.STATE_HVPS_UREF_FAILED)
                    {
                        return URefStatus.UrefLessThanExpected;
                    }
                    return URefStatus.Valid;
                }
            }
        }
    }
}
