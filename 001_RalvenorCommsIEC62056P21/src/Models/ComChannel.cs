/*
 * Pairs a ComChannels value with a display name and bit count, shown as the name followed by the
 * bits in parentheses.
 */
using System.IO.Ports;

namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ComChannel
    {
        public ComChannels Channel { get; set; }
        public string ChannelName { get; set; }
        public int NumBits { get; set; }

        public override string ToString()
        {
            // ChannelName "COM1" with NumBits 8 gives "COM1(8)".
            return string.Format("{0}({1})", ChannelName, NumBits);
        }
    }


}
