/*
 * Judges on each call how charging up goes, from the HV readings held by Measurement and the
 * hardware controller's flags, returning the first matching event in a fixed order so hardware
 * faults outrank measurement results. BurningMeasurement runs the same checks minus those that
 * read a falling or stalled voltage.
 */
using System;

namespace etray_core
{
    public  class HipotMeasurement : Measurement
    {

        public HipotMeasurement(double URef) : base(URef) { }

        public override Event checkChargingUp()
        {

            IOBoard.HVInfo lastMeasured = this.LastMeasurment;
            // Controller flag bit 15 reports HVPS overtemperature and bit 14 HVPS failure; both
            // are checked before any reading.
            if ((HardwareControllerSingleton.getInstance().Flags & (0x01 << 15)) != 0)
            {
                return Event.HVPS_OVERTEMP;
            }
            if ((HardwareControllerSingleton.getInstance().Flags & (0x01 << 14)) != 0)
            {
                return Event.HVPS_FAILURE;
            }

            // With no reading 5000 ms after the start the result is NOVALUE_CHANGE; before that, a
            // missing reading just waits.
            if (Util.lastEventOlderThan(this.startTime, 5000) && lastMeasured == null)
            {
                return Event.NOVALUE_CHANGE;
            }
            if (lastMeasured == null)
            {
                return Event.NOTHING;
            }
            IOBoard.HVInfo max = this.MaxMeasuredValue;

            if (max.kV > 0.2)
            {
                // Once the maximum exceeded 0.2 kV, falling to under half of it or more than 0.5
                // kV below it is a breakdown: a 4 kV maximum breaks below 3.5 kV, a 0.8 kV maximum
                // below 0.4 kV.
                bool valueBreak = lastMeasured.kV < max.kV / 2;
                bool breakValue = lastMeasured.kV < max.kV - .5;
                if (valueBreak || breakValue)
                {
                    return Event.BREAKDOWN;
                }
            }

            // A sub-voltage counts only between 0 and URef and is reached 0.5 kV early; it is
            // tested before the reference value.
            if (lastMeasured.kV + 0.5 >= this.SubVoltage && this.SubVoltage < this.URef && this.SubVoltage > 0)
            {
                return Event.SUBVOLTAGE_REACHED;
            }
            if (lastMeasured.kV >= this.URef)
            {
                return Event.REFVALUE_REACHED;
            }

            double avg = this.avg(2000);
            if (Util.isToleranceReached(avg, this.URef))
            {
                return Event.REFVALUE_REACHED;
            }

            // No new maximum for 5000 ms: under 0.2 kV the cable takes no charge, above it the
            // voltage stalls against a low resistance.
            if (Util.lastEventOlderThan(max.TimeStamp, 5000))
            {
                 // sehr lange kein neuer wert angekommen
                if (max.kV < 0.2)
                {
                    return Event.CABLE_NOT_CHARGEABLE;
                }
                else
                {
                    return Event.LOWRESISTENCE;
                }
            
            }

            // The same split applies when chargingAlmostDone(3000, 0.2) reports that charging has
            // nearly stopped.
            if (this.chargingAlmostDone(3000, 0.2))
            {
                if (max.kV < 0.2)
                {
                    return Event.CABLE_NOT_CHARGEABLE;
                }
                else
                {
                    return Event.LOWRESISTENCE;
                }
            }

            if (batteryVoltageToLow && Util.lastEventOlderThan(batteryVoltageEvent, 5000))
            {
                return Event.LOW_BATTERY;
            }

            return Event.NOTHING; // do not proceed past charging measurements

         
        }
    }

    public class BurningMeasurement : HipotMeasurement
    {
        public BurningMeasurement(double URef) : base(URef) { }

        /// <summary>
        /// Unlike the hipot check there is no breakdown, stall or almost-done test here, so a
        /// falling voltage raises no event.
        /// </summary>
        public override Event checkChargingUp()
        {

            IOBoard.HVInfo lastMeasured = this.LastMeasurment;
            if ((HardwareControllerSingleton.getInstance().Flags & (0x01 << 15)) != 0)
            {
                return Event.HVPS_OVERTEMP;
            }
            if ((HardwareControllerSingleton.getInstance().Flags & (0x01 << 14)) != 0)
            {
                return Event.HVPS_FAILURE;
            }

            if (Util.lastEventOlderThan(this.startTime, 5000) && lastMeasured == null)
            {
                return Event.NOVALUE_CHANGE;
            }
            if (lastMeasured == null)
            {
                return Event.NOTHING;
            }

            if (lastMeasured.kV + 0.5 >= this.SubVoltage && this.SubVoltage < this.URef && this.SubVoltage > 0)
            {
                return Event.SUBVOLTAGE_REACHED;
            }
            if (lastMeasured.kV >= this.URef)
            {
                return Event.REFVALUE_REACHED;
            }

            double avg = this.avg(2000);
            if (Util.isToleranceReached(avg, this.URef))
            {
                return Event.REFVALUE_REACHED;
            }

            if (batteryVoltageToLow && Util.lastEventOlderThan(batteryVoltageEvent, 5000))
            {
                return Event.LOW_BATTERY;
            }

            return Event.NOTHING; // do not proceed past charging measurements

         
        }
    }
}
