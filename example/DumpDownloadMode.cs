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

        /// <summary>
        /// Runs "dump" or "download"; the words are the meter and the mode's own words in order.
        /// </summary>
        private static int DumpDownload(Arguments arguments)
        {
            List<string> words = arguments.Words;

            int count = 0;
            DumpFormats dumpFormat = DumpFormats.W1dpADDRdpDATA;
            DownloadFormats downloadFormat = DownloadFormats.Standard;
            if (arguments.Mode == "dump" && !(words.Count == 5
                && int.TryParse(words[3], NumberStyles.None, CultureInfo.InvariantCulture, out count)
                && Enum.TryParse(words[4], true, out dumpFormat) && Enum.IsDefined(typeof(DumpFormats), dumpFormat)))
                return Usage();
            if (arguments.Mode == "download" && !(words.Count == 3
                && Enum.TryParse(words[1], true, out downloadFormat) && Enum.IsDefined(typeof(DownloadFormats), downloadFormat)))
                return Usage();

            using (CompositionContainer container = Compose())
            {
                IIECClient client = container.GetExportedValue<IIECClient>();
                return Run(client, () =>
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
                });
            }
        }
    }
}
