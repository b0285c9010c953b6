/*
 * Variant of the burn labels with its own caption, and with the current and voltage readouts
 * stacked at the left instead of sharing one row. It overrides only the caption, current and
 * voltage setup; the information and resistor labels come from the base class. The overrides keep
 * the base class's init order, which matters because voltage sizing reads the current label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Settings;

namespace etray_core.Screens.Burning
{
    public class BurnArmLabel : BurnLabel
    {
        public BurnArmLabel()
        {
            CaptionLabelInit();
            InformationInit();
            InformationSecondInit();
            CurrentInit();
            VoltageInit();
            ResistorInit();
        }
        
        protected override void CaptionLabelInit()
        {
            CaptionLabel = new TextLabel();
            CaptionLabel.Text = Screen.getMessage("BurnARM.Caption");
        }

        protected override void CurrentInit()
        {
            Current = new TextLabel();
            Current.Font = Screen.getSettings().getSmallFont;
            // Format 00.0 pads to two integer digits, so 0 shows as 00.0 followed by the text of
            // message Format.mA.
            Current.Text = String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.mA"));
            Current.Size = Current.GetPreferedSize(Current.Text);
            Current.Alignment = StringAlignment.Near;
            Current.Visible = false;
            // Current sits at scaled y 410, just below the voltage at 380, both at scaled x 60.
            Current.Location = new System.Drawing.Point(Util.scaledWidth(60), Util.scaledHeight(410));
        }
        protected override void VoltageInit()
        {
            Voltage = new TextLabel();
            Voltage.Font = Screen.getSettings().getDefaultFont;
            // Reuses the current label's size, so CurrentInit must run before VoltageInit, as both
            // constructors order them.
            Voltage.Size = Current.Size;
            Voltage.Alignment = StringAlignment.Near;
            Voltage.Location = new System.Drawing.Point(Util.scaledWidth(60), Util.scaledHeight(380));
            Voltage.Visible = false;
            Voltage.Text = String.Format("{0:0.0}{1}", 0, Screen.getMessage("Format.kV"));
        }
    }
}
