/*
 * Selects the link type for communication: serial or Ethernet.
 */
namespace Ralvenor.Comms.IEC62056P21
{
    public enum ComChannels
    {
        Serial,
        Ethernet
    }
}
