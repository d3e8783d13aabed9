using System;

namespace IECTerminal18.Exceptions
{
    /// <summary>
    /// Thrown by IECService when the command contexts cannot be built from the settings, e.g. no
    /// COM port matches the configured one. The command view models show its message in an error
    /// box.
    /// </summary>
    public class CommandContextException : Exception
    {
        public CommandContextException(string message)
            : base(message)
        {
        }

        public CommandContextException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
