/*
 * A process-wide singleton key-value store for measurement state that can change at run time.
 * Typed properties sit on top of string keys. ZeroPoint, CableVelocityValue and DelayTime fall
 * back to settings on each read while their key is absent, without storing anything. PulseWidth,
 * CurrentRange, LiveTraceOffset and IsIceMode store a default on first read, and that default
 * stays until it is overwritten. RequestRange has no default. Only creating the instance is
 * locked; reads and writes to the dictionary are not synchronized. Getters unbox to the exact
 * type, so any value stored through set under one of these keys must already be that type.
 */
using System;
using System.Collections.Generic;
using CaptureBoardType = etray_core.Const.CaptureBoardType;

namespace etray_core
{
    public class Memory
    {
	    /// <summary>
	    /// These key fields are public, static and not readonly. Assigning a new string to one
	    /// changes which entry its property reads and writes.
	    /// </summary>
	    public static string KEY_ZEROPOINT = "key.zeropoint";

	    public static string KEY_CABLEVELOCITY = "key.cablevelocity";

	    public static string KEY_DEALYTIME = "key.delaytime";

	    public static string KEY_PULSEWIDTH = "key.pulsewidth";

        public static string KEY_LIVE_TRACE_OFFSET = "key.livetraceoffset";

        public static string KEY_CURRENT_RANGE = "key.currentrange";

        public static string KEY_REQUESTED_RANGE = "key.requestedrange";

        public static string KEY_ICE_MODE_FLAG = "key.icemodeflag";

        private Dictionary<String, Object> map;

        /// <summary>
        /// These static fields keep the last default built by the getters. The getters return the
        /// dictionary entry, not these fields.
        /// </summary>
        protected static AbstractPulsewidth _pulsewidth;

        protected static AbstractRange _currentRange;

        protected static int _liveTraceOffset;

        private static readonly Object m_Lock = new Object();

        private static Memory m_Instance;

        /// <summary>
        /// Double-checked locking, so only the first callers take the lock and at most one instance
        /// is created.
        /// </summary>
        public static Memory getInstance()
        {
            if (m_Instance == null)
            {
                lock (m_Lock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new Memory();
                    }
                }
            }
            return m_Instance;
        }

        /// <summary>
        /// The dictionary is created on first use. All access below goes through this method.
        /// </summary>
        public Dictionary<String, Object> getKeyValueMap()
        {
            if (map == null)
            {
                map = new Dictionary<string, object>();
            }
            return map;
        }

