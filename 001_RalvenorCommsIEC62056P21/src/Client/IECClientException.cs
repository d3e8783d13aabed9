/*
 * Exception subclass of IECException whose constructors forward any message and inner exception
 * unchanged to the matching base constructors.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Client {
	public class IECClientException : IECException {
		public IECClientException() { }
		public IECClientException(string message) : base(message) { }
		public IECClientException(string message, Exception innerException) : base(message, innerException) { }
	}
}
