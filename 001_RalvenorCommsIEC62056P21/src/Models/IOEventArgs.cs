using System;

namespace Ralvenor.Comms.IEC62056P21.Models
{
    /// <summary>
    /// provides IO-Event Payload
    /// </summary>
    public class IOEventArgs : EventArgs
    {
        /// <summary>
        /// Provides received bytes.
        /// </summary>
        public byte[] Bytes { get; set; }

        /// <summary>
        /// Keeps the given array itself, so later changes to it show through the event.
        /// </summary>
        public IOEventArgs(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}
