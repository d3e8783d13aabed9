/*
 * Runs a meter communication script. Execute builds a Parser for the script file and hooks
 * ParserCommandExecuteHandler to it; the parser calls that handler when a command has to execute,
 * passing an object symbol, a command symbol and a parameter array, and the returned string is the
 * command's result. The handler turns each command into a call on the IIECClient (readout,
 * programming mode, R1 to R6, W1 to W5, E2, break) or into a local action such as a delay, a user
 * prompt or reading and writing settings. Settings live in a working client context that SET
 * changes and SET DEFAULT replaces with a copy of the context as handed in. While a TRANSFORM
 * block is open, R1 and R2 results are appended as W1 and W2 lines to a generated script file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Models;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Script
{
  /// <summary>
  /// IEC script interpreter implementation.
  /// </summary>
  [Export(typeof(IIECScript))]
  public class IECScript : IIECScript, IProgressLevel
  {
    /// <summary>Instance name.</summary>
    public const string InstanceName = "Script";

    /// <summary>
    /// Supplies the answer for INPUT commands; injected through the importing constructor and kept
    /// for the life of the instance.
    /// </summary>
    private IIECScriptInput _ScriptInputService;
    /// <summary>
    /// Parser of the current run, replaced on every Execute; StopExecution reaches the running
    /// script only through this reference.
    /// </summary>
    private Parser _Parser;
    /// <summary>
    /// Working context that every device command uses and that SET changes. At the start of a run
    /// it is the caller's own object, so SET changes are visible to the caller until SET DEFAULT
    /// swaps in a detached copy.
    /// </summary>
    private IECClientContext _ClientContext;
    /// <summary>
    /// Deep copy of the context taken at the start of Execute. It is never changed afterwards, so
    /// SET DEFAULT can restore it any number of times.
    /// </summary>
    private IECClientContext _ClientContextSave;
    /// <summary>
    /// Client that carries out the device commands; set on each Execute.
    /// </summary>
    private IIECClient _IECClient;
    /// <summary>
    /// True between a TRANSFORM BEG whose target folder exists and the matching END; while set, R1
    /// and R2 results are also written to _TransformFileName.
    /// </summary>
    private bool _IsTransformActive;
    /// <summary>
    /// Target file that generated W1 and W2 lines are appended to; empty when the folder check in
    /// TRANSFORM BEG failed.
    /// </summary>
    private string _TransformFileName;
    /// <summary>
    /// Name written into the header of a newly created transform file.
    /// </summary>
    private string _TransformSourceFileName;

    /// <summary>
    /// Knows the parameter names that GET and SET accept and maps a name to the ScriptParameters
    /// value that GetContextParam and UpdateContexts switch on.
    /// </summary>
    private IECScriptParams _IECScriptParams;

    /// <summary>
    /// Last plain P1 password set by the script; used to rebuild the cipher when PASSWORDP1V is set
    /// to an empty vector. These four fields are reset by ClearScriptPasswords on every Execute.
    /// </summary>
    private string _PasswordP1script = string.Empty;
    /// <summary>
    /// Same role as _PasswordP1script, for the P2 password and PASSWORDP2V.
    /// </summary>
    private string _PasswordP2script = string.Empty;
    /// <summary>
    /// Same role for the W5 password. For a non-empty PASSWORDW5V it is used as the cipher text
    /// rather than as plain text.
    /// </summary>
    private string _PasswordW5script = string.Empty;
    /// <summary>
    /// Same role for the TEA key and TEAKEYV.
    /// </summary>
    private string _PasswordTEAscript = string.Empty;

    /// <summary>
    /// Constructs the IECScript object.
    /// </summary>
    /// <param name="scriptInputService"></param>
    [ImportingConstructor]
    public IECScript(IIECScriptInput scriptInputService)
    {
      // OnCommandExecutionResult and the command trace report only when ProgressLevel is at least
      // this value. With 2, a run at progress level 0 or 1 reports nothing from this class, while
      // level 2 or more reports everything.
      ProgressDoLevel = 2; // report level slightly higher
      // Held for the whole lifetime of the instance and only asked for input inside INPUT
      // commands.
      _ScriptInputService = scriptInputService;
      // Created once and shared by every run.
      _IECScriptParams = new IECScriptParams();
    }


    #region IProgressLevel

    /// <summary>
    /// Controls the amount of data output through the progress interface.
    /// </summary>
    public int ProgressLevel { get; set; }

    /// <summary>
    /// The progress level controls the supplied progress object. When import the module may set the its.
    /// ProgressLevel property to a higher level. So the module deliveres more details. At the normal run ProgressLevel
    /// is zero. So supplied progressLevel in the module stay untouched.
    /// </summary>
    public int ProgressDoLevel { get; set; }
    #endregion

    #region OnCommandExecutionResult

    /// <summary>
    /// Sends one command or data result to the caller as a PgData of kind Result, carrying the
    /// IECScriptResult itself as the value.
    /// </summary>
    private void OnCommandExecutionResult(IECScriptResult e)
    {
      // Both the progress sink and the level must allow it. With ProgressDoLevel 2 and
      // ProgressLevel 1, nothing is reported.
      if ((e.Progress != null) && (ProgressLevel >= ProgressDoLevel))
        e.Progress.Report(new PgData() { Kind = PgData.Kinds.Result, Level = ProgressDoLevel,
          Source = IECScript.InstanceName, Value = e, Direction = PgData.Directions.None,
          Timestamp = PgData.GetTicks() });
    }

    #endregion

    /// <summary>
    /// Stop an executing script.
    /// </summary>
    public void StopExecution()
    {
      // Before the first Execute there is no parser, so the call does nothing. Afterwards it flags
      // the parser of the latest run, and the parser ends the script by itself when it checks the
      // flag.
      if (_Parser != null)
        _Parser.AbortParser = true;
    }


    /// <summary>
    /// Asynchronous entry function for the IECScript.
    /// </summary>
    /// <param name="iecClient">IECClient interface.</param>
    /// <param name="clientContext">Client context.</param>
    /// <param name="scriptFilePathName">Script file name.</param>
    /// <param name="progress">Progress report interface.</param>
    /// <returns>The task handle.</returns>
    public Task ExecuteAsync(IIECClient iecClient, IECClientContext clientContext, string scriptFilePathName, IProgress<PgData> progress)
    {
      // Runs the synchronous Execute on a thread-pool thread. A script error surfaces as the
      // task's exception, because the handler rethrows after sending a break.
      return Task.Run(() =>
      {
        // Blocks the pool thread for the whole script, including every WAIT and SLEEP delay and
        // all device traffic.
        Execute(iecClient, clientContext, scriptFilePathName, progress);
      });
    }

    /// <summary>
    /// Synchron entry function for the IECScript.
    /// </summary>
    /// <param name="iecClient">IECClient interface.</param>
    /// <param name="clientContext">Client context.</param>
    /// <param name="scriptFilePathName">Script file name.</param>
    /// <param name="progress">Progress report interface.</param>
    public void Execute(IIECClient iecClient, IECClientContext clientContext, string scriptFilePathName, IProgress<PgData> progress)
    {
      // Read before the parser is built so the parser starts with the same level as this class.
      ProgressLevel = clientContext.PTContext.ProgressLevel;

      // A fresh parser for every run, so StopExecution on a later run cannot touch an earlier
      // parser.
      _Parser = new Parser(progress);
      // Copied once here; changing ProgressLevel during the run does not reach the parser.
      _Parser.ProgressLevel = ProgressLevel;
      // Must be attached before Parse, which runs the script and calls back into this handler for
      // each command.
      _Parser.CommandExecuteEvent += ParserCommandExecuteHandler;

      // The caller's object itself, not a copy, so SET commands before any SET DEFAULT change the
      // caller's context.
      _ClientContext = clientContext;
      // The context as handed in is what SET DEFAULT goes back to.
      SaveContexts(clientContext);
      // Stored after the contexts are set up; the handler uses both for every device command.
      _IECClient = iecClient;

      // Resets transform state so that a TRANSFORM left open by an earlier run on this instance
      // does not carry over.
      _IsTransformActive = false;
      // Clears plain passwords remembered from an earlier run, so an empty-vector SET cannot reuse
      // them.
      ClearScriptPasswords();

      // Runs synchronously: it returns only when the script ends, is aborted or throws, and every
      // command passes through ParserCommandExecuteHandler on this thread.
      _Parser.Parse(scriptFilePathName);
    }

    /// <summary>
    /// Saves the client context.
    /// </summary>
    /// <param name="clientContext">The client context.</param>
    private void SaveContexts(IECClientContext clientContext)
    {
      // The deep copy keeps the saved state apart from later SET changes made to the working
      // context.
      _ClientContextSave = clientContext.DeepCopy();
    }

    /// <summary>
    /// Restore the client context.
    /// </summary>
    /// <param name="clientContext">The client context.</param>
    private void RestoreContexts(IECClientContext clientContext)
    {
      // Copies again instead of assigning the saved object, so later SETs change only the new
      // working copy and the saved context stays intact for the next SET DEFAULT.
      _ClientContext = clientContext.DeepCopy();
    }

    /// <summary>
    /// Get specific parameter out of the context object. Parameter casing is implicitely to upper case.
    /// </summary>
    /// <param name="paramName">Name of the parameter.</param>
    /// <returns></returns>
    private string GetContextParam(string paramName)
    {
      // Returns a setting as text for a GET command. Values come back in the same text form
      // UpdateContexts accepts, so GET then SET of the same value leaves the setting as it was.
      switch (_IECScriptParams.GetEnumParams(paramName))
      {
        case IECScriptParams.ScriptParameters.PORT:
          // Port name as stored in the I/O context.
          return _ClientContext.IOContext.Port;

        case IECScriptParams.ScriptParameters.INIBAUD:
          // Numbers are returned with ToString, for example a start baud rate of 300 becomes
          // "300".
          return _ClientContext.PTContext.ComStartBaudrate.ToString();

        case IECScriptParams.ScriptParameters.MAXBAUD:
          return _ClientContext.PTContext.ComMaxBaudrate.ToString();

        case IECScriptParams.ScriptParameters.RESPONSETIME:
          return _ClientContext.PTContext.ComReactionTimeMS.ToString();

        case IECScriptParams.ScriptParameters.FIRSTBYTETIMEOUT:
          return _ClientContext.PTContext.ComFirstByteTimeoutMS.ToString();

        case IECScriptParams.ScriptParameters.INTERBYTETIMEOUT:
          return _ClientContext.PTContext.ComInterByteTimeoutMS.ToString();

        case IECScriptParams.ScriptParameters.BAUDRATESWITCHTIME:
          return _ClientContext.PTContext.ComBdSwitchOffset.ToString();

        case IECScriptParams.ScriptParameters.PROTOCOLMODE:
          // Maps the protocol mode to a single letter A to D; any other mode gives an empty
          // string.
          if (_ClientContext.PTContext.ProtocolMode == ProtocolModes.ModeA)
            return "A";
          else if (_ClientContext.PTContext.ProtocolMode == ProtocolModes.ModeB)
            return "B";
          else if (_ClientContext.PTContext.ProtocolMode == ProtocolModes.ModeC)
            return "C";
          else if (_ClientContext.PTContext.ProtocolMode == ProtocolModes.ModeD)
            return "D";
          else
            return "";

        // Maps the access level to the codes SET SECURITYLEVEL takes: "0", "1", "2", "TEA" or
        // "LS". Any other level gives an empty string.
        case IECScriptParams.ScriptParameters.SECURITYLEVEL:
          if (_ClientContext.PTContext.AccessLevel == AccessLevels.Level_1_NoPW)
            return "0";
          else if (_ClientContext.PTContext.AccessLevel == AccessLevels.Level_2_PW)
            return "1";
          else if (_ClientContext.PTContext.AccessLevel == AccessLevels.LG_Level_PWAlgo)
            return "2";
          else if (_ClientContext.PTContext.AccessLevel == AccessLevels.LG_TEA)
            return "TEA";
          else if (_ClientContext.PTContext.AccessLevel == AccessLevels.LG_LS)
            return "LS";
          else
            return "";

        // Password and key values come straight from the context's password object; the matching V
        // entries return the stored vectors.
        case IECScriptParams.ScriptParameters.PASSWORDP1:
          return _ClientContext.PTContext.Password.PasswordP1;

        case IECScriptParams.ScriptParameters.PASSWORDP1V:
          return _ClientContext.PTContext.Password.PasswordP1V;

        case IECScriptParams.ScriptParameters.PASSWORDP2:
          return _ClientContext.PTContext.Password.PasswordP2;

        case IECScriptParams.ScriptParameters.PASSWORDP2V:
          return _ClientContext.PTContext.Password.PasswordP2V;

        case IECScriptParams.ScriptParameters.PASSWORDW5:
          return _ClientContext.PTContext.Password.PasswordW5;

        case IECScriptParams.ScriptParameters.PASSWORDW5V:
          return _ClientContext.PTContext.Password.PasswordW5V;

        case IECScriptParams.ScriptParameters.TEAKEY:
          return _ClientContext.PTContext.Password.PasswordTEA;

        case IECScriptParams.ScriptParameters.TEAKEYV:
          return _ClientContext.PTContext.Password.PasswordTEAV;

        // Maximum number of tries, as a decimal string.
        case IECScriptParams.ScriptParameters.TRIALS:
          return _ClientContext.PTContext.ComTriesMax.ToString();

        // Symbol file handling
        case IECScriptParams.ScriptParameters.SYMBOLFILEPATH:
          // Symbol file settings are read from the symbol context, not from the protocol context.
          return _ClientContext.SymbolContext.SymbolFileFolder;

        case IECScriptParams.ScriptParameters.SYMBOLFILE:
          return _ClientContext.SymbolContext.SymbolFileName;

        case IECScriptParams.ScriptParameters.AUTOLOADSYMBOLFILE:
          // Boolean ToString gives "True" or "False", which bool.TryParse in UpdateContexts
          // accepts.
          return _ClientContext.SymbolContext.R2AutoLoadFile.ToString();

        case IECScriptParams.ScriptParameters.SUBVERSION:
          return _ClientContext.SymbolContext.R2UseSubVersion.ToString();

        // Names that map to UDEF, and any value without a case here, read as an empty string.
        case IECScriptParams.ScriptParameters.UDEF:
        default:
          return "";
      }
    }

    /// <summary>
    /// Updates the contexts objects values overwriting the parameter values.
    /// </summary>
    /// <param name="paramName">Name of the parameter.</param>
    /// <param name="paramValue">Value of the parameter.</param>
    private void UpdateContexts(string paramName, string paramValue)
    {
      // Writes a SET value into the working context. Numeric settings go through Convert.ToInt32,
      // so a non-numeric value throws a FormatException; the handler's catch then sends a break
      // and rethrows.
      switch (_IECScriptParams.GetEnumParams(paramName))
      {
        case IECScriptParams.ScriptParameters.PORT:
          // Sets the port name and reuses it as the port's description.
          _ClientContext.IOContext.Port = paramValue;
          _ClientContext.IOContext.Description = paramValue;
          break;

        case IECScriptParams.ScriptParameters.INIBAUD:
          // Convert.ToInt32 parses decimal text, for example "9600" gives 9600; a null value gives
          // 0.
          _ClientContext.PTContext.ComStartBaudrate = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.MAXBAUD:
          _ClientContext.PTContext.ComMaxBaudrate = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.RESPONSETIME:
          _ClientContext.PTContext.ComReactionTimeMS = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.FIRSTBYTETIMEOUT:
          _ClientContext.PTContext.ComFirstByteTimeoutMS = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.INTERBYTETIMEOUT:
          _ClientContext.PTContext.ComInterByteTimeoutMS = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.BAUDRATESWITCHTIME:
          // Same parsing rule as the other numeric settings.
          _ClientContext.PTContext.ComBdSwitchOffset = Convert.ToInt32(paramValue);
          break;

        case IECScriptParams.ScriptParameters.PROTOCOLMODE:
          // Only exact upper-case "A" to "D" are accepted; any other value, including "a", leaves
          // the mode unchanged without an error.
          if (paramValue=="A")
            _ClientContext.PTContext.ProtocolMode = ProtocolModes.ModeA;
          else if (paramValue=="B")
            _ClientContext.PTContext.ProtocolMode = ProtocolModes.ModeB;
          else if (paramValue=="C")
            _ClientContext.PTContext.ProtocolMode = ProtocolModes.ModeC;
          else if (paramValue == "D")
            _ClientContext.PTContext.ProtocolMode = ProtocolModes.ModeD;
          // Ends the PROTOCOLMODE case; the current mode stays when no letter matched.
          break;

        case IECScriptParams.ScriptParameters.SECURITYLEVEL:
          // Exact codes only; an unknown value leaves the access level unchanged.
          if (paramValue == "0")
            _ClientContext.PTContext.AccessLevel = AccessLevels.Level_1_NoPW;
          else if (paramValue == "1")
            _ClientContext.PTContext.AccessLevel = AccessLevels.Level_2_PW;
          else if (paramValue == "2")
            _ClientContext.PTContext.AccessLevel = AccessLevels.LG_Level_PWAlgo;
          else if (paramValue == "TEA")
            _ClientContext.PTContext.AccessLevel = AccessLevels.LG_TEA;
          else if (paramValue == "LS")
            _ClientContext.PTContext.AccessLevel = AccessLevels.LG_LS;
          // Ends the SECURITYLEVEL case; the current level stays when no code matched.
          break;

        // Keeps the plain value for a later empty-vector PASSWORDP1V, then builds the cipher from
        // it and the context's current P1 vector and stores the pair for PW1.
        case IECScriptParams.ScriptParameters.PASSWORDP1:
          _PasswordP1script = paramValue;
          // Combines the new plain password with the vector already in the context.
          var p1 = IECPassword.CreateCipherPW(paramValue, _ClientContext.PTContext.Password.PasswordP1V);
          // Replaces the stored PW1 password and vector with the pair just built.
          _ClientContext.PTContext.Password.InitPassword(Passwords.PW1, p1.Password, p1.Vector);
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW1);
          break;

        // Sets the PW1 vector. Which password text is combined with the vector depends on whether
        // the vector is empty.
        case IECScriptParams.ScriptParameters.PASSWORDP1V:
          if (string.IsNullOrEmpty(paramValue))
          {
            // Empty vector: the cipher is rebuilt from the plain P1 the script set earlier in this
            // run, or from an empty string if it set none.
            var p1v = IECPassword.CreateCipherPW(_PasswordP1script, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW1, p1v.Password, p1v.Vector);
          }
          else
          {
            // Non-empty vector: the context's current P1 value is combined with the new vector.
            var p1v = IECPassword.CreateCipherPW(_ClientContext.PTContext.Password.PasswordP1, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW1, p1v.Password, p1v.Vector);
          }
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW1);
          break;

        // Same steps as PASSWORDP1, for PW2 with the current P2 vector.
        case IECScriptParams.ScriptParameters.PASSWORDP2:
          _PasswordP2script = paramValue;
          var p2 = IECPassword.CreateCipherPW(paramValue, _ClientContext.PTContext.Password.PasswordP2V);
          _ClientContext.PTContext.Password.InitPassword(Passwords.PW2, p2.Password, p2.Vector);
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW2);
          break;

        // Same two branches as PASSWORDP1V, for PW2.
        case IECScriptParams.ScriptParameters.PASSWORDP2V:
          if (string.IsNullOrEmpty(paramValue))
          {
            var p2v = IECPassword.CreateCipherPW(_PasswordP2script, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW2, p2v.Password, p2v.Vector);
          }
          else
          {
            var p2v = IECPassword.CreateCipherPW(_ClientContext.PTContext.Password.PasswordP2, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW2, p2v.Password, p2v.Vector);
          }
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW2);
          break;

        // Same steps as PASSWORDP1, for PW5 with the current W5 vector. W5 commands also call this
        // case with their optional password parameter.
        case IECScriptParams.ScriptParameters.PASSWORDW5:
          _PasswordW5script = paramValue;
          var w5 = IECPassword.CreateCipherPW(paramValue, _ClientContext.PTContext.Password.PasswordW5V);
          _ClientContext.PTContext.Password.InitPassword(Passwords.PW5, w5.Password, w5.Vector);
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW5);
          break;

        case IECScriptParams.ScriptParameters.PASSWORDW5V:
          // Empty vector: use the script's own W5 password. Otherwise the script's W5 password is
          // the cipher text for this vector, as the recorder writes the context's pair.
          if (string.IsNullOrEmpty(paramValue))
          {
            var w5v = IECPassword.CreateCipherPW(_PasswordW5script, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW5, w5v.Password, w5v.Vector);
          }
          else
          {
            // Builds the pair directly from the remembered W5 value and the given vector, with no
            // call to CreateCipherPW.
            var w5v = new ProtCipherPW(_PasswordW5script, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.PW5, w5v.Password, w5v.Vector);
          }
          _ClientContext.PTContext.Password.GetPlainText(Passwords.PW5);
          break;

        // Same steps as PASSWORDP1, for the TEA key with the current TEA vector.
        case IECScriptParams.ScriptParameters.TEAKEY:
          _PasswordTEAscript = paramValue;
          var tea = IECPassword.CreateCipherPW(paramValue, _ClientContext.PTContext.Password.PasswordTEAV);
          _ClientContext.PTContext.Password.InitPassword(Passwords.TEA, tea.Password, tea.Vector);
          _ClientContext.PTContext.Password.GetPlainText(Passwords.TEA);
          break;

        // Same two branches as PASSWORDP1V, for the TEA key.
        case IECScriptParams.ScriptParameters.TEAKEYV:
          if (string.IsNullOrEmpty(paramValue))
          {
            var teav = IECPassword.CreateCipherPW(_PasswordTEAscript, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.TEA, teav.Password, teav.Vector);
          }
          else
          {
            var teav = IECPassword.CreateCipherPW(_ClientContext.PTContext.Password.PasswordTEA, paramValue);
            _ClientContext.PTContext.Password.InitPassword(Passwords.TEA, teav.Password, teav.Vector);
          }
          _ClientContext.PTContext.Password.GetPlainText(Passwords.TEA);
          break;

        case IECScriptParams.ScriptParameters.TRIALS:
          // Number of tries, parsed like the other numeric settings.
          _ClientContext.PTContext.ComTriesMax = Convert.ToInt32(paramValue);
          break;

        // Symbol file handling
        case IECScriptParams.ScriptParameters.SYMBOLFILEPATH:
          // Symbol file folder and name are stored as given, with no checks.
          _ClientContext.SymbolContext.SymbolFileFolder = paramValue;
          break;

        case IECScriptParams.ScriptParameters.SYMBOLFILE:
          _ClientContext.SymbolContext.SymbolFileName = paramValue;
          break;

        case IECScriptParams.ScriptParameters.AUTOLOADSYMBOLFILE:
          bool autoLoadFile = false;
          // TryParse ignores case, so "true" and "TRUE" both work. Any other text leaves the out
          // value false, for example "yes" turns auto-load off.
          bool.TryParse(paramValue, out autoLoadFile);
          _ClientContext.SymbolContext.R2AutoLoadFile = autoLoadFile;
          break;

        case IECScriptParams.ScriptParameters.SUBVERSION:
          bool useSubVersion = false;
          // Same parsing rule as AUTOLOADSYMBOLFILE.
          bool.TryParse(paramValue, out useSubVersion);
          _ClientContext.SymbolContext.R2UseSubVersion = useSubVersion;
          break;

        // These names pass the Exists check in SET but change nothing, so SET still answers True
        // for them.
        case IECScriptParams.ScriptParameters.UDEF:
        case IECScriptParams.ScriptParameters.USESYMBOL:
        default:
          break;
      }
    }

    #region Script command execute handler

    /// <summary>
    /// Returns a formated string about the executed command and its parameter.
    /// </summary>
    /// <param name="e">Eventargs.</param>
    /// <returns>Formatted string.</returns>
    private string TraceFormatter(IECScriptExecEventArgs e)
    {
      // Builds the trace line for a command, for example object R1, command RUN and parameters "",
      // "1.8.0", "1" give "<obj> - <cmd> p0:, p1:1.8.0, p2:1".
      var tr = new StringBuilder();
      // The object and command symbols are written with ToString.
      tr.AppendFormat("{0} - {1}", e.Obj.ToString(), e.Command.ToString());
      int idx = 0;
      // Each parameter is written with its index and a trailing comma.
      foreach (var param in e.Parameters)
        tr.AppendFormat(" p{0}:{1},", idx++, param);
      // Drops the comma after the last parameter; with no parameters there is no comma to drop.
      if (e.Parameters.Length > 0)
        tr.Remove(tr.Length - 1, 1);
      return tr.ToString();
    }

    /// <summary>
    /// Handler that will be called when a command has to execute.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event args.</param>
    /// <returns>The result of the command execution.</returns>
    private string ParserCommandExecuteHandler(object sender, IECScriptExecEventArgs e)
    {
      // Reports the trace line before the command runs, under the same level rule as
      // OnCommandExecutionResult.
      if ((e.Progress != null) && (ProgressLevel >= ProgressDoLevel))
        e.Progress.Report(new PgData(ProgressDoLevel, IECScript.InstanceName, TraceFormatter(e), PgData.Directions.None));

      // Collects the value handed back to the parser as the command's result. It stays empty for a
      // command name the switch does not handle.
      var trRes = new StringBuilder();

      // Any failure inside a command triggers a best-effort break on the line before the exception
      // goes back to the parser.
      try
      {
        // Dispatches on the script object. Most objects act only for their RUN method; any other
        // method falls through with an empty result.
        switch (e.Obj)
        {
          // TRANSFORM BEG takes the target file in parameter 0 and the source name in parameter 1;
          // TRANSFORM END closes the block.
          case Parser.Symbols.SymTransform:
            if (e.Command == Parser.Symbols.SymBEG)
              {
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("TRANSFORM: param=[{0}]", e.Parameters[0]), Progress = e.Progress });
              // For a bare file name this gives an empty folder, which Directory.Exists reports as
              // missing, so the transform stays off.
              var path = Path.GetDirectoryName(e.Parameters[0]);
              if (Directory.Exists(path))
                {
                // Only an existing folder turns recording on. The file itself is created on the
                // first R1 or R2 result.
                _IsTransformActive = true;
                _TransformFileName = e.Parameters[0];
                _TransformSourceFileName = e.Parameters[1];
                }
              else
                {
                _IsTransformActive = false;
                _TransformFileName = string.Empty;
                _TransformSourceFileName = string.Empty;
                }

              // The result is "True" or "False", so the script can test whether recording started.
              trRes.Append(_IsTransformActive.ToString());
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("Transform active: {0}", _IsTransformActive.ToString()), Progress = e.Progress });
              }
            else if (e.Command == Parser.Symbols.SymEND)
              {
              // END always succeeds and returns "True", even if no block was open.
              _IsTransformActive = false;
              trRes.Append(bool.TrueString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("Transform active: {0}", _IsTransformActive.ToString()), Progress = e.Progress });
              }
            break;

            // Operations
          case Parser.Symbols.SymObjInput:
            // INPUT shows the prompt from parameter 0 and waits for the input service's answer.
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("INPUT: param=[{0}]", e.Parameters[0]), Progress = e.Progress });
              // Writes the answer back into the event's parameter array in slot 1.
              e.Parameters[1] = _ScriptInputService.GetInput(new[] { e.Parameters[0] });
              // The command result only says whether an answer was given, "True" for non-empty and
              // "False" for null or empty; the text itself stays in parameter 1.
              if (!string.IsNullOrEmpty(e.Parameters[1]))
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("Input: {0}", e.Parameters[1]), Progress = e.Progress });
              }
            break;

          // SLEEP waits until the absolute tick value in parameter 0 is reached, not for a length
          // of time.
          case Parser.Symbols.SymObjTicks:
            if (e.Command == Parser.Symbols.SymMethSleep)
              {
              // Convert.ToInt64 throws on non-numeric text, which leads to the catch below.
              var endTicks = Convert.ToInt64(e.Parameters[0]);
              var actTicks = PgData.GetTicks();
              var diff = 0;
              // A zero, negative or already passed end value leaves the wait at 0. For example end
              // 5000 with current 3000 gives 2000, and end 2000 gives 0.
              if ((endTicks > 0) && (actTicks < endTicks))
                {
                var res = endTicks - actTicks;
                // Task.Delay takes an int, so a longer remaining time is capped at Int32.MaxValue.
                if (res > Int32.MaxValue)
                  diff = Int32.MaxValue;
                else
                  diff = (int)res;
                }
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("SLEEP: calculated param=[{0}] (ms)", diff.ToString()), Progress = e.Progress }); 
              // No delay when the end has already passed; the result is "True" in both cases.
              if (diff>0)
                Task.Delay(diff).Wait();
              trRes.Append(bool.TrueString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = "SLEEP: done", Progress = e.Progress });
              }
            break;

          // WAIT sleeps for the number of milliseconds in parameter 0 and returns that same text
          // as its result.
          case Parser.Symbols.SymObjWait:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              // Blocks the thread running the script, and StopExecution cannot cut the sleep short
              // from this handler.
              System.Threading.Thread.Sleep(Convert.ToInt32(e.Parameters[0]));
              trRes.Append(e.Parameters[0]);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("WAIT: time=[{0}]", e.Parameters[0]), Progress = e.Progress });
              }
            break;

          // MSG only passes parameter 0 to progress and returns an empty result.
          case Parser.Symbols.SymObjMsg:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("MSG: {0}", e.Parameters[0]), Progress = e.Progress });
              }
            break;

          // GET runs for any method of the object. DEVICEIDENT returns the client's full
          // identifier, a known setting name returns its value from GetContextParam, and any other
          // name returns the text "NULL".
          case Parser.Symbols.SymObjGet:
            OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("GET: param=[{0}]", (e.Parameters[0])), Progress = e.Progress });
            if (e.Parameters[0] == "DEVICEIDENT")
              trRes.Append(_IECClient.FullIdentifier);
            else if (_IECScriptParams.Exists(e.Parameters[0]))
              trRes.Append(GetContextParam(e.Parameters[0]));
            else
              trRes.Append("NULL");
            OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            break;

          // SET tries a known setting name first, then the name DEFAULT, and returns "False" for
          // anything else.
          case Parser.Symbols.SymObjSet:
            OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("SET: param=[{0}] value=[{1}]", (e.Parameters[0]), (e.Parameters[1])), Progress = e.Progress });
            if (_IECScriptParams.Exists(e.Parameters[0]))
            {
              // Parameter 1 is the new value; a bad number throws from here into the catch below.
              UpdateContexts(e.Parameters[0], e.Parameters[1]);
              trRes.Append(bool.TrueString);
            }
            else if (e.Parameters[0] == "DEFAULT")
            {
              // Replaces the working context with a fresh copy of the context saved in Execute;
              // later SETs no longer reach the caller's object.
              RestoreContexts(_ClientContextSave);
              trRes.Append(bool.TrueString);
            }
            else
              trRes.Append(bool.FalseString);
            OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            break;

          // READOUT runs a data readout with the working context.
          case Parser.Symbols.SymObjReadout:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              // Switches the mode control character to data readout in the working context; it
              // stays set for later commands.
              _ClientContext.PTContext.ModeControlCharY = Characters.MODE_CTRL_DATAREADOUT;
              // An empty address keeps the one already in the context. A given address is stored
              // and stays in force for every later command.
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("Readout device={0}", _ClientContext.PTContext.DeviceAddress), Progress = e.Progress });
              var dataBlock = _IECClient.Readout(_ClientContext, e.Progress).DtaBlock;
              // Each data line becomes the text of its datasets joined with no separator, followed
              // by ";", so two lines "A" and "B" give "A;B;".
              foreach (var dl in dataBlock.DatalineList)
              {
                var lineText = "";
                foreach (var sd in dl.DatasetList)
                  lineText += sd.ToString();
                trRes.Append(lineText + ";");
              }
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          // PROGMODE enters programming mode only when the client is not already in it.
          case Parser.Symbols.SymObjProgmode:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              if (!_IECClient.IsProgrammingMode)
                {
                OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("ProgMode device=[{0}]", _ClientContext.PTContext.DeviceAddress), Progress = e.Progress });
                // "True" only when the device answered with an acknowledge; any other answer gives
                // "False".
                if (_IECClient.ProgrammingMode(_ClientContext, e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                  trRes.Append(bool.TrueString);
                else
                  trRes.Append(bool.FalseString);
                OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = trRes.ToString(), Progress = e.Progress });
                }
              else
                {
                OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("ProgMode device=[{0}]", _ClientContext.PTContext.DeviceAddress), Progress = e.Progress });
                // No request is sent when programming mode is already on, and the result is
                // "AlreadySet" instead of True or False.
                trRes.Append("AlreadySet");
                OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = trRes.ToString(), Progress = e.Progress });
                }
              }
            break;

          // BREAK sends a break through the client and always returns "True".
          case Parser.Symbols.SymObjBreak:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              // The format string has no placeholder, so the device address is not shown.
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("Break", _ClientContext.PTContext.DeviceAddress), Progress = e.Progress });
              _IECClient.Break(e.Progress);
              trRes.Append(bool.TrueString);
            }
            break;

          // R1 reads from address parameter 1 for a count from parameter 2; parameter 3 appears
          // only in the log line.
          case Parser.Symbols.SymObjR1:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("R1 device=[{0}] address=[{1}] count=[{2}] backup=[{3}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2], e.Parameters[3]), Progress = e.Progress});
              // Parameter 2 must be decimal text; Convert.ToInt32 throws otherwise.
              var msgs = _IECClient.R1(_ClientContext, e.Parameters[1], Convert.ToInt32(e.Parameters[2]), e.Progress);
              StringBuilder msgValues = new StringBuilder();
              // Joins the first value of each answer with no separator; a null value adds nothing.
              foreach (ADataMessage msg in msgs)
                msgValues.Append(msg.GetFirstValueOrNull());

              trRes.Append(msgValues.Length == 0 ? "" : msgValues.ToString());
              // While a transform is open, the read value is written as a W1 line that would write
              // it back.
              if  (_IsTransformActive)
                ProcessTransform(e.Obj, e.Parameters, msgValues.ToString());

              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          // W1 writes data parameter 2 to address parameter 1 and returns "True" only on an
          // acknowledge.
          case Parser.Symbols.SymObjW1:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("W1 device=[{0}] address=[{1}] data=[{2}] backup=[{3}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2], e.Parameters[3]), Progress = e.Progress});
              if (_IECClient.W1(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
              }
            break;

          // R2 reads a single message and returns its first value, or an empty string when there
          // is none.
          case Parser.Symbols.SymObjR2:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              ADataMessage msg = null;
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("R2 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              // Parameter 2 is handed to the client unchanged.
              msg = _IECClient.R2(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress);

              StringBuilder msgValues = new StringBuilder();
              // Appending a null value adds nothing, so a missing value gives an empty result.
              msgValues.Append(msg.GetFirstValueOrNull());
              trRes.Append(msgValues.Length == 0 ? "" : msgValues.ToString());
              // While a transform is open, the value is written as a W2 line.
              if (_IsTransformActive)
                ProcessTransform(e.Obj, e.Parameters, msgValues.ToString());

              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
              }
            break;

          // W2, E2 and W4 follow the same steps: optional device address, one client call, then
          // "True" only on an acknowledge.
          case Parser.Symbols.SymObjW2:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("W2 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              if (_IECClient.W2(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
              }
            break;

          case Parser.Symbols.SymObjE2:
            if (e.Command == Parser.Symbols.SymMethRun)
              {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("E2 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              if (_IECClient.E2(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
              }
            break;

          // R4 returns the first value of the answer; unlike R1 and R2 it is never recorded by a
          // transform.
          case Parser.Symbols.SymObjR4:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              ADataMessage msg = null;
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("R4 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              msg = _IECClient.R4(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress);
              StringBuilder msgValues = new StringBuilder();
              msgValues.Append(msg.GetFirstValueOrNull());
              trRes.Append(msgValues.Length == 0 ? "" : msgValues.ToString());
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          case Parser.Symbols.SymObjW4:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("W4 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              if (_IECClient.W4(_ClientContext, e.Parameters[1], e.Parameters[2], e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          // R5 and R6 also pass parameter 3 to the client, and like R4 are not recorded by a
          // transform.
          case Parser.Symbols.SymObjR5:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              ADataMessage msg = null;
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("R5 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              msg = _IECClient.R5(_ClientContext, e.Parameters[1], e.Parameters[2], e.Parameters[3], e.Progress);
              StringBuilder msgValues = new StringBuilder();
              msgValues.Append(msg.GetFirstValueOrNull());
              trRes.Append(msgValues.Length == 0 ? "" : msgValues.ToString());
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          // W5 can also set a W5 password in parameter 3 and a vector in parameter 4 before the
          // write is sent.
          case Parser.Symbols.SymObjW5:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("W5 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              // Reset on every W5 command, so a password given to an earlier W5 is not used unless
              // this command passes one too.
              _ClientContext.PTContext.UsePasswordW5 = false;
              // A null parameter means no password was given; an empty string still counts as
              // given and turns the password on.
              if (e.Parameters[3] != null)
              {
                // Goes through the same SET path, which also remembers the value as the script's
                // W5 password for later vector changes.
                UpdateContexts("PASSWORDW5", e.Parameters[3]);
                _ClientContext.PTContext.UsePasswordW5 = true;
              }
              // The vector is applied after the password, so the password set just above is
              // read as the cipher text for this vector.
              if (e.Parameters[4] != null)
                UpdateContexts("PASSWORDW5V", e.Parameters[4]);
              // The fourth argument is passed as null.
              if (_IECClient.W5(_ClientContext, e.Parameters[1], e.Parameters[2], null, e.Progress).Answer == ADataMessage.AnswerTypes.Acknowledge)
                trRes.Append(bool.TrueString);
              else
                trRes.Append(bool.FalseString);
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          case Parser.Symbols.SymObjR6:
            if (e.Command == Parser.Symbols.SymMethRun)
            {
              if (!string.IsNullOrEmpty(e.Parameters[0]))
                _ClientContext.PTContext.DeviceAddress = e.Parameters[0];
              ADataMessage msg = null;
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Command, Success = true, Result = string.Format("R6 device=[{0}] address=[{1}] data=[{2}]", _ClientContext.PTContext.DeviceAddress, e.Parameters[1], e.Parameters[2]), Progress = e.Progress });
              msg = _IECClient.R6(_ClientContext, e.Parameters[1], e.Parameters[2], e.Parameters[3], e.Progress);
              StringBuilder msgValues = new StringBuilder();
              msgValues.Append(msg.GetFirstValueOrNull());
              trRes.Append(msgValues.Length == 0 ? "" : msgValues.ToString());
              OnCommandExecutionResult(new IECScriptResult { Kind = IECScriptResult.ResultKinds.Data, Success = true, Result = trRes.ToString(), Progress = e.Progress });
            }
            break;

          // Any other object symbol does nothing and returns an empty result.
          default:
            break;
        }
      }
      catch (Exception)
      {
        // To support the script error dialog we throw the exception again.
        // When IECScript receives an exception the device communication aborts.
        try { _IECClient.Break(e.Progress); }
        catch { }
        // A bare throw rethrows the original exception with its stack trace; the empty inner catch
        // keeps a failing break from replacing it.
        throw;
      }

      // Empty when the object or command was not handled.
      return trRes.ToString();
    }

    /// <summary>
    /// Forgets the plain passwords remembered from SET commands; Execute calls it before the script
    /// starts.
    /// </summary>
    private void ClearScriptPasswords()
    {
      _PasswordP1script = string.Empty;
      _PasswordP2script = string.Empty;
      _PasswordW5script = string.Empty;
      _PasswordTEAscript = string.Empty;
    }

    /// <summary>
    /// Appends one generated write command for an R1 or R2 result to the transform file; other
    /// symbols are ignored.
    /// </summary>
    private void ProcessTransform(Parser.Symbols symbol, string[] parameters, string result)
    {
      switch (symbol)
      {
        case Parser.Symbols.SymObjR1:
          // Checked before opening, because the StreamWriter below creates the file and the header
          // must be written only once, at creation.
          bool isNewFile = false;
          if (!File.Exists(_TransformFileName))
            isNewFile = true;
          
          // Opens in append mode, so lines from earlier runs and earlier commands are kept and new
          // ones go to the end.
          using (TextWriter tw = new StreamWriter(_TransformFileName, true))
          {
            if (isNewFile)
              {
              // The header names the source script and the time of creation, then declares the
              // result variables that the generated lines assign.
              tw.WriteLine("// Auto generated W1 script from Source:");
              tw.WriteLine("// " + _TransformSourceFileName);
              tw.WriteLine("// " + DateTime.Now.ToString());
              tw.WriteLine();
              tw.WriteLine("VAR W1res, W2res;");
              tw.WriteLine();
              }
            
            // The device address is written only when the read had one. For example, address ""
            // with code "1.8.0" and value "123" gives W1.ADDR = "1.8.0"; W1.DATA = "123"; W1Res =
            // W1.RUN;.
            if (string.IsNullOrEmpty(parameters[0]))
              tw.WriteLine("W1.ADDR = \"" + parameters[1] + "\"; W1.DATA = \"" + result + "\"; W1Res = W1.RUN;");
            else
              tw.WriteLine("W1.DEVADDR = \"" + parameters[0] + "\"; W1.ADDR = \"" + parameters[1] + "\"; W1.DATA = \"" + result + "\"; W1Res = W1.RUN;");
          }
          break;

        case Parser.Symbols.SymObjR2:
          // Reuses the flag declared in the R1 case, since both cases share one switch scope.
          isNewFile = false;
          if (!File.Exists(_TransformFileName))
            isNewFile = true;
          
          // Same append and header rules as the R1 case.
          using (TextWriter tw = new StreamWriter(_TransformFileName, true))
          {
            if (isNewFile)
            {
              tw.WriteLine("// Auto generated W2 script from Source:");
              tw.WriteLine("// " + _TransformSourceFileName);
              tw.WriteLine("// " + DateTime.Now.ToString());
              tw.WriteLine();
              tw.WriteLine("VAR W1res, W2res;");
              tw.WriteLine();
            }
            
            // Same layout as the W1 line, with the address written as W2.CODE.
            if (string.IsNullOrEmpty(parameters[0]))
              tw.WriteLine("W2.CODE = \"" + parameters[1] + "\"; W2.DATA = \"" + result + "\"; W2Res = W2.RUN;");
            else
              tw.WriteLine("W2.DEVADDR = \"" + parameters[0] + "\"; W2.CODE = \"" + parameters[1] + "\"; W2.DATA = \"" + result + "\"; W2Res = W2.RUN;");
          }
          break;

        // Only R1 and R2 results are recorded.
        default:
          break;
      }
    }

    #endregion
  }
}
