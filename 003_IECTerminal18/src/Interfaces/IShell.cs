namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Shell operaions interface.
    /// </summary>
    public interface IShell
    {
        /// <summary>
        /// Closes the application through the shell.
        /// </summary>
        void ApplicationClose();
    } 
}
