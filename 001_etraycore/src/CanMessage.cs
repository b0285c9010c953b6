/*
 * Pairs a numeric CAN command with its payload bytes; the command-only constructors give an 8-byte
 * zeroed payload, and the enum overloads just cast to int.
 */
namespace etray_core
{
    public class CanMessage
    {
        public CanMessage(int cmd, byte[] data)
        {
            // Stores the caller's array itself, so later changes to that array alter this message.
            this.Cmd = cmd;
            this.Data = data;
        }

        public CanMessage(int cmd)
        {
            this.Cmd = cmd;

            byte[] data = new byte[8];
            this.Data = data;
        }

        public CanMessage(Const.CAN_CMD cmd) : this((int)cmd)
        {
            byte[] data = new byte[8];
            this.Data = data;
        }

        public CanMessage(Const.CAN_CMD cmd, byte[] data) : this((int)cmd, data)
        {
        }

        public int Cmd
        {
            get;
            set;
        }

        public byte[] Data
        {
            get;
            set;
        }

        public override string ToString()
        {
            // A value with no named CAN_CMD member prints as its number.
            Const.CAN_CMD ccmd = (Const.CAN_CMD)Cmd;
            string cmdString = ccmd.ToString();
            return cmdString;
        }
    }
}
