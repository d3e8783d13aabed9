using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// Each meter job through IECClient and IECApp against the stand-in meter, a new meter and
    /// client for every test.
    /// </summary>
    public class IECAppTests : IDisposable
    {
        /// <summary>
        /// Shorthand for the answer most calls must give.
        /// </summary>
        private const ADataMessage.AnswerTypes Ack = ADataMessage.AnswerTypes.Acknowledge;

        private readonly MeterLink _Link = new MeterLink();

        private IIECClient Client => _Link.Client;

        public void Dispose()
        {
            _Link.Dispose();
        }

        [Fact]
        public void ReadoutReturnsEveryDataLine()
        {
            RDataMessage readout = Client.Readout(_Link.Context(), null);

            Assert.True(readout.DtaBlock.DatalineList.Count > 1);
            // Single fails if 1.8.0 is missing or appears more than once across all data lines, so
            // this also checks that the address is unique in the readout.
            DataSet energy = readout.DtaBlock.DatalineList.SelectMany(l => l.DatasetList).Single(d => d.Address == "1.8.0");
            Assert.Equal("001234.5", energy.Value);
            Assert.Equal("kWh", energy.Unit);
            // The identification comes from the sign-on that the readout made, not from a data
            // line.
            Assert.Equal("/SIM5METER01", Client.FullIdentifier);
        }

        [Fact]
        public void BreakAndErrorCloseAreFollowedByANewSignOn()
        {
            Assert.Equal(Ack, Client.ProgrammingMode(_Link.Context(), null).Answer);
            Assert.True(Client.IsProgrammingMode);

            // After Break the session is no longer in programming mode, so the next R2 has to sign
            // on again by itself; IsProgrammingMode being true afterwards shows that it did.
            Client.Break(null);
            Assert.False(Client.IsProgrammingMode);
            Assert.Equal("00012345", Client.R2(_Link.Context(), "C.1.0", "", null).GetFirstValueOrNull());
            Assert.True(Client.IsProgrammingMode);

            // ErrorCloseCommunication drops the link itself, so this R2 must reopen it before
            // signing on.
            Client.ErrorCloseCommunication();
            Assert.Equal("00012345", Client.R2(_Link.Context(), "C.1.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void W2WritesANewValueThatR2ReadsBack()
        {
            // Reads the starting value first, so the later read shows the write changed it rather
            // than finding the same value.
            Assert.Equal("00012345", Client.R2(_Link.Context(), "C.1.0", "", null).GetFirstValueOrNull());

            Assert.Equal(Ack, Client.W2(_Link.Context(), "C.1.0", "87654321", null).Answer);
            ADataMessage read = Client.R2(_Link.Context(), "C.1.0", "", null);

            Assert.Equal(Ack, read.Answer);
            Assert.Equal("87654321", read.GetFirstValueOrNull());
        }

        [Fact]
        public void W1ThenR1InFramesReadsTheSameBytes()
        {
            IECClientContext context = _Link.Context();
            // With two bytes per frame, the four bytes A1 B2 C3 D4 come back as two answers, which
            // Values joins back into one string.
            context.PTContext.FrameSize = 2;

            Assert.Equal(Ack, Client.W1(context, "0200", "A1B2C3D4", null).Answer);
            ADataMessage[] read = Client.R1(context, "0200", 4, null);

            Assert.Equal(2, read.Length);
            Assert.Equal("A1B2C3D4", MeterLink.Values(read));
        }

        [Fact]
        public void E2IsExecuted()
        {
            Assert.Equal(Ack, Client.E2(_Link.Context(), "C.1.0", "01", null).Answer);

            // The test expects executing C.1.0 with 01 to show up in register C.51.0 as 0001.
            Assert.Equal("0001", Client.R2(_Link.Context(), "C.51.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void R4AndR6JoinThePartialBlocks()
        {
            ADataMessage r4 = Client.R4(_Link.Context(), "0.0.96.1.0.255", "", null);
            Assert.Equal(Ack, r4.Answer);
            // More than one data line in a single answer shows that the partial blocks were joined
            // into one message.
            Assert.True(r4.DtaBlock.DatalineList.Count > 1);
            Assert.Equal("SIMMETER", MeterLink.Values(r4));

            // The count "20" is compared against an R1 of 32 bytes from the same address, so the
            // test treats it as hexadecimal 0x20.
            ADataMessage r6 = Client.R6(_Link.Context(), "0300", "20", "", null);
            Assert.Equal(Ack, r6.Answer);
            Assert.True(r6.DtaBlock.DatalineList.Count > 1);
            Assert.Equal(MeterLink.Values(Client.R1(_Link.Context(), "0300", 32, null)), MeterLink.Values(r6));
        }

        [Fact]
        public void R5ReadsSeveralOperands()
        {
            // One address string carries two operands separated by "),(", and the answer gives one
            // value per operand, in that order.
            ADataMessage read = Client.R5(_Link.Context(), "0.9.1),(0.9.2)", "", "", null);

            Assert.Equal(Ack, read.Answer);
            Assert.Equal(new[] { "1123456", "0240501" }, read.DtaBlock.DatalineList.SelectMany(l => l.DatasetList).Select(d => d.Value));
        }

        [Fact]
        public void W4WritesInBlocksOfProtBlockSize()
        {
            IECClientContext context = _Link.Context();
            // Ten characters with a block size of 4 go out as blocks of 4, 4 and 2; reading the
            // value back whole checks that they were joined in order.
            context.PTContext.ProtBlockSize = 4;

            Assert.Equal(Ack, Client.W4(context, "C.7.0", "ABCDEFGHIJ", null).Answer);

            Assert.Equal("ABCDEFGHIJ", Client.R2(_Link.Context(), "C.7.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void W5WithItsPasswordIsReadBackByR5()
        {
            IECClientContext context = _Link.Context();
            // W5 then sends the context's W5 password, 00000000, which matches the meter's.
            context.PTContext.UsePasswordW5 = true;

            Assert.Equal(Ack, Client.W5(context, "0.9.1", "1200000", "", null).Answer);

            Assert.Equal("1200000", Client.R5(_Link.Context(), "0.9.1", "", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void WrongPasswordsAreRefused()
        {
            ADataMessage refused = Client.ProgrammingMode(_Link.Context(p1: "11111111"), null);
            // A wrong P1 password ends the sign-on with Terminated instead of Error, and no
            // programming mode is left behind.
            Assert.Equal(ADataMessage.AnswerTypes.Terminated, refused.Answer);
            Assert.False(Client.IsProgrammingMode);

            IECClientContext context = _Link.Context(w5: "99999999");
            context.PTContext.UsePasswordW5 = true;
            Assert.Equal(ADataMessage.AnswerTypes.Error, Client.W5(context, "0.9.1", "1200000", "", null).Answer);
            // The refused W5 must leave the old value in place, the same value
            // R5ReadsSeveralOperands reads.
            Assert.Equal("1123456", Client.R5(_Link.Context(), "0.9.1", "", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void UnknownRegisterIsAnError()
        {
            ADataMessage read = Client.R2(_Link.Context(), "9.9.9", "", null);

            Assert.Equal(ADataMessage.AnswerTypes.Error, read.Answer);
            // An unknown register fails only that request; the session stays in programming mode.
            Assert.True(Client.IsProgrammingMode);
        }

        [Fact]
        public void NoMeterListeningThrowsIECIOException()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees a port that was just in use, so nothing is listening
            // there when the client connects.
            listener.Stop();
            IECClientContext context = _Link.Context();
            context.IOContext.Port = "127.0.0.1:" + port;

            // The client reports the refused connection as IECIOException instead of giving back
            // an answer.
            Assert.Throws<IECIOException>(() => Client.Readout(context, null));
        }
    }
}
