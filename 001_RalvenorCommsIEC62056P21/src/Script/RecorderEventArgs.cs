/*
 * Event data carrying recorded text and flags for modified and appending states.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	public class RecorderEventArgs : EventArgs
	{
		public RecorderEventArgs() { }

		public bool IsModified { get; set; }
		public bool IsAppending { get; set; }
		public string RecordedText { get; set; }
	}
}
