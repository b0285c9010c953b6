using System.Drawing;
using System;

namespace etray_core.gui.screen
{
    /**
     * <summary>the usr can select the voltage which is used for the test </summary>
     */
    public class SheathtestSelectVoltageScreen : HipotSelectVoltageScreen
    {
        /**
         * <summary>Create SheathtestSelectVoltageScreen.</summary>
         * <param name="size">provide the screen size as a Size</param>
         * <param name="etrayScreen">the window handle <c>etray.EtrayScreen</c></param>
         */
        public SheathtestSelectVoltageScreen(Size size, EtrayScreen etrayScreen) :
            base(ScreenKey.SheathtestSelectVoltageScreen, size, etrayScreen)
        {
            captionText = Screen.getMessage("Sheathtest.SelectVoltage.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("Sheathtest.SelectVoltage.Identifier"));
            descriptionText = Screen.getMessage("Sheathtest.SelectVoltage.Description");

            // The sheath test has its own maximum, and the selector is built for that maximum.
            maxVoltage = Util.Sheathfault.MaxVoltage;
            _abstractVoltageSelector = Util.VoltageSelectorFactory.CreateVoltageSelector(maxVoltage);

            selectedVoltage = Screen.getSettings().UnitSettings.getSheathVoltageLimits().getDefaultSheathVoltage();
            // Test Voltage limited by maxVoltage 
            if (selectedVoltage > maxVoltage)
            {
                selectedVoltage = maxVoltage;
            }

            // Manual measurement voltage replaces the default and is not clipped to maxVoltage.
            if (!SettingsSingleton.getInstance().MeasurementVoltageAutomatic)
            {
                selectedVoltage = Util.Unit.MeasurementVoltageManual();

            }

        }


        public override double getMaxVoltage()
        {
            // Returns a fixed 5, independent of the maxVoltage field set in the constructor.
            double maxVoltage = 5;
            return maxVoltage;
        }


    }
}
