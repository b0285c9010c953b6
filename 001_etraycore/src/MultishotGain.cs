/*
 * Gain setting whose index walks a fixed table of codes. Index and Value report the position, and
 * Code reports the table entry at that position. Stepping moves one entry at a time between 0 and
 * the last table position, which is 44 for the 45 entries here.
 */
using System;
using System.Collections.Generic;

namespace etray_core
{
    public class MultishotGain : AbstractGain
    {
        public readonly byte MinValue;
        /// <summary>
        /// Reads the static table, which is initialized before any instance field, so MaxValue
        /// equals MaxIndex, the last table position.
        /// </summary>
        public readonly byte MaxValue = Convert.ToByte(_gainCodes.Count - 1);
        protected readonly byte _incrementValue = 1;

        public static readonly byte MULTISHOT_DEFAULT_GAIN_INDEX = 17;

        protected static List<byte> _gainCodes = new List<byte>()
                                                 {
                                                     255, 244, 231, 220, 210, 201, 193, 186, 180, 174, 169, 165, 161, 157, 154, 151, 148, 
                                                     127, 113, 101, 90, 80, 72, 64, 136, 51, 45, 40, 36, 32, 132, 25, 22, 20, 18, 16, 130, 
                                                     13, 11, 10, 9, 8, 129, 6, 5
                                                 };

        public MultishotGain()
            : base(Convert.ToByte(_gainCodes.Count - 1), MULTISHOT_DEFAULT_GAIN_INDEX)
        {
        }

        public override byte Code
        {
            get { return _gainCodes[_index]; }
        }

        public override byte Index
        {
            get { return _index; }
            // Out-of-range values are ignored. Decrementing from 0 wraps the byte to 255, which is
            // rejected, so the index stays 0.
            set { if (value <= MaxValue) { _index = value; } }
        }

        public override byte Value
        {
            get { return _index; }
        }

        public override bool hasNext()
        {
            return (_index + _incrementValue) <= MaxValue;
        }

        public override bool hasPrev()
        {
            // MinValue is never assigned, so it is 0; the int subtraction makes this false at
            // index 0.
            return (_index - _incrementValue) >= MinValue;
        }

        public override void increment()
        {
            Index += _incrementValue;
        }

        public override void decrement()
        {
            Index -= _incrementValue;
        }

        public override byte Count
        {
            get { return (byte)_gainCodes.Count; }
        }

        public override string ToString()
        {
            // Counts down from the top, so the default index 17 displays 44 - 17 = 27 and the last
            // index displays 0.
            return (this.MaxIndex - this._index).ToString();
        }
    }
}
