/*
 * Serial settings that FtdiUSBPortIO.Setup copies to the driver, alongside the receive timeout
 * from IOContextBase; HasEcho makes each transmit read its echo back.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
    using System.IO.Ports;
    using Ralvenor.Comms.IEC62056P21.Models;

    public class IOContextComPort : IOContextBase
    {
        public string PortName { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public int Baudrate { get; set; }
        public int BaudrateSwitchTime { get; set; }
        public bool HasEcho { get; set; }
        public bool SetRTS { get; set; }
    }
}
