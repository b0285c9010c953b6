namespace etray_core
{
    /// <summary>
    /// The state flag word the control board sends with SI_STATE (bytes 3 to 5), as kept in
    /// HardwareController.Flags. An int converts to it implicitly.
    /// </summary>
    public class HardwareControllerFlags
    {
        private readonly int value;

        public HardwareControllerFlags(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// The raw flag word.
        /// </summary>
        public int Value
        {
            get { return value; }
        }

        public static implicit operator HardwareControllerFlags(int flags)
        {
            return new HardwareControllerFlags(flags);
        }
    }
}
