using System;
using System.Collections.Generic;
using System.Threading;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.SymFile.Interfaces;
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21.Client.Models;
using Ralvenor.Comms.IEC62056P21.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Client.Interfaces
{
    /// <summary>
    /// Iterface of IECClient core class
    /// GUI or installation application talk to client using this IF
    /// GUI does not know anything about messages and just call methods with 
    /// needed paramters
    /// This class is responsible to translate parameters to messages, sending messages, 
    /// waiting on reply
    /// and parsing reply and return all in method output clear
    /// </summary>
    public interface IIECClient
    {
        /// <summary>
        /// Symbol lookup that turns names into addresses for the read and write calls.
        /// </summary>
        IIECSymFile SymbolService { get; }
        /// <summary>
        /// Physical IO: serial port or ethernet
        /// </summary>
        IIECPhysicalIO PhysicalIO { get; set; }
        /// <summary>
        /// Readout the data 
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <returns></returns>
        RDataMessage Readout(IECClientContext iecClientContext, IProgress<PgData> progress);
        /// <summary>
        /// Readout the data async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <returns></returns>
        Task<RDataMessage> ReadoutAsync(IECClientContext iecClientContext, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented reading
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="addresses">addresses: [in] list of symbols addresses R1(0x15555)(0x15555)(0x15555)!\r\n</param>
        /// <returns></returns>
        ADataMessage[] R1(IECClientContext iecClientContext, string address, int count, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented reading async
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="addresses">addresses: [in] list of symbols addresses R1(0x15555)(0x15555)(0x15555)!\r\n</param>
        /// <returns></returns>
        Task<ADataMessage[]> R1Async(IECClientContext iecClientContext, string address, int count, IProgress<PgData> progress);
        /// <summary>
        /// Operand oriented reading
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">code: [in] e.g C.6.1.2.1</param>
        /// <param name="data">data: [in] e.g. 20190430 or 00, it can be empty string</param>
        /// <returns></returns>
        ADataMessage R2(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Oerand oriented reading async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">code: [in] e.g C.6.1.2.1</param>
        /// <param name="data">data: [in] e.g. 20190430 or 00, it can be empty string </param>
        /// <returns></returns>
        Task<ADataMessage> R2Async(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Format reading
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">Comma-separated list of character operand specifications
        /// <para>
        /// e.g.: 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T
        /// </para>
        /// </param>
        /// <param name="data">Comma-separated list of formatting commands, surrounded by brackets
        /// <para>
        /// e.g.: (*),(X(1,8,+),X(1,1,+))+"\r\n"
        /// </para></param>
        /// <returns></returns>
        ADataMessage R4(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Format reading async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">Comma-separated list of character operand specifications
        /// <para>
        /// e.g.: 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T
        /// </para>
        /// </param>
        /// <param name="data">Comma-separated list of formatting commands, surrounded by brackets
        /// <para>
        /// e.g.: (*),(X(1,8,+),X(1,1,+))+"\r\n"
        /// </para></param>
        /// <returns></returns>
        Task<ADataMessage> R4Async(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Direct readout of multiple Operands
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">list of codes e.g. 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T</param>
        /// <param name="data">Ignored</param>
        /// <param name="tag">tag e.g. W5</param>
        /// <returns></returns>
        ADataMessage R5(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Direct readout of multiple Operands
        /// Async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">list of codes e.g. 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T</param>
        /// <param name="data">Ignored</param>
        /// <param name="tag">tag e.g. W5</param>
        /// <returns></returns>
        Task<ADataMessage> R5Async(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Direct block reading
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">addresses</param>
        /// <param name="data">byte count</param>
        /// <param name="tag">R6</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage R6(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Async form of R6, with the same parameter meanings.
        /// </summary>
        Task<ADataMessage> R6Async(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented writing
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="address">symol address with bytecount e.g 0x15555 A  or 0x15555 04</param>
        /// <param name="data">string bytes to write e.g. 305 316 426 403</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W1(IECClientContext iecClientContext, string address, string data, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented writing async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="address">symol address with bytecount e.g 0x15555 A  or 0x15555 04</param>
        /// <param name="data">string bytes to write e.g. 305 316 426 403</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        Task<ADataMessage> W1Async(IECClientContext iecClientContext, string address, string data, IProgress<PgData> progress);
        /// <summary>
        /// Object oriented writing
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">single code e.g 0.0.1.29.4.201</param>
        /// <param name="data">data to write e,g 30 or 68B2E2B3B3B8B2B2E2A4AAB3BDEBBAA0 or "" or !</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W2(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Async form of W2, with the same parameter meanings.
        /// </summary>
        Task<ADataMessage> W2Async(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Operand oriented execution of command
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">single code e.g 0.0.1.29.4.201</param>
        /// <param name="data">data to execute e,g 30 or 68B2E2B3B3B8B2B2E2A4AAB3BDEBBAA0 or "" or !</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage E2(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Operand oriented execution of command : async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">single code e.g 0.0.1.29.4.201</param>
        /// <param name="data">data to execute e,g 30 or 68B2E2B3B3B8B2B2E2A4AAB3BDEBBAA0 or "" or !</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        Task<ADataMessage> E2Async(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Format Oriented writing
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">format line visible codes [W5 or W2]: e.g. (0.0.162.13.0.255)</param>
        /// <param name="data">format line data: e.g. (X(1,20,+)),X(1,40,-),$(1,50,+),T(96,30,+)) or ./-1234 or ""</param>
        /// <param name="progress">display progress</param>
        /// <returns></returns>
        ADataMessage W4(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Async form of W4, with the same parameter meanings.
        /// </summary>
        Task<ADataMessage> W4Async(IECClientContext iecClientContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Direct writing of multiple Operands
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="code">list of codes e.g. 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T</param>
        /// <param name="data">Comma-separated list of ASCII-HEX encoded data strings in round brackets without spaces e.g (305), (316), (426), (403)</param>
        /// <param name="tag">tag e.g. W5</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W5(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Async form of W5, with the same parameter meanings.
        /// </summary>
        Task<ADataMessage> W5Async(IECClientContext iecClientContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Enter programming mode
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage ProgrammingMode(IECClientContext iecClientContext, IProgress<PgData> progress);
        /// <summary>
        /// Enter programming mode async
        /// </summary>
        /// <param name="iecClientContext">iecClientContext: [in]</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        Task<ADataMessage> ProgrammingModeAsync(IECClientContext iecClientContext, IProgress<PgData> progress);
        /// <summary>
        /// Current state of meter: prog or readout
        /// </summary>
        bool IsProgrammingMode { get; }
        /// <summary>
        /// Terminate the meter by sending Break
        /// </summary>
        /// <param name="progress"></param>
        void Break(IProgress<PgData> progress = null);
        /// <summary>
        /// Terminate the meter by sending Break Async
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        Task BreakAsync(IProgress<PgData> progress = null);
        /// <summary>
        /// Close the connection with meter
        /// </summary>
        void CloseCommunication();
        /// <summary>
        /// Closes the link after a failure, without the normal sign-off.
        /// </summary>
        void ErrorCloseCommunication();
        /// <summary>
        /// Identification string the meter sent during sign-on.
        /// </summary>
        string FullIdentifier { get; }
        /// <summary>
        /// Checks and normalizes an address typed by the user; the result is used in place of the
        /// input.
        /// </summary>
        string CheckAddress(string value);
        /// <summary>
        /// Checks and normalizes a data value typed by the user.
        /// </summary>
        string CheckValue(string value);
        /// <summary>
        /// Checks and normalizes a command tag typed by the user.
        /// </summary>
        string CheckTag(string value);
        /// <summary>
        /// Return all defined format list
        /// </summary>
        List<DumpFormatItem> DumpFormatList { get; }
        /// <summary>
        ///  Dump in a file all bytes retrieved from device
        /// </summary>
        /// <param name="iecClientContext"></param>
        /// <param name="filePathName"></param>
        /// <param name="address"></param>
        /// <param name="count"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        Task DumpAsyn(IECClientContext iecClientContext, string filePathName, string address, int count, DumpFormats format, IProgress<PgData> progress,
            CancellationToken cancellationToken);
        /// <summary>
        /// Blocking form of DumpAsyn; count bytes from address are written to the file in the
        /// chosen format, and the token lets a long dump stop early.
        /// </summary>
        void Dump(IECClientContext iecClientContext, string filePathName, string address, int count, DumpFormats format, IProgress<PgData> progress,
    CancellationToken cancellationToken);
        /// <summary>
        /// Return all defined format list
        /// </summary>
        List<DownloadFormatItem> DownloadFormatList { get; }

        /// <summary>
        /// Download binary software  
        /// </summary>
        /// <param name="iecClientContext"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task DownloadStandardAsync(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Blocking form of DownloadStandardAsync, for files where each byte is written as two hex
        /// digits.
        /// </summary>
        void DownloadStandard(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Downloads a file in the Vader format; see DownloadFormats.Vader.
        /// </summary>
        Task DownloadVaderAsync(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress, CancellationToken cancellationToken);
        /// <summary>
        /// Blocking form of DownloadVaderAsync.
        /// </summary>
        void DownloadVader(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress, CancellationToken cancellationToken);

    }
}
