/*
 * Event data that carries one new measured float value.
 */
using System;

namespace etray_core
{
    public class NewMeasurementValueEventArgs : EventArgs
    {
        public float Value { get; set; }    
    }
}
