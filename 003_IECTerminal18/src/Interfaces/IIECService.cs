/*
 * Declares the terminal's IEC 62056-21 protocol service, exposing the tracer, physical I/O, client
 * and client context it works through. It offers a readout, a set of addressed command methods,
 * break, a dump from a start address and count in a chosen format, two download modes, and running
 * or stopping a script. Each of these operations reports through IProgress<PgData>, and only the
 * dump and download methods take a CancellationToken.
 */
using IECTerminal18.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Client.Models;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;

namespace IECTerminal18.Interfaces
{
    /// <summary>
    /// IEC protocol service interface.
    /// </summary>
    public interface IIECService
    {
        IIECTracer Tracer { get; }

        Task<RDataMessage> ReadoutAsync(
            char Y, string description, IProgress<PgData> progress);

        /// <summary>
        /// R1Async alone takes a count and returns an array of ADataMessage; the other command
        /// methods return one message.
        /// </summary>
        Task<ADataMessage[]> R1Async(
            string address, int count,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> W1Async(
            string address, string value,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> R2Async(
            string address, string value,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> E2Async(
            string address, string value,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> W2Async(
            string address, string value,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> R4Async(
            string address, string value,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        /// <summary>
        /// W4Async is the only command with a blockSize argument.
        /// </summary>
        Task<ADataMessage> W4Async(
            string address, string value, int blockSize,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        /// <summary>
        /// R5Async, W5Async and R6Async additionally take a tag string.
        /// </summary>
        Task<ADataMessage> R5Async(
            string address, string value, string tag,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> W5Async(
            string address, string value, string tag,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        Task<ADataMessage> R6Async(
            string address, string value, string tag,
            bool sendBreakAtEnd, string description, IProgress<PgData> progress);

        /// <summary>
        /// Break is offered both as an awaitable Task and as a synchronous call.
        /// </summary>
        Task BreakAsync(IProgress<PgData> progress);
        void Break(IProgress<PgData> progress);

        Task DumpAsyn(string filePathName, string address, int count,
            DumpFormats format, string description,
            IProgress<PgData> progress, CancellationToken cancellationToken);

        Task DownloadVaderAsync(string fileName,
            string description, IProgress<PgData> progress, CancellationToken cancellationToken);

        Task DownloadStandardAsync(string fileName,
            string description, IProgress<PgData> progress, CancellationToken cancellationToken);

        Task ExecuteScriptAsync(string filePathName, string description, IProgress<PgData> progress);

        void StopScriptExecution(IProgress<PgData> progress);

        void ErrorCloseCommunication();

        IIECPhysicalIO PhysicalIO { get; }
        List<DownloadFormatItem> DownloadFormatList { get; }
        List<DumpFormatItem> DumpFormatList { get; }
        /// <summary>
        /// The Check methods each take one string and return a string, for an address, a value or a
        /// tag.
        /// </summary>
        string CheckAddress(string address);
        string CheckValue(string val);
        string CheckTag(string tag);
        /// <summary>
        /// GetClient and GetClientContext hand out the IIECClient and IECClientContext instances to
        /// callers.
        /// </summary>
        IIECClient GetClient();
        IECClientContext GetClientContext();
    }
}
