/*
 * Runs each meter protocol command the terminal offers (readout, the R, W and E commands, dumps,
 * downloads and scripts) on a thread-pool task and reports its outcome. Every command follows one
 * pattern: set the shared application status to Processing, build fresh protocol, I/O and symbol
 * contexts from the current user settings, optionally record the command, call the injected
 * client, then set Ready or Error and trace the result. Settings are read again on every call, so
 * a changed setting applies to the next command. Progress from the client passes through
 * OnIECServiceProgress, which forwards function progress to the caller and sends everything else
 * to the tracer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IECTerminal18.Interfaces;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Client.Models;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;
using Ralvenor.Comms.IEC62056P21.SymFile;
using Ralvenor.Comms.IEC62056P21.Trace;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Models;
using PgData = Ralvenor.Comms.IEC62056P21.PgData;

namespace IECTerminal18.Services
{
    /// <summary>
    /// MEF exports this class as the IIECService implementation, so the composition container
    /// creates it and supplies the constructor imports.
    /// </summary>
    [Export(typeof(IIECService))]
    public class IECService : IIECService
    {

        /// <summary>
        /// Set only by the constructor. Every status and error line, and all non-function progress
        /// from the client, goes through this tracer.
        /// </summary>
        public IIECTracer Tracer { get; private set; }

        /// <summary>
        /// The protocol client that does all meter communication. Every command method calls it
        /// with a newly built IECClientContext.
        /// </summary>
        private readonly IIECClient _Client;
        /// <summary>
        /// The script runner used by ExecuteScriptAsync and StopScriptExecution. It receives
        /// _Client so the script can issue its own commands.
        /// </summary>
        private readonly IIECScript _Script;
        /// <summary>
        /// Used only by SetupIOContext to find the configured serial port among the ports it lists.
        /// </summary>
        private readonly ISysCapability _SysCapability;
        /// <summary>
        /// A single status object that every command writes to: Processing at the start, then Ready
        /// or Error. ExecuteScriptAsync later reads the state back to decide whether the script
        /// succeeded.
        /// </summary>
        private readonly IAppStatus _AppStatus;
        /// <summary>
        /// Records single commands together with their protocol context. Readout and the R, W and E
        /// methods call it; dump, download and script execution do not.
        /// </summary>
        private readonly IIECScriptRecorder _Recorder;

        /// <summary>
        /// MEF calls this constructor with the imported services. It only stores them, so nothing
        /// is read from the settings until a command runs.
        /// </summary>
        [ImportingConstructor]
        public IECService(IIECClient client,
            IIECScript script,
            IAppStatus appStatus,
            ISysCapability sysCapability,
            IIECScriptRecorder recorder,
            IIECTracer tracer)
        {
            _Client = client;
            _Script = script;
            _AppStatus = appStatus;
            _SysCapability = sysCapability;
            _Recorder = recorder;
            Tracer = tracer;
        }

        /// <summary>
        /// Runs a data readout with the caller-chosen mode character Y. It passes -1 as the block
        /// size and never sends a break afterwards. The task returns null when a client or general
        /// error is caught; context-setup errors fault the task instead.
        /// </summary>
        public Task<RDataMessage> ReadoutAsync(char Y, string description, IProgress<PgData> progress)
        {
            // Declared outside the lambda and captured by it. It stays null unless _Client.Readout
            // returns, and that null is what the task yields after a swallowed error.
            RDataMessage resp = null;
            // The whole command runs on a thread-pool thread, so status updates and traces come
            // from that thread and not from the caller's.
            return Task.Run(() =>
            {
                try
                {
                    // Set before any context is built, so a failure while reading settings still
                    // moves the status from Processing to Error.
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Any exception while reading the settings is rethrown as
                    // CommandContextException, which the first catch below passes to the awaiting
                    // caller.
                    IECPTContext ptContext = SetupPTContext(Y, -1, false);
                    // The wrapper receives OnIECServiceProgress and the caller's progress.
                    // OnIECServiceProgress takes a PgData plus that progress, so only
                    // function-kind updates reach the caller and the rest go to the tracer.
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);


                    // Recording happens before the client call, so the command is recorded even
                    // when the exchange with the meter fails.
                    _Recorder.RecordRO(description, ptContext);

                    // The I/O and symbol contexts are built inside the initializer. An invalid
                    // port setting therefore throws CommandContextException here, before the
                    // client is called.
                    resp = _Client.Readout(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, subProgress);

                    // Reached only when nothing above threw. The state is then traced as text, for
                    // example "Ready".
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    // Context errors come from the settings, not from the line to the meter. Only
                    // the state changes, no communication is closed, and the rethrow faults the
                    // returned task.
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    // Client protocol errors are reported through the status message and then
                    // swallowed, so the awaiting caller gets a completed task with a null result
                    // rather than an exception.
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    // Any other failure also sets Error with the exception text, and the task
                    // still completes with null.
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    // Only this unexpected-error path closes the connection; client protocol
                    // errors leave it to the client. If the close itself throws, that exception
                    // escapes and faults the task.
                    ErrorCloseCommunication();
                }
                // Holds the client's result on success, or null after a caught client or general
                // error.
                return resp;
            });
        }

        /// <summary>
        /// Reads count items starting at address with the R1 command and returns the client's array
        /// of answers. When sendBreakAtEnd is true, a break follows a successful read.
        /// </summary>
        public Task<ADataMessage[]> R1Async(string address, int count, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage[] resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // The one-argument overload uses the data-readout mode character and block
                    // size -1. It also stores sendBreakAtEnd in the context that the client
                    // receives.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The address and count are recorded with the context exactly as the caller
                    // supplied them.
                    _Recorder.RecordR1(description, ptContext, address, count);


                    // The array is stored only if R1 returns normally. If the following Break
                    // throws, the catches still yield null.
                    resp = _Client.R1(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, address, count, subProgress);
                    // A break is sent only after a successful R1. When R1 throws, control skips
                    // straight to the catches.
                    if (sendBreakAtEnd)
                    {
                        // Uses the same wrapped progress, so traffic during the break is traced
                        // just like the command itself.
                        _Client.Break(subProgress);
                    }

                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// R2 command with a code and a data string. Its flow matches R1Async, including the
        /// optional break and the null result after a swallowed error.
        /// </summary>
        public Task<ADataMessage> R2Async(string code, string data, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Data-readout mode and no block size, just as for R1.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The code and data are recorded before the client call.
                    _Recorder.RecordR2(description, ptContext, code, data);

                    resp = _Client.R2(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, subProgress);
                    // Break only on success and only when the caller asked for it. The context
                    // also carries the same flag.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    // Context-setup failure: the state changes, the error is traced and rethrown,
                    // and the connection is left alone.
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    // Unexpected errors close the connection through the client before the task
                    // completes with null.
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// R4 command. Its signature and flow are the same as R2Async; only the client method and
        /// the recorder entry differ.
        /// </summary>
        public Task<ADataMessage> R4Async(string code, string data, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Data-readout mode with block size -1, the same as the other single-message
                    // commands.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // Uses the R4 recorder entry, so a replayed recording issues R4 and not R2.
                    _Recorder.RecordR4(description, ptContext, code, data);

                    resp = _Client.R4(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, subProgress);
                    // Optional break, sent only after R4 has returned a response.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    // A client protocol error ends with Error plus a message, and the task yields
                    // null.
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// R5 command with an additional tag. It differs from R2Async in taking a tag and in
        /// applying a separate W5-password setting to the context.
        /// </summary>
        public Task<ADataMessage> R5Async(string code, string data, string tag, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // The context is built first, and the W5-password switch is then overwritten
                    // on the instance that both the recorder and the client receive.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    // R5 has its own setting for this flag, separate from the ones that R6 and W5
                    // use.
                    ptContext.UsePasswordW5 = Properties.Settings.Default.CR5UsePasswordW5;
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // Recording happens after the flag is set, so the recorded context reflects
                    // the same choice the client uses.
                    _Recorder.RecordR5(description, ptContext, code, data, tag);


                    // The tag travels to the client next to code and data. This service does not
                    // validate it; CheckTag is available to callers for that.
                    resp = _Client.R5(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, tag, subProgress);
                    // As in the other commands, the break follows only a successful R5.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// R6 command. It mirrors R5Async, but its W5-password flag comes from its own setting.
        /// </summary>
        public Task<ADataMessage> R6Async(string code, string data, string tag, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    // Reads CR6UsePasswordW5, so R5 and R6 can be configured independently.
                    ptContext.UsePasswordW5 = Properties.Settings.Default.CR6UsePasswordW5;
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // Recorded with the tag and with the context that already carries the R6
                    // password choice.
                    _Recorder.RecordR6(description, ptContext, code, data, tag);


                    resp = _Client.R6(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, tag, subProgress);
                    // The break is skipped when R6 throws, because control jumps to the catches
                    // first.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// W1 write of data at address. It returns the client's single answer message, or null
        /// after a caught client or general error.
        /// </summary>
        public Task<ADataMessage> W1Async(string address, string data, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Data-readout mode without a block size. W1 uses the same context shape as
                    // the reads.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The address and data are recorded before anything is written, so a failed
                    // write is recorded as well.
                    _Recorder.RecordW1(description, ptContext, address, data);

                    // The I/O and symbol contexts are built here. A missing serial port or driver
                    // fails at this point, before any write is sent.
                    resp = _Client.W1(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, address, data, subProgress);
                    // Optional break after a successful write.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// W2 write with a code and a data string. Same flow as W1Async apart from the client
        /// method and the recorder entry.
        /// </summary>
        public Task<ADataMessage> W2Async(string code, string data, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // The same single-message context as W1.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The W2 recorder entry keeps replays distinct from W1.
                    _Recorder.RecordW2(description, ptContext, code, data);

                    resp = _Client.W2(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, subProgress);
                    // The break is sent only when requested and only after W2 returns.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// E2 command with a code and a data string. Same structure as W2Async, using the client's
        /// E2 and the matching recorder entry.
        /// </summary>
        public Task<ADataMessage> E2Async(string code, string data, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Data-readout mode with block size -1 and the caller's break flag.
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The command is recorded before it is sent to the meter.
                    _Recorder.RecordE2(description, ptContext, code, data);

                    resp = _Client.E2(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, subProgress);
                    // Break only after a successful E2 and only if sendBreakAtEnd is set.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// W4 write that, unlike the other single commands, takes a caller-supplied block size and
        /// a fixed mode character instead of the data-readout one.
        /// </summary>
        public Task<ADataMessage> W4Async(string code, string data, int blocksize, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // The blocksize argument goes straight into ProtBlockSize. FrameSize is still
                    // taken from the settings.
                    IECPTContext ptContext = SetupPTContext(Characters.MODE_CTRL_PROGMODE, blocksize, sendBreakAtEnd); // ModeY is always '1' with W4
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The recorded context contains the caller's block size, so a replay uses the
                    // same block size.
                    _Recorder.RecordW4(description, ptContext, code, data);


                    resp = _Client.W4(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, subProgress);
                    // Optional break after W4 returns.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }

        /// <summary>
        /// W5 write with a tag. Its W5-password flag comes from CW5UsePasswordW5 and is applied
        /// after the context is built.
        /// </summary>
        public Task<ADataMessage> W5Async(string code, string data, string tag, bool sendBreakAtEnd, string description, IProgress<PgData> progress)
        {
            ADataMessage resp = null;
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    IECPTContext ptContext = SetupPTContext(sendBreakAtEnd);
                    // Set before recording and sending, so both see the same password choice.
                    ptContext.UsePasswordW5 = Properties.Settings.Default.CW5UsePasswordW5;
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // Records the code, data and tag for this write.
                    _Recorder.RecordW5(description, ptContext, code, data, tag);


                    resp = _Client.W5(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, code, data, tag, subProgress);
                    // The break follows only a successful W5.
                    if (sendBreakAtEnd)
                    {
                        _Client.Break(subProgress);
                    }
                    _AppStatus.UpdateState(AppStates.Ready);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
                return resp;
            });
        }


        /// <summary>
        /// Dumps count items starting at address into filePathName in the given format. It takes a
        /// cancellation token and always sends a break when the dump succeeds. The task has no
        /// result; client errors are reported only through the status.
        /// </summary>
        public Task DumpAsyn(string filePathName, string address, int count, DumpFormats format, string description, IProgress<PgData> progress, CancellationToken cancellationToken)
        {
            // Passing the token to Task.Run means the lambda never starts if the token is already
            // cancelled when the task is scheduled; the task is then cancelled instead.
            return Task.Run(() =>
                {
                    try
                    {
                        _AppStatus.UpdateState(AppStates.Processing);
                        Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                        // The break flag in the context is false, because this method sends the
                        // break itself after the dump.
                        IECPTContext ptContext = SetupPTContext(Characters.MODE_CTRL_PROGMODE, Properties.Settings.Default.ProtFrameSize, false); // use ModeY = 1, hard wired to use block transfer!
                        IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                        // The token also goes to the client, which can therefore stop a dump that
                        // is already running. This call is not recorded.
                        _Client.Dump(new IECClientContext
                        {
                            PTContext = ptContext,
                            IOContext = SetupIOContext(),
                            SymbolContext = SetupSYContext()
                        }, filePathName, address, count, format, subProgress, cancellationToken);
                        // An unconditional break after a completed dump. It runs on the same
                        // thread, after the file has been written by the client.
                        _Client.Break(subProgress);
                        // Ready is set only after the break has succeeded. A break failure falls
                        // into the catches and leaves Error.
                        _AppStatus.UpdateState(AppStates.Ready);

                        Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));

                    }
                    catch (Exceptions.CommandContextException exc)
                    {
                        _AppStatus.UpdateState(AppStates.Error);
                        Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                        throw;
                    }
                    catch (IECClientException exc)
                    {
                        _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                        Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    }
                    catch (Exception exc)
                    {
                        _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                        Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                        ErrorCloseCommunication();
                    }
                }, cancellationToken
            );
        }

        /// <summary>
        /// Downloads the file at filePathName using the client's DownloadVader routine. Context and
        /// break handling are the same as in DumpAsyn.
        /// </summary>
        public Task DownloadVaderAsync(string filePathName, string description, IProgress<PgData> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Block size and frame size both come from ProtFrameSize here.
                    IECPTContext ptContext = SetupPTContext(Characters.MODE_CTRL_PROGMODE, Properties.Settings.Default.ProtFrameSize, false); // use ModeY = 1, hard wired to use block transfer!
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The token lets the client stop mid-transfer. This download is not recorded.
                    _Client.DownloadVader(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, filePathName, subProgress, cancellationToken);
                    // The break is always sent after a successful download.
                    _Client.Break(subProgress);
                    _AppStatus.UpdateState(AppStates.Ready);

                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));

                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
            }, cancellationToken
            );
        }

        /// <summary>
        /// Downloads the file at filePathName using the client's standard download routine. In
        /// every other respect it matches DownloadVaderAsync.
        /// </summary>
        public Task DownloadStandardAsync(string filePathName, string description, IProgress<PgData> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // The same block-transfer context as the other download and the dump.
                    IECPTContext ptContext = SetupPTContext(Characters.MODE_CTRL_PROGMODE, Properties.Settings.Default.ProtFrameSize, false); // use ModeY = 1, hard wired to use block transfer!
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);
                    // The transfer runs synchronously on the task thread until the client returns
                    // or throws.
                    _Client.DownloadStandard(new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, filePathName, subProgress, cancellationToken);
                    // As with the other transfers, the break is sent unconditionally on success,
                    // before Ready is set.
                    _Client.Break(subProgress);
                    _AppStatus.UpdateState(AppStates.Ready);

                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));

                }
                catch (Exceptions.CommandContextException exc)
                {
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    throw;
                }
                catch (IECClientException exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (Exception exc)
                {
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                    ErrorCloseCommunication();
                }
            }, cancellationToken
            );
        }

        /// <summary>
        /// Delegates straight to the client without changing the status or tracing, and returns the
        /// client's own task.
        /// </summary>
        public Task BreakAsync(IProgress<PgData> progress)
        {
            return _Client.BreakAsync(progress);
        }

        /// <summary>
        /// The synchronous break, also without any status update. Command methods use this form
        /// internally after their work is done.
        /// </summary>
        public void Break(IProgress<PgData> progress)
        {
            _Client.Break(progress);
        }

        /// <summary>
        /// Executes the script file through _Script using a data-readout context. Every exception
        /// is caught here, so the returned task never faults from script errors; success or failure
        /// is visible only in the status and in the trace.
        /// </summary>
        public Task ExecuteScriptAsync(string filePathName, string description, IProgress<PgData> progress)
        {
            return Task.Run(() =>
            {
                try
                {
                    _AppStatus.UpdateState(AppStates.Processing);
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, description));
                    // Uses the frame size as the block size although the mode is data readout.
                    // Commands issued by the script start from this context.
                    IECPTContext ptContext = SetupPTContext(Characters.MODE_CTRL_DATAREADOUT, Properties.Settings.Default.ProtFrameSize, false); // use ModeY = '0'
                    IECServiceProgress<PgData, IProgress<PgData>> subProgress = new IECServiceProgress<PgData, IProgress<PgData>>(OnIECServiceProgress, progress);

                    // The script receives the client itself as well as the context, so it issues
                    // its commands directly, without going through this service's methods or the
                    // recorder.
                    _Script.Execute(_Client, new IECClientContext
                    {
                        PTContext = ptContext,
                        IOContext = SetupIOContext(),
                        SymbolContext = SetupSYContext()
                    }, filePathName, subProgress);
                    // Ready here is what the finally block reads to report SUCCESS.
                    _AppStatus.UpdateState(AppStates.Ready);
                }
                catch (Exceptions.CommandContextException exc)
                {
                    // Unlike the single commands, a context error is not rethrown here, and the
                    // status message is left unchanged.
                    _AppStatus.UpdateState(AppStates.Error);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                catch (AggregateException exc)
                {
                    // Only the first inner exception is reported. For example, an aggregate with
                    // two inner errors shows just the first one's message.
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.InnerExceptions[0].Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.InnerExceptions[0].Message));
                }
                catch (Exception exc)
                {
                    // Other errors set Error with their message. No ErrorCloseCommunication is
                    // called on this path.
                    _AppStatus.UpdateStateAndMessage(AppStates.Error, exc.Message);
                    Tracer.Trace((int)ITraceLevels.L0_ERROR, Tracer.CreateMessage(_AppStatus.SourceName, exc.Message));
                }
                finally
                {
                    // Runs on every exit path. The state is Ready only when Execute returned
                    // normally, so every caught error produces "ERROR".
                    string msg = string.Format("End script: {0} - {1}", DateTime.Now.ToString(), _AppStatus.State == AppStates.Ready ? "SUCCESS" : "ERROR");
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, msg));
                    Tracer.Trace((int)ITraceLevels.L1_INFO, Tracer.CreateMessage(_AppStatus.SourceName, _AppStatus.State.ToString()));
                }
            });
        }

        /// <summary>
        /// Asks the script runner to stop; it does not wait for ExecuteScriptAsync to finish.
        /// </summary>
        public void StopScriptExecution(IProgress<PgData> progress)
        {
            _Script.StopExecution();
        }

        /// <summary>
        /// Public so callers can force the connection closed. Inside this class it runs only from
        /// the unexpected-error catch of each command.
        /// </summary>
        public void ErrorCloseCommunication()
        {
            _Client.ErrorCloseCommunication();
        }

        /// <summary>
        /// Builds all three contexts from the current settings without running a command:
        /// data-readout mode, block size -1 and no break. Setup errors reach the caller directly as
        /// CommandContextException, because nothing here is wrapped in a task.
        /// </summary>
        public IECClientContext GetClientContext()
        {
            return new IECClientContext
            {
                IOContext = SetupIOContext(),
                SymbolContext = SetupSYContext(),
                PTContext = SetupPTContext(false)
            };
        }

        /// <summary>
        /// Gives callers the same client instance this service uses, so commands made through it
        /// skip the status updates and the recording.
        /// </summary>
        public IIECClient GetClient()
        {
            return _Client;
        }

        /// <summary>
        /// Read from the client on every access.
        /// </summary>
        public IIECPhysicalIO PhysicalIO { get { return _Client.PhysicalIO; } }

        /// <summary>
        /// Handles every progress report the client makes through the wrapper. The second parameter
        /// is the caller's progress object, not a further wrapper.
        /// </summary>
        private void OnIECServiceProgress(PgData progress, IProgress<PgData> subProgress)
        {
            // Function-kind reports are the only ones passed on to the caller; they are not
            // traced.
            if (progress.Kind == PgData.Kinds.Func)
            {
                subProgress.Report(progress);
                return;
            }
            // Process trace data
            if (progress.Value != null)
            {
                // Trace reports that carry a byte array as their value are written as hex, which
                // keeps raw frames readable in the trace.
                byte[] bytes;
                // A Value of any other type falls through to the text message below.
                if ((bytes = progress.Value as byte[]) != null)
                {
                    // Keeps the report's own level, source, timestamp and direction rather than
                    // this service's SourceName.
                    Tracer.Trace(Tracer.CreateHexMessage(progress.Level, progress.Source, bytes, progress.Timestamp, progress.Direction));
                    return;
                }
            }
            // Plain text trace, also with the report's own metadata. This path is used when Value
            // is null or is not a byte array.
            Tracer.Trace(Tracer.CreateMessage(progress.Level, progress.Source, progress.Message, progress.Timestamp, progress.Direction));
        }

        /// <summary>
        /// Both format lists are read from the client on every access.
        /// </summary>
        public List<DownloadFormatItem> DownloadFormatList => _Client.DownloadFormatList;
        public List<DumpFormatItem> DumpFormatList => _Client.DumpFormatList;

        /// <summary>
        /// Address validation is left entirely to the client; the string it returns is passed back
        /// unchanged.
        /// </summary>
        public string CheckAddress(string address)
        {
            return _Client.CheckAddress(address);
        }
        /// <summary>
        /// Value validation, delegated to the client in the same way.
        /// </summary>
        public string CheckValue(string val)
        {
            return _Client.CheckValue(val);
        }
        /// <summary>
        /// Tag validation for the R5, R6 and W5 commands, delegated to the client.
        /// </summary>
        public string CheckTag(string tag)
        {
            return _Client.CheckTag(tag);
        }

        // ################## private ##########################################
        private IECSymContext SetupSYContext()
        {
            try
            {
                // Symbols are always enabled and the backup address is always off. Only the
                // folder, the file name and the two R2 options come from the settings.
                return new IECSymContext()
                {
                    SymbolFileFolder = Properties.Settings.Default.AppSymbolFolder,
                    SymbolFileName = Properties.Settings.Default.AppSymbolFileName,
                    UseSymbols = true,
                    R2AutoLoadFile = Properties.Settings.Default.AppR2SymbolFileAutoLoad,
                    R2UseSubVersion = Properties.Settings.Default.AppR2SymbolFileSubVersion,
                    UseBackupAddress = false
                };
            }
            catch (Exception exc)
            {
                // Any settings failure becomes a CommandContextException carrying the original
                // message. The original exception's inner exception, not the exception itself,
                // becomes the new inner one.
                throw new Exceptions.CommandContextException(exc.Message, exc.InnerException);
            }
        }

        /// <summary>
        /// Builds the connection description from the channel setting. Ethernet uses "host:port",
        /// Serial uses a COM name derived from the matching port's serial number, and any other
        /// channel leaves Port and Description unset.
        /// </summary>
        private IECIOContext SetupIOContext()
        {
            try
            {
                IECIOContext ctx = new IECIOContext();
                // The integer settings are cast directly to the enums; no range check is done
                // here.
                ctx.Channel = (ComChannels)Properties.Settings.Default.ComChannel;
                ctx.PortType = (ComPortTypes)Properties.Settings.Default.ComPortType;
                if (ctx.Channel == ComChannels.Ethernet)
                {
                    // For example, address "localhost" and port 8000 give "localhost:8000", which
                    // is also used as the description.
                    ctx.Port = String.Format("{0}:{1}", Properties.Settings.Default.ComTcpAddress, Properties.Settings.Default.ComTcpPort);
                    ctx.Description = ctx.Port;
                }
                else if (ctx.Channel == ComChannels.Serial)
                {
                    // Matches the configured port name against the ports the system capability
                    // lists. If there is no match, FirstOrDefault gives null and the error below
                    // is thrown.
                    Models.SerialItem comItem = _SysCapability.ComPorts.Where(p => p.PortName == Properties.Settings.Default.ComPort).FirstOrDefault();
                    if (comItem != null)
                    {
                        // The port is usable only when a serial number was found. An empty or null
                        // serial number means the driver-specific error is thrown.
                        if (!String.IsNullOrEmpty(comItem.SerialNumber))
                        {
                            // For example, a serial number of "7" produces "COM7" as the port.
                            ctx.Port = String.Format("COM{0}", comItem.SerialNumber);
                        }
                        else
                        {
                            // This CommandContextException is caught by the catch below and
                            // rewrapped with the same message, so callers see the localized text
                            // unchanged.
                            throw new Exceptions.CommandContextException(String.Format(Properties.Resources.CmdContext_Error_NoVCPDriver, comItem.PortName));
                        }
                    }
                    else
                    {
                        // No configured port matched any listed port.
                        throw new Exceptions.CommandContextException(Properties.Resources.CmdContext_Error_NoComPort);
                    }
                    // The description keeps the configured port name, while Port holds the derived
                    // COM name, so the two can differ.
                    ctx.Description = comItem.PortName;
                }
                // Echo and RTS come from the settings for every channel, including Ethernet.
                ctx.HasEcho = Properties.Settings.Default.ComPortEcho;
                ctx.SetRTS = Properties.Settings.Default.ComPortRTS;
                return ctx;
            }
            catch (Exception exc)
            {
                // Rewraps setup errors, including the ones thrown above, so every failure here
                // reaches the command methods as CommandContextException.
                throw new Exceptions.CommandContextException(exc.Message, exc.InnerException);
            }
        }

        /// <summary>
        /// Shortcut for single-message commands: data-readout mode and block size -1.
        /// </summary>
        private IECPTContext SetupPTContext(bool sendBreakAtEnd)
        {
            return SetupPTContext(Characters.MODE_CTRL_DATAREADOUT, -1, sendBreakAtEnd); // -1 => not used!
        }

        /// <summary>
        /// Builds the protocol context that carries every setting the client needs for one
        /// exchange. Y and blockSize come from the caller; everything else comes from the settings,
        /// including all eight password values passed to IECPassword.
        /// </summary>
        private IECPTContext SetupPTContext(char Y, int blockSize, bool sendBreakAtEnd)
        {
            // Created before the try. Only the assignments below can fail and be rewrapped.
            IECPTContext ptContext = new IECPTContext();
            try
            {
                // The larger of the two log levels. For example, GUI 1 and file 3 give 3, so the
                // client reports detail for the more verbose of the two destinations.
                ptContext.ProgressLevel = Math.Max(Properties.Settings.Default.AppLogLevelGUI, Properties.Settings.Default.AppLogLevelFile);
                // The access level is cast straight from an integer setting.
                ptContext.AccessLevel = (AccessLevels)Properties.Settings.Default.ProtAccessLevel;
                ptContext.ComMaxBaudrate = Properties.Settings.Default.ComMaxBaudrate;
                ptContext.ComReactionTimeMS = Properties.Settings.Default.ProtReactionTimeMS;
                ptContext.ComBdSwitchOffset = Properties.Settings.Default.ComBdSwitchOffset;
                ptContext.ComTriesMax = Properties.Settings.Default.ComTrialsMax;
                ptContext.ComStartBaudrate = Properties.Settings.Default.ComStartBaudrate;
                ptContext.ComMaxBaudrate = Properties.Settings.Default.ComMaxBaudrate;
                ptContext.DeviceAddress = Properties.Settings.Default.ProtDeviceAddress;
                // The caller's mode character is stored unchanged; nothing here checks it.
                ptContext.ModeControlCharY = Y;
                // Stored so the client can see it. The command methods still send the break
                // themselves after the call.
                ptContext.SendBreakAtEnd = sendBreakAtEnd;
                // The password values are handed over in pairs, each paired with its matching V
                // setting, in the order the constructor expects.
                ptContext.Password = new IECPassword(
                    Properties.Settings.Default.ProtPasswordP1,
                    Properties.Settings.Default.ProtPasswordP1V,
                    Properties.Settings.Default.ProtPasswordP2,
                    Properties.Settings.Default.ProtPasswordP2V,
                    Properties.Settings.Default.ProtPasswordW5,
                    Properties.Settings.Default.ProtPasswordW5V,
                    Properties.Settings.Default.ProtPasswordTEA,
                    Properties.Settings.Default.ProtPasswordTEAV
                    );
                ptContext.ProtocolMode = (ProtocolModes)Properties.Settings.Default.ProtProtocolMode;
                // The value -1 comes from the shortcut overload; the block-transfer commands pass
                // a positive size here.
                ptContext.ProtBlockSize = blockSize;
                // FrameSize always comes from the settings, independent of the blockSize argument.
                ptContext.FrameSize = Properties.Settings.Default.ProtFrameSize;
                // When the ComChannel setting is Ethernet, the single TCP timeout setting serves as
                // both the first-byte and the inter-byte timeout. Every other channel uses the two
                // protocol timeout settings.
                if (Properties.Settings.Default.ComChannel == (int)ComChannels.Ethernet)
                {
                    ptContext.ComFirstByteTimeoutMS = Properties.Settings.Default.ComTcpTimeout;
                    ptContext.ComInterByteTimeoutMS = Properties.Settings.Default.ComTcpTimeout;
                }
                else
                {
                    ptContext.ComFirstByteTimeoutMS = Properties.Settings.Default.ProtFirstByteTimeoutMS;
                    ptContext.ComInterByteTimeoutMS = Properties.Settings.Default.ProtInterByteTimeoutMS;
                }
                ptContext.GetLogData();
                return ptContext;
            }
            catch (Exception exc)
            {
                // Any failure while reading settings becomes CommandContextException, which the
                // command methods rethrow to the caller.
                throw new Exceptions.CommandContextException(exc.Message, exc.InnerException);
            }
        }
    }
}
