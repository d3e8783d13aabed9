namespace Ralvenor.Comms.IEC62056P21.Models
{
    /// <summary>
    /// Settings shared by the I/O contexts: receive timeout and password hiding.
    /// </summary>
    public class IOContextBase
    {
        /// <summary>
        /// Timeout value
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// A flag which activates hiding mode for passwords
        /// </summary>
        public bool HidPassword { get; set; }
    }
}
