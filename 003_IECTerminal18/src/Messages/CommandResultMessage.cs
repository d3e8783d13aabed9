/*
 * Message carrying a command result as a single string.
 */
namespace IECTerminal18.Messages
{
    public class CommandResultMessage
    {
        public string Result { get; set; }
    }
}
