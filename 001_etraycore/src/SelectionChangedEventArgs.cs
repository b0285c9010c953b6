using System;

namespace etray_core
{
    /// <summary>
    /// describes the event that is fired when the user has made a new selection in the command form
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The command-label field the user has just selected.
        /// </summary>
        private CmdLabel.Field selectedField;

        public CmdLabel.Field SelectedField
        {
            get { return selectedField; }
            set { selectedField = value; }
        }
    }
}
