/*
 * HV power supply controllers that callers drive by calling adjustVoltage repeatedly. Both
 * concrete classes write a target into HipotMeasurement.SubVoltage and send the reference voltage
 * through the message transmitter. HVPSRampController sets its target once, in its constructor,
 * and sends only on the first adjustVoltage call. CaplessHVPSRampController raises the target by
 * one step on each call until it comes within a step of the reference, then resets to zero.
 */
using System;
using static etray_core.Const;

namespace etray_core
{
    public abstract class AbstractHVPSController
    {
        protected HipotMeasurement _hm;
        protected IMessageTransmitter _msgTransmitter;
        protected double _vrefKV;

        public AbstractHVPSController(HipotMeasurement hm, IMessageTransmitter msgTransmitter, double Vref)
        {
        }

        public AbstractHVPSController() { }

        public abstract void adjustVoltage();

    }

    /// <summary>
    /// no charging, but ramping
    /// </summary>
    public class HVPSRampController : AbstractHVPSController
    {
        /// <summary>
        /// Cleared on the first adjustVoltage call, so the reference message goes out only once per
        /// instance.
        /// </summary>
        protected Boolean _needsOneTimeAdjust = true;

        /// <summary>
        /// hvoutKV is not used here. SubVoltage is set to the reference plus one step, for example
        /// 10 kV plus 2 kV gives 12 kV.
        /// </summary>
        public HVPSRampController(HipotMeasurement hm, IMessageTransmitter msgTransmitter,
            double vrefKV, double hvoutKV, double stepVoltageKV)
        {

            _msgTransmitter = msgTransmitter;
            _vrefKV = vrefKV;
            _hm = hm;
            hm.SubVoltage = _vrefKV + stepVoltageKV;

        }

        public override void adjustVoltage()
        {
            if (_needsOneTimeAdjust)
            {
                _needsOneTimeAdjust = false;
                _msgTransmitter.sendMessage(MessageUtil.CreateRefenceVoltageMessage(Util.calculateHVSetVoltage(_vrefKV)));
            }
        }
    }

    /// <summary>
    /// no charging, but ramping
    /// </summary>
    public class CaplessHVPSRampController : AbstractHVPSController
    {
        /// <summary>
        /// Current ramp target in kV. It starts at hvoutKv and goes back to 0 when the ramp ends.
        /// </summary>
        protected double _setVoltageKV;

        protected readonly double STEP_VOLTAGE_KV;

        public CaplessHVPSRampController(
            HipotMeasurement hm, IMessageTransmitter msgTransmitter, 
            double Vref, double hvoutKv, double stepVoltageKV)
        {
            _hm = hm;
            _msgTransmitter = msgTransmitter;
            _vrefKV = Vref;
            _setVoltageKV = hvoutKv;
            STEP_VOLTAGE_KV = stepVoltageKV;
        }

        /// <summary>
        /// Example with reference 10, start 4 and step 2. Calls give 6, then 8. The next call finds
        /// a gap of 2, which is not more than the step, so it sends the reference and resets to 0.
        /// The call after that starts ramping again from 2.
        /// </summary>
        public override void adjustVoltage()
        {
            Byte hvSetVoltage = 0;
            if (hasNextStep())
            {
                _setVoltageKV += STEP_VOLTAGE_KV;
                _hm.SubVoltage = _setVoltageKV;
                hvSetVoltage = Util.calculateHVSetVoltage(_setVoltageKV);
            }
            else
            {
                _setVoltageKV = 0;
                _hm.SubVoltage = 0;
                hvSetVoltage = Util.calculateHVSetVoltage(_vrefKV);
            }
            _msgTransmitter.sendMessage(MessageUtil.CreateRefenceVoltageMessage(hvSetVoltage));
        }

        /// <summary>
        /// The test is strict, so a gap exactly equal to the step ends the ramp instead of adding
        /// one more step.
        /// </summary>
        protected Boolean hasNextStep()
        {
            if (_vrefKV - _setVoltageKV > STEP_VOLTAGE_KV)
            {
                return true;
            }
            return false;
        }
    }
}
