namespace Ralvenor.Comms.IEC62056P21.Script.Interfaces
{
    /// <summary>
    /// Asks the user for a value while a script runs.
    /// </summary>
    public interface IIECScriptInput
    {
        /// <summary>
        /// Input method that will turn of timeout detection inside script execution
        /// </summary>
        /// <param name="parameter">
        ///   0: message.
        ///   1: title.
        /// </param>
        /// <returns></returns>
        string GetInput(string[] parameter); // message, title          
    }
}
