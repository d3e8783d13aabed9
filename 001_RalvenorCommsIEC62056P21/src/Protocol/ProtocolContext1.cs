using Ralvenor.Comms.IEC62056P21.Models;

namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	/// <summary>
	/// Per-session settings for one meter link; nothing here checks ranges or consistency between
	/// fields.
	/// </summary>
	public class ProtocolContext1
	{
		public string DeviceAddress { get; set; }
		public ProtocolModes ProtocolMode { get; set; }
		public char ModeControlCharY { get; set; }
		public ProtAccessLevel AccessLevel { get; set; }
		public IECPassword Password { get; set; }
		public int ComReactionTimeMS { get; set; }
		public int ComRepeatCountMax { get; set; }
		public int ComStartBaudrate { get; set; }
		public int ComMaxBaudrate { get; set; }
		public int BaudrateSwitchOffsetMS { get; set; }
		public int ProtBlockSize { get; set; }
		public int FrameSize { get; set; }
		public int ComFirstByteTimeoutMS { get; set; }
		public int ComInterByteTimeoutMS { get; set; }
	}
}
