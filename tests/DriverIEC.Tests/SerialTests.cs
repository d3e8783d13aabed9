using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MeterStandIn;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// The serial transports against the stand-in meter, which serves one end of a socat
    /// pseudo-terminal pair while the library opens the other: ComPortIO chosen by IECApp for the
    /// Serial channel, and FtdiUSBPortIO set as the client's PhysicalIO, its serial number mapped
    /// to the device by FTDI_SERIAL_&lt;serial number&gt;.
    /// </summary>
    public class SerialTests : IDisposable
    {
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
            _Socat.ErrorDataReceived += (s, e) => { };
            _Socat.BeginErrorReadLine();
            for (int i = 0; i < 100 && !(File.Exists(MeterDevice) && File.Exists(ClientDevice)); i++)
                Thread.Sleep(50);
            if (_Socat.HasExited || !File.Exists(ClientDevice))
            {
                StopSocat();
                throw new InvalidOperationException("socat made no pty pair");
            }

            _Meter.ServeSerial(MeterDevice);
            _Client = _Container.GetExportedValue<IIECClient>();
        }

        private string MeterDevice => "/tmp/" + _Name + "-a";

        private string ClientDevice => "/tmp/" + _Name + "-b";

        public void Dispose()
        {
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
            RDataMessage readout = _Client.Readout(context, null);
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
            string serial = "FT" + _Name.Substring(4).ToUpperInvariant();
            Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, ClientDevice);
            try
            {
                _Client.PhysicalIO = _Container.GetExportedValue<IIECPhysicalIO>("SerialUSB");

                ReadoutAndR2(Context(serial));
            }
            finally
            {
                Environment.SetEnvironmentVariable("FTDI_SERIAL_" + serial, null);
            }
        }

        [Fact]
        public void MissingSerialPortThrowsIECIOException()
        {
            Assert.Throws<IECIOException>(() => _Client.Readout(Context("/tmp/" + _Name + "-none"), null));
        }
    }
}
