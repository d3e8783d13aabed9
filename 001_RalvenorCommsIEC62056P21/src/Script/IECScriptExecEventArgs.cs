using System;

namespace Ralvenor.Comms.IEC62056P21.Script
{
	/// <summary>
	/// Carries one script command to its executor: the qualifier and command symbols, the raw
	/// parameter strings, and the sink for progress reports.
	/// </summary>
	internal class IECScriptExecEventArgs : EventArgs
	{

		/// <summary>
		/// Get/Set command qualifier 
		/// </summary>
		public Parser.Symbols Obj { get; set; }

		/// <summary>
		/// Get/Set command 
		/// </summary>
		public Parser.Symbols Command { get; set; }

		/// <summary>
		/// Get set parameter for the command
		/// </summary>
		public string[] Parameters { get; set; }

		/// <summary>
		/// Get/Set operation status
		/// </summary>
		public IProgress<PgData> Progress { get; set; }

	}

}
