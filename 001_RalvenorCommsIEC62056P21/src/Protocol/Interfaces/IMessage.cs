using Ralvenor.Comms.IEC62056P21.Protocol.Msg;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Interfaces
{
    /// <summary>
    /// Base interface for all messages
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Encode a message to a byte[]. This way messages can be written to any Streams(Network, Serial...)
        /// </summary>
        /// <returns></returns>
        byte[] Encode();
        /// <summary>
        /// Parses a message from the data in context, where a ProtocolError reports success or the
        /// reason it failed.
        /// </summary>
        ProtocolError Decode(DecodeContext context);
    }
}
