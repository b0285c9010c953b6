/*
 * Shows the low-battery picture only while BatteryIsLow is true. During that time a 750 ms timer
 * blinks the whole control by toggling Visible.
 */
using System.Drawing;
using System.Windows.Forms;
using static etray_core.Const;

namespace etray_core
{
    public class LowBatterySymbol : TextLabel
    {
        protected Bitmap img = ResourceManager.LowBattery;
        private Timer _lowBatteryBlinkTimer;
     
        private bool _batteryIsLow = false;
        private bool _visibleOnOffState = true;

        public LowBatterySymbol()
        {
            _lowBatteryBlinkTimer = new Timer();
            _lowBatteryBlinkTimer.Interval = 750;

            _lowBatteryBlinkTimer.Tick += delegate(object sender, System.EventArgs ea)
            {
                // Changing BatteryIsLow does not reset this phase flag, so the first tick after
                // enabling may hide or keep showing the control, depending on where the previous
                // blinking stopped.
                _visibleOnOffState = _visibleOnOffState ? false : true;
                this.Visible = _visibleOnOffState;
            };
        }

        public bool BatteryIsLow
        {
            get
            {
                return _batteryIsLow;
            }
            set
            {
                _batteryIsLow = value;
                _lowBatteryBlinkTimer.Enabled = _batteryIsLow;
                // Clearing the flag stops the timer and hides the control, whatever phase the
                // blink was in.
                this.Visible = _batteryIsLow;
            }
        }


        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawImage(img, 0, 0);
        }        
    }
}
