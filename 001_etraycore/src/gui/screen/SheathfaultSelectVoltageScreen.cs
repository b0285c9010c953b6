/*
 * Sets up the voltage-selection screen for sheath fault pinpointing. The constructor sets the
 * texts, the maximum voltage and the starting voltage. Both initializeScreen overloads end by
 * enabling the energy label and raising OnValueChanged, and the restoring overload first caps the
 * restored voltage.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class SheathfaultSelectVoltageScreen : SelectVoltageScreenWithHVSupport
    {
        public SheathfaultSelectVoltageScreen(Size size, EtrayScreen etrayScreen) : base(ScreenKey.SheathfaultSelectVoltageScreen, size, etrayScreen)
        {
            captionText = getMessage("SheathPinpointing.SelectVoltage.Caption");
            specificationText = string.Format("{0}:", getMessage("SheathPinpointing.SelectVoltage.Identifier"));
            descriptionText = getMessage("SheathPinpointing.SelectVoltage.Description");

            maxVoltage = Util.Sheathfault.MaxVoltage;

            selectedVoltage = maxVoltage;
            if(selectedVoltage > maxVoltage)
            {
                selectedVoltage = maxVoltage;
            }

            // When automatic measurement voltage is off, the manual setting replaces the maximum
            // as the start value and is not capped here.
            if(!Settings.getInstance().MeasurementVoltageAutomatic)
            {
                selectedVoltage = Util.Unit.MeasurementVoltageManual();
            }

            hw = HardwareControllerSingleton.getInstance();
            // The HV state is read once, at construction.
            hvon = hw.isHVON();

            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
        }

        /// <summary>
        /// Sets none of the sheath fault texts, limits or selector, leaving them to the base class
        /// or a subclass.
        /// </summary>
        public SheathfaultSelectVoltageScreen(ScreenKey screenKey, Size size, EtrayScreen etrayScreen) : base(screenKey, size, etrayScreen)
        {
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            enableEngeryLabel();
            OnValueChanged();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            // A restored voltage may be above the maximum, so it is capped before OnValueChanged
            // is raised.
            if (selectedVoltage > maxVoltage)
            {
                selectedVoltage = maxVoltage;
            }
            OnValueChanged();
            enableEngeryLabel();
        }
    }
}
