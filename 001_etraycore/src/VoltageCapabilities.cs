/*
 * Holds a unit's Voltage, ThumpVoltage and HiVoltage, fixed at construction and exposed read-only,
 * though subclasses can still change the protected fields.
 */
namespace etray_core
{
    public class VoltageCapabilities
    {
        public VoltageCapabilities(short voltage, short thVoltage, short hiVoltage)
        {
            _voltage = voltage;
            _thumpVoltage = thVoltage;
            _hiVoltage = hiVoltage;
        }

        protected short _voltage;
        public short Voltage { get { return _voltage; } }

        protected short _thumpVoltage;
        public short ThumpVoltage { get { return _thumpVoltage; } }

        protected short _hiVoltage;
        public short HiVoltage { get { return _hiVoltage; } }
    }
}
