using System.Windows.Forms;

namespace etray_core
{
    /// <summary>
    /// Produces the appropriate HV status symbol
    /// </summary>
    public class HVStatusSymbolFactory
    {
        /// <summary>
        /// Produces the correct HV status symbol
        /// </summary>
        /// <param name="hvSymbolType">Parameter indicating one of the available states</param>
        public static HVStatusSymbol CreateHVStatusSymbol(HVStatusSymbolType hvSymbolType)
        {
            // Every state other than Grounded, including any value not in the enum, shows the live
            // symbol.
            switch (hvSymbolType)
            {
                case HVStatusSymbolType.Grounded:

                    return new DischargedStatusSymbol();
                    

                case HVStatusSymbolType.Live:

                    return new HVActiveStatusSymbol();

                default:

                    return new HVActiveStatusSymbol();

            }
        }


        /// <summary>
        /// State descriptions of the symbols
        /// </summary>
        public enum HVStatusSymbolType
        {
            // The channels are at ground potential
            Grounded,

            // High voltage is applied
            Live
        }
    }
}
