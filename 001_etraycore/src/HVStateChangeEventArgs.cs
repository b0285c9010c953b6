/*
 * Event data for a change between two Const.HVState values, holding the old and the new state; the
 * parameterless constructor leaves both at the enum's default value until the properties are set.
 */
using System;

namespace etray_core
{
    public class HVStateChangeEventArgs : EventArgs
    {
        private Const.HVState oldState;
        private Const.HVState newState;

        public HVStateChangeEventArgs()
        {
        }

        public HVStateChangeEventArgs(Const.HVState oldState, Const.HVState newState)
        {
            this.oldState = oldState;
            this.newState = newState;
        }

        public Const.HVState OldState
        {
            get { return oldState; }
            set { oldState = value; }
        }

        public Const.HVState NewState
        {
            get { return newState; }
            set { newState = value; }
        }
    }
}
