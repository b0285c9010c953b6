using System;
using System.Collections.Generic;

namespace etray_core
{
    /// <summary>
    /// A steppable list of key/value choices behind a RotatingLabel or a selectable value screen.
    /// The key is what the owner stores, the string is what the label shows.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Raised whenever the current choice changes, so a label showing it can refresh.
        /// </summary>
        event EventHandler<EventArgs> valueChanged;

        /// <summary>
        /// True when nextValue would move on; must have no side effects.
        /// </summary>
        bool hasNext();

        /// <summary>
        /// True when prevValue would move back; must have no side effects.
        /// </summary>
        bool hasPrev();

        /// <summary>
        /// Steps forward where possible and returns the choice that is current afterwards.
        /// </summary>
        KeyValuePair<int, string> nextValue();

        /// <summary>
        /// Steps back where possible and returns the choice that is current afterwards.
        /// </summary>
        KeyValuePair<int, string> prevValue();

        KeyValuePair<int, string> currentValue();

        /// <summary>
        /// The widest text the source can show, used to size the label once.
        /// </summary>
        string getLongestValue();

        int getCurrentKey();

        void setCurrentKey(int key);

        bool containsKey(int key);
    }
}
