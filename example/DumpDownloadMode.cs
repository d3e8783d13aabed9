// The example's dump and download modes:
//   Example dump HOST:PORT FILE ADDRESS COUNT FORMAT [options]   reads COUNT bytes of memory from ADDRESS with R1
//                                                                 and writes them to FILE (FORMAT: a DumpFormats name)
//   Example download HOST:PORT standard|vader FILE [options]      sends the lines of FILE to the meter as writes
// Options as for readout (--address, --level, --p1), plus --frame N (bytes per R1, default 16) and
// --symbols DIR: symbol names are resolved, and the symbol file named from the meter's version (FF01) is loaded
// from DIR when programming mode opens, before the dump or download.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Threading;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Example
{
    public static partial class Program
    {
        private static readonly string[] DumpDownloadModes = new string[] { "dump", "download" };

        private static readonly string[] DumpDownloadOptions = new string[] { "--address", "--level", "--p1", "--frame", "--symbols" };

        /// <summary>
        /// Runs "dump" or "download"; the arguments after the mode word are the meter, the mode's
        /// own words in order and the options by name.
        /// </summary>
        private static int DumpDownload(string[] args)
        {
            Arguments arguments = new Arguments() { Mode = args[0] };
            List<string> words = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (Array.IndexOf(DumpDownloadOptions, args[i]) >= 0)
                {
                    if (i + 1 >= args.Length)
                        return DumpDownloadUsage();
                    arguments.Options[args[i].Substring(2)] = args[++i];
                }
                else if (args[i].StartsWith("--"))
                    return DumpDownloadUsage();
                else
                    words.Add(args[i]);
            }

            int count = 0;
            DumpFormats dumpFormat = DumpFormats.W1dpADDRdpDATA;
            DownloadFormats downloadFormat = DownloadFormats.Standard;
            if (arguments.Mode == "dump" && !(words.Count == 5
                && int.TryParse(words[3], NumberStyles.None, CultureInfo.InvariantCulture, out count)
                && Enum.TryParse(words[4], true, out dumpFormat) && Enum.IsDefined(typeof(DumpFormats), dumpFormat)))
                return DumpDownloadUsage();
            if (arguments.Mode == "download" && !(words.Count == 3
                && Enum.TryParse(words[1], true, out downloadFormat) && Enum.IsDefined(typeof(DownloadFormats), downloadFormat)))
                return DumpDownloadUsage();
            arguments.Port = words[0];

            using (CompositionContainer container = Compose())
            {
                IIECClient client = container.GetExportedValue<IIECClient>();
                try
                {
                    IECClientContext context = CreateContext(arguments);
                    context.PTContext.FrameSize = int.Parse(arguments.Get("frame", "16"), CultureInfo.InvariantCulture);

                    string symbolFolder = arguments.Get("symbols", null);
                    if (symbolFolder != null)
                    {
                        context.SymbolContext.UseSymbols = true;
                        context.SymbolContext.SymbolFileFolder = symbolFolder;
                        context.SymbolContext.R2AutoLoadFile = true;
                        context.SymbolContext.R2UseSubVersion = true;

                        // The names in the command and the file are looked up before anything is
                        // sent, so programming mode (which loads the file) is opened first.
                        client.ProgrammingMode(context, null);
                        Console.WriteLine("symbols: {0} (version {1})", client.SymbolService.LastLoadedSymbolFile, client.SymbolService.SoftwareVersion);
                    }

                    if (arguments.Mode == "dump")
                    {
                        client.Dump(context, words[1], words[2], count, dumpFormat, null, CancellationToken.None);
                        Console.WriteLine("dumped {0} bytes from {1} to {2} ({3})", count, words[2], words[1], dumpFormat);
                    }
                    else
                    {
                        if (downloadFormat == DownloadFormats.Standard)
                            client.DownloadStandard(context, words[2], null, CancellationToken.None);
                        else
                            client.DownloadVader(context, words[2], null, CancellationToken.None);
                        Console.WriteLine("downloaded {0} ({1})", words[2], downloadFormat);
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
            }
        }

        private static int DumpDownloadUsage()
        {
            Console.Error.WriteLine("usage: Example dump HOST:PORT FILE ADDRESS COUNT FORMAT [options]");
            Console.Error.WriteLine("       Example download HOST:PORT standard|vader FILE [options]");
            Console.Error.WriteLine("  ADDRESS       hex start address or a symbol name (Object.Param, file:Object.Param)");
            Console.Error.WriteLine("  COUNT         number of bytes");
            Console.Error.WriteLine("  FORMAT        W1dpADDRdpDATA (W1:ADDR:DATA), W1scADDRscDATA (W1;ADDR;DATA) or ADDRdpDATA (ADDR:DATA)");
            Console.Error.WriteLine("  --address A   device address sent in the request (default: none)");
            Console.Error.WriteLine("  --level N     access level for programming mode (AccessLevels: 0 = no password, 1 = P1)");
            Console.Error.WriteLine("  --p1 PW       P1 password");
            Console.Error.WriteLine("  --frame N     bytes read with one R1 (default 16)");
            Console.Error.WriteLine("  --symbols DIR symbol folder: the file named from the meter's version (FF01) is loaded from it");
            return 2;
        }
    }
}
