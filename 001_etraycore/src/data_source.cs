/*
 * Provides a cursor over a list of integer-keyed strings, backed by a LinearBuffer or, in the
 * subclass, a RingBuffer, and announces cursor moves through the IDataSource valueChanged event.
 * Navigation methods move the buffer's Current entry and then call OnValueChanged; key lookups
 * scan the buffer's list form linearly.
 */
using System;
using System.Collections.Generic;

namespace etray_core
{
    public class LinearBufferDataSource : IDataSource
    {
        protected LinearBuffer<KeyValuePair<int, string>> content;
    
        /// <summary>
        /// Leaves content null; a subclass constructor has to assign a buffer before any navigation
        /// method is used.
        /// </summary>
        protected LinearBufferDataSource()
        {
        }

        public LinearBufferDataSource(List<KeyValuePair<int, string>> content)
        {
            this.content = new LinearBuffer<KeyValuePair<int, string>>();
            foreach (KeyValuePair<int, string> entry in content)
            {
                this.content.Add(entry);
            }
        }

        public virtual bool hasNext()
        {
            return content.hasNext();
        }

        public virtual bool hasPrev()
        {
            return content.hasPrev();
        }

        /// <summary>
        /// At the end of the buffer the current entry is returned unchanged and no event is raised,
        /// so only an actual move notifies listeners. prevValue mirrors this at the start.
        /// </summary>
        public KeyValuePair<int, string> nextValue()
        {
            if (!content.hasNext())
            {
                return content.Current;
            }

            content.next();
            this.OnValueChanged();
            return content.Current;
        }

        public KeyValuePair<int, string> prevValue()
        {
            if (!content.hasPrev())
            {
                return content.Current;
            }

            content.prev();
            this.OnValueChanged();
            return content.Current;
        }

        public KeyValuePair<int, string> currentValue()
        {
            return content.Current;
        }

        /// <summary>
        /// Returns the value with the most characters, keeping the first on ties, or an empty
        /// string for an empty buffer. RotatingLabel sizes itself from this value.
        /// </summary>
        public string getLongestValue()
        {
            string longest = "";
            foreach (KeyValuePair<int, string> entry in content.asList())
            {
                if (longest.Length < entry.Value.Length)
                {
                    longest = entry.Value;
                }
            }
            return longest;
        }

        public int getCurrentKey()
        {
            return content.Current.Key;
        }

        public bool containsKey(int key)
        {
            if (content == null)
            {
                return false;
            }
            foreach (KeyValuePair<int, string> entry in content.asList())
            {
                if (entry.Key == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When no entry has the key, the cursor stays where it was, yet valueChanged is still
        /// raised. Only the first matching entry is selected.
        /// </summary>
        public void setCurrentKey(int key)
        {

            foreach (KeyValuePair<int, string> entry in content.asList())
            {
                if (entry.Key == key)
                {
                    content.Current = entry;
                    break;
                }
            }
            OnValueChanged();
        }

        private event EventHandler<EventArgs> valueChangedEvent;

        /// <summary>
        /// Explicit interface implementation, so handlers can only be attached through an
        /// IDataSource reference. The first handler is stored directly; later ones are combined
        /// under a lock on the current delegate.
        /// </summary>
        event EventHandler<EventArgs> IDataSource.valueChanged
        {
            add
            {
                if (valueChangedEvent != null)
                {
                    lock (valueChangedEvent)
                    {
                        valueChangedEvent += value;
                    }
                }
                else
                {
                    valueChangedEvent = value;
                }
            }
            remove
            {
                // Removing a handler from an empty event does nothing.
                if (valueChangedEvent != null)
                {
                    lock (valueChangedEvent)
                    {
                        valueChangedEvent -= value;
                    }
                }
            }
        }

        protected virtual void OnValueChanged()
        {
            if (valueChangedEvent != null)
            {
                valueChangedEvent(this, new EventArgs());
            }
        }
    }

    public class RingBufferDataSource : LinearBufferDataSource
    {
        protected RingBufferDataSource()
            : base()
        {
        }

        public RingBufferDataSource(List<KeyValuePair<int, string>> content)
            : base()
        {
            // nextValue and prevValue ask the buffer itself whether it can move, so wrap-around
            // comes from RingBuffer. The hasNext and hasPrev overrides below affect only callers
            // that query the data source.
            this.content = new RingBuffer<KeyValuePair<int, string>>();
            foreach (KeyValuePair<int, string> entry in content)
            {
                this.content.Add(entry);
            }
        }

        public override bool hasNext()
        {
            //always true because of ring buffer
            return true;
        }

        public override bool hasPrev()
        {
           //always true because of ring buffer
           return true;
        }

    }
}
