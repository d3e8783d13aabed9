// The library's example: composes IECClient through MEF as the terminal does, signs on to a meter
// over Ethernet and prints the data sets of its readout.
// Usage: Example [MODE] HOST:PORT [WORDS] [options]   (MODE: readout, the default, or dump, download, script)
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
        private static readonly string[] Modes = new string[] { "readout", "dump", "download", "script" };

        /// <summary>
        /// The options each mode takes, each followed by its value.
        /// </summary>
        private static readonly Dictionary<string, string[]> OptionNames = new Dictionary<string, string[]>()
        {
            { "readout", new string[] { "--address", "--level", "--p1", "--trace", "--r2" } },
            { "dump", new string[] { "--address", "--level", "--p1", "--frame", "--symbols" } },
            { "download", new string[] { "--address", "--level", "--p1", "--frame", "--symbols" } },
            { "script", new string[] { "--address", "--level", "--p1" } }
        };

        /// <summary>
        /// The command line: the mode, the words in order (the first is the meter "host:port" or a
        /// serial port name, also kept as Port) and the options by name.
        /// </summary>
        private sealed class Arguments
        {
            public string Mode = "readout";
            public string Port;
            public List<string> Words = new List<string>();
            public Dictionary<string, string> Options = new Dictionary<string, string>();

            public string Get(string name, string otherwise)
            {
                string value;
                return Options.TryGetValue(name, out value) ? value : otherwise;
            }
        }

        public static int Main(string[] args)
        {
            Arguments arguments = Parse(args);
            if (arguments == null)
                return Usage();
            if (Array.IndexOf(DumpDownloadModes, arguments.Mode) >= 0)
                return DumpDownload(arguments);
            if (arguments.Mode == "script")
                return Script(arguments);
            if (arguments.Words.Count != 1)
                return Usage();

            using (CompositionContainer container = Compose())
            {
                IIECClient client = container.GetExportedValue<IIECClient>();
                TraceMode trace = null;
                try
                {
                    return Run(client, () =>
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
                    });
                }
                finally
                {
                    trace?.End();
                }
            }
        }

        /// <summary>
        /// Runs a mode's exchange with the meter and closes the link after it; on an error, prints
        /// it, closes the link as after an error and returns 1.
        /// </summary>
        private static int Run(IIECClient client, Action exchange)
        {
            try
            {
                exchange();
                client.CloseCommunication();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                client.ErrorCloseCommunication();
                return 1;
            }
        }

        /// <summary>
        /// Returns null when the command line does not fit the usage: an option the mode does not
        /// take or without its value, or no meter. Each mode checks its own words and values.
        /// </summary>
        private static Arguments Parse(string[] args)
        {
            Arguments arguments = new Arguments();
            int i = 0;
            if (i < args.Length && Array.IndexOf(Modes, args[i]) >= 0)
                arguments.Mode = args[i++];

            for (; i < args.Length; i++)
            {
                if (Array.IndexOf(OptionNames[arguments.Mode], args[i]) >= 0)
                {
                    if (i + 1 >= args.Length)
                        return null;
                    arguments.Options[args[i].Substring(2)] = args[++i];
                }
                else if (args[i].StartsWith("--"))
                    return null;
                else
                    arguments.Words.Add(args[i]);
            }

            if (arguments.Words.Count == 0)
                return null;
            arguments.Port = arguments.Words[0];
            return arguments;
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
            Console.Error.WriteLine("usage: Example [readout] HOST:PORT [options]");
            Console.Error.WriteLine("       Example dump HOST:PORT FILE ADDRESS COUNT FORMAT [options]");
            Console.Error.WriteLine("       Example download HOST:PORT standard|vader FILE [options]");
            Console.Error.WriteLine("       Example script HOST:PORT FILE [options]");
            Console.Error.WriteLine("  readout       reads the meter out and prints its data sets (the default)");
            Console.Error.WriteLine("  dump          reads COUNT bytes of memory from ADDRESS with R1 and writes them to FILE");
            Console.Error.WriteLine("  download      sends the lines of the Standard or Vader FILE to the meter as writes");
            Console.Error.WriteLine("  script        runs the script FILE against the meter and prints what it reports");
            Console.Error.WriteLine("  HOST:PORT     the meter over Ethernet, or the name of a serial port");
            Console.Error.WriteLine("  ADDRESS       hex start address or a symbol name (Object.Param, file:Object.Param)");
            Console.Error.WriteLine("  COUNT         number of bytes");
            Console.Error.WriteLine("  FORMAT        W1dpADDRdpDATA (W1:ADDR:DATA), W1scADDRscDATA (W1;ADDR;DATA) or ADDRdpDATA (ADDR:DATA)");
            Console.Error.WriteLine("  --address A   device address sent in the request (default: none)");
            Console.Error.WriteLine("  --level N     access level for programming mode (AccessLevels: 0 = no password, 1 = P1)");
            Console.Error.WriteLine("  --p1 PW       P1 password");
            Console.Error.WriteLine("  --trace FILE  readout: appends the exchange (frames sent -> and received <-, passwords hidden) to FILE");
            Console.Error.WriteLine("  --r2 CODE     readout: then reads the register CODE with R2 in programming mode");
            Console.Error.WriteLine("  --frame N     dump: bytes read with one R1 (default 16)");
            Console.Error.WriteLine("  --symbols DIR dump, download: symbol folder; the file named from the meter's version (FF01) is loaded from it");
            return 2;
        }
    }
}
