/*
 * Event data that carries one HardwareController.ErrorTyp, given to the constructor and read or
 * replaced through the ETyp property.
 */
using System;

namespace etray_core
{
    public class HardwareErrorEventArgs : EventArgs

    {
        public HardwareErrorEventArgs(HardwareController.ErrorTyp errorTyp)
        {
            this.errorTyp = errorTyp;
        }

        private HardwareController.ErrorTyp errorTyp;

        public HardwareController.ErrorTyp ETyp
        {
            get { return errorTyp; }
            set { errorTyp = value; }
        }
    }
}
