// The example's script mode:
//   Example script HOST:PORT FILE [--address A] [--level N] [--p1 PW]
// runs the script FILE against the meter through IIECScript, composed through MEF as the terminal
// does, and prints each result and message the engine reports. INPUT.RUN reads the console.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Script;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Runs "script"; the words are the meter and the script file.
        /// </summary>
        private static int Script(Arguments arguments)
        {
            List<string> words = arguments.Words;
            if (words.Count != 2)
                return Usage();

            // As Compose, plus this example's own parts: the terminal's catalog holds its own
            // assembly too, where its script input lives. IECScript imports IIECScriptInput.
            AggregateCatalog catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(IIECClient).Assembly),
                new AssemblyCatalog(typeof(IIECTracer).Assembly),
                new AssemblyCatalog(typeof(ConsoleScriptInput).Assembly));
            using (CompositionContainer container = new CompositionContainer(catalog))
            {
                IIECClient client = container.GetExportedValue<IIECClient>();
                IIECScript script = container.GetExportedValue<IIECScript>();
                return Run(client, () =>
                {
                    // The terminal's script settings: mode Y '0', no break after each command, and
                    // at least progress level 2, from which the engine reports its results.
                    IECClientContext context = CreateContext(arguments);
                    context.PTContext.SendBreakAtEnd = false;
                    context.PTContext.ProgressLevel = 2;

                    script.ExecuteAsync(client, context, Path.GetFullPath(words[1]), new ScriptOutput()).GetAwaiter().GetResult();
                });
            }
        }

        /// <summary>
        /// Prints what the engine reports, on the script's thread so the order is kept: each result
        /// (as the terminal's script panel shows it) and, marked with "#", each command it runs. The
        /// client's own reports are left out.
        /// </summary>
        private sealed class ScriptOutput : IProgress<PgData>
        {
            public void Report(PgData value)
            {
                IECScriptResult result = value.Value as IECScriptResult;
                if (value.Kind == PgData.Kinds.TextResult && result != null)
                    Console.WriteLine(result.Result);
                else if (value.Source == IECScript.InstanceName && value.Message != null)
                    Console.WriteLine("# {0}", value.Message);
            }
        }
    }
}
