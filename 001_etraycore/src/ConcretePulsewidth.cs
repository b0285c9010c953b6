/*
 * Steps through a fixed table of eight pulsewidth values, where Value reads the table at the
 * current index and Code is that same index. The Index setter, increment and decrement all ignore
 * moves past MaxIndex or below 0, so the index is left unchanged instead of being clamped.
 */
namespace etray_core {
    using System;

    public class ConcretePulsewidth: AbstractPulsewidth {
        /// <summary>
        /// Values are in nanoseconds, as ToString shows, running from 50 up to 10000 (10 µs).
        /// </summary>
        protected static int[] Pulsewidth_Values = new int[] { 50, 100, 200, 500, 1000, 2000, 5000, 10000 };

        /// <summary>
        /// Length-1 gives 7 here, the last valid position in the table.
        /// </summary>
        public ConcretePulsewidth()
            : base(System.Convert.ToByte(Pulsewidth_Values.Length-1), 1) {}

        public override byte Count {
            get { return System.Convert.ToByte(Pulsewidth_Values.Length); }
        }

        public override byte Code {
            get { return this.Index; }
        }

        public override byte Index {
            get { return _index; }
            set {
                // A value above MaxIndex is dropped silently and the current index is kept.
                if (value <= MaxIndex) {
                    _index = value;
                }
            }
        }

        public override int Value {
            get { return Pulsewidth_Values[_index]; }
        }

        public override string ToString() {
            // Values under 1000 print as whole nanoseconds, and the rest print as microseconds
            // with one decimal. For example, 500 gives "500ns" and 2000 gives "2.0µs".
            if (Pulsewidth_Values[_index] < 1000) {
                return String.Format("{0}ns", Pulsewidth_Values[_index]);
            }

            return String.Format("{0:0.0}µs", Pulsewidth_Values[_index] / 1000.0);
        }

        public override void decrement() {
            if (_index - 1 >= 0) {
                _index--;
            }
        }

        public override void increment() {
            if (_index + 1 <= MaxIndex) {
                _index++;
            }
        }

        public override bool hasNext() {
            if (_index + 1 <= MaxIndex) {
                return true;
            } else {
                return false;
            }
        }

        public override bool hasPrev() {
            if (_index > 0) {
                return true;
            } else {
                return false;
            }
        }
    }
}
