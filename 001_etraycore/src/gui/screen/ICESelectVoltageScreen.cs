/*
 * Sets up a voltage selection screen with its texts from the ICE message keys and its upper limit
 * at the maximum thump voltage. The constructor picks the starting voltage and builds a selector
 * bounded by that limit. Initializing from saved state clamps the voltage, announces the value
 * change, enables the energy label and stops capture. Plain initialization only enables the label
 * and stops capture.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    /// <summary>
    /// An easy way for the user to select the discharge voltage
    /// </summary>
    public class ICESelectVoltageScreen : SelectVoltageScreenWithHVSupport
    {
        public ICESelectVoltageScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ICESelectVoltageScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("ICE.SelectVoltage.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("ICE.SelectVoltage.Identifier"));
            descriptionText = Screen.getMessage("ICE.SelectVoltage.Description");

            maxVoltage = Util.Unit.MaxThumpVoltage;
            // Starts at the limit; the manual setting replaces it only when automatic measurement
            // voltage is off.
            selectedVoltage = maxVoltage;
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            {
                selectedVoltage = Util.Unit.MeasurementVoltageManual();
            }
            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
        }//ICESelectVoltageScreen

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            // After base initialization, a voltage above the limit is cut to it, e.g. 40 with a
            // limit of 32 becomes 32, before the change is announced.
            if (selectedVoltage > maxVoltage)
            {
                selectedVoltage = maxVoltage;
            }//if 
            OnValueChanged();
            enableEngeryLabel();
            hw.captureStop(true);
        }//initializeScreen

        public override void initializeScreen()
        {
            base.initializeScreen();
            enableEngeryLabel();
            hw.captureStop(true);
        }//initializeScreen

    }//ICESelectVoltageScreen
}
