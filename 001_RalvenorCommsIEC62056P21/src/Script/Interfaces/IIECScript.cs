using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Script.Interfaces
{
    /// <summary>
    /// Runs a script file against a client.
    /// </summary>
    public interface IIECScript
    {
        /// <summary>
        /// Runs the script file through iecClient, using clientContext for the link and the meter
        /// settings.
        /// </summary>
        void Execute(            
            IIECClient iecClient, 
            IECClientContext clientContext, 
            string scriptFilePathName, 
            System.IProgress<PgData> progress);
        Task ExecuteAsync(            
            IIECClient iecClient, 
            IECClientContext clientContext, 
            string scriptFilePathName, 
            System.IProgress<PgData> progress);
        /// <summary>
        /// Asks a running script to stop.
        /// </summary>
        void StopExecution();
    }
}