        /// <summary>
        /// Returns the value replaced, or null. A null return can also mean the key held a stored
        /// null.
        /// </summary>
        public Object set(String key, Object value)
        {
            Object ret = null;
            if (getKeyValueMap().ContainsKey(key))
            {
                ret = getKeyValueMap()[key];
                getKeyValueMap().Remove(key);
            }
            getKeyValueMap().Add(key, value);
            return ret;
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with null, so a stored null
        /// makes the typed getters use their fallback.
        /// </summary>
        public Object get(String key)
        {
            if (getKeyValueMap().ContainsKey(key))
            {
                return getKeyValueMap()[key];
            }
            return null;
        }

        public Object remove(String key)
        {
            Object ret = null;
            if (getKeyValueMap().ContainsKey(key))
            {
                ret = getKeyValueMap()[key];
                getKeyValueMap().Remove(key);
            }
            return ret;
        }

        public double ZeroPoint
        {
            get
            {
                if (get(KEY_ZEROPOINT) == null)
                {
                    return SettingsSingleton.getInstance().ZeroPoint;
                }
                else
                {
                    // The stored object must be a boxed double. A boxed int would throw
                    // InvalidCastException here.
                    return (double)get(KEY_ZEROPOINT);
                }
            }
            set
            {
                if (get(KEY_ZEROPOINT) != null)
                {
                    remove(KEY_ZEROPOINT);
                }
                set(KEY_ZEROPOINT, value);
            }
        }

        public double CableVelocityValue
        {
            get
            {
                if (get(KEY_CABLEVELOCITY) == null)
                {
                    return SettingsSingleton.getInstance().DefaultRate;
                }
                else
                {
                    return (double)get(KEY_CABLEVELOCITY);
                }
            }
            set
            {
                if (get(KEY_CABLEVELOCITY) != null)
                {
                    remove(KEY_CABLEVELOCITY);
                }
                set(KEY_CABLEVELOCITY, value);
            }
        }

        public byte DelayTime
        {
            get
            {
                if (get(KEY_DEALYTIME) == null)
                {
                    byte delaytime = SettingsSingleton.getInstance().Delaytime;
                    // A settings value of 255 means use the value from Util.getDelayTimeDefault;
                    // any other value, 0 included, is returned as it is.
                    if (delaytime == 255)
                    {
                        return Util.getDelayTimeDefault();
                    }
                    return delaytime;
                }
                else
                {
                    // The value must have been stored as a byte. set(KEY_DEALYTIME, 5) stores a
                    // boxed int, and this cast then throws.
                    return (byte)get(KEY_DEALYTIME);
                }
            }
            set
            {
                if (get(KEY_DEALYTIME) != null)
                {
                    remove(KEY_DEALYTIME);
                }
                set(KEY_DEALYTIME, value);
            }
        }

        /// offset to start trace
        public int LiveTraceOffset
        {
            get
            {

                // The first read stores 0, so later reads return the stored entry.
                if (get(KEY_LIVE_TRACE_OFFSET) == null)
                {
                    _liveTraceOffset = 0;
                    set(KEY_LIVE_TRACE_OFFSET, 0);
                }
                return (int)get(KEY_LIVE_TRACE_OFFSET);
            }
            set
            {
                set(KEY_LIVE_TRACE_OFFSET, value);
            }
        }

        /// <summary>
        /// The default is built from the capture board type at first read and cached. A later
        /// change of board type in settings has no effect until this property is set.
        /// </summary>
        public AbstractPulsewidth PulseWidth
        {
            get
            {
                if (get(KEY_PULSEWIDTH) == null)
                {
                    CaptureBoardType captureBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    _pulsewidth = PulsewidthFactory.createPulsewidth(captureBoardType);
                    set(KEY_PULSEWIDTH, _pulsewidth);
                }
                return (AbstractPulsewidth)get(KEY_PULSEWIDTH);
            }
            set
            {
                if (get(KEY_PULSEWIDTH) != null)
                {
                    remove(KEY_PULSEWIDTH);
                }
                set(KEY_PULSEWIDTH, value);
            }
        }

        /// <summary>
        /// The cached range reflects IsIceMode at first read. Setting IsIceMode later does not
        /// rebuild it, so CurrentRange must be set again to follow the mode.
        /// </summary>
        public AbstractRange CurrentRange
        {
            get
            {
                if (get(KEY_CURRENT_RANGE) == null)
                {
                    CaptureBoardType pulseBoardType = SettingsSingleton.getInstance().UnitSettings.CaptureBoardType;
                    bool legacyExtendedRangeEnabled = SettingsSingleton.getInstance().UnitSettings.ExtendedRange;
                    bool isIceMode = getInstance().IsIceMode;

                    _currentRange = RangeFactory.createRange(pulseBoardType, legacyExtendedRangeEnabled, isIceMode);
                    set(KEY_CURRENT_RANGE, _currentRange);
                }
                return (AbstractRange)get(KEY_CURRENT_RANGE);
            }
            set
            {
                if (get(KEY_CURRENT_RANGE) != null)
                {
                    remove(KEY_CURRENT_RANGE);
                }
                set(KEY_CURRENT_RANGE, value);
            }
        }

        /// <summary>
        /// Returns null until a value is set, because no default is created.
        /// </summary>
        public AbstractRange RequestRange
        {
            get
            {
                return (AbstractRange)get(KEY_REQUESTED_RANGE);
            }
            set
            {
                if (get(KEY_REQUESTED_RANGE) != null)
                {
                    remove(KEY_REQUESTED_RANGE);

                }
                set(KEY_REQUESTED_RANGE, value);

            }
        }

        /// <summary>
        /// The first read stores false, so the flag is always a boxed Boolean from then on.
        /// </summary>
        public Boolean IsIceMode
        {
            get
            {
                if (get(KEY_ICE_MODE_FLAG) == null)
                {
                    set(KEY_ICE_MODE_FLAG, false);
                }
                return (Boolean)get(KEY_ICE_MODE_FLAG);
            }
            set
            {
                if (get(KEY_ICE_MODE_FLAG) != null)
                {
                    remove(KEY_ICE_MODE_FLAG);
                }
                set(KEY_ICE_MODE_FLAG, value);
            }
        }
    }

}
