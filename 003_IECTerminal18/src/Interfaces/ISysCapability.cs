using System.Threading.Tasks;
using IECTerminal18.Models;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// Interface to manage the system capabilities.
    /// (FTDI driver, COM ports)
    /// </summary>
    public interface ISysCapability
    {
        /// <summary>
        /// Shows whether the FTDI driver and COM ports can be used.
        /// </summary>
        bool IsFTDIAvailable { get; }
        bool IsCOMAvailable { get; }
        /// <summary>
        /// Holds the ports from the latest search or reload.
        /// </summary>
        SerialItem[] ComPorts { get; }

        SerialItem[] ReloadComPorts();

        /// <summary>
        /// Async forms of port discovery, each returning the ports found.
        /// </summary>
        Task<SerialItem[]> SearchPortsAsync();
        Task<SerialItem[]> ReloadComPortsAsync();
    }
}
