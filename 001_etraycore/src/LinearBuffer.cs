/*
 * Keeps items in insertion order with a pointer to the current one. The pointer moves by value, by
 * index or one step at a time, and valueChanged is raised through the overridable
 * valueChangedEvent after each move. RingBuffer overrides the stepping methods so they wrap from
 * the last item to the first and back. SelectableImageBuffer is a ring of SelectableImageLabel
 * that marks only the current label as selected after every move. Adding items never moves the
 * pointer or raises the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace etray_core
{
    public class LinearBuffer<T>
    {
        public event EventHandler<System.EventArgs> valueChanged;

        protected List<T> list = new List<T>();
        /// <summary>
        /// Index of the current item, starting at 0. On an empty list Current throws
        /// ArgumentOutOfRangeException, because ElementAt falls through to the list indexer.
        /// </summary>
        protected int pointer = 0;

        public LinearBuffer() { }
        public LinearBuffer(T[] items)
        {
            if (items == null || items.Length < 1)
            {
                return;
            }

            foreach (T e in items)
            {
                list.Add(e);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
        }

        public T Current
        {
            set
            {
                // Compares with Equals and stops at the first match, so with duplicates the
                // pointer lands on the earliest one. The event fires even when the pointer does
                // not move.
                for (int pos = 0; pos < list.Count; pos++)
                {
                    if (list.ElementAt(pos).Equals(value))
                    {
                        pointer = pos;
                        valueChangedEvent();

                        return;
                    }
                }

                throw new Exception("the given item can't found in buffer!");
            }

            get
            {
                return list.ElementAt(pointer);
            }

        }

        /// <summary>
        /// Replaces the first element equal to org. Inserting at pos pushes the old element to pos
        /// + 1, where it is removed, so the length and the pointer stay unchanged and no event is
        /// raised. Returns false when nothing matches.
        /// </summary>
        public bool update(T org, T newValue )
        {
            for (int pos = 0; pos < list.Count; pos++)
            {
                if (list.ElementAt(pos).Equals(org))
                {
                    list.Insert(pos, newValue);
                    list.RemoveAt(pos + 1);
                    return true;
                }
            }
            

            return false;
        }
        public int CurrentIndex
        {
            set
            {
                // Only an index at or past Count is rejected: with three items, 2 is stored and 3
                // throws.
                if (value >= list.Count)
                {
                    throw new Exception("index greater than count list elements!");
                }

                pointer = value;
                valueChangedEvent();
            }

            get
            {
                return pointer;
            }
        }
        



        public virtual bool hasNext()
        {
            return pointer + 1 < list.Count;
        }
        public virtual void next()
        {
            if (pointer + 1 < list.Count)
            {
                pointer++;
                valueChangedEvent();
            }
        }
        public virtual bool hasPrev()
        {
            return pointer - 1 >= 0;
        }
        public virtual void prev()
        {
            if (pointer - 1 >= 0)
            {
                pointer--;
                valueChangedEvent();
            }
        }

        /// <summary>
        /// Returns the internal list itself, so items added through it join the buffer directly and
        /// raise no event.
        /// </summary>
        public List<T> asList()
        {
            return list;
        }



        protected virtual void valueChangedEvent()
        {
            if (valueChanged != null)
            {
                System.EventArgs argument = new System.EventArgs();
                valueChanged(this, argument);
            }
        }
    }
    public class RingBuffer<T> : LinearBuffer<T>
    {
        

        public RingBuffer( ) : base() { }
        public RingBuffer(T[] items) : base(items) {
        }


        /// <summary>
        /// With three items, next from index 2 goes to 0 and prev from 0 goes to 2. The event fires
        /// on every call, even with a single item.
        /// </summary>
        public override void next()
        {
            if (pointer + 1 < list.Count)
            {
                pointer++;
            }
            else
            {
                pointer = 0;
            }
            valueChangedEvent();
        }
        public override bool hasNext()
        {
            return true;

        }
        public override void prev()
        {
            if (pointer - 1 >= 0)
            {
                pointer--;
            }
            else
            {
                pointer = list.Count - 1;
            }

            valueChangedEvent();
        }
        public override bool hasPrev()
        {
            return true;

        }
    }




    public class SelectableImageBuffer : RingBuffer<SelectableImageLabel>
    {
        protected override void valueChangedEvent()
        {
            base.valueChangedEvent();

            // Runs after the base has raised valueChanged, so handlers still see the old Selected
            // flags. == compares references, so only the instance at the pointer ends up selected.
            foreach (SelectableImageLabel e in list)
            {
                e.Selected = Current == e;
            }
        }
    }
}
