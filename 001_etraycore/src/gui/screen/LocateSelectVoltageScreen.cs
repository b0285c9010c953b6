/*
 * Sets up the voltage selection screen for locating, with the same limit and starting-voltage
 * rules as the ICE screen. Its caption comes from the saved measuring settings, using a
 * sectionalizing text when that mode is on. Focusing the screen also records when the last event
 * happened.
 */
using static etray_core.MeasuringMethods.MeasuringMethodScreen;
using System;
using System.Drawing;
using System.Windows.Forms;
using etray_core.MeasuringMethods;

namespace etray_core.gui.screen
{
    /// <summary>
    /// An easy way for the user to select the discharge voltage
    /// </summary>
    public class LocateSelectVoltageScreen : SelectVoltageScreenWithHVSupport
    {
        public LocateSelectVoltageScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.LocateSelectVoltageScreen, size, etrayScreen)
        {
            maxVoltage = Util.Unit.MaxThumpVoltage;
            selectedVoltage = maxVoltage;
            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
            // The selector depends only on the limit, so building it before the manual override
            // makes no difference to it.
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            {
                selectedVoltage = Util.Unit.MeasurementVoltageManual();
            }
        }//LocateSelectVoltageScreen

        public override void focus()
        {
            rl.focusOn();
            lastEvent = DateTime.Now.Ticks;
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            // Throws if the state is not a ScreenKeyValueMap; a missing settings entry leaves
            // state null.
            ScreenKeyValueMap _sea = (ScreenKeyValueMap)sea;
            LocateScreenState state = (LocateScreenState)_sea.Value(MeasuringMethodScreen.KEY_MEASURING_SETTINGS);
            // A null state, like one not in sectionalizing mode, gets the locate caption.
            if (state != null && state.InSectionalizingMode)
                captionText = Screen.getMessage("Locate.SelectVoltage.Sectionalizing.Caption");
            else
                captionText = Screen.getMessage("Locate.SelectVoltage.Locate.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("Locate.SelectVoltage.Identifier"));
            base.initializeScreen(sea);
            // Same clamp as on entry, e.g. 40 with a limit of 32 becomes 32.
            if (selectedVoltage > maxVoltage)
            {
                selectedVoltage = maxVoltage;
            }//if 
            OnValueChanged();
            enableEngeryLabel();
            // Written to the label itself after base initialization, not through descriptionText
            // as the caption and identifier are.
            descriptionLabel.Text = Screen.getMessage("Locate.SelectVoltage.Description");
        }//initializeScreen
    }//LocateSelectVoltageScreen
}
