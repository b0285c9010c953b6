namespace CanSimLib
{
	/// <summary>
	/// command object for thread safe data exchange with the tray
	/// </summary>
	public class Cmd
	{
		/// <summary>
		/// status 1 marks a slot as ready; CanSim resets it to 0 when it takes the slot.
		/// </summary>
		public ushort handle;
		public byte cmd;
		public byte status;
		public ushort id;
		public ulong data;
	}
}
