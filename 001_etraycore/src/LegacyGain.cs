/*
 * Gain setting whose index is at once the code sent and the value, stepped one at a time between 0
 * and 63 with a default of 25.
 */
using System;

namespace etray_core
{
    public class LegacyGain : AbstractGain
    {
        protected const byte GAIN_INCREMENT = 1;

        public static readonly byte LEGACY_GAIN_DEFAULT = 25;
        protected const byte SINGLE_SHOT_GAIN_MAX_INDEX = 63;

        public LegacyGain() : base(63, LegacyGain.LEGACY_GAIN_DEFAULT) { }

        public override byte Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Out-of-range values are ignored. Decrementing from 0 wraps the byte to 255,
                // which this check rejects, so the index stays 0.
                if (value <= MaxIndex) { _index = value; }
            }
        }

        public override byte Code
        {
            get { return _index; }
        }

        public override byte Value
        {
            get { return _index; }
        }
        
        public override void increment()
        {
            Index += GAIN_INCREMENT;
        }

        public override void decrement()
        {
            Index -= GAIN_INCREMENT;
        }

        public override bool hasNext()
        {
           return (_index + GAIN_INCREMENT) <= MaxIndex;
        }

        public override bool hasPrev()
        {
            // Computed as int, so at index 0 this is -1 and returns false.
            return (_index - GAIN_INCREMENT) >= 0;
        }

        public override byte Count
        {
            get { return (byte)(MaxIndex + 1); }
        }

        public override string ToString()
        {
            // Shows 32 minus the index, so the default 25 displays 7 and index 63 displays -31.
            return (string.Format("{0}", (32 - Index)));
        }
    }
}
