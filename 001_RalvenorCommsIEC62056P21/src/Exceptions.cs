/*
 * Declares two exception types that each derive directly from ApplicationException and pass
 * message and inner exception unchanged to its constructors.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21
{
    public class IECException : ApplicationException
    {
        public IECException()
        {
        }
        public IECException(string message)
            : base(message)
        {
        }
        public IECException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// This type does not derive from IECException, so catching IECException will not catch it;
    /// catch ApplicationException to handle both.
    /// </summary>
    public class IECIOException : ApplicationException
    {
        public IECIOException()
        {
        }
        public IECIOException(string message)
            : base(message)
        {
        }
        public IECIOException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
