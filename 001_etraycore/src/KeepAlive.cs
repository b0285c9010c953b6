/*
 * Event data for a keep-alive status: an HVEnabled flag plus actual and reference voltages, each a
 * plain get/set property over a private field. As an EventArgs subclass, it can serve as the
 * payload of standard .NET events.
 */
using System;
using static etray_core.Util;

namespace etray_core {
    public class KeepAlive : EventArgs {
    
        // Default constructor
        public KeepAlive() {}

        private bool hvEnabled;
        public bool HVEnabled {
            get {
                return hvEnabled;
            }
            set {
                hvEnabled = value;
            }
        }

        private double actualVoltage;
        public double ActualVoltage {
            get {
                return actualVoltage;
            }
            set {
                actualVoltage = value;
            }
        }

        private double referenceVoltage;
        public double ReferenceVoltage {
            get {
                return referenceVoltage;
            }
            set {
                referenceVoltage = value;
            }
        }
    }
}
