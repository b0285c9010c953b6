/*
 * Builds the text labels of a burning screen: a caption, two information lines, and current,
 * voltage and resistor readouts. All of them except the caption start hidden. The constructor
 * calls one virtual init per label in a fixed order, and subclasses override single steps to
 * change the text or placement. Later steps read earlier results: the second information line
 * takes its height from the first, and the resistor is measured with the voltage label. Positions
 * go through Util scaling, and widths come from the display size in settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Settings;

namespace etray_core.Screens.Burning
{
    public class BurnLabel : IBurnLabelStrategy
    {
        public TextLabel CaptionLabel { get; set; }
        public TextLabel Information { get; set; }
        public TextLabel InformationSecond { get; set; }
        public TextLabel Current { get; set; }
        public TextLabel Voltage { get; set; }
        public TextLabel Resistor { get; set; }

        public BurnLabel()
        {
            CaptionLabelInit();
            InformationInit();
            InformationSecondInit();
            CurrentInit();
            VoltageInit();
            ResistorInit();
        }

        /// <summary>
        /// Because C# dispatches virtual calls made in a constructor to overrides, a subclass
        /// version of any init runs here, before the subclass constructor body.
        /// </summary>
        protected virtual void CaptionLabelInit()
        {
            CaptionLabel = new TextLabel();
            CaptionLabel.Text = Screen.getMessage("Burning.Caption");
        }
        protected virtual void InformationInit()
        {
            Information = new TextLabel();
            Information.Font = Screen.getSettings().getDefaultFont;
            // Spans the full display width at the label's preferred height, starting at scaled y
            // 180.
            Information.Size = new System.Drawing.Size(Screen.getSettings().DisplaySize.Width, Information.GetPreferedSize().Height);
            Information.Location = new System.Drawing.Point(0, Util.scaledHeight(180));
            Information.Visible = false;
        }
        protected virtual void InformationSecondInit()
        {
            InformationSecond = new TextLabel();
            InformationSecond.Font = Screen.getSettings().getSmallFont;
            // Height is taken from Information, not from this label's own font, so InformationInit
            // must run first.
            InformationSecond.Size = new System.Drawing.Size(Screen.getSettings().DisplaySize.Width, Information.GetPreferedSize().Height);
            InformationSecond.Location = new System.Drawing.Point(0, Util.scaledHeight(250));
            InformationSecond.Visible = false;
        }
        protected virtual void CurrentInit()
        {
            Current = new TextLabel();
            Current.Font = Screen.getSettings().getSmallFont;
            Current.Text = String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.mA"));
            Current.Size = Current.GetPreferedSize(Current.Text);
            Current.Alignment = StringAlignment.Near;
            Current.Visible = false;
            // Current, voltage and resistor share scaled y 260 as one row: current at the left,
            // voltage centered, and resistor at the right.
            Current.Location = new System.Drawing.Point(Util.scaledWidth(60), Util.scaledHeight(260));

        }
        protected virtual void VoltageInit()
        {
            Voltage = new TextLabel();
            Voltage.Font = Screen.getSettings().getDefaultFont;
            // Sized for a two-digit reading like 00.0 so the centered label keeps its width, while
            // the initial text uses the shorter 0.0 pattern.
            Voltage.Size = Voltage.GetPreferedSize(String.Format("{0:00.0}{1}", 0, Screen.getMessage("Format.kV")));
            Voltage.Alignment = StringAlignment.Center;
            // Centers the label horizontally; e.g. a display width of 800 and a label width of 100
            // give x 350.
            Voltage.Location = new System.Drawing.Point(Screen.getSettings().DisplaySize.Width / 2 - Voltage.Size.Width / 2, Util.scaledHeight(260));
            Voltage.Visible = false;
            Voltage.Text = String.Format("{0:0.0}{1}", 0, Screen.getMessage("Format.kV"));
        }
        protected virtual void ResistorInit()
        {
            Resistor = new TextLabel();
            Resistor.Font = Screen.getSettings().getSmallFont;
            // Measured through the voltage label with an eight-character placeholder, so
            // VoltageInit must run before ResistorInit.
            Resistor.Size = Voltage.GetPreferedSize("########");
            Resistor.Alignment = StringAlignment.Far;
            Resistor.Visible = false;
            // Right-aligned with a scaled margin of 60; e.g. width 800, label 120 and a margin of
            // 60 give x 620.
            Resistor.Location = new System.Drawing.Point(Screen.getSettings().DisplaySize.Width - Resistor.Size.Width - Util.scaledWidth(60), Util.scaledHeight(260));
        }
    }
}
