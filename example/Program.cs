// The library's example: composes IECClient through MEF as the terminal does, signs on to a meter
// over Ethernet and prints the data sets of its readout.
// Usage: Example [MODE] HOST:PORT [--address A] [--level N] [--p1 PW] [--trace FILE] [--r2 CODE]   (MODE: readout, the default)
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Example
{
    public static partial class Program
    {
        /// <summary>
        /// The mode words; the first argument may name one, else the mode is "readout".
        /// </summary>
        private static readonly string[] Modes = new string[] { "readout" };

        /// <summary>
        /// The command line: the mode, the meter "host:port" and the options by name.
        /// </summary>
        private sealed class Arguments
        {
            public string Mode = "readout";
            public string Port;
            public Dictionary<string, string> Options = new Dictionary<string, string>();

            public string Get(string name, string otherwise)
            {
                string value;
                return Options.TryGetValue(name, out value) ? value : otherwise;
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length > 0 && Array.IndexOf(DumpDownloadModes, args[0]) >= 0)
                return DumpDownload(args);
            if (args.Length > 0 && args[0] == "script")
                return Script(args);

            Arguments arguments = Parse(args);
            if (arguments == null)
                return Usage();

            using (CompositionContainer container = Compose())
            {
                IIECClient client = container.GetExportedValue<IIECClient>();
                TraceMode trace = null;
                try
                {
                    IECClientContext context = CreateContext(arguments);
                    trace = TraceMode.Start(container.GetExportedValue<IIECTracer>(), arguments.Get("trace", null), context);
                    switch (arguments.Mode)
                    {
                        case "readout":
                            Readout(client, context, trace);
                            if (arguments.Get("r2", null) != null)
                                R2(client, context, arguments.Get("r2", null), trace);
                            break;
                    }
                    client.CloseCommunication();
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                    client.ErrorCloseCommunication();
                    return 1;
                }
                finally
                {
                    trace?.End();
                }
            }
        }

        /// <summary>
        /// Returns null when the command line does not fit the usage.
        /// </summary>
        private static Arguments Parse(string[] args)
        {
            Arguments arguments = new Arguments();
            int i = 0;
            if (i < args.Length && Array.IndexOf(Modes, args[i]) >= 0)
                arguments.Mode = args[i++];

            for (; i < args.Length; i++)
            {
                if (args[i] == "--address" || args[i] == "--level" || args[i] == "--p1" || args[i] == "--trace" || args[i] == "--r2")
                {
                    if (i + 1 >= args.Length)
                        return null;
                    arguments.Options[args[i].Substring(2)] = args[++i];
                }
                else if (arguments.Port == null && !args[i].StartsWith("--"))
                    arguments.Port = args[i];
                else
                    return null;
            }

            return arguments.Port == null ? null : arguments;
        }

        /// <summary>
        /// The same composition as the terminal's bootstrapper: the library assemblies in one
        /// catalog; IECClient imports IIECApp and IIECSymFile.
        /// </summary>
        private static CompositionContainer Compose()
        {
            AggregateCatalog catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(IIECClient).Assembly),
                new AssemblyCatalog(typeof(IIECTracer).Assembly));
            return new CompositionContainer(catalog);
        }

        /// <summary>
        /// Ethernet to HOST:PORT, else the serial port of that name, with the terminal's default
        /// protocol settings; --level takes an AccessLevels name or number (0 = no password, 1 = P1
        /// password).
        /// </summary>
        private static IECClientContext CreateContext(Arguments arguments)
        {
            return new IECClientContext()
            {
                IOContext = new IECIOContext()
                {
                    Channel = arguments.Port.Contains(":") ? ComChannels.Ethernet : ComChannels.Serial,
                    PortType = ComPortTypes.Optical,
                    Port = arguments.Port,
                    Description = "Example"
                },
                PTContext = new IECPTContext()
                {
                    DeviceAddress = arguments.Get("address", ""),
                    ProtocolMode = ProtocolModes.Auto,
                    ModeControlCharY = '0',
                    AccessLevel = (AccessLevels)Enum.Parse(typeof(AccessLevels), arguments.Get("level", "0")),
                    Password = new IECPassword(arguments.Get("p1", ""), "", "", "", "", "", "", ""),
                    SendBreakAtEnd = true,
                    ComReactionTimeMS = 200,
                    ComTriesMax = 3,
                    ComStartBaudrate = 300,
                    ComMaxBaudrate = 9600,
                    ComBdSwitchOffset = 32,
                    ProtBlockSize = -1,
                    FrameSize = 16,
                    ComFirstByteTimeoutMS = 4000,
                    ComInterByteTimeoutMS = 4000
                },
                SymbolContext = new IECSymContext()
            };
        }

        private static void Readout(IIECClient client, IECClientContext context, IProgress<PgData> progress)
        {
            RDataMessage readout = client.Readout(context, progress);

            Console.WriteLine(client.FullIdentifier);
            foreach (DataLine line in readout.DtaBlock.DatalineList)
            {
                foreach (DataSet dataSet in line.DatasetList)
                    Console.WriteLine("{0,-16} {1} {2}", dataSet.Address, dataSet.Value, dataSet.Unit);
            }
        }

        /// <summary>
        /// Reads one register in programming mode, which the client opens itself.
        /// </summary>
        private static void R2(IIECClient client, IECClientContext context, string code, IProgress<PgData> progress)
        {
            ADataMessage answer = client.R2(context, code, "", progress);
            Console.WriteLine("{0,-16} {1} ({2})", code, answer.GetFirstValueOrNull(), answer.Answer);
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: Example [readout] HOST:PORT [--address A] [--level N] [--p1 PW] [--trace FILE] [--r2 CODE]");
            Console.Error.WriteLine("  reads the meter at HOST:PORT out and prints its data sets");
            Console.Error.WriteLine("  --address A   device address sent in the request (default: none)");
            Console.Error.WriteLine("  --level N     access level for programming mode (AccessLevels: 0 = no password, 1 = P1)");
            Console.Error.WriteLine("  --p1 PW       P1 password");
            Console.Error.WriteLine("  --trace FILE  appends the exchange (frames sent -> and received <-, passwords hidden) to FILE");
            Console.Error.WriteLine("  --r2 CODE     then reads the register CODE with R2 in programming mode");
            return 2;
        }
    }
}
