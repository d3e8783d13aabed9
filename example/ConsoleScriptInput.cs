// The library's example: the operator input of a script (INPUT.RUN) read from the console. The
// terminal supplies a dialog instead (its ScriptInputService).
using System;
using System.ComponentModel.Composition;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Example
{
    /// <summary>
    /// Shows the prompt (parameter 0) and returns the line typed, or "" at the end of the input.
    /// </summary>
    [Export(typeof(IIECScriptInput))]
    public class ConsoleScriptInput : IIECScriptInput
    {
        public string GetInput(string[] parameter)
        {
            Console.Write("{0}: ", parameter[0]);
            string line = Console.ReadLine() ?? string.Empty;
            // Typed input ends its own line; input from a file or pipe is shown as it was read.
            if (Console.IsInputRedirected)
                Console.WriteLine(line);
            return line;
        }
    }
}
