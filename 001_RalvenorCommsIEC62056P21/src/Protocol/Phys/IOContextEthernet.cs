/*
 * Connection settings for a TCP link: host address and port number, added to the shared base
 * settings.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
    using Ralvenor.Comms.IEC62056P21.Models;

    public class IOContextEthernet : IOContextBase
    {
        public string TcpAddress { get; set; }
        public int TcpPort { get; set; }
    }
}
