/*
 * Holds an error code and message. The Error setter keeps Success in step, and a new instance
 * starts as success.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	public class ProtocolError
	{
		Errors _Error;

		public ProtocolError()
		{
			Error = Errors.Success;
		}
		public bool Success { get; private set; } 
		public Errors Error { get { return _Error; } set { _Error = value; if (value == Errors.Success) Success = true; else Success = false; } }
		public string Message { get; set; }
	}
}
