/*
 * Adds symbol-file lookup on top of an IEC 62056-21 application layer (IIECApp), so callers can
 * name addresses by symbol and have sizes, formats and default data filled in. Each public command
 * takes its progress level from the context and traces the symbol context. It then detaches, and
 * sometimes re-attaches, the handler that loads a symbol file after programming mode. It resolves
 * the address through IIECSymFile, strips the address indicator and passes a fresh app context to
 * the matching IIECApp call. Async variants run that call on Task.Run. The download and dump
 * methods drive these same commands from a text file line by line, or over memory in frame-sized
 * chunks.
 */
namespace Ralvenor.Comms.IEC62056P21.Client
{
    #region Using

    using System;
    using System.IO;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;
    using Interfaces;
    using App;
    using App.Interfaces;
    using Protocol.Msg;
    using SymFile;
    using SymFile.Interfaces;
    using SymFile.Models;
    using Models;
    using Ralvenor.Comms.IEC62056P21.Interfaces;

    #endregion // Using

    /// <summary>
    /// Exported to MEF as IIECClient. An instance keeps state that carries from call to call: the
    /// progress level, which is mirrored into the app; at most one subscription of
    /// AfterProgrammingModeSetHandler on the app; and whatever symbol file that handler last loaded
    /// into the symbol service. A command therefore sees the effects of the commands made before it
    /// on the same instance.
    /// </summary>
    [Export(typeof(IIECClient))]
    public class IECClient : IIECClient, IProgressLevel
    {
        #region Constructors

        /// <summary>
        /// MEF supplies both services. ProgressDoLevel starts at 2. With that value the symbol-load
        /// message needs a ProgressLevel of 2 or more, while the trace lines, which are reported at
        /// level 3, already pass at a ProgressLevel of 1.
        /// </summary>
        [ImportingConstructor]
        public IECClient(IIECApp iecApp, IIECSymFile symbolService)
        {
            this._IECApp = iecApp;
            this._SymbolService = symbolService;
            this.ProgressDoLevel = 2;
        }

        #endregion // Constructors

        #region ProptertyTrace

        /// <summary>
        /// Source name put on every PgData this class reports, both trace lines and symbol-load
        /// messages.
        /// </summary>
        private static string InstanceName = "IECClient";

        #region Level

        /// <summary>
        /// Backing value for ProgressLevel. It starts at 0, which blocks every report until a
        /// command copies a level in from its context.
        /// </summary>
        private int _ProgressLevel = 0;

        /// <summary>
        /// The setter also pushes the value into the app through its IProgressLevel side, so the
        /// client and the app filter progress by the same number. Readout, ProgrammingMode and the
        /// R and W commands set it from PTContext.ProgressLevel before doing anything else, so the
        /// last command's context decides the level.
        /// </summary>
        public int ProgressLevel
        {
            get { return this._ProgressLevel; }
            set
            {
                this._ProgressLevel = value;

                ((IProgressLevel)this._IECApp).ProgressLevel = value;
            }
        }

        /// <summary>
        /// Threshold compared with ProgressLevel before reporting. Trace lines are reported one
        /// level above it and pass one level earlier than the symbol-load message.
        /// </summary>
        public int ProgressDoLevel { get; set; }

        #endregion // Level

        #endregion // ProptertyTrace

        #region Services

        /// <summary>
        /// Protocol layer that every command ends in. It also raises AfterProgrammingModeSetEvent,
        /// which this class attaches to and detaches from at the start of most commands.
        /// </summary>
        private IIECApp _IECApp;
        /// <summary>
        /// Resolves address text to SymbolItem entries. AfterProgrammingModeSetHandler reloads it
        /// when a symbol file name is derived from the FF01 answer.
        /// </summary>
        private IIECSymFile _SymbolService;

        /// <summary>
        /// Gives callers the same symbol service this client resolves through, including any file
        /// the handler loaded.
        /// </summary>
        public IIECSymFile SymbolService => this._SymbolService;

        #endregion // Services

        #region Property

        /// <summary>
        /// Passes straight through to the app; the client holds no I/O of its own.
        /// </summary>
        public IIECPhysicalIO PhysicalIO
        {
            get { return this._IECApp.PhysicalIO; }
            set { this._IECApp.PhysicalIO = value; }
        }

        /// <summary>
        /// These read-only values come from the app on each read; the client keeps no copy of its
        /// own.
        /// </summary>
        public bool IsProgrammingMode => this._IECApp.IsProgrammingMode;

        public string FullIdentifier => this._IECApp.FullIdentifier;

        #endregion //Property

        #region General

        public void Break(System.IProgress<PgData> progress)
        {
            this._IECApp.Break(progress);
        }

        /// <summary>
        /// Returns the app's task directly, without the Task.Run wrapper that the command methods
        /// use.
        /// </summary>
        public Task BreakAsync(System.IProgress<PgData> progress)
        {
            return this._IECApp.BreakAsync(progress);
        }

        public void CloseCommunication()
        {
            this._IECApp.CloseCommunication();
        }

        /// <summary>
        /// Also used by WritePdu when a part is not acknowledged, just before that group is sent
        /// again from its first part.
        /// </summary>
        public void ErrorCloseCommunication()
        {
            this._IECApp.ErrorCloseCommunication();
        }

        #endregion // General

        #region Commands

        #region IECClientContext

        /// <summary>
        /// Readout does no symbol lookup and leaves the symbol-loading subscription as the previous
        /// command set it; only the progress level is taken from the context.
        /// </summary>
        public RDataMessage Readout(IECClientContext iecClientContext, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            return this._IECApp.Readout(iecClientContext.CreateAppContext(), progress);
        }

        /// <summary>
        /// The progress level is set on the calling thread before the app call moves to the thread
        /// pool, so the threshold is in place while the readout reports.
        /// </summary>
        public async Task<RDataMessage> ReadoutAsync(IECClientContext iecClientContext, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            return await Task.Run<RDataMessage>(() =>
            {
                return this._IECApp.Readout(iecClientContext.CreateAppContext(), progress);
            });
        }

        /// <summary>
        /// Attaches the symbol-loading handler only when the symbol context asks for it, then
        /// enters programming mode through the app with a fresh app context.
        /// </summary>
        public ADataMessage ProgrammingMode(IECClientContext iecClientContext, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            // Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            // Removing a new delegate for the same method and target detaches the earlier
            // subscription. Together with the add below, this keeps the handler attached at most
            // once, however many commands run.
            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                // The handler finds the symbol context through the app context's UserData. It is
                // stored here, before CreateAppContext is called below, so that it travels with
                // the app context.
                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            return this._IECApp.ProgrammingMode(iecClientContext.CreateAppContext(), progress);
        }

        /// <summary>
        /// The handler and UserData are set on the caller before Task.Run, so they are in place
        /// before the app call starts on the worker thread.
        /// </summary>
        public async Task<ADataMessage> ProgrammingModeAsync(IECClientContext iecClientContext, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            // Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            return await Task.Run<ADataMessage>(() =>
            {
                return this._IECApp.ProgrammingMode(iecClientContext.CreateAppContext(), progress);
            });
        }

        #endregion // IECClientContext

        #region R1

