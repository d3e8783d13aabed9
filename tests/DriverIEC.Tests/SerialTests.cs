/*
 * Each test gets its own socat pty pair, whose link names come from a random tag, plus a fresh
 * meter and a MEF-composed client; Dispose tears them down client first, then container, meter and
 * socat. The end-to-end tests build a Serial context with Context and run a readout and an R2 read
 * through ReadoutAndR2 while the meter serves its end. The transport tests use Open to get a
 * set-up IIECPhysicalIO and a raw 8N1 SerialPort on the meter's end, then compare bytes with
 * ReadFrom. The FTDI tests map an invented serial number to the client's pty through a
 * process-wide environment variable and clear it in finally.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MeterStandIn;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Protocol.Phys;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// The serial transports against the stand-in meter, which serves one end of a socat
    /// pseudo-terminal pair while the library opens the other: ComPortIO chosen by IECApp for the
    /// Serial channel, and FtdiUSBPortIO set as the client's PhysicalIO, its serial number mapped
    /// to the device by FTDI_SERIAL_&lt;serial number&gt;. Without the meter, a test's own port
    /// on the meter's end plays the meter byte by byte.
    /// </summary>
    public class SerialTests : IDisposable
    {
        /// <summary>
        /// Twelve hex characters of a GUID; the "iec-" prefix is skipped when the FTDI serial
        /// number is built, so "iec-0a1b…" gives "FT0A1B…".
        /// </summary>
        private readonly string _Name = "iec-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly Process _Socat;
        private readonly MeterServer _Meter = new MeterServer(MeterLink.P1, MeterLink.W5);
        private readonly CompositionContainer _Container = new CompositionContainer(new AssemblyCatalog(typeof(IECClient).Assembly));
        private readonly IIECClient _Client;

        public SerialTests()
        {
            // Without socat this throws, so the tests fail instead of passing unseen.
            _Socat = Process.Start(new ProcessStartInfo("socat", string.Format("-d -d pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", MeterDevice, ClientDevice))
            {
                RedirectStandardError = true,
                UseShellExecute = false
            });
            // The handler discards socat's -d -d diagnostics; reading them asynchronously keeps
            // the redirected stderr pipe drained.
            _Socat.ErrorDataReceived += (s, e) => { };
            _Socat.BeginErrorReadLine();
            // Polls up to 100 times at 50 ms, about 5 s, for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(MeterDevice) && File.Exists(ClientDevice)); i++)
                Thread.Sleep(50);
            // The constructor must clean up here itself: when it throws, xUnit never calls
            // Dispose.
            if (_Socat.HasExited || !File.Exists(ClientDevice))
            {
                StopSocat();
                throw new InvalidOperationException("socat made no pty pair");
            }

            // The client is composed only once the pty pair exists.
            _Client = _Container.GetExportedValue<IIECClient>();
        }

        private string MeterDevice => "/tmp/" + _Name + "-a";

        private string ClientDevice => "/tmp/" + _Name + "-b";

        public void Dispose()
        {
            // The client closes before the meter and socat go, so its port is not left reading
            // from a vanished device.
            _Client.ErrorCloseCommunication();
            _Container.Dispose();
            _Meter.Dispose();
            StopSocat();
        }

        /// <summary>
        /// Ends socat and removes its links, which a killed socat leaves behind.
        /// </summary>
        private void StopSocat()
        {
            // Kill only a running socat; WaitForExit then ensures the process is gone before its
            // links are deleted, and File.Delete does not throw for a link that never appeared.
            if (!_Socat.HasExited)
                _Socat.Kill();
            _Socat.WaitForExit();
            _Socat.Dispose();
            File.Delete(MeterDevice);
            File.Delete(ClientDevice);
        }

        /// <summary>
        /// The Serial channel on an optical head (7E1) at port, signing on at 300 Bd and switching
        /// to the meter's 9600 Bd.
        /// </summary>
        private static IECClientContext Context(string port)
        {
            IECClientContext context = MeterLink.Context(new IECIOContext() { Channel = ComChannels.Serial, PortType = ComPortTypes.Optical, Port = port });
            context.PTContext.ComBdSwitchOffset = 10;
            return context;
        }

        private void ReadoutAndR2(IECClientContext context)
        {
            // The meter must serve its end before the client opens the other and sends its
            // sign-on.
            _Meter.ServeSerial(MeterDevice);
            RDataMessage readout = _Client.Readout(context, null);
            // Single fails if register 1.8.0 is missing or appears twice in the readout.
            Assert.Equal("001234.5", readout.DtaBlock.DatalineList.SelectMany(l => l.DatasetList).Single(d => d.Address == "1.8.0").Value);
            Assert.Equal("/SIM5METER01", _Client.FullIdentifier);

            ADataMessage read = _Client.R2(context, "C.1.0", "", null);
            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, read.Answer);
            Assert.Equal("00012345", read.GetFirstValueOrNull());
        }

        [Fact]
        public void ComPortIOReadsOutAndReadsARegister()
        {
            ReadoutAndR2(Context(ClientDevice));
        }

        [Fact]
        public void FtdiUsbPortIOReadsOutAndReadsARegister()
        {
            // The serial number doubles as the Port in the context; FtdiUSBPortIO resolves it to
            // the client pty through FTDI_SERIAL_<serial>.
            string serial = "FT" + _Name.Substring(4).ToUpperInvariant();
            Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, ClientDevice);
            try
            {
                // Setting PhysicalIO replaces the transport IECApp would otherwise pick for the
                // Serial channel.
                _Client.PhysicalIO = _Container.GetExportedValue<IIECPhysicalIO>("SerialUSB");

                ReadoutAndR2(Context(serial));
            }
            finally
            {
                // Environment variables are process-wide, so the mapping is removed even when the
                // test fails.
                Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, null);
            }
        }

        /// <summary>
        /// The transport on the client's end, set up as IECApp does (7E1, or 8N1 with eightBits),
        /// and the meter's end as a plain 8N1 port.
        /// </summary>
        private (T, SerialPort) Open<T>(T io, string port, bool eightBits = false, bool hasEcho = false) where T : IIECPhysicalIO
        {
            // The client side uses 7E1 or 8N1, but the meter's end is always opened 8N1, so the
            // parity bit shows as bit 7 of the bytes the test reads.
            io.Setup(new IOContextComPort { PortName = port, DataBits = eightBits ? 8 : 7, Parity = eightBits ? Parity.None : Parity.Even, Baudrate = 9600, HasEcho = hasEcho, ReceiveTimeout = 2000 }, null);
            io.SetParameter("ReadTimeoutMS", "2000");
            io.SetParameter("ReactionTimeMS", "0");
            io.OpenCommunication();
            var meter = new SerialPort(MeterDevice, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 2000 };
            meter.Open();
            return (io, meter);
        }

        /// <summary>
        /// SerialPort.Read may return fewer bytes than asked for, so it loops; with ReadTimeout
        /// 2000 it throws TimeoutException if data stops.
        /// </summary>
        private static byte[] ReadFrom(SerialPort port, int count)
        {
            var bytes = new byte[count];
            for (int n = 0; n < count; )
                n += port.Read(bytes, n, count - n);
            return bytes;
        }

        [Fact]
        public async Task ComPortIOReadsAPeekedByteFirstAndSendsEvenParityWith8DataBits()
        {
            var (io, meter) = Open(new ComPortIO(), ClientDevice, eightBits: true);
            using (io)
            using (meter)
            {
                // PeekOneByte does not consume: 'X' is peeked, received, then 'Y' is peeked and
                // still begins the CR-terminated read.
                meter.Write("XYAB\r");
                Assert.Equal((byte)'X', io.PeekOneByte());
                Assert.Equal((byte)'X', await io.ReceiveOneByteAsync());
                Assert.Equal((byte)'Y', io.PeekOneByte());
                Assert.Equal("YAB\r", Encoding.ASCII.GetString(await io.ReceiveAsync(Characters.CR, 0)));

                await io.TransmitAsync(Encoding.ASCII.GetBytes("/?!\r\n"));
                // Even parity is added in bit 7 despite 8 data bits: '/' 0x2F has five set bits
                // and becomes 0xAF, CR 0x0D has three and becomes 0x8D, while '?' 0x3F, '!' 0x21
                // and LF 0x0A have even counts and stay unchanged.
                Assert.Equal(new byte[] { 0xAF, 0x3F, 0x21, 0x8D, 0x0A }, ReadFrom(meter, 5));
            }
        }

        [Fact]
        public void ComPortIOReadsAnEchoThatComesInParts()
        {
            var (io, meter) = Open(new ComPortIO(), ClientDevice, hasEcho: true);
            using (io)
            using (meter)
            {
                // The fake meter first reads the four sent bytes, then echoes them in two writes
                // 300 ms apart, with the answer "R\r" following the echo.
                Task echo = Task.Run(() =>
                {
                    ReadFrom(meter, 4);
                    meter.Write("AB");
                    Thread.Sleep(300);
                    meter.Write("CDR\r");
                });
                io.Transmit(Encoding.ASCII.GetBytes("ABCD"));
                echo.Wait();

                // With HasEcho, Transmit consumed the split echo "ABCD", so only the answer is
                // left to receive.
                Assert.Equal("R\r", Encoding.ASCII.GetString(io.Receive(Characters.CR, 0)));
            }
        }

        [Fact]
        public async Task FtdiUsbPortIOReadsParityBytesKeepsItsTimeoutAfterAMissingEchoAndClosesWhenDisposed()
        {
            string serial = "FT" + _Name.Substring(4).ToUpperInvariant();
            Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, ClientDevice);
            try
            {
                var (io, meter) = Open(new FtdiUSBPortIO(), serial, eightBits: true, hasEcho: true);
                using (meter)
                {
                    // CR with its parity bit
                    meter.Write(new byte[] { 0x41, 0x42, 0x8D }, 0, 3);
                    // Receive drops bit 7, so 0x8D matches Characters.CR and ends the read.
                    Assert.Equal("AB\r", Encoding.ASCII.GetString(io.Receive(Characters.CR, 0)));

                    // No echo comes: the echo's short timeout ends the transmit, the answer after it
                    // is read with the normal timeout again.
                    await Assert.ThrowsAsync<IECIOException>(() => io.TransmitAsync(Encoding.ASCII.GetBytes("ABCD")));
                    // Parity on the sent bytes: 'C' 0x43 has three set bits and becomes 0xC3,
                    // while A, B and D have even counts.
                    Assert.Equal(new byte[] { 0x41, 0x42, 0xC3, 0x44 }, ReadFrom(meter, 4));
                    Task late = Task.Run(() => { Thread.Sleep(300); meter.Write("R\r"); });
                    Assert.Equal("R\r", Encoding.ASCII.GetString(io.Receive(Characters.CR, 0)));
                    late.Wait();

                    // Disposed explicitly rather than in a using block so IsOpen can be checked
                    // afterwards.
                    io.Dispose();
                    Assert.False(io.IsOpen);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, null);
            }
        }

        [Fact]
        public void MissingSerialPortThrowsIECIOException()
        {
            // This path is never created by socat, so opening it fails, and the library must
            // surface that as IECIOException.
            Assert.Throws<IECIOException>(() => _Client.Readout(Context("/tmp/" + _Name + "-none"), null));
        }
    }
}
