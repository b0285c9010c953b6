namespace etray_core
{
    /// <summary>
    /// A view that shows the battery charge symbol and the low battery warning. The ViewController
    /// drives it on every tick through updateBatterySymbol.
    /// </summary>
    public interface IBatterySymbolView
    {
        /// <summary>
        /// Draws the symbol for the given level at once.
        /// </summary>
        void setBatterySymbol(BatteryChargeLevel level);

        /// <summary>
        /// Takes the hardware's current charge level and redraws the symbol when it settled.
        /// </summary>
        void updateBatterySymbol();

        /// <summary>
        /// Shows or hides the low battery warning symbol.
        /// </summary>
        bool BatteryIsLow { get; set; }
    }
}
