/*
 * Voltage selection screen for pinpointing whose upper limit is the unit's maximum thump voltage.
 * The start value is that maximum, or the manual measurement voltage when automatic measurement
 * voltage is off. Restored state is capped at the maximum.
 */
using System.Drawing;
using System.Windows.Forms;

namespace etray_core.gui.screen
{
    public class PinpointingSelectVoltageScreen : SelectVoltageScreenWithHVSupport
    {
        public PinpointingSelectVoltageScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.PinpointingSelectVoltageScreen, size, etrayScreen)
        {
            captionText = getMessage("Pinpointing.SelectVoltage.Caption");
            specificationText = string.Format("{0}:", getMessage("Pinpointing.SelectVoltage.Identifier"));
            descriptionText = getMessage("Pinpointing.SelectVoltage.Description");
            // getMaxVoltage() is overridden here, so the call made in the constructor returns
            // Util.Unit.MaxThumpVoltage.
            maxVoltage = getMaxVoltage();
            selectedVoltage = this.maxVoltage;

            if(!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            {
                //change the default value:
                selectedVoltage = Util.Unit.MeasurementVoltageManual();
            }

            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);
        }

        public override void initializeScreen()
        {
            base.initializeScreen();
            enableEngeryLabel();
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);

            // Caps whatever voltage the base call restored, e.g. 5.0 against a maximum of 4.0
            // becomes 4.0, and OnValueChanged() then reports the final value.
            if(this.selectedVoltage > this.maxVoltage)
            {
                this.selectedVoltage = this.maxVoltage;
            }
            OnValueChanged();
        }

        public override double getMaxVoltage()
        {
            return Util.Unit.MaxThumpVoltage;
        }
    }
}
