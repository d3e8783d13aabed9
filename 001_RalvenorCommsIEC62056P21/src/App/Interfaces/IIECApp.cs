using System;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;

namespace Ralvenor.Comms.IEC62056P21.App.Interfaces
{
    /// <summary>
    /// Interface of this class, GUI use it to communicate with secondary side
    /// GUI does not know anything about messages and just call methods with 
    /// needed paramters
    /// This class is responsible to translate parameters to messages, sending messages, 
    /// waiting on reply
    /// and parsing reply and return all in method output clear
    /// </summary>
    public interface IIECApp
    {
        /// <summary>
        /// Raised before the programming mode request is sent, so handlers can adjust the context.
        /// </summary>
        event EventHandler<IECAppContext> BevoreProgrammingModeSetEvent;
        /// <summary>
        /// Raised once the programming mode attempt has finished, with its result.
        /// </summary>
        event EventHandler<IECAppProgModeEventArgs> AfterProgrammingModeSetEvent;
        /// <summary>
        /// The transport must be set before any request is made.
        /// </summary>
        IIECPhysicalIO PhysicalIO { get; set; }
        /// <summary>
        /// Read readout the data from the device on the serial port
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <returns>
        ///     RspMsg
        /// </returns>
        RDataMessage Readout(IECAppContext iecContext, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented reading
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="addresses">addresses: [in] list of symbols addresses R1(0x15555)(0x15555)(0x15555)!\r\n</param>
        /// <returns></returns>
        ADataMessage[] R1(IECAppContext iecContext, string address, int count, IProgress<PgData> progress);
        /// <summary>
        /// Operand oriented reading
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">code: [in] e.g C.6.1.2.1</param>
        /// <param name="data">data: [in] e.g. 20190430 or 00, it can be empty string</param>
        /// <returns></returns>
        ADataMessage R2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Format reading
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">Comma-separated list of character operand specifications
        /// <para>
        /// e.g.: 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T
        /// </para>
        /// </param>
        /// <param name="data">Comma-separated list of formatting commands, surrounded by brackets
        /// <para>
        /// e.g.: (*),(X(1,8,+),X(1,1,+))+"\r\n"
        /// </para>
        /// </param>
        /// <returns></returns>
        ADataMessage R4(IECAppContext iecContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Direct readout of multiple Operands
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">list of codes e.g. 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T</param>
        /// <param name="data">Ignored</param>
        /// <param name="tag">tag e.g. W5</param>
        /// <returns></returns>
        ADataMessage R5(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Direct block reading
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">addresses</param>
        /// <param name="data">byte count</param>
        /// <param name="tag">R6</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage R6(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Block oriented writing
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="address">symol address with bytecount e.g 0x15555 A  or 0x15555 04</param>
        /// <param name="data">string bytes to write e.g. 305 316 426 403</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W1(IECAppContext iecContext, string address, string data, IProgress<PgData> progress);
        /// <summary>
        /// Object oriented writing
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">single code e.g 0.0.1.29.4.201</param>
        /// <param name="data">data to write e,g 30 or 68B2E2B3B3B8B2B2E2A4AAB3BDEBBAA0 or "" or !</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Execute Command
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">single code e.g 0.0.1.29.4.201</param>
        /// <param name="data">data to execute e,g 30 or 68B2E2B3B3B8B2B2E2A4AAB3BDEBBAA0 or "" or !</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage E2(IECAppContext iecContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Format Oriented writing
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">format line visible codes [W5 or W2]: e.g. (0.0.162.13.0.255)</param>
        /// <param name="data">format line data: e.g. (X(1,20,+)),X(1,40,-),$(1,50,+),T(96,30,+)) or ./-1234 or ""</param>
        /// <param name="progress">display progress</param>
        /// <returns></returns>
        ADataMessage W4(IECAppContext iecContext, string code, string data, IProgress<PgData> progress);
        /// <summary>
        /// Direct writing of multiple Operands
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="code">list of codes e.g. 0.0.0.0),(0.0.96.128.2.14),(0.0.96.128.2.15):T</param>
        /// <param name="data">Comma-separated list of ASCII-HEX encoded data strings in round brackets without spaces e.g (305), (316), (426), (403)</param>
        /// <param name="tag">tag e.g. W5</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage W5(IECAppContext iecContext, string code, string data, string tag, IProgress<PgData> progress);
        /// <summary>
        /// Mode E : Programming Mode
        /// </summary>
        /// <param name="iecContext">iecContext: [in]</param>
        /// <param name="progress"></param>
        /// <returns></returns>
        ADataMessage ProgrammingMode(IECAppContext iecContext, IProgress<PgData> progress);
        /// <summary>
        /// Send Break to device
        /// </summary>
        /// <param name="progress"></param>
        void Break(IProgress<PgData> progress);
        /// <summary>
        /// Async form of Break.
        /// </summary>
        System.Threading.Tasks.Task BreakAsync(IProgress<PgData> progress);
        /// <summary>
        /// True after ProgrammingMode has succeeded and before a Break or close.
        /// </summary>
        bool IsProgrammingMode { get; }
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

    }
}
