/*
 * Builds the CAN messages sent to the unit, each a command number plus a payload. Most payloads
 * are 8 bytes, zeroed apart from the option they carry, which is usually in byte 1. Messages that
 * depend on configuration read the settings singleton at call time, so they use the settings
 * current when the message is built.
 */
using static etray_core.IOBoard;
using static etray_core.Settings;

namespace etray_core
{
    public class MessageUtil
    {
        public static CanMessage CreateBurnMessage(Const.UnitType unitType)
        {
            // The unit type selects the strategy that supplies the current boost argument placed
            // in byte 1.
            ICurrentBoostArgStrategy currentBoostArgStrategy = CurrentBoostArgFactory.create(unitType);

            CanMessage msg = new CanMessage(Const.CAN_CMD.CM_Burn);
            msg.Data[1] = currentBoostArgStrategy.getCurrentBoostArg();

            return msg;
        }

        public static CanMessage CreateAbortSwitchOffMessage()
        {
            int command = 62;

            byte[] data = new byte[8];
            data[1] = 0x01;

            // Casting 62 to CAN_CMD and back to int in the constructor leaves the number
            // unchanged, so this matches passing the int directly.
            CanMessage cmd = new CanMessage((Const.CAN_CMD)command, data);

            return cmd;
        }

        public static CanMessage CreateRequestStateMessage()
        {
            CanMessage msg = new CanMessage(Const.CAN_CMD.CM_REQUEST_STATE);
            return msg;
        }

        public static CanMessage CreateRequestStateSmallMessage()
        {
            int command = 48;

            byte[] data = new byte[8];
            data[1] = 1;

            CanMessage cmd = new CanMessage(command, data);

            return cmd;
        }

        public static CanMessage CreateHpdMessage(bool lowerRange)
        {
            int command = 29;

            byte[] data = new byte[8];
            CanMessage cmd = new CanMessage(command, data);
            // Byte 1 is 1 for the lower range and stays 0 otherwise.
            if (lowerRange)
            {
                cmd.Data[1] = 1;
            }

            return cmd;
        }

        public static CanMessage CreateSetSettingsMessage()
        {
            Settings.UnitConfig result = SettingsSingleton.getInstance().UnitSettings;
            IOBoard.Settings s = new IOBoard.Settings();
            s.Unit = result.UnitType;
            s.PulseBoard = result.CaptureBoardType;
            s.Hipot = result.Hipot;
            // Any positive sectionalizing setting counts as enabled.
            s.Sectionalizing = result.Sectionalizing > 0 ? true : false;
            s.VoltageLevel = (byte)Util.Burning.MaxVoltage;
            s.DualStage = result.DualStage;
            s.Backfeed = result.Backfeed;
            s.CapOverpressureSwitch = result.CapOverpressureSwitch;

            // The payload is whatever IOBoard.Settings.toByte produces from the fields set above,
            // not a fresh 8-byte array.
            CanMessage CMD = new CanMessage(49, s.toByte());

            return CMD;
        }

        public static CanMessage CreateEnableHVMessage()
        {
            Settings.UnitConfig unitConfig = SettingsSingleton.getInstance().UnitSettings;
            bool longDischarge = false;
            // The long discharge setting counts only on these two unit kinds; for all others byte
            // 1 is 0 whatever the configuration says.
            if (Util.UnitDecoder.isSmartThump5() || Util.UnitDecoder.isEZThump4())
            {
                longDischarge = unitConfig.LongDischargeTime;
            }
            byte[] data = new byte[8];
            if (longDischarge)
            {
                data[1] = 1;
            }
            else
            {
                data[1] = 0;
            }
            return new CanMessage(51, data);
        }

         public static CanMessage CreateHipotMessage()
         {
             return new CanMessage(52, new byte[8]);
         }

        public static CanMessage CreatePinpointingMessage()
        {
            return new CanMessage(54, new byte[8]);
        }

        public static CanMessage CreateARMMessage()
        {
            return new CanMessage(53, new byte[8]);
        }

        public static CanMessage CreateRefenceVoltageMessage(byte referenceVoltageSetting)
        {
            byte[] data = new byte[8];
            // The reference voltage setting goes in the last byte, 7, unlike the other options
            // here, which use byte 1.
            data[7] = referenceVoltageSetting;

            return new CanMessage(55, data);
        }

        public static CanMessage CreateResetMessage(bool softReset)
        {
            int command = 144;

            byte[] data = new byte[8];
            // Byte 1 is 0x02 for a soft reset and 0x01 otherwise.
            data[1] = softReset ? (byte)0x02 : (byte)0x01;

            return new CanMessage(command, data);
        }

        public static CanMessage CreateMessage(Const.CAN_CMD cmd)
        {
            // Uses the int constructor, which gives an 8-byte zeroed payload.
            return new CanMessage((int)cmd);
        }
    }
}
