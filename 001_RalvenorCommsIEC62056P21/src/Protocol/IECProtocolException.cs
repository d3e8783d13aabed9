/*
 * Wraps a ProtocolError as an exception and takes the exception message from the error's Message.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	public class IECProtocolException : ApplicationException
	{
		public ProtocolError Result { get; set; }

		public IECProtocolException(ProtocolError result) : base(result.Message)
		{
			this.Result = result; 
		}
	}
}
