using System;

namespace IECTerminal18.Models
{
    /// <summary>
    /// Information required to open a telent/Ethernet connection to a meter
    /// </summary>
    public class EthernetItem
    {
        public string IPAddress { get; set; }

        public int Port { get; set; }

        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // ReceiveTimeout is left out, so two items with different timeouts display the same.
            return string.Format("Ip {0} Port {1}", this.IPAddress, this.Port);
        }
    }
}
