/*
 * Sets the overtemperature-detection and hipot-burn dual-range settings from the detected unit
 * type and the board data, then stores them. setHandler does all the work and resetHandler does
 * nothing. The decoder checks are tested in order, so a unit that matches an earlier branch never
 * reaches a later one.
 */
using etray_core.StateMachines;
using static etray_core.Util;

namespace etray_core
{
    public class HVPSCapabilityController : IOneShotController
    {
        protected HardwareController _hw;

        public HVPSCapabilityController(HardwareController hw)
        {
            _hw = hw;
        }

        public void setHandler()
        {
            Settings settings = SettingsSingleton.getInstance();
            if (UnitDecoder.isEZThumpV2_3KV_Dual() || UnitDecoder.isEZThumpV3_3KV_Dual())
            {
                // Without board data, the EZThump dual units leave both settings as they were and
                // store nothing.
                if (_hw.BoardInfo != null)
                {
                    // The board's inhibit flag turns both features off together; otherwise both
                    // are turned on together.
                    if (_hw.BoardInfo.HipotBurnDualRangeInhibited)
                    {
                        settings.UnitSettings.OvertempDetection = false;
                        settings.UnitSettings.HipotBurningDualRange = false;
                        settings.store();
                    }
                    else
                    {
                        settings.UnitSettings.OvertempDetection = true;
                        settings.UnitSettings.HipotBurningDualRange = true;
                        settings.store();
                    }
                }
            }
            else if (UnitDecoder.isSmartThump25() || UnitDecoder.isSmartThump16_20V2())
            {
                // These SmartThump models only gain overtemperature detection; the dual-range
                // setting keeps whatever value it had.
                settings.UnitSettings.OvertempDetection = true;
                settings.store();
            }
            else if (UnitDecoder.isMThump5_SingleStage())
            {
                settings.UnitSettings.OvertempDetection = true;
                settings.UnitSettings.HipotBurningDualRange = true;
                settings.store();
            }
            else
            {
                // All remaining units copy DualStage into the dual-range setting and always have
                // overtemperature detection turned off, with the settings stored after each
                // change.
                if (SettingsSingleton.getInstance().UnitSettings.DualStage)
                {
                    settings.UnitSettings.HipotBurningDualRange = true;
                    settings.store();
                }
                else
                {
                    settings.UnitSettings.HipotBurningDualRange = false;
                    settings.store();
                }

                settings.UnitSettings.OvertempDetection = false;
                settings.store();
            }
        }

        public void resetHandler()
        {
        }
    }
}
