using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using MeterStandIn;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile;

namespace DriverIEC.Tests
{
    /// <summary>
    /// One test's setup: the stand-in meter on 127.0.0.1 (P1 password 12345678, W5 password
    /// 00000000) at a free port, and IECClient composed through MEF as the terminal does, so its
    /// IIECApp is the library's IECApp.
    /// </summary>
    public sealed class MeterLink : IDisposable
    {
        public const string P1 = "12345678";
        public const string W5 = "00000000";

        private readonly MeterServer _Meter = new MeterServer(P1, W5);
        private readonly CompositionContainer _Container = new CompositionContainer(new AssemblyCatalog(typeof(IECClient).Assembly));

        public MeterLink()
        {
            Port = _Meter.ListenTcp(0);
            Client = _Container.GetExportedValue<IIECClient>();
        }

        public int Port { get; private set; }

        public IIECClient Client { get; private set; }

        /// <summary>
        /// Ethernet to the meter, access level P1 password, short timeouts and no retries.
        /// </summary>
        public IECClientContext Context(string p1 = P1, string w5 = W5)
        {
            return Context(new IECIOContext() { Channel = ComChannels.Ethernet, Port = "127.0.0.1:" + Port }, p1, w5);
        }

        /// <summary>
        /// The same settings over the given link.
        /// </summary>
        public static IECClientContext Context(IECIOContext ioContext, string p1 = P1, string w5 = W5)
        {
            return new IECClientContext()
            {
                IOContext = ioContext,
                PTContext = new IECPTContext()
                {
                    DeviceAddress = "",
                    ProtocolMode = ProtocolModes.Auto,
                    ModeControlCharY = '0',
                    AccessLevel = AccessLevels.Level_2_PW,
                    Password = new IECPassword(p1, "", "", "", w5, "", "", ""),
                    ComReactionTimeMS = 10,
                    ComTriesMax = 1,
                    ComStartBaudrate = 300,
                    ComMaxBaudrate = 9600,
                    ProtBlockSize = -1,
                    FrameSize = 16,
                    ComFirstByteTimeoutMS = 2000,
                    ComInterByteTimeoutMS = 2000
                },
                SymbolContext = new IECSymContext()
            };
        }

        /// <summary>
        /// All values of all data lines of the answers, joined.
        /// </summary>
        public static string Values(params ADataMessage[] answers)
        {
            return string.Concat(answers.SelectMany(a => a.DtaBlock.DatalineList).SelectMany(l => l.DatasetList).Select(d => d.Value));
        }

        public void Dispose()
        {
            // The client closes first: the meter never closes a link a client still reads from.
            Client.ErrorCloseCommunication();
            _Container.Dispose();
            _Meter.Dispose();
        }
    }
}
