/*
 * Carries the protocol settings of one call (device address, protocol mode, mode control
 * character, access level, passwords, timing, retries, baud rates, block and frame sizes) as plain
 * settable properties, and is held by IECAppContext.PTContext. DeepCopy gives a copy whose
 * settings, passwords included, can change without touching the source, and GetLogData turns the
 * settings into aligned log lines.
 */
using System.Collections.Generic;

namespace Ralvenor.Comms.IEC62056P21
{
	public class IECPTContext
	{
		public int ProgressLevel { get; set; }
		public string DeviceAddress { get; set; }
		public ProtocolModes ProtocolMode { get; set; }
		public char ModeControlCharY { get; set; }
		public AccessLevels AccessLevel { get; set; }
		public IECPassword Password { get; set; }
		public bool UsePasswordW5 { get; set; }
		public bool SendBreakAtEnd { get; set; }
		public int ComReactionTimeMS { get; set; }
		public int ComTriesMax { get; set; }
		public int ComStartBaudrate { get; set; }
		public int ComMaxBaudrate { get; set; }
		public int ComBdSwitchOffset { get; set; }
		public int ProtBlockSize { get; set; }
		public int FrameSize { get; set; }
		public int ComFirstByteTimeoutMS { get; set; }
		public int ComInterByteTimeoutMS { get; set; }

		/// <summary>
		/// The password is copied too, so a copy keeps its passwords when the original changes.
		/// </summary>
		public IECPTContext DeepCopy()
		{
			// MemberwiseClone copies every value and string property; only Password is a mutable
			// object that would stay shared, so it alone is replaced next.
			IECPTContext copy = (IECPTContext)MemberwiseClone();
			// A context without a password copies as null instead of throwing.
			copy.Password = Password?.DeepCopy();
			return copy;
		}

		/// <summary>
		/// One line per setting, passwords left out.
		/// </summary>
		public List<string> GetLogData()
		{
			// "{0,-24}" pads each name to a 24-character column, e.g. "ComTriesMax" (11
			// characters) gets 13 spaces before "[3]".
			return new List<string>()
			{
				string.Format("{0,-24}[{1}]", "DeviceAddress", DeviceAddress),
				string.Format("{0,-24}[{1}]", "ProtocolMode", ProtocolMode),
				string.Format("{0,-24}[{1}]", "ModeControlCharY", ModeControlCharY),
				string.Format("{0,-24}[{1}]", "AccessLevel", AccessLevel),
				string.Format("{0,-24}[{1}]", "UsePasswordW5", UsePasswordW5),
				string.Format("{0,-24}[{1}]", "SendBreakAtEnd", SendBreakAtEnd),
				string.Format("{0,-24}[{1}]", "ComReactionTimeMS", ComReactionTimeMS),
				string.Format("{0,-24}[{1}]", "ComTriesMax", ComTriesMax),
				string.Format("{0,-24}[{1}]", "ComStartBaudrate", ComStartBaudrate),
				string.Format("{0,-24}[{1}]", "ComMaxBaudrate", ComMaxBaudrate),
				string.Format("{0,-24}[{1}]", "ComBdSwitchOffset", ComBdSwitchOffset),
				string.Format("{0,-24}[{1}]", "ProtBlockSize", ProtBlockSize),
				string.Format("{0,-24}[{1}]", "FrameSize", FrameSize),
				string.Format("{0,-24}[{1}]", "ComFirstByteTimeoutMS", ComFirstByteTimeoutMS),
				string.Format("{0,-24}[{1}]", "ComInterByteTimeoutMS", ComInterByteTimeoutMS)
			};
		}
	}
}
