namespace etray_core
{
    /// <summary>
    /// Shows the current the unit can drive at the voltage chosen on a select-voltage screen. The
    /// text comes from the updater, so one label serves every unit type.
    /// </summary>
    public class AmperageLabel : TextLabel
    {
        private AmperageLabelUpdater _updater;

        public AmperageLabel(AmperageLabelUpdater updater)
            : base()
        {
            _updater = updater;
        }

        /// <summary>
        /// Call with the newly selected voltage (kV); the label then shows the matching current.
        /// </summary>
        public void OnVoltageChanged(double voltage)
        {
            setText(_updater.amperageCapabilityForVoltage(voltage));
        }
    }
}
