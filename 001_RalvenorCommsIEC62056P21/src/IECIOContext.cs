namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Describes the link to the meter: the channel and its port, e.g. "host:port" for Ethernet or
    /// the port name for a serial port.
    /// </summary>
    public class IECIOContext
    {
        public ComChannels Channel { get; set; }
        public ComPortTypes PortType { get; set; }
        public string Port { get; set; }
        public string Description { get; set; }
        public bool HasEcho { get; set; }
        public bool SetRTS { get; set; }

        public IECIOContext DeepCopy()
        {
            return (IECIOContext)MemberwiseClone();
        }
    }
}
