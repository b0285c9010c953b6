/*
 * Event data for leaving a screen: the screen's key plus an optional state snapshot, which
 * subclasses extend with whatever the screen needs to be restored.
 */
using System;

namespace etray_core
{
    public class ScreenEventArgs : EventArgs
    {
        private ScreenKey screenKey;
        public ScreenKey ScreenKey
        {
            get { return screenKey; }
            set { screenKey = value; }
        }

        private ScreenStatePersistenz statePersistenz;
        public ScreenStatePersistenz StatePersistenz
        {
            get { return statePersistenz; }
            set { statePersistenz = value; }
        }
    }
    /// <summary>
    /// Base of per-screen state snapshots; on its own it records only which screen it belongs to.
    /// </summary>
    public class ScreenStatePersistenz
    {
        private ScreenKey screenKey;
        public ScreenKey ScreenKey
        {
            get { return screenKey; }
            set { screenKey = value; }
        }
    }
}
