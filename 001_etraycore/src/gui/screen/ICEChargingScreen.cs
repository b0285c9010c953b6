using System;
using System.Drawing;
using static etray_core.Const;
using System.Windows.Forms;
using etray_core.MeasuringMethods;


namespace etray_core.gui.screen
{
    public class ICEChargingScreen : ChargingScreen
    {
        public ICEChargingScreen(Size size, EtrayScreen etrayScreen)
            : base(ScreenKey.ICEChargingScreen, size, etrayScreen)
        {
        }

        public override void initializeScreen(ScreenStatePersistenz sea)
        {
            base.initializeScreen(sea);
            CaptionLabel.Text = "ICE"; 
        }

        /// <summary>
        /// Sends abort arguments and switches HV off instead of using the base stop path; a low
        /// battery is reported when HV tests are disabled.
        /// </summary>
        protected override void stopCharging(string msg, State nextState)
        {
            ChargedUpAbortedEventArgs evArgs = new ChargedUpAbortedEventArgs();
            evArgs.AbortedBy = chargingUpAbortedBy();
            evArgs.LastProcessedState = nextState;
            if (DisableHVTests)
            {
                evArgs.LowBattery = true;
            }
            HardwareControllerSingleton.getInstance().HVOff();
            leaveScreenEvent(evArgs);
        }

        /// <summary>
        /// While the unit is still being set up (up to choosing the measurement method), OK is
        /// ignored. From the start of charging to its end, OK with the cancel button shown aborts,
        /// turns HV off and leaves; otherwise (the start choice included) the base handles it.
        /// </summary>
        public override void okReleaseEvent(Object sender, EventArgs ea)
        {
            if (state <= State.CHOOSE_MEASUREMENT_METHOD)
            {
                return;
            }

            if (state > State.CHARGING_UP_READY_FOR_START && state <= State.CHARGING_UP_POST)
            {
                if (navigation[Navigation.CANCEL_SMALLADJUST].Current == Button.CANCEL)
                {
                    ChargedUpAbortedEventArgs evArgs = new ChargedUpAbortedEventArgs();
                    // The abort is tagged with this reserve code rather than the result of
                    // chargingUpAbortedBy.
                    evArgs.AbortedBy = Security.SC_RESERVE4;
                    HardwareControllerSingleton.getInstance().HVOff();
                    leaveScreenEvent(evArgs);
                }
                else
                {
                    base.okReleaseEvent(sender, ea);
                }
            }
            else
            {
                base.okReleaseEvent(sender, ea);
            }
        }

        public override int getArmDirectPos()
        {
            return Util.ICE.ArmDirectPos;
        }

        /// <summary>
        /// ICE charging fires the surge pulse command instead of ARM.
        /// </summary>
        public override CAN_CMD getMeasurmentCmd()
        {
            return CAN_CMD.CM_SurgePulse;
        }
    }
}
