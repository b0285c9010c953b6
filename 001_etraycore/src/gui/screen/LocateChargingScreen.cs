/*
 * The charging screen for locate measurements. Before base initialization it reads the saved
 * locate settings from the screen's key-value map to decide whether sectionalizing is active. It
 * then sets the caption to match, and supplies the locate arm/direct position and the ARM
 * measurement command.
 */
using System.Drawing;
using static etray_core.Const;
using System.Windows.Forms;
using etray_core.MeasuringMethods;

namespace etray_core.gui.screen
{
	public class LocateChargingScreen : ChargingScreen
	{
		public LocateChargingScreen(Size size, EtrayScreen etrayScreen) 
			: base(ScreenKey.LocateChargingScreen, size, etrayScreen)
		{
		}

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            // The cast assumes the saved state is a ScreenKeyValueMap; any other type throws
            // InvalidCastException.
            ScreenKeyValueMap KVMap = (ScreenKeyValueMap)sea;
            MeasuringMethodScreen.LocateScreenState state = (MeasuringMethodScreen.LocateScreenState)KVMap.Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS);
            // With no saved locate state, executeSectionalizing keeps whatever value it already
            // held.
            if (state != null)
            {
                executeSectionalizing = state.InSectionalizingMode;
            }

            base.initializeScreen(sea);
            // The caption text comes from the message lookup, one key for sectionalizing and one
            // for locate.
            CaptionLabel.Text = executeSectionalizing ? Screen.getMessage("Locate.Charging.Sectionalizing.Caption") : Screen.getMessage("Locate.Charging.Locate.Caption"); 
        }

        public override int getArmDirectPos()
        {
            return Util.Locate.ArmDirectPos;
        }

        public override CAN_CMD getMeasurmentCmd()
        {
            return CAN_CMD.CM_ARM;
        }
	}
}
