/*
 * Builds the HV power supply controller for the current unit. It reads the cap-bypass flag, unit
 * type and voltage from unit settings and asks the step-voltage factory for a strategy. A unit
 * with a cap bypass switch gets the capless ramp controller; any other unit gets the plain ramp
 * controller. Both receive the strategy's step increment in kV.
 */
using System;
using etray_core.Capture;

namespace etray_core
{
    public class HVPSControllerFactory
    {
        public static AbstractHVPSController createHVPSController(HipotMeasurement hm, BackendConnector connector, double vrefKV, double hvoutKV)
        {
            Boolean hasCapBypassSwitch = SettingsSingleton.getInstance().UnitSettings.HasCapBypassSwitch;
            Const.UnitType unitType =  SettingsSingleton.getInstance().UnitSettings.UnitType;
            short voltage = SettingsSingleton.getInstance().UnitSettings.Voltage; ;

            IStepVoltageStrategy iStepVoltageStrategy =
                StepVoltageStrategyFactory.createStepVoltageStrategy(hasCapBypassSwitch, unitType, voltage);

            // Reads the same setting as hasCapBypassSwitch above, so the controller choice matches
            // the strategy built from it unless the setting changes between the two reads.
            if (SettingsSingleton.getInstance().UnitSettings.HasCapBypassSwitch)
            {
                return new CaplessHVPSRampController(hm, connector, vrefKV, hvoutKV, iStepVoltageStrategy.getStepVoltageIncrementKV());
            }
            return new HVPSRampController(hm, connector, vrefKV, hvoutKV, iStepVoltageStrategy.getStepVoltageIncrementKV());
        }
    }
}
