/*
 * Event data for a script step: its kind, success flag, result text and a progress sink.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	public class IECScriptResult : EventArgs
	{
		public enum ResultKinds
		{
			Command,
			Data
		}
		public ResultKinds Kind { get; set; }
		public bool Success { get; set; }
		public string Result { get; set; }
		public IProgress< PgData> Progress { get; set; }
	}
}