        /// <summary>
        /// Reads count bytes from a memory address or a symbol, and attaches the symbol-loading
        /// handler like ProgrammingMode does. A symbol of SizeKind Size supplies its address and,
        /// when count is 0, its Size as the count: size "16" with count 0 reads 16 bytes, and with
        /// count 4 reads 4. A symbol of any other kind throws IECClientException. With no symbol,
        /// the address minus its indicator is read with the caller's count.
        /// </summary>
        public ADataMessage[] R1(IECClientContext iecClientContext, string address, int count, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R1 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            // The lookup sees the address with its indicator prefix still on it. The prefix is
            // stripped only afterwards, for the path without a symbol.
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);
            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            if (symbol != null)
            {
                // Size is text and Convert.ToInt32 turns it into the byte count; a caller's
                // non-zero count always wins over it.
                if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                    return this.R1App(iecClientContext.CreateAppContext(), symbol.Address, count == 0 ? System.Convert.ToInt32(symbol.Size) : count, progress);
                else
                    throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorInvalidSizeKind,
                        symbol.SizeKind.ToString(), SymbolItem.SizeKinds.Size.ToString()));
            }

            // No symbol was found: the stripped address and the caller's count go to the app
            // unchanged, and a count of 0 is passed as 0.
            return this.R1App(iecClientContext.CreateAppContext(), address, count, progress);
        }

        /// <summary>
        /// The lookup and the SizeKind check run on the caller before any await. A wrong kind
        /// therefore faults the returned task without the app ever being called.
        /// </summary>
        public async Task<ADataMessage[]> R1Async(IECClientContext iecClientContext, string address, int count, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R1 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);
            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            if (symbol != null)
            {
                if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                    return await Task.Run<ADataMessage[]>(() =>
                        {
                            return this.R1App(iecClientContext.CreateAppContext(), symbol.Address, count == 0 ? System.Convert.ToInt32(symbol.Size) : count, progress);
                        });
                else
                    throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorInvalidSizeKind,
                        symbol.SizeKind.ToString(), SymbolItem.SizeKinds.Size.ToString()));
            }

            return await Task.Run<ADataMessage[]>(() =>
                {
                    return this.R1App(iecClientContext.CreateAppContext(), address, count, progress);
                });
        }

        /// <summary>
        /// Common end of every R1 path: traces the address and count at the trace level, then reads
        /// through the app.
        /// </summary>
        private ADataMessage[] R1App(IECAppContext iecAppContext, string address, int count, System.IProgress<PgData> progress)
        {
            this.TraceAddressData(iecAppContext, address, count.ToString(), progress);

            return this._IECApp.R1(iecAppContext, address, count, progress);
        }

        #endregion // R1

        #region R2

        /// <summary>
        /// Runs when the app raises AfterProgrammingModeSetEvent. It reads FF01 with R2 through the
        /// app directly, not through this.R2, so its own read does not detach the subscription. An
        /// answer longer than 4 characters gives the symbol file name, which is loaded from
        /// SymbolFileFolder. Load errors are reported to progress and do not propagate out of the
        /// handler.
        /// </summary>
        private void AfterProgrammingModeSetHandler(object sender, IECAppProgModeEventArgs e)
        {
            // UserData was set to the symbol context by the command that attached this handler,
            // before it created the app context.
            IECSymContext symCtx = e.AppContext.UserData as IECSymContext;

            // A context with R2AutoLoadFile cleared makes the handler do nothing, even while it is
            // still attached.
            if (symCtx.R2AutoLoadFile)
            {
                var r2 = this._IECApp.R2(e.AppContext, "FF01", "", null);

                string r2Answer = r2.GetFirstValueOrNull();
                // A length above 4 guarantees at least 5 characters for the Substring calls below.
                // Replace swaps one character for one, so the length is kept and Substring(0, 5)
                // cannot run past the end.
                if (r2Answer != null && r2Answer.Length > 4)
                {
                    string symFile;
                    // With R2UseSubVersion, dots become underscores and 5 characters are kept: the
                    // answer "123.45x" becomes "123_45x" and then the file "123_4.sym". Without
                    // it, the first 3 characters give "123.sym".
                    if (symCtx.R2UseSubVersion)
                        symFile = r2Answer.Replace(".", "_").Substring(0, 5) + ".sym";
                    else
                        symFile = r2Answer.Substring(0, 3) + ".sym";

                    // GetFullPath makes the reported and loaded path absolute, resolved against
                    // the current directory when SymbolFileFolder is relative.
                    string symPath = Path.GetFullPath(Path.Combine(symCtx.SymbolFileFolder, symFile));

                    // Message to user that we are loading a symbol file
                    if (e.Progress != null && this.ProgressLevel >= this.ProgressDoLevel)
                        e.Progress.Report(new PgData(this.ProgressDoLevel, IECClient.InstanceName,
                            "Load " + symPath, PgData.Directions.None));

                    // A failed load is reported whenever progress is given, without the level
                    // check used for the load message above, and the exception goes no further.
                    try
                    {
                        this._SymbolService.LoadSymbolFile(symPath);
                    }
                    catch (System.Exception ex)
                    {
                        if (e.Progress != null)
                            e.Progress.Report(new PgData(this.ProgressDoLevel, IECClient.InstanceName,
                                ex.Message, PgData.Directions.None));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike R1 and W1, R2 only detaches the symbol-loading handler and never re-attaches it.
        /// With a symbol, empty data is replaced by a value taken from the symbol: the Size string
        /// itself for SizeKind Data, or the size as hex for SizeKind Size. Data the caller supplies
        /// is sent to the symbol's address whatever the kind.
        /// </summary>
        public ADataMessage R2(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                // Empty data on a Format or AnyData symbol matches neither test and reaches the
                // final else, which sends empty data to the symbol's address.
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                else if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int size = 0;

                    // If Size is not a whole number, nothing is returned in this branch. Control
                    // falls to the raw-code call at the end, which sends the stripped code with
                    // empty data.
                    if (int.TryParse(symbol.Size, out size))
                    {
                        string sizeHex = "";

                        // Size becomes the shortest of 2, 4 or 8 hex digits that holds it: 200
                        // gives "C8", 300 gives "012C", and 70000 gives "00011170".
                        if (size < 0x100)
                            sizeHex = string.Format("{0:X2}", size);
                        else if (size < 0x10000)
                            sizeHex = string.Format("{0:X4}", size);
                        else
                            sizeHex = string.Format("{0:X8}", size);

                        return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, sizeHex, progress);
                    }
                }
                else
                    return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, data, progress);

            }

            // Reached when there is no symbol, or for a SizeKind Size symbol whose Size does not
            // parse.
            return this.R2App(iecClientContext.CreateAppContext(), code, data, progress);
        }

        /// <summary>
        /// Makes the same choices as R2, including the hex width. The hex size is computed on the
        /// caller, and each branch that sends runs its app call through Task.Run.
        /// </summary>
        public async Task<ADataMessage> R2Async(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                        });
                else if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int size = 0;

                    if (int.TryParse(symbol.Size, out size))
                    {
                        string sizeHex = "";

                        if (size < 0x100)
                            sizeHex = string.Format("{0:X2}", size);
                        else if (size < 0x10000)
                            sizeHex = string.Format("{0:X4}", size);
                        else
                            sizeHex = string.Format("{0:X8}", size);

                        return await Task.Run<ADataMessage>(() =>
                            {
                                return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, sizeHex, progress);
                            });
                    }
                }
                else
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R2App(iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                        });
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.R2App(iecClientContext.CreateAppContext(), code, data, progress);
                });
        }

        /// <summary>
        /// Traces the resolved address and data, then issues R2 on the app with them.
        /// </summary>
        private ADataMessage R2App(IECAppContext iecAppContext, string address, string data, System.IProgress<PgData> progress)
        {
            this.TraceAddressData(iecAppContext, address, data, progress);

            return this._IECApp.R2(iecAppContext, address, data, progress);
        }

        #endregion // R2

        #region R4

        /// <summary>
        /// Detaches the symbol-loading handler without re-attaching it. It then resolves Data
        /// symbols through CheckAndRead24, with the app's R4 as the command to run.
        /// </summary>
        public ADataMessage R4(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R4 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead24(this._IECApp.R4, iecClientContext, code, data, progress);
        }

        /// <summary>
        /// Not marked async: tracing and the handler change run on the caller, and the task
        /// returned is the one from CheckAndRead24Async.
        /// </summary>
        public Task<ADataMessage> R4Async(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R4 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead24Async(this._IECApp.R4, iecClientContext, code, data, progress);
        }

        #endregion // R4

        #region R5

        /// <summary>
        /// Same shape as R4 with an extra tag, which goes through without symbol handling; the
        /// app's R5 is handed to CheckAndRead56 as the command.
        /// </summary>
        public ADataMessage R5(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R5 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead56(this._IECApp.R5, iecClientContext, code, data, tag, progress);
        }

        public Task<ADataMessage> R5Async(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R5 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead56Async(this._IECApp.R5, iecClientContext, code, data, tag, progress);
        }

        #endregion // R5

        #region R6

        /// <summary>
        /// Identical to R5 except that the app command is R6; the tag reaches the app and the trace
        /// but never the symbol lookup.
        /// </summary>
        public ADataMessage R6(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R6 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead56(this._IECApp.R6, iecClientContext, code, data, tag, progress);
        }

        public Task<ADataMessage> R6Async(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress = null)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  R6 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndRead56Async(this._IECApp.R6, iecClientContext, code, data, tag, progress);
        }

        #endregion // R6

        /// <summary>
        /// Signature shared with the app's R4, so it can be passed as a method group. R2 keeps its
        /// own code path with the Size handling instead.
        /// </summary>
        delegate ADataMessage IECReadCommand24Delegate(IECAppContext iecAppContext, string code, string data, System.IProgress<PgData> progress);
        /// <summary>
        /// Same signature with a tag, matching the app's R5 and R6.
        /// </summary>
        delegate ADataMessage IECReadCommand56Delegate(IECAppContext iecAppContext, string code, string data, string tag, System.IProgress<PgData> progress);

        /// <summary>
        /// Used by R4; R5 and R6 go through CheckAndRead56. Only Data symbols are resolved; symbols of any other kind
        /// fall through and the raw code is sent.
        /// </summary>
        private ADataMessage CheckAndRead24(IECReadCommand24Delegate iecReadCommand, IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            // For a Data symbol, empty data is replaced by the symbol's Size string, and supplied
            // data is sent as is to the symbol's address.
            if (symbol != null && symbol.SizeKind == SymbolItem.SizeKinds.Data)
            {
                if (string.IsNullOrEmpty(data))
                    return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                else
                    return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
            }

            return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), code, data, progress);
        }

        /// <summary>
        /// The lookup and the kind test run on the caller before the first await; only the app call
        /// moves to Task.Run.
        /// </summary>
        private async Task<ADataMessage> CheckAndRead24Async(IECReadCommand24Delegate iecReadCommand, IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null && symbol.SizeKind == SymbolItem.SizeKinds.Data)
            {
                if (string.IsNullOrEmpty(data))
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                        });
                else
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                        });
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.R24App(iecReadCommand, iecClientContext.CreateAppContext(), code, data, progress);
                });
        }

        /// <summary>
        /// Single point where two-argument read commands are traced and sent; the delegate decides
        /// which app command runs.
        /// </summary>
        private ADataMessage R24App(IECReadCommand24Delegate iecReadCommand, IECAppContext iecAppContext, string address, string data, System.IProgress<PgData> progress)
        {
            this.TraceAddressData(iecAppContext, address, data, progress);

            return iecReadCommand(iecAppContext, address, data, progress);
        }


        /// <summary>
        /// Same resolution as CheckAndRead24: only Data symbols are resolved and empty data takes
        /// the symbol's Size string. The tag reaches the app unchanged on every path.
        /// </summary>
        private ADataMessage CheckAndRead56(IECReadCommand56Delegate iecReadCommand, IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null && symbol.SizeKind == SymbolItem.SizeKinds.Data)
            {
                if (string.IsNullOrEmpty(data))
                    return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, tag, progress);
                else
                    return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
            }

            return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), code, data, tag, progress);
        }

        private async Task<ADataMessage> CheckAndRead56Async(IECReadCommand56Delegate iecReadCommand, IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null && symbol.SizeKind == SymbolItem.SizeKinds.Data)
            {
                if (string.IsNullOrEmpty(data))
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, tag, progress);
                        });
                else
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                        });
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.R56App(iecReadCommand, iecClientContext.CreateAppContext(), code, data, tag, progress);
                });
        }

        /// <summary>
        /// Traces address, data and tag as three lines, then runs the chosen app command.
        /// </summary>
        private ADataMessage R56App(IECReadCommand56Delegate iecReadCommand, IECAppContext iecAppContext, string address, string data, string tag, System.IProgress<PgData> progress)
        {
            this.TraceAddressDataTag(iecAppContext, address, data, tag, progress);

            return iecReadCommand(iecAppContext, address, data, tag, progress);
        }

        #region W1

        /// <summary>
        /// Writes hex data to a memory address or a symbol, attaching the symbol-loading handler
        /// like R1. Empty data on a Data symbol sends its Size string. Otherwise, when Size parses
        /// as a byte count, data may hold at most twice that many hex characters. A Size that does
        /// not parse sends to the raw address with no check.
        /// </summary>
        public ADataMessage W1(IECClientContext iecClientContext, string address, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W1 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);

            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            if (symbol != null)
            {
                // Any non-Data symbol, or a Data symbol given data, reaches the else branch, so
                // data is assumed non-null there.
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return this.W1App(iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                else
                {
                    // i becomes the limit in hex characters. Size "4" allows 8, so "A1B2C3D4" is
                    // written and "A1B2C3D4E5" throws with 10 and 8.
                    Int32 i = 0;
                    if (Int32.TryParse(symbol.Size, out i))
                    {
                        i = i * 2;
                        if (data.Length <= i)
                            return this.W1App(iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
            }

            // Raw write, reached with no symbol or a symbol whose Size is not a number; no length
            // check is made on this path.
            return this.W1App(iecClientContext.CreateAppContext(), address, data, progress);
        }

        /// <summary>
        /// Makes the same checks as W1 on the caller before Task.Run, so a data-length error faults
        /// the task before the app is called.
        /// </summary>
        public async Task<ADataMessage> W1Async(IECClientContext iecClientContext, string address, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W1 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);

            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.W1App(iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                        });
                else
                {
                    Int32 i = 0;
                    if (Int32.TryParse(symbol.Size, out i))
                    {
                        i = i * 2;

                        if (data.Length <= i)
                            return await Task.Run<ADataMessage>(() =>
                                {
                                    return this.W1App(iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                                });
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.W1App(iecClientContext.CreateAppContext(), address, data, progress);
                });
        }

        /// <summary>
        /// Traces the data, then writes it through the app's W1; both W1 paths end here.
        /// </summary>
        private ADataMessage W1App(IECAppContext iecAppContext, string address, string data, System.IProgress<PgData> progress)
        {
            this.TraceAddressData(iecAppContext, address, data, progress);

            return this._IECApp.W1(iecAppContext, address, data, progress);
        }

        #endregion // W1

        #region W2

        /// <summary>
        /// Detaches the symbol-loading handler, then lets CheckAndWrite24 validate against the
        /// symbol. AppCmds.W2 turns on the C001 and C003 defaults in W24App.
        /// </summary>
        public ADataMessage W2(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite24(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W2, this._IECApp.W2, iecClientContext, code, data, progress);
        }

        public Task<ADataMessage> W2Async(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite24Async(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W2, this._IECApp.W2, iecClientContext, code, data, progress);
        }

        #endregion // W2

        #region E2

        /// <summary>
        /// Same route as W2 with the app's E2. Passing AppCmds.E2 means W24App fills in no default
        /// data.
        /// </summary>
        public ADataMessage E2(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  E2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite24(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.E2, this._IECApp.E2, iecClientContext, code, data, progress);
        }

        public Task<ADataMessage> E2Async(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  E2 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite24Async(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.E2, this._IECApp.E2, iecClientContext, code, data, progress);
        }

        #endregion // E2

        #region W4

        /// <summary>
        /// Same route as W2 with the app's W4. WritePdu sends each Vader part through here, so
        /// every part is traced and checked against symbols.
        /// </summary>
        public ADataMessage W4(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W4 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);            

            return this.CheckAndWrite24(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W4, this._IECApp.W4, iecClientContext, code, data, progress);
        }

        public Task<ADataMessage> W4Async(IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W4 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite24Async(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W4, this._IECApp.W4, iecClientContext, code, data, progress);
        }

        #endregion // W4

        #region W5

        /// <summary>
        /// Goes through CheckAndWrite56 with the tag. AppCmds.W5 lets W56App fill empty data for
        /// three addresses.
        /// </summary>
        public ADataMessage W5(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W5 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite56(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W5, this._IECApp.W5, iecClientContext, code, data, tag, progress);
        }

        public Task<ADataMessage> W5Async(IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            this.ProgressLevel = iecClientContext.PTContext.ProgressLevel;

            this.TraceSymbolContext(iecClientContext, progress);

            //  W5 : Reset symbol loading event
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            return this.CheckAndWrite56Async(Ralvenor.Comms.IEC62056P21.Client.IECClient.AppCmds.W5, this._IECApp.W5, iecClientContext, code, data, tag, progress);
        }

        /// <summary>
        /// Names the calling command for the write helpers. W24App tests only W2 and W56App tests
        /// only W5; every other member selects no default data.
        /// </summary>
        private enum AppCmds
        {
            R1,
            R2,
            R4,
            R5,
            R6,
            W1,
            W2,
            E2,
            W4,
            W5,
        }

        /// <summary>
        /// Signature of the app's W2, E2 and W4, so one checker serves all three.
        /// </summary>
        delegate ADataMessage IECWriteCommand24Delegate(IECAppContext iecAppContext, string code, string data, System.IProgress<PgData> progress);

        /// <summary>
        /// Validates data against the symbol's SizeKind before writing. Data with empty data sends
        /// the Size string. Size limits data to twice the byte count in hex characters, and Format
        /// needs data exactly as long as the Size string. AnyData accepts anything. A Data symbol
        /// given data, or any other kind, is sent to the raw code rather than to the symbol's
        /// address.
        /// </summary>
        private ADataMessage CheckAndWrite24(AppCmds cmd, IECWriteCommand24Delegate iecWriteCommand, IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int i = 0;
                    if (int.TryParse(symbol.Size, out i))
                    {
                        // Example: Size "2" gives a limit of 4 characters, so "0A0B" passes and
                        // "0A0B0C" throws with 6 and 4.
                        i = i * 2;

                        if (data.Length <= i)
                            return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Format)
                {
                    // Check if data length equals format size
                    if (data.Length == symbol.Size.Length)
                        return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                    else
                        throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthFormat,
                            data.Length, symbol.Size.Length));
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.AnyData)
                {
                    return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                }
            }

            // Also reached by Data symbols given data, by Size symbols whose Size is not a number,
            // and by any other kind.
            return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), code, data, progress);
        }

        /// <summary>
        /// Applies the same rules. The length checks throw before any Task.Run, and each send runs
        /// in its own Task.Run.
        /// </summary>
        private async Task<ADataMessage> CheckAndWrite24Async(AppCmds cmd, IECWriteCommand24Delegate iecWriteCommand, IECClientContext iecClientContext, string code, string data, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, progress);
                        });
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int i = 0;
                    if (int.TryParse(symbol.Size, out i))
                    {
                        i = i * 2;

                        if (data.Length <= i)
                            return await Task.Run<ADataMessage>(() =>
                                {
                                    return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                                });
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Format)
                {
                    // Check if data length equals format size
                    if (data.Length == symbol.Size.Length)
                        return await Task.Run<ADataMessage>(() =>
                            {
                                return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                            });
                    else
                        throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthFormat,
                            data.Length, symbol.Size.Length));
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.AnyData)
                {
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, progress);
                        });
                }
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.W24App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), code, data, progress);
                });
        }

        /// <summary>
        /// Fills default data for W2 before tracing, so the trace shows what is really sent. The
        /// resolved address is tested, so a symbol that resolves to C001 gets the default too. A
        /// Data symbol's Size string counts as data, which stops the fill.
        /// </summary>
        private ADataMessage W24App(AppCmds cmd, IECWriteCommand24Delegate iecWriteCommand, IECAppContext iecAppContext,
            string address, string data, System.IProgress<PgData> progress)
        {
            if (cmd == AppCmds.W2)
            {
                // Only empty data is replaced; a value the caller gives for C001 or C003 is sent
                // unchanged.
                if (address == "C001" && string.IsNullOrEmpty(data))
                    data = IEC.GetDateTimeC001();
                else if (address == "C003" && string.IsNullOrEmpty(data))
                    data = IEC.GetDateTimeC003();
            }

            this.TraceAddressData(iecAppContext, address, data, progress);

            return iecWriteCommand(iecAppContext, address, data, progress);
        }

        /// <summary>
        /// Signature of the app's W5, carrying the tag.
        /// </summary>
        delegate ADataMessage IECWriteCommand56Delegate(IECAppContext iecAppContext, string code, string data, string tag, System.IProgress<PgData> progress);

        /// <summary>
        /// Same rules as CheckAndWrite24, carrying the tag unchanged through to W56App.
        /// </summary>
        private ADataMessage CheckAndWrite56(AppCmds cmd, IECWriteCommand56Delegate iecWriteCommand, IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, tag, progress);
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int i = 0;
                    if (int.TryParse(symbol.Size, out i))
                    {
                        i = i * 2;

                        if (data.Length <= i)
                            return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Format)
                {
                    // Check if data length equals format size
                    if (data.Length == symbol.Size.Length)
                        return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                    else
                        throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthFormat,
                            data.Length, symbol.Size.Length));
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.AnyData)
                {
                    return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                }
            }

            return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), code, data, tag, progress);
        }

        /// <summary>
        /// Async twin of CheckAndWrite56: checks on the caller and sends through Task.Run.
        /// </summary>
        private async Task<ADataMessage> CheckAndWrite56Async(AppCmds cmd, IECWriteCommand56Delegate iecWriteCommand, IECClientContext iecClientContext, string code, string data, string tag, System.IProgress<PgData> progress)
        {
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, code);
            if (code.StartsWith(IECSymFile.ConstAddressIndicator))
                code = code.Substring(1);

            if (symbol != null)
            {
                if (string.IsNullOrEmpty(data) && symbol.SizeKind == SymbolItem.SizeKinds.Data)
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, symbol.Size, tag, progress);
                        });
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Size)
                {
                    int i = 0;
                    if (int.TryParse(symbol.Size, out i))
                    {
                        i = i * 2;

                        if (data.Length <= i)
                            return await Task.Run<ADataMessage>(() =>
                                {
                                    return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                                });
                        else
                            throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthNibbles,
                                data.Length, i));
                    }
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.Format)
                {
                    // Check if data length equals format size
                    if (data.Length == symbol.Size.Length)
                        return await Task.Run<ADataMessage>(() =>
                            {
                                return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                            });
                    else
                        throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDataLengthFormat,
                            data.Length, symbol.Size.Length));
                }
                else if (symbol.SizeKind == SymbolItem.SizeKinds.AnyData)
                {
                    return await Task.Run<ADataMessage>(() =>
                        {
                            return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), symbol.Address, data, tag, progress);
                        });
                }
            }

            return await Task.Run<ADataMessage>(() =>
                {
                    return this.W56App(cmd, iecWriteCommand, iecClientContext.CreateAppContext(), code, data, tag, progress);
                });
        }

        /// <summary>
        /// For W5 only, empty data at 0.9.1, 0.9.2 or 1-0:0.9.129*255 is filled from the matching
        /// IEC helper. The addresses are compared exactly, after symbol resolution.
        /// DownloadStandard sends empty data for these three and relies on this fill.
        /// </summary>
        private ADataMessage W56App(AppCmds cmd, IECWriteCommand56Delegate iecWriteCommand, IECAppContext iecAppContext, 
            string address, string data, string tag, System.IProgress<PgData> progress)
        {
            if (cmd == AppCmds.W5)
            {
                if (address == "0.9.1" && string.IsNullOrEmpty(data))
                    data = IEC.GetTimeZS7();
                else if (address == "0.9.2" && string.IsNullOrEmpty(data))
                    data = IEC.GetDateDS7();
                else if (address == "1-0:0.9.129*255" && string.IsNullOrEmpty(data))
                    data = IEC.GetDateTimeEMHNxt4();
            }

            this.TraceAddressDataTag(iecAppContext, address, data, tag, progress);

            return iecWriteCommand(iecAppContext, address, data, tag, progress);
        }

        #endregion // W5

        #region Downloading

        #region Standard

        /// <summary>
        /// Built on the first read with the Standard and Vader entries, then cached, so every
        /// caller gets the same list instance and changes to it persist.
        /// </summary>
        public List<DownloadFormatItem> DownloadFormatList
        {
            get
            {
                if (this._DownloadFormatList == null)
                {
                    this._DownloadFormatList = new List<DownloadFormatItem>();

                    this._DownloadFormatList.Add(new DownloadFormatItem(DownloadFormats.Standard,
                        Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSymDownload_Standard));
                    this._DownloadFormatList.Add(new DownloadFormatItem(DownloadFormats.Vader,
                        Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSymDownload_Vader));
                }

                return this._DownloadFormatList;
            }
        }

        /// <summary>
        /// Each non-comment line writes one value. The accepted forms are "addr,data" (a W1 write),
        /// "W1;addr;data", and "CMD:addr:data", with a fourth password field for W5. Processing
        /// stops at the first line that fails or is not answered with Acknowledge. Lines already
        /// written stay written.
        /// </summary>
        public void DownloadStandard(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress,
            CancellationToken cancellationToken)
        {
            // Every line that gets past the parser sets cmd; Unknown is only its starting value.
            FileTransferCommands cmd = FileTransferCommands.Unknown;

            int nrLine = 0;
            string strLine = "";
            string[] strArrLine = new string[0];
            string address = "";
            string data = "";
            // Set when the line was taken as W1 in semicolon form, so the colon split below is
            // skipped for it.
            bool isSemicolonW1 = false;

            ADataMessage ans = null;

            try
            {
                // The file is read as text, one line at a time, with StreamReader's default
                // encoding, and it is closed when the loop ends or throws.
                using (TextReader tr = new StreamReader(fileName))
                {
                    while ((strLine = tr.ReadLine()) != null)
                    {
                        // Cancellation is checked once per line, before parsing. A write already
                        // sent completes, and earlier lines stay written.
                        if (cancellationToken.IsCancellationRequested)
                            cancellationToken.ThrowIfCancellationRequested();

                        nrLine++;

                        isSemicolonW1 = false;

                        // Remove all blank characters
                        strLine = strLine.Replace(" ", "");
                        strLine = strLine.Replace("\n", "");
                        strLine = strLine.Replace("\r", "");
                        strLine = strLine.Replace("\t", "");

                        // Empty lines and lines starting with \, *, / or < are skipped but still
                        // counted in nrLine, so error messages name the real file line.
                        if (strLine.Length > 0 &&
                            !(strLine.StartsWith((@"\"))) &&
                            !(strLine.StartsWith("*")) &&
                            !(strLine.StartsWith("/")) &&
                            !(strLine.StartsWith("<")))
                        {
                            // The comma test runs first, so any line with exactly one comma is
                            // read as address,data and written with W1, whatever it starts with. A
                            // leading ":" or "0x" on the address is dropped: "0x01A0,FF" writes FF
                            // to 01A0.
                            strArrLine = strLine.Split(new char[] { ',' });
                            if (strArrLine.Length == 2)
                            {
                                cmd = FileTransferCommands.W1spec;
                                if (strArrLine[0].StartsWith(":"))
                                    address = strArrLine[0].Substring(1);
                                else if (strArrLine[0].StartsWith("0x"))
                                    address = strArrLine[0].Substring(2);
                                else
                                    address = strArrLine[0];
                                data = strArrLine[1];
                            }
                            else
                            {
                                // A line starting with W1 is tried in semicolon form, so
                                // "W1;01A0;FF" splits into 3 parts. With 2 parts or fewer it falls
                                // through to the colon split.
                                if (strLine.StartsWith("W1"))
                                {
                                    strArrLine = strLine.Split(new char[] { ';' });
                                    if (strArrLine.Length > 2)
                                    {
                                        cmd = FileTransferCommands.W1;
                                        isSemicolonW1 = true;
                                        address = strArrLine[1];
                                        data = strArrLine[2];
                                    }
                                }

                                if (!isSemicolonW1)
                                {
                                    strArrLine = strLine.Split(new char[] { ':' });
                                    // A W5 address with a medium prefix ("1-0:0.9.129*255") holds a ':' itself.
                                    if (strArrLine.Length == 5 && strArrLine[0] == "W5")
                                        strArrLine = new string[] { strArrLine[0], strArrLine[1] + ":" + strArrLine[2], strArrLine[3], strArrLine[4] };

                                    // Example: "W2:C001:0102" splits into 3 parts. Fewer than 3 is
                                    // a syntax error, and extra parts are caught per command below
                                    // by the exact part counts.
                                    if (strArrLine.Length > 2)
                                    {
                                        switch (strArrLine[0])
                                        {
                                            case "W1":
                                                cmd = FileTransferCommands.W1;
                                                break;
                                            case "W2":
                                                cmd = FileTransferCommands.W2;
                                                break;
                                            case "W4":
                                                cmd = FileTransferCommands.W4;
                                                break;
                                            case "W5":
                                                cmd = FileTransferCommands.W5;
                                                break;
                                            case "E2":
                                                cmd = FileTransferCommands.E2;
                                                break;
                                            default:
                                                // This exception, like the other
                                                // ApplicationExceptions thrown in the loop, is
                                                // wrapped by the catch below into a "Filetransfer
                                                // failed" message.
                                                throw new System.ApplicationException(string.Format("Wrong command {0} at line {1} in file {2}",
                                                    strArrLine[0], nrLine, fileName));
                                        }

                                        address = strArrLine[1];
                                        data = strArrLine[2];
                                    }
                                    else
                                        throw new System.ApplicationException(string.Format("Syntax error at line {0} in file {1}",
                                            nrLine, fileName));
                                }
                            }

                            // The regex matches any character that is not a hex digit. An address
                            // made only of hex digits, such as "01A0", gets
                            // IECSymFile.ConstAddressIndicator in front, and each command strips
                            // it again after its symbol lookup. "0.9.1" contains dots and is left
                            // as it is.
                            Regex rex = new Regex("[^0-9a-fA-F]{1,}");

                            if (!rex.IsMatch(address))
                            {
                                // Is real address?!
                                address = IECSymFile.ConstAddressIndicator + address;
                            }

                            // W1spec needs no part count, because the comma split already required
                            // exactly 2. The other commands need exactly 3 parts, and W5 needs
                            // exactly 4.
                            switch (cmd)
                            {
                                case FileTransferCommands.W1spec:
                                    ans = this.W1(iecClientContext, address, data, progress);
                                    break;
                                case FileTransferCommands.W1:
                                    // strArrLine holds whichever split produced the command,
                                    // semicolon or colon, so "W1;01A0;FF;00" fails here with 4
                                    // parts.
                                    if (strArrLine.Length == 3)
                                        ans = this.W1(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W1 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W2:
                                    if (strArrLine.Length == 3)
                                        ans = this.W2(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W2 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W4:
                                    if (strArrLine.Length == 3)
                                        ans = this.W4(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W4 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W5:
                                    // The fourth part is the password. It is written into the
                                    // caller's PTContext with UsePasswordW5 turned on, and it
                                    // stays there after the download ends.
                                    if (strArrLine.Length == 4)
                                    {
                                        // Init password
                                        iecClientContext.PTContext.UsePasswordW5 = true;
                                        iecClientContext.PTContext.Password.InitPassword(Passwords.PW5, strArrLine[3], "");

                                        // Only the listed W5 addresses are accepted; any other
                                        // address is a syntax error.
                                        switch (address)
                                        {
                                            case "0.0.0":
                                            case "0.0.1":
                                            case "0.0.2":
                                            case "0.0.3":
                                                ans = this.W5(iecClientContext, address, data, "", progress);
                                                break;
                                            case "0.9.1":
                                                // Empty data sends "", which W56App replaces with a
                                                // generated value. Otherwise exactly 7 characters
                                                // are required here, and 16 for 1-0:0.9.129*255.
                                                if (data.Length == 0)
                                                    ans = this.W5(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 7)
                                                    ans = this.W5(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            case "0.9.2":
                                                if (data.Length == 0)
                                                    ans = this.W5(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 7)
                                                    ans = this.W5(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            case "1-0:0.9.129*255":
                                                if (data.Length == 0)
                                                    ans = this.W5(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 16)
                                                    ans = this.W5(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            // P.01 and P.98 are sent with whatever data the line
                                            // holds, including none.
                                            case "P.01":
                                            case "P.98":
                                                ans = this.W5(iecClientContext, address, data, "", progress);
                                                break;
                                            default:
                                                throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                    nrLine, fileName));
                                        }
                                    }
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.E2:
                                    if (strArrLine.Length == 3)
                                        ans = this.E2(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in E2 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                default:
                                    throw new IECClientException(string.Format("Unknown command at line {0} in file {1}",
                                        nrLine, fileName));
                            }

                            // Anything other than Acknowledge counts as failure and ends the
                            // transfer at this line.
                            if (ans.Answer != ADataMessage.AnswerTypes.Acknowledge)
                                throw new System.ApplicationException(string.Format("Error code '{0}' received at line {1} ({2})",
                                    ans.Answer.ToString(), nrLine, strLine));
                        }

                    }
                }
            }
            catch (System.Exception e) when (!(e is OperationCanceledException || e is IECClientException))
            {
                // Every exception except cancellation and IECClientException is rethrown as
                // ApplicationException keeping only the original message, with no inner exception
                // attached. IECClientException, from the syntax checks here and from the write
                // commands' length checks, passes through as it is.
                throw new System.ApplicationException(string.Format("Filetransfer failed - {0}", e.Message));
            }
        }

        /// <summary>
        /// Uses the same parser and rules as DownloadStandard. Each write awaits its async command,
        /// so lines are still sent strictly one after another.
        /// </summary>
        public async Task DownloadStandardAsync(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress,
            CancellationToken cancellationToken)
        {
            FileTransferCommands cmd = FileTransferCommands.Unknown;

            int nrLine = 0;
            string strLine = "";
            string[] strArrLine = new string[0];
            string address = "";
            string data = "";
            bool isSemicolonW1 = false;

            ADataMessage ans = null;

            try
            {
                using (TextReader tr = new StreamReader(fileName))
                {
                    while ((strLine = tr.ReadLine()) != null)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            cancellationToken.ThrowIfCancellationRequested();

                        nrLine++;

                        isSemicolonW1 = false;

                        // Remove all blank characters
                        strLine = strLine.Replace(" ", "");
                        strLine = strLine.Replace("\n", "");
                        strLine = strLine.Replace("\r", "");
                        strLine = strLine.Replace("\t", "");

                        if (strLine.Length > 0 &&
                            !(strLine.StartsWith((@"\"))) &&
                            !(strLine.StartsWith("*")) &&
                            !(strLine.StartsWith("/")) &&
                            !(strLine.StartsWith("<")))
                        {
                            strArrLine = strLine.Split(new char[] { ',' });
                            if (strArrLine.Length == 2)
                            {
                                cmd = FileTransferCommands.W1spec;
                                if (strArrLine[0].StartsWith(":"))
                                    address = strArrLine[0].Substring(1);
                                else if (strArrLine[0].StartsWith("0x"))
                                    address = strArrLine[0].Substring(2);
                                else
                                    address = strArrLine[0];
                                data = strArrLine[1];
                            }
                            else
                            {
                                if (strLine.StartsWith("W1"))
                                {
                                    strArrLine = strLine.Split(new char[] { ';' });
                                    if (strArrLine.Length > 2)
                                    {
                                        cmd = FileTransferCommands.W1;
                                        isSemicolonW1 = true;
                                        address = strArrLine[1];
                                        data = strArrLine[2];
                                    }
                                }

                                if (!isSemicolonW1)
                                {
                                    strArrLine = strLine.Split(new char[] { ':' });
                                    // A W5 address with a medium prefix ("1-0:0.9.129*255") holds a ':' itself.
                                    if (strArrLine.Length == 5 && strArrLine[0] == "W5")
                                        strArrLine = new string[] { strArrLine[0], strArrLine[1] + ":" + strArrLine[2], strArrLine[3], strArrLine[4] };

                                    if (strArrLine.Length > 2)
                                    {
                                        switch (strArrLine[0])
                                        {
                                            case "W1":
                                                cmd = FileTransferCommands.W1;
                                                break;
                                            case "W2":
                                                cmd = FileTransferCommands.W2;
                                                break;
                                            case "W4":
                                                cmd = FileTransferCommands.W4;
                                                break;
                                            case "W5":
                                                cmd = FileTransferCommands.W5;
                                                break;
                                            case "E2":
                                                cmd = FileTransferCommands.E2;
                                                break;
                                            default:
                                                throw new System.ApplicationException(string.Format("Wrong command {0} at line {1} in file {2}",
                                                    strArrLine[0], nrLine, fileName));
                                        }

                                        address = strArrLine[1];
                                        data = strArrLine[2];
                                    }
                                    else
                                        throw new System.ApplicationException(string.Format("Syntax error at line {0} in file {1}",
                                            nrLine, fileName));
                                }
                            }

                            Regex rex = new Regex("[^0-9a-fA-F]{1,}");

                            if (!rex.IsMatch(address))
                            {
                                // Is real address?!
                                address = IECSymFile.ConstAddressIndicator + address;
                            }

                            switch (cmd)
                            {
                                case FileTransferCommands.W1spec:
                                    ans = await this.W1Async(iecClientContext, address, data, progress);
                                    break;
                                case FileTransferCommands.W1:
                                    if (strArrLine.Length == 3)
                                        ans = await this.W1Async(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W1 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W2:
                                    if (strArrLine.Length == 3)
                                        ans = await this.W2Async(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W2 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W4:
                                    if (strArrLine.Length == 3)
                                        ans = await this.W4Async(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W4 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.W5:
                                    if (strArrLine.Length == 4)
                                    {
                                        // Init password
                                        iecClientContext.PTContext.UsePasswordW5 = true;
                                        iecClientContext.PTContext.Password.InitPassword(Passwords.PW5, strArrLine[3], "");

                                        switch (address)
                                        {
                                            case "0.0.0":
                                            case "0.0.1":
                                            case "0.0.2":
                                            case "0.0.3":
                                                ans = await this.W5Async(iecClientContext, address, data, "", progress);
                                                break;
                                            case "0.9.1":
                                                if (data.Length == 0)
                                                    ans = await this.W5Async(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 7)
                                                    ans = await this.W5Async(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            case "0.9.2":
                                                if (data.Length == 0)
                                                    ans = await this.W5Async(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 7)
                                                    ans = await this.W5Async(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            case "1-0:0.9.129*255":
                                                if (data.Length == 0)
                                                    ans = await this.W5Async(iecClientContext, address, "", "", progress);
                                                else if (strArrLine[2].Length == 16)
                                                    ans = await this.W5Async(iecClientContext, address, data, "", progress);
                                                else
                                                    throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                        nrLine, fileName));
                                                break;
                                            case "P.01":
                                            case "P.98":
                                                ans = await this.W5Async(iecClientContext, address, data, "", progress);
                                                break;
                                            default:
                                                throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                                    nrLine, fileName));
                                        }
                                    }
                                    else
                                        throw new IECClientException(string.Format("Syntax error in W5 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                case FileTransferCommands.E2:
                                    if (strArrLine.Length == 3)
                                        ans = await this.E2Async(iecClientContext, address, data, progress);
                                    else
                                        throw new IECClientException(string.Format("Syntax error in E2 command at line {0} in file {1}",
                                            nrLine, fileName));
                                    break;
                                default:
                                    throw new IECClientException(string.Format("Unknown command at line {0} in file {1}",
                                        nrLine, fileName));
                            }

                            if (ans.Answer != ADataMessage.AnswerTypes.Acknowledge)
                                throw new System.ApplicationException(string.Format("Error code '{0}' received at line {1} ({2})",
                                    ans.Answer.ToString(), nrLine, strLine));
                        }
                    }
                }
            }
            catch (System.Exception e) when (!(e is OperationCanceledException || e is IECClientException))
            {
                throw new System.ApplicationException(string.Format("Filetransfer failed - {0}", e.Message));
            }
        }

        /// <summary>
        /// Command parsed from a download line. W1spec is the address,data form, and W1 stands for
        /// either the semicolon or the colon form.
        /// </summary>
        private enum FileTransferCommands
        {
            Unknown,
            W1spec,
            W1,
            W2,
            W5,
            W4,
            E2,
        }

        #endregion // Standard

        #region Vader

        /// <summary>
        /// Reads a W4 file of lines addressed 1000 to 1003. A 1003 line is written alone at once. A
        /// 1001 line opens a group, 1000 lines join it, and a 1002 line closes it and writes the
        /// whole group through WritePdu. Any other order or line shape throws IECClientException,
        /// and so does a group still not acknowledged after its retries.
        /// </summary>
        public void DownloadVader(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress,
            CancellationToken cancellationToken)
        {
            int tryMax = iecClientContext.PTContext.ComTriesMax;
            // Per-command retries are forced to 1 on a copy of the caller's context, so a failure
            // resends the whole group in WritePdu instead of a single frame. The original count
            // becomes the group retry limit.
            iecClientContext = iecClientContext.DeepCopy();
            iecClientContext.PTContext.ComTriesMax = 1;

            using (TextReader tr = new StreamReader(fileName))
            {
                string line = string.Empty;
                List<Tuple<string, string>> pduPartsList = new List<Tuple<string, string>>();

                string address = string.Empty;
                string lineIdentGroup = string.Empty;

                while ((line = tr.ReadLine()) != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                        cancellationToken.ThrowIfCancellationRequested();

                    // A line shorter than 9 characters, an empty one included, ends the whole
                    // download and not just that line. "W4:1000:A" is the shortest line that goes
                    // on. A group opened by 1001 but not yet closed by 1002 is then never written.
                    if (line.Length < 9)
                        return;

                    // The split uses ":", "," and ";" with empty parts removed, so "W4:1000:ABCD",
                    // "W4,1000,ABCD" and "W4;1000;ABCD" all give 3 parts.
                    string[] lineParts = line.Split(new char[] { ':', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (lineParts.Length != 3)
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");
                    if (lineParts[0] != "W4")
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                    if (!(lineParts[1] == "1000" || lineParts[1] == "1001" || lineParts[1] == "1002" || lineParts[1] == "1003"))
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                    address = lineParts[1];
                    Tuple<string, string> localTuple = new Tuple<string, string>(address, lineParts[2]);

                    // lineIdentGroup holds the last 1001, 1002 or 1003 seen, and 1000 does not
                    // change it. A 1003 or a 1001 may follow only the start, a 1002 or a 1003, so
                    // an open 1001 group must be closed by 1002 first.
                    if (address == "1003")
                    {
                        if (!(lineIdentGroup == "1003" || lineIdentGroup == "1002" || lineIdentGroup == string.Empty))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        // The list is cleared and reused, so each 1003 goes out as a one-part
                        // group.
                        pduPartsList.Clear();
                        pduPartsList.Add(localTuple);

                        ADataMessage answer = this.WritePdu(iecClientContext, pduPartsList, tryMax, progress);
                        if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                            throw new IECClientException("Downlaod file could not be written!");
                    }
                    else if (address == "1001")
                    {
                        if (!(lineIdentGroup == "1003" || lineIdentGroup == "1002" || lineIdentGroup == string.Empty))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        pduPartsList.Clear();
                        pduPartsList.Add(localTuple);
                    }
                    else if (address == "1000")
                    {
                        // A 1000 needs a preceding 1001 and leaves the state at 1001, so any
                        // number of 1000 lines may follow before the 1002.
                        if (!(lineIdentGroup == "1001"))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        pduPartsList.Add(localTuple);
                    }
                    else if (address == "1002")
                    {
                        if (!(lineIdentGroup == "1001"))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        pduPartsList.Add(localTuple);

                        // Example: 1003, 1001, 1000, 1000, 1002 writes [1003] first, then [1001,
                        // 1000, 1000, 1002] as one group.
                        ADataMessage answer = this.WritePdu(iecClientContext, pduPartsList, tryMax, progress);
                        if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                            throw new IECClientException("Downlaod file could not be written!");
                    }
                }
            }
        }

        /// <summary>
        /// Sends every part in order. On the first part without Acknowledge it closes communication
        /// with an error and restarts from the first part. At least one attempt is made even when
        /// tryMax is 0 or less. The last answer is returned, successful or not.
        /// </summary>
        private ADataMessage WritePdu(IECClientContext iecClientContext, List<Tuple<string, string>> pduPartList,
            int tryMax, IProgress<PgData> progress)
        {
            ADataMessage answer = null;
            int tryCount = 0;

            do
            {
                // The round stops at the first part without Acknowledge, after communication is
                // closed with an error, so the next round starts again from the group's first
                // part.
                foreach (Tuple<string, string> currentTuple in pduPartList)
                {
                    answer = this.W4(iecClientContext, currentTuple.Item1, currentTuple.Item2, progress);
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                    {
                        this.ErrorCloseCommunication();
                        break;
                    }
                }
                // On success answer is the last part's answer, otherwise it is the failing one.
                // tryCount counts failed rounds, so with tryMax 3 a group is sent at most 3 times.
                if (answer.Answer == ADataMessage.AnswerTypes.Acknowledge)
                    break;

                tryCount++;
            } while (tryCount < tryMax);

            return answer;
        }

        /// <summary>
        /// Same as DownloadVader, except that a line shorter than 9 characters breaks the loop
        /// instead of returning; both stop reading and close the file.
        /// </summary>
        public async Task DownloadVaderAsync(IECClientContext iecClientContext, string fileName, IProgress<PgData> progress,
            CancellationToken cancellationToken)
        {
            int tryMax = iecClientContext.PTContext.ComTriesMax;
            iecClientContext = iecClientContext.DeepCopy();
            iecClientContext.PTContext.ComTriesMax = 1;

            using (TextReader reader = new StreamReader(fileName))
            {
                string line = string.Empty;
                List<Tuple<string, string>> pduPartsList = new List<Tuple<string, string>>();

                string address = string.Empty;
                string lineIdentGroup = string.Empty;

                while ((line = reader.ReadLine()) != null)
                {
                    if (cancellationToken.IsCancellationRequested)
                        cancellationToken.ThrowIfCancellationRequested();

                    if (line.Length < 9)
                        break;

                    string[] lineParts = line.Split(new char[] { ':', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (lineParts.Length != 3)
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");
                    if (lineParts[0] != "W4")
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                    if (!(lineParts[1] == "1000" || lineParts[1] == "1001" || lineParts[1] == "1002" || lineParts[1] == "1003"))
                        throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                    address = lineParts[1];
                    Tuple<string, string> localTuple = new Tuple<string, string>(address, lineParts[2]);

                    if (address == "1003")
                    {
                        if (!(lineIdentGroup == "1003" || lineIdentGroup == "1002" || lineIdentGroup == string.Empty))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        pduPartsList.Clear();
                        pduPartsList.Add(localTuple);

                        ADataMessage answer = await this.WritePduAsync(iecClientContext, pduPartsList, tryMax, progress);
                        if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                            throw new IECClientException("Downlaod file could not be written!");
                    }
                    else if (address == "1001")
                    {
                        if (!(lineIdentGroup == "1003" || lineIdentGroup == "1002" || lineIdentGroup == string.Empty))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        pduPartsList.Clear();
                        pduPartsList.Add(localTuple);
                    }
                    else if (address == "1000")
                    {
                        if (!(lineIdentGroup == "1001"))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        pduPartsList.Add(localTuple);
                    }
                    else if (address == "1002")
                    {
                        if (!(lineIdentGroup == "1001"))
                            throw new IECClientException("Downlaod file is not a well formed W4 parametrization file!");

                        lineIdentGroup = address;
                        pduPartsList.Add(localTuple);

                        ADataMessage answer = await this.WritePduAsync(iecClientContext, pduPartsList, tryMax, progress);
                        if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                            throw new IECClientException("Downlaod file could not be written!");
                    }
                }
            }
        }

        /// <summary>
        /// Async twin of WritePdu. Parts are awaited one by one, so their order is kept.
        /// </summary>
        private async Task<ADataMessage> WritePduAsync(IECClientContext iecClientContext, List<Tuple<string, string>> pduPartList,
            int tryMax, IProgress<PgData> progress)
        {
            ADataMessage answer = null;
            int tryCount = 0;

            do
            {
                foreach (Tuple<string, string> currentTuple in pduPartList)
                {
                    answer = await this.W4Async(iecClientContext, currentTuple.Item1, currentTuple.Item2, progress);
                    if (answer.Answer != ADataMessage.AnswerTypes.Acknowledge)
                    {
                        this.ErrorCloseCommunication();
                        break;
                    }
                }
                if (answer.Answer == ADataMessage.AnswerTypes.Acknowledge)
                    break;

                tryCount++;
            } while (tryCount < tryMax);

            return answer;
        }

        #endregion // Vader

        #endregion // Downloading

        #region DownloadFormatList

        /// <summary>
        /// Backing field, filled on first use by DownloadFormatList.
        /// </summary>
        private List<DownloadFormatItem> _DownloadFormatList;

        #endregion // DownloadFormatList

        #region DumpFormatList

        /// <summary>
        /// Backing field, filled on first use by DumpFormatList.
        /// </summary>
        private List<DumpFormatItem> _DumpFormatList;

        #endregion // DumpFormatList

        #region Dump

        /// <summary>
        /// Built on the first read with three entries, then cached. The two W1 forms produce lines
        /// that DownloadStandard reads back as W1 writes.
        /// </summary>
        public List<DumpFormatItem> DumpFormatList
        {
            get
            {
                if (this._DumpFormatList == null)
                {
                    this._DumpFormatList = new List<DumpFormatItem>();

                    this._DumpFormatList.Add(new DumpFormatItem(DumpFormats.W1dpADDRdpDATA,
                        Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSymDump_W1dpADDRdpDATA));
                    this._DumpFormatList.Add(new DumpFormatItem(DumpFormats.W1scADDRscDATA,
                        Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSymDump_W1scADDRscDATA));
                    this._DumpFormatList.Add(new DumpFormatItem(DumpFormats.ADDRdpDATA,
                        Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSymDump_ADDRdpDATA));
                }

                return this._DumpFormatList;
            }
        }

        /// <summary>
        /// Reads count bytes starting at a hex address or a symbol's address, and writes one line
        /// per returned data set in the chosen format. The reads go through R1 in chunks of at most
        /// FrameSize bytes. A count of 0 or less still creates or truncates the file but writes
        /// nothing.
        /// </summary>
        public void Dump(IECClientContext iecClientContext, string filePathName, string address, int count,
            DumpFormats format, IProgress<PgData> progress, CancellationToken cancellationToken)
        {
            // The handler setup matches R1, and each R1 call in the loop repeats it.
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            // A symbol supplies only its address; count always comes from the caller, whatever the
            // symbol's size.
            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);
            if (symbol != null)
                address = symbol.Address;

            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            // The address is checked before the file is created or overwritten.
            int addr = -1;
            // The address is parsed as hex with the invariant culture. On failure the message
            // receives the address, the count, 0 and int.MaxValue as hex, "7FFFFFFF".
            if (!System.Int32.TryParse(address, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out addr))
                throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDumpAddress,
                    address, count, 0, int.MaxValue.ToString("X")));

            using (TextWriter writer = new StreamWriter(filePathName))
            {
                // Always true here, because the same string parsed above; it sets addr again to
                // the same value.
                if (System.Int32.TryParse(address, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out addr))
                {
                    int bytesDone = 0;
                    int bytesToDo = 0;

                    while (bytesDone < count)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            cancellationToken.ThrowIfCancellationRequested();

                        // Example: count 300 with FrameSize 128 reads 128, 128 and then 44 bytes,
                        // at addr, addr + 128 and addr + 256.
                        bytesToDo = System.Math.Min(iecClientContext.PTContext.FrameSize, count - bytesDone);

                        // The address goes out as 4 hex digits below 0x10000 and as 8 above,
                        // without the indicator prefix.
                        ADataMessage[] result = this.R1(iecClientContext, addr < 0x10000 ? addr.ToString("X4") : addr.ToString("X8"), bytesToDo, progress);

                        // setAddress follows the address of each data set. Two hex characters are one
                        // byte; example: "A1B2C3D4" moves it on by 4.
                        int setAddress = addr;
                        foreach (ADataMessage answer in result)
                        {
                            foreach (DataLine line in answer.DtaBlock.DatalineList)
                            {
                                foreach (DataSet set in line.DatasetList)
                                {
                                    string hexformat = "X4";
                                    // Each line's address uses 4 hex digits up to FFFF and 8
                                    // beyond, so the line width changes as setAddress crosses
                                    // 0x10000.
                                    if (setAddress > 65535)
                                        hexformat = "X8";

                                    if (format == DumpFormats.W1dpADDRdpDATA)
                                        writer.WriteLine("W1:{0}:{1}", setAddress.ToString(hexformat), set.Value);
                                    else if (format == DumpFormats.W1scADDRscDATA)
                                        writer.WriteLine("W1;{0};{1}", setAddress.ToString(hexformat), set.Value);
                                    else if (format == DumpFormats.ADDRdpDATA)
                                        writer.WriteLine("{0}:{1}", setAddress.ToString(hexformat), set.Value);

                                    setAddress = setAddress + (set.Value.Length / 2);
                                }
                            }
                        }

                        // The next chunk starts bytesToDo past the previous one, whatever length
                        // the answers had; setAddress restarts from addr for each chunk.
                        bytesDone += bytesToDo;
                        addr += bytesToDo;
                    }
                }
            }
        }

        /// <summary>
        /// Same as Dump, awaiting R1Async for each chunk; the writer stays open across the awaits.
        /// </summary>
        public async Task DumpAsyn(IECClientContext iecClientContext, string filePathName, string address, int count,
            DumpFormats format, IProgress<PgData> progress, CancellationToken cancellationToken)
        {
            this._IECApp.AfterProgrammingModeSetEvent -= new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

            if (iecClientContext.SymbolContext.R2AutoLoadFile)
            {
                this._IECApp.AfterProgrammingModeSetEvent += new System.EventHandler<IECAppProgModeEventArgs>(this.AfterProgrammingModeSetHandler);

                iecClientContext.UserData = iecClientContext.SymbolContext;
            }

            SymbolItem symbol = this._SymbolService.FindSymbol(iecClientContext.SymbolContext, address);
            if (symbol != null)
                address = symbol.Address;

            if (address.StartsWith(IECSymFile.ConstAddressIndicator))
                address = address.Substring(1);

            int addr = -1;
            if (!System.Int32.TryParse(address, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out addr))
                throw new IECClientException(string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_ErrorDumpAddress,
                    address, count, 0, int.MaxValue.ToString("X")));

            using (TextWriter writer = new StreamWriter(filePathName))
            {
                if (System.Int32.TryParse(address, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out addr))
                {
                    int bytesRead = 0;
                    int bytesToRead = 0;

                    while (bytesRead < count)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            cancellationToken.ThrowIfCancellationRequested();

                        bytesToRead = System.Math.Min(iecClientContext.PTContext.FrameSize, count - bytesRead);

                        ADataMessage[] result = await R1Async(iecClientContext, addr < 0x10000 ? addr.ToString("X4") : addr.ToString("X8"), bytesToRead, progress);

                        int setAddress = addr;
                        foreach (ADataMessage answer in result)
                        {
                            foreach (DataLine line in answer.DtaBlock.DatalineList)
                            {
                                foreach (DataSet set in line.DatasetList)
                                {
                                    string hexformat = "X4";
                                    if (setAddress > 65535)
                                        hexformat = "X8";

                                    if (format == DumpFormats.W1dpADDRdpDATA)
                                        writer.WriteLine("W1:{0}:{1}", setAddress.ToString(hexformat), set.Value);
                                    else if (format == DumpFormats.W1scADDRscDATA)
                                        writer.WriteLine("W1;{0};{1}", setAddress.ToString(hexformat), set.Value);
                                    else if (format == DumpFormats.ADDRdpDATA)
                                        writer.WriteLine("{0}:{1}", setAddress.ToString(hexformat), set.Value);


                                    setAddress = setAddress + (set.Value.Length / 2);
                                }
                            }
                        }

                        bytesRead += bytesToRead;
                        addr += bytesToRead;
                    }
                }
            }
        }

        #endregion // Dump

        #endregion // Commands

        #region Check

        /// <summary>
        /// Returns an empty string when the address is acceptable and a message otherwise; null or
        /// empty input counts as acceptable.
        /// </summary>
        public string CheckAddress(string text)
        {
            return this.ValidateAddress(text);
        }

        /// <summary>
        /// Scans the characters in order and stops at the first problem: a character outside the
        /// printable set minus DataSetAddressExcludeChars, or a second ":". "1-0:0.9.129*255" has
        /// one colon and passes the colon rule, while "1:2:3" fails at its second colon.
        /// </summary>
        private string ValidateAddress(string s)
        {
            string strMsg = string.Empty;
            int colonCount = 0;

            if (!string.IsNullOrEmpty(s))
            {
                foreach (char c in s)
                {
                    if (Protocol.Characters.IsPrintableWithExclude(c, Ralvenor.Comms.IEC62056P21.Protocol.Utilities.DataSetAddressExcludeChars))
                    {
                        if (c == ':')
                        {
                            // Post-increment: the first colon sees 0 and is allowed, and the
                            // second sees 1 and ends the scan with the multiple-colon message.
                            if (colonCount++ > 0)
                            {
                                strMsg = Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_AddressCheckMultipleDP;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The message names the bad character and lists the characters that are
                        // allowed.
                        strMsg = string.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.IECClientSym_AddressCheckInvalidChar, c,
                            Protocol.Characters.PrintableCharsWithExclude(Ralvenor.Comms.IEC62056P21.Protocol.Utilities.DataSetAddressExcludeChars));
                        break;
                    }
                }
            }

            return strMsg;
        }

        /// <summary>
        /// Value and tag checks are left to the app; only the address check is done here.
        /// </summary>
        public string CheckValue(string text)
        {
            return this._IECApp.CheckValue(text);
        }

        public string CheckTag(string text)
        {
            return this._IECApp.CheckTag(text);
        }

        #endregion // Check

        #region Trace

        /// <summary>
        /// Reports each line of the symbol context's log at level ProgressDoLevel + 1. The test
        /// ProgressLevel + 1 &gt;= ProgressDoLevel lets it through one level earlier than the
        /// symbol-load message, at ProgressLevel 1 with the default of 2.
        /// </summary>
        private void TraceSymbolContext(IECClientContext iecClientContext, IProgress<PgData> progress)
        {
            if (progress != null && (this.ProgressLevel + 1) >= this.ProgressDoLevel)
            {
                List<string> traceMessages = iecClientContext.SymbolContext.GetLogData();

                foreach (string message in traceMessages)
                    progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, message, PgData.Directions.None));
            }
        }

        /// <summary>
        /// Reports address and data as two lines with the label padded to 24 characters: "Address"
        /// is followed by 17 spaces and then "[01A0]".
        /// </summary>
        private void TraceAddressData(IECAppContext iecAppContext, string address, string data,
            System.IProgress<PgData> progress)
        {
            if (progress != null && (this.ProgressLevel + 1) >= this.ProgressDoLevel)
            {
                progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, string.Format("{0,-24}[{1}]", "Address", address),
                    PgData.Directions.None));
                progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, string.Format("{0,-24}[{1}]", "Data", data),
                    PgData.Directions.None));
            }
        }

        /// <summary>
        /// Like TraceAddressData with a third line for the tag; the R5, R6 and W5 paths use it.
        /// </summary>
        private void TraceAddressDataTag(IECAppContext iecAppContext, string address, string data, string tag,
            System.IProgress<PgData> progress)
        {
            if (progress != null && (this.ProgressLevel + 1) >= this.ProgressDoLevel)
            {
                progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, string.Format("{0,-24}[{1}]", "Address", address),
                    PgData.Directions.None));

                progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, string.Format("{0,-24}[{1}]", "Data", data),
                    PgData.Directions.None));

                progress.Report(new PgData(this.ProgressDoLevel + 1, IECClient.InstanceName, string.Format("{0,-24}[{1}]", "Tag", tag),
                    PgData.Directions.None));
            }
        }

        #endregion // Trace
    }
}
