/*
 * Reuses the hipot test-time selection under the sheath test screen key, with its own caption and
 * identifier and an empty description. Building the list, restoring the choice and handing on the
 * chosen time all come unchanged from HipotSelectTesttimeScreen.
 */
using System.Drawing;
using System;

namespace etray_core.gui.screen
{
    /**
     * <summary>The screen where the user can select the sheath test testtime.</summary>
     */
    class SheathTestSelectTesttimeScreen : HipotSelectTesttimeScreen
    {
        public SheathTestSelectTesttimeScreen(Size size, EtrayScreen etrayScreen) :
            
                    base(ScreenKey.SheathtestSelectTesttimeScreen, size, etrayScreen)                 
        {
            captionText = Screen.getMessage("Sheathtest.SelectTesttime.Caption");
            specificationText = String.Format("{0}:", Screen.getMessage("Sheathtest.SelectTesttime.Identifier"));
            descriptionText = "";        
        }

    }
}
