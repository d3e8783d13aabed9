/*
 * Checks how protocol frames are encoded and decoded, both from an in-memory byte buffer
 * (DecodeContext over byte[]) and over a real TCP link through EthernetIO. In the TCP tests a
 * loopback listener on a free port plays the meter: EthernetIO connects to it and the test writes
 * raw bytes from the accepted socket. The tests cover a decode that succeeds, a bad checksum, and
 * reads cut short by silence or by a closed link. Each test opens and closes its own listener.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.Protocol.Phys;
using Xunit;

namespace DriverIEC.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// Sends the bytes from a listener on 127.0.0.1 and decodes them as a command frame through
        /// EthernetIO.
        /// </summary>
        private static (ProtocolError, PCmdMessage) DecodeOverEthernet(byte[] frame)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var io = new EthernetIO();
            io.Setup(new IOContextEthernet { TcpAddress = "127.0.0.1", TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port, ReceiveTimeout = 2000 }, null);
            io.SetParameter("ReadTimeoutMS", "2000");
            // Connecting before AcceptTcpClient is what lets the accept return at once; the
            // pending connection is already queued at the listener.
            io.OpenCommunication();
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                peer.GetStream().Write(frame, 0, frame.Length);
                var decoded = new PCmdMessage(null);
                // The decode reads straight from the socket through EthernetIO, so it only ends
                // once the frame and its BCC have arrived or the two-second read timeout runs out.
                ProtocolError err = decoded.Decode(new DecodeContext(io));
                io.CloseCommunication();
                listener.Stop();
                return (err, decoded);
            }
        }

        [Fact]
        public void AReadEndsWithAnIOErrorWhenTheMeterIsSilentOrClosesTheLink()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var io = new EthernetIO();
            io.Setup(new IOContextEthernet { TcpAddress = "127.0.0.1", TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port }, null);
            io.SetParameter("ReadTimeoutMS", "300");
            io.OpenCommunication();
            using (TcpClient peer = listener.AcceptTcpClient())
            {
                // The peer sends nothing, so after the 300 ms read timeout the read throws instead
                // of blocking.
                Assert.Throws<IECIOException>(() => io.ReceiveOneByte());

                // Cut off inside a frame: each read ends instead of waiting forever.
                peer.GetStream().Write(new byte[] { 0x02, (byte)'C' }, 0, 2);
                peer.Close();
                // ThrowsAny accepts IOException or any type derived from it, whichever one the
                // closed link raises.
                Assert.ThrowsAny<IOException>(() => io.Receive(4));
                Assert.ThrowsAny<IOException>(() => io.Receive(Characters.ETX, 1));
                Assert.ThrowsAny<IOException>(() => io.ReceiveOneByte());
            }
            io.CloseCommunication();
            listener.Stop();
        }

        [Fact]
        public void ABreakDecodesAfterAnotherMessageFromTheSameBuffer()
        {
            byte[] data = new PDataMessage("C.1.0", "1234", "", "", true, 128, null).Encode();
            // The data message is sealed with a BCC over all its encoded bytes, starting from 0,
            // and a break frame follows in the same buffer. The second decode only succeeds if the
            // first one consumed exactly the data frame and its BCC.
            byte[] frames = data.Append(Utilities.CalcBCC(0, data)).Concat(new PBreakMessage(null).Encode()).ToArray();
            var context = new DecodeContext(frames);

            Assert.Equal(Errors.Success, new PDataMessage(null).Decode(context).Error);
            Assert.Equal(Errors.Success, new PBreakMessage(null).Decode(context).Error);
        }

        [Fact]
        public void CommandFrameDecodesBackWithItsBcc()
        {
            // The encoded frame already ends in its BCC; the wrong-BCC test relies on that by
            // changing only the last byte.
            byte[] frame = new PCmdMessage('W', '2', "C.1.0", "1234", "", true, 128, null).Encode();

            var (err, decoded) = DecodeOverEthernet(frame);

            Assert.Equal(Errors.Success, err.Error);
            Assert.Equal('W', decoded.C);
            Assert.Equal('2', decoded.D);
            Assert.Equal("C.1.0", decoded.DataMessage.DtaSet.Address);
            Assert.Equal("1234", decoded.DataMessage.DtaSet.Value);
        }

        [Fact]
        public void CommandFrameWithWrongBccIsRefused()
        {
            byte[] frame = new PCmdMessage('W', '2', "C.1.0", "1234", "", true, 128, null).Encode();
            // Flipping the lowest bit of the last byte, the BCC, leaves the frame well formed, so
            // the checksum check is the only thing that can refuse it.
            frame[frame.Length - 1] ^= 0x01;

            var (err, _) = DecodeOverEthernet(frame);

            Assert.Equal(Errors.InvalidChecksum, err.Error);
        }
    }
}
