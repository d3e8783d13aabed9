/*
 * Interprets a script file in one pass: a recursive-descent parser reads symbols from the Lexer
 * and runs each statement as soon as it has parsed it, evaluating expressions on a stack of string
 * operands. Parse fills the static VariableList with constants and with the internal
 * double-underscore variables behind object properties. ProcessStatementBlock then walks
 * ';'-separated statements down through IF and WHILE, boolean conditions, expressions, terms and
 * factors. Object statements such as R1.ADDR = ... store values in those internal variables, and a
 * RUN collects them into a parameter array for the CommandExecuteEvent host callback, whose string
 * answer is pushed as an operand. Untaken branches, the last check of a loop and everything after
 * SCRIPT.EXIT are still parsed for syntax, but ExecuteCondition turns off every push, pop,
 * assignment and host call there.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ralvenor.Comms;
using Ralvenor.Comms.IEC62056P21.Interfaces;

namespace Ralvenor.Comms.IEC62056P21.Script
{
    /// <summary>
    /// Implements IProgressLevel so the host can set ProgressLevel; the Trace methods report only
    /// when that level reaches ProgressDoLevel.
    /// </summary>
    internal class Parser : IProgressLevel
    {
        /// <summary>
        /// Sender name put into every PgData report made by the Trace methods.
        /// </summary>
        public static string InstanceName = "Parser";
        #region Interne Members
        /// <summary>
        /// Symbol kinds compared with _Lexer.Symbol throughout the parser, with fixed numeric
        /// values; keywords, functions, objects, methods and properties have text in
        /// TokenDictionary, while punctuation, numbers, strings, identifiers, declared variables
        /// and the file end have no entry there.
        /// </summary>
        public enum Symbols    //symbols:
        {
            SymUnknown = 0,
            SymComment = 1,
            SymPoint = 2,
            SymDPoint = 3,
            /// <summary>
            /// Parse requires this after the top-level block, and ProcessCommandProperty accepts it
            /// after an assignment, so the last statement of a file needs no ';'.
            /// </summary>
            SymEQL = 4,
            SymGTR = 5,
            SymLSS = 6,
            SymLEQ = 7,
            SymGEQ = 8,
            SymNEQ = 9,
            SymAND = 10,
            SymOR = 11,
            SymNOT = 12,
            /// <summary>
            /// Separates names in a VAR list and the two arguments of SUBSTR and FIND.
            /// </summary>
            SymComma = 13,
            SymSemiColon = 14,
            SymSlash = 15,
            SymBackSlash = 16, 
            SymStar = 17,
            SymPercent = 18,
            SymPlus = 19,
            SymMinus = 20,
            SymRightParent = 21,
            SymLeftParent = 22,
            SymBecomes = 23,
            SymFileEnd = 24,

            SymVar = 25,
            SymIF = 26,
            SymTHEN = 27,
            SymELSE = 28,
            SymWHILE = 29,
            SymDO = 30,
            SymEND = 31,
            SymBEG = 32,

            /// <summary>
            /// A name not yet declared; only ProcessVAR accepts it, so using an undeclared name
            /// elsewhere ends in a syntax error.
            /// </summary>
            SymIdentifier = 33,
            SymNumber = 34,
            SymString = 35,
            /// <summary>
            /// A name ProcessVAR rejects as already defined; a statement starting with it is an
            /// assignment and a factor starting with it reads its value or applies a property
            /// function.
            /// </summary>
            SymVariable = 36,

            /// <summary>
            /// The nine property functions processPropertyFunction accepts after a dot, on a script
            /// variable or on an object property.
            /// </summary>
            SymFuncSUBSTR = 37,
            SymFuncHEXASC = 38,
            SymFuncASCHEX = 39,
            SymFuncHEXDEC = 40,
            SymFuncDECHEX = 41,
            SymFuncLENGTH = 42,
            SymFuncFIND = 43,
            SymFuncCONCAT = 44,
            SymFuncHEXREV = 45,

            /////// Objecte
            SymObjInput = 46,
            SymObjScript = 47,
            SymObjWait = 48,
            SymObjMsg = 49,
            SymObjTicks = 50,
            SymObjSet = 51,
            SymObjGet = 52,
            SymObjReadout = 53,
            SymObjProgmode = 54,
            SymObjBreak = 55,
            SymObjR1 = 56,
            SymObjW1 = 57,
            SymObjR2 = 58,
            SymObjW2 = 59,
            SymObjE2 = 60,
            SymObjR4 = 61,
            SymObjW4 = 62,
            SymObjR5 = 63,
            SymObjW5 = 64,
            SymObjR6 = 65,

            /// <summary>
            /// Command words that follow an object and a dot; each object handler accepts only the
            /// ones listed in its CheckForSymbols call.
            /// </summary>
            SymMethRun = 66,
            SymMethAbort = 67,
            SymMethExit = 68,
            SymMethSleep = 69,
                
            /// <summary>
            /// Property words; most are stored in internal variables, while the port and timing
            /// settings are passed straight to the host by SET and GET.
            /// </summary>
            SymPropAddress = 70,
            SymPropDevAddress = 71,
            SymPropBackupAddress = 72,
            SymPropCode = 73,
            SymPropData = 74,
            SymPropCount = 75,
            SymPropTags = 76,
            SymPropDefault = 77,
            SymPropPort = 78,
            SymPropIniBaud = 79,
            SymPropMaxBaud = 80,
            SymPropEcho = 81,
            SymPropInterfacePower = 82,
            SymPropResponseTime = 83,
            /// <summary>
            /// Reached through the keyword FIRSTBYTETIMEOUT in TokenDictionary.
            /// </summary>
            SymPropFristByteTimeout = 84,
            SymPropInterByteTimeout = 85,
            SymPropBaudrateSwitchTime = 86,
            SymPropDatabits = 87,
            SymPropParity = 88,
            SymPropSoftParity = 89,
            SymPropProtocolMode = 90,
            SymPropSecurityLevel = 91,
            SymPropPasswordP1 = 92,
            SymPropPasswordP2 = 93,
            SymPropTeaKey = 94,
            SymPropPasswordW5 = 95,
            SymPropPasswordP1V = 96,
            SymPropPasswordP2V = 97,
            SymPropTeaKeyV = 98,
            SymPropPasswordW5V = 99,
            /// <summary>
            /// Reached through the keyword SHORTREADCOUNT in TokenDictionary.
            /// </summary>
            SymPropShortByteCount = 100,
            SymPropTrials = 101,
            SymPropSymbolFilePath = 102,
            SymPropSymbolFile = 103,
            SymPropAutoLoadSymbolFile = 104,
            SymPropSubVersion = 105,
            SymPropDeviceIdent = 106,

            SymPropTime = 107,
            SymPropText = 108,
            SymPropTrace = 109,
            SymPropError = 110,
            SymPropNext = 111,
            SymPropCurr = 112,
            SymPropExceptionAbort = 113,

            /// <summary>
            /// TRANSFORM object: FILE stores a path, and BEG or END send that path to the host as
            /// the command.
            /// </summary>
            SymTransform = 114,
            SymFile = 115,
        }



        /// <summary>
        /// Tells an object handler how it was reached: as a statement (LeftSideOperand), where a
        /// following '=' assigns, or inside an expression (RightSideOperand), where '=' is left for
        /// processCondition to compare.
        /// </summary>
        enum OperandProperties
        {
            LeftSideOperand = 0,
            RightSideOperand = 1,
        }
        /// <summary>
        /// Picks the check ProcessCommandProperty applies before storing: Any stores the text as
        /// is, Boolean normalizes to True or False, Number must be numeric, Integer32 must be
        /// numeric and is folded into the Int32 range.
        /// </summary>
        enum ValueTypes
        {
            Number = 0,
            Boolean = 1,
            Any = 2,
            Integer32 = 3
        }

        /// <summary>
        /// Keyword table keyed by upper-case text; ProcessVAR looks each new name up by
        /// TokenUpperCase to reject reserved words, so a keyword added to the enum also needs an
        /// upper-case entry here before VAR refuses it as a variable name.
        /// </summary>
        public static Dictionary<string, Symbols> TokenDictionary = new Dictionary<string, Symbols>
        {
            //Schlüsselwörter:
            {"VAR",   Symbols.SymVar},
            {"IF",    Symbols.SymIF},
            {"THEN",  Symbols.SymTHEN},
            {"ELSE",  Symbols.SymELSE},
            {"WHILE", Symbols.SymWHILE},
            {"DO",    Symbols.SymDO},
            {"END",   Symbols.SymEND},
            {"BEG",   Symbols.SymBEG},
            {"AND",   Symbols.SymAND},
            {"OR",    Symbols.SymOR},
            {"NOT",   Symbols.SymNOT},

            {"SUBSTR", Symbols.SymFuncSUBSTR},
            {"HEXASC", Symbols.SymFuncHEXASC},
            {"ASCHEX", Symbols.SymFuncASCHEX},
            {"HEXDEC",  Symbols.SymFuncHEXDEC},
            {"DECHEX",  Symbols.SymFuncDECHEX},
            {"LENGTH", Symbols.SymFuncLENGTH},
            {"FIND", Symbols.SymFuncFIND},
            {"CONCAT", Symbols.SymFuncCONCAT},
            {"HEXREV", Symbols.SymFuncHEXREV},

            // Objekte
            {"INPUT",  Symbols.SymObjInput},
            {"SCRIPT",  Symbols.SymObjScript},
            {"WAIT",  Symbols.SymObjWait},
            {"MSG",  Symbols.SymObjMsg},
            {"TICKS", Symbols.SymObjTicks},
            {"SET", Symbols.SymObjSet},
            {"GET", Symbols.SymObjGet},
            {"READOUT", Symbols.SymObjReadout},
            {"PROGMODE", Symbols.SymObjProgmode},
            {"BREAK", Symbols.SymObjBreak},
            {"R1", Symbols.SymObjR1},
            {"W1", Symbols.SymObjW1},
            {"R2", Symbols.SymObjR2},
            {"W2", Symbols.SymObjW2},
            {"E2", Symbols.SymObjE2},
            {"R4", Symbols.SymObjR4},
            {"W4", Symbols.SymObjW4},
            {"R5", Symbols.SymObjR5},
            {"W5", Symbols.SymObjW5},
            {"R6", Symbols.SymObjR6},

            // methods
            {"RUN", Symbols.SymMethRun},
            {"ABORT",  Symbols.SymMethAbort},
            {"EXIT",  Symbols.SymMethExit},
            {"SLEEP",  Symbols.SymMethSleep},

            // properties
            {"DEVADDR",  Symbols.SymPropDevAddress},
            {"ADDR",  Symbols.SymPropAddress},
            {"BACKUPADDRESS",  Symbols.SymPropBackupAddress},
            {"CODE",  Symbols.SymPropCode},
            {"DATA",  Symbols.SymPropData},
            {"COUNT",  Symbols.SymPropCount},
            {"TAGS",  Symbols.SymPropTags},
            {"DEFAULT",  Symbols.SymPropDefault},
            {"PORT", Symbols.SymPropPort},
            {"INIBAUD",  Symbols.SymPropIniBaud},
            {"MAXBAUD",  Symbols.SymPropMaxBaud},
            {"ECHO",  Symbols.SymPropEcho},
            {"INTERFACEPOWER",  Symbols.SymPropInterfacePower},
            {"RESPONSETIME",  Symbols.SymPropResponseTime},
            {"FIRSTBYTETIMEOUT",  Symbols.SymPropFristByteTimeout},
            {"INTERBYTETIMEOUT",  Symbols.SymPropInterByteTimeout},
            {"BAUDRATESWITCHTIME",  Symbols.SymPropBaudrateSwitchTime},
            {"DATABITS",  Symbols.SymPropDatabits},
            {"PARITY",  Symbols.SymPropParity},
            {"SOFTPARITY",  Symbols.SymPropSoftParity},
            {"PROTOCOLMODE",  Symbols.SymPropProtocolMode},
            {"SECURITYLEVEL",  Symbols.SymPropSecurityLevel},
            {"PASSWORDP1",  Symbols.SymPropPasswordP1},
            {"PASSWORDP2",  Symbols.SymPropPasswordP2},
            {"TEAKEY",  Symbols.SymPropTeaKey},
            {"PASSWORDW5",  Symbols.SymPropPasswordW5},
            {"PASSWORDP1V", Symbols.SymPropPasswordP1V},
            {"PASSWORDP2V", Symbols.SymPropPasswordP2V},
            {"TEAKEYV", Symbols.SymPropTeaKeyV},
            {"PASSWORDW5V", Symbols.SymPropPasswordW5V},
            {"TRIALS", Symbols.SymPropTrials},
            {"SHORTREADCOUNT", Symbols.SymPropShortByteCount},
            {"SYMBOLFILEPATH",  Symbols.SymPropSymbolFilePath},
            {"SYMBOLFILE",  Symbols.SymPropSymbolFile},
            {"AUTOLOADSYMBOLFILE",  Symbols.SymPropAutoLoadSymbolFile},
            {"SUBVERSION",  Symbols.SymPropSubVersion},
            {"DEVICEIDENT", Symbols.SymPropDeviceIdent},

            {"TIME",  Symbols.SymPropTime},
            {"TEXT",  Symbols.SymPropText},
            {"TRACE",  Symbols.SymPropTrace},
            {"ERROR",  Symbols.SymPropError},
            {"NEXT",  Symbols.SymPropNext},
            {"CURR",  Symbols.SymPropCurr},
            {"EXCEPTIONABORT",  Symbols.SymPropExceptionAbort},
            
            {"TRANSFORM",  Symbols.SymTransform},
            {"FILE",  Symbols.SymFile}

        };

        //==================================================================
        // Members

        private Stack<Operand> _OperandenStack = new Stack<Operand>();

        /// <summary>
        /// The one lexer every Process method reads; each method expects it on the first symbol of
        /// its construct and leaves it on the first symbol after it, which the caller then checks.
        /// </summary>
        private Lexer _Lexer = new Lexer();

        /// <summary>
        /// False while the parser is inside a branch or loop pass that must not run; always read
        /// through ExecuteCondition, which also folds in _ScriptExit.
        /// </summary>
        bool _ExecuteCond = true;

        /// <summary>
        /// Set by SCRIPT.EXIT and reset only by Parse; while it is true ExecuteCondition stays
        /// false whatever IF or WHILE try to set.
        /// </summary>
        bool _ScriptExit = false;
        /// <summary>
        /// Set from another thread through AbortParser and checked at the start of each statement.
        /// </summary>
        bool _AbortParser = false;
        /// <summary>
        /// Gets trace reports and is handed to the host inside every IECScriptExecEventArgs.
        /// </summary>
        IProgress<PgData> _Progress;
        /// <summary>
        /// Records whether W5.PASSWORDW5 was assigned since the last W5.RUN; if not, that parameter
        /// goes to the host as null.
        /// </summary>
        bool isPasswordW5Defined;
        /// <summary>
        /// Same record for W5.PASSWORDW5V and the fifth W5 parameter.
        /// </summary>
        bool isPasswordW5VDefined;
        /// <summary>
        /// Static, so every Parser instance shares one list; Parse clears and refills it at the
        /// start of each run.
        /// </summary>
        public static List<Variable> VariableList = new List<Variable>();
        /// <summary>
        /// Overwritten in the constructor with a length that depends on the current culture's
        /// date-time format.
        /// </summary>
        int _DatetimeSizePlusPrefix = 23;

        #endregion

        /// <summary>
        /// Delegate type for an asynchronous handler taking the object symbol, the command symbol
        /// and the parameter texts.
        /// </summary>
        public delegate Task<string> ExecuteDelegate(Symbols obj, Symbols command, string[] commandParameters);
        /// <summary>
        /// Host callback that carries out object commands; it gets this parser and the event args,
        /// and its string answer becomes the operand pushed by the statement or factor that called
        /// it.
        /// </summary>
        public Func<object, IECScriptExecEventArgs, string> CommandExecuteEvent;

        #region IProgressLevel Members
        /// <summary>
        /// Set by the host; trace output is produced only when it is at least ProgressDoLevel.
        /// </summary>
        public int ProgressLevel { get; set; }
        public int ProgressDoLevel { get; set; }
        #endregion

        #region public Methoden

        /// <summary>
        /// With ProgressDoLevel at 3, trace reports appear only once the host sets ProgressLevel to
        /// 3 or higher.
        /// </summary>
        public Parser(IProgress<PgData> progress)
        {
            ProgressDoLevel = 3;
            _Progress = progress;
            // Length of the current date-time text in the current culture plus 4, e.g. 19
            // characters give 23.
            this._DatetimeSizePlusPrefix = DateTime.Now.ToString().Length + 4;
        }
        // declare Delegate Type
        public delegate void AbortSetterDelegate(bool processorAbortOnException);

        // declare Event based on Delegate type
        public event AbortSetterDelegate AbortSetter;

        /// <summary>
        /// Runs Parse on a thread-pool task; the result is always true, so a script error shows up
        /// only as the task's exception.
        /// </summary>
        public Task<bool> ParseAsync(string stringPath)
        {
            return Task.Run(() =>
            {
                this.Parse(stringPath);
                return true;
            });

        }

        /// <summary>
        /// Runs a whole script synchronously: resets state, seeds the variables, reads the file
        /// through the lexer and executes it while parsing. Script errors leave as
        /// ApplicationException, most of them with line and position.
        /// </summary>
        public void Parse(string path)
        {
            // The list is static, so clearing it first drops variables declared by an earlier run
            // or by another Parser instance.
            VariableList.Clear();
            _OperandenStack.Clear();

            _ScriptExit = false;
            // ExecuteCondition is set only after _ScriptExit is cleared, because its setter
            // ignores writes while the exit flag is set.
            ExecuteCondition = true;
            _AbortParser = false;
            // These six are built with a third argument of false, and the assignment helpers write
            // a variable only while its CanChange is true; TRUE and FALSE hold bool.TrueString and
            // bool.FalseString, the same texts comparisons push, so a condition can compare
            // against them.
            VariableList.Add(new Variable("NULL", "", false));
            VariableList.Add(new Variable("SP", " ", false));
            VariableList.Add(new Variable("CR", "\r", false));
            VariableList.Add(new Variable("LF", "\n", false));
            VariableList.Add(new Variable("TRUE", bool.TrueString, false));
            VariableList.Add(new Variable("FALSE", bool.FalseString, false));

            // The double-underscore variables back the object properties: ProcessCommandProperty
            // reads and writes them, and each RUN copies its object's ones into the parameters for
            // the host.
            VariableList.Add(new Variable("__INPUT_TEXT", ""));
            VariableList.Add(new Variable("__INPUT_DATA", ""));

            // Value WAIT.RUN sends when the script never set WAIT.TIME.
            VariableList.Add(new Variable("__WAIT", "500"));

            VariableList.Add(new Variable("__TEXT", ""));
            VariableList.Add(new Variable("__ERROR", ""));

            VariableList.Add(new Variable("__TRACE", bool.FalseString));
            // Starts as true; only an assignment to SCRIPT.EXCEPTIONABORT raises AbortSetter with
            // a new value.
            VariableList.Add(new Variable("__EXCEPTIONABORT", bool.TrueString));

            // Refreshed by FindVariable on every lookup, so its stored value matters only between
            // lookups.
            VariableList.Add(new Variable("__TICKSCURR", ""));
            VariableList.Add(new Variable("__TICKSNEXT", ""));

            // Shared by the DEVADDR property of every object, so setting R1.DEVADDR also changes
            // what W5.RUN or READOUT.RUN send.
            VariableList.Add(new Variable("__DEVICE_ADDRESS", ""));

            // Seeded like the others; PROGMODE.RUN sends bool.TrueString as its second parameter.
            VariableList.Add(new Variable("__PM_WITHSIGNON", bool.TrueString));

            VariableList.Add(new Variable("__R1_ADDRESS", ""));
            VariableList.Add(new Variable("__R1_COUNT", "0"));
            VariableList.Add(new Variable("__R1_USEBACKUP_ADDRESS", bool.FalseString));

            VariableList.Add(new Variable("__W1_ADDRESS", ""));
            VariableList.Add(new Variable("__W1_DATA", ""));
            VariableList.Add(new Variable("__W1_USEBACKUP_ADDRESS", bool.FalseString));

            VariableList.Add(new Variable("__R2_CODE", ""));
            VariableList.Add(new Variable("__R2_DATA", ""));
            VariableList.Add(new Variable("__W2_CODE", ""));
            VariableList.Add(new Variable("__W2_DATA", ""));
            VariableList.Add(new Variable("__E2_CODE", ""));
            VariableList.Add(new Variable("__E2_DATA", ""));
            VariableList.Add(new Variable("__R4_CODE", ""));
            VariableList.Add(new Variable("__R4_DATA", ""));
            VariableList.Add(new Variable("__W4_CODE", ""));
            VariableList.Add(new Variable("__W4_DATA", ""));
            VariableList.Add(new Variable("__R5_CODE", ""));
            VariableList.Add(new Variable("__R5_DATA", ""));
            VariableList.Add(new Variable("__R5_TAGS", ""));
            VariableList.Add(new Variable("__R5_PASSWORD", ""));
            VariableList.Add(new Variable("__R5_PASSWORDV", ""));
            VariableList.Add(new Variable("__W5_CODE", ""));
            VariableList.Add(new Variable("__W5_DATA", ""));
            VariableList.Add(new Variable("__W5_PASSWORD", ""));
            VariableList.Add(new Variable("__W5_PASSWORDV", ""));
            VariableList.Add(new Variable("__R6_CODE", ""));
            VariableList.Add(new Variable("__R6_DATA", ""));
            VariableList.Add(new Variable("__R6_TAGS", ""));
            VariableList.Add(new Variable("__R6_PASSWORD", ""));
            VariableList.Add(new Variable("__R6_PASSWORDV", ""));
            // Relative paths stored here are resolved against the script's folder when
            // TRANSFORM.BEG or TRANSFORM.END runs.
            VariableList.Add(new Variable("__TRANSFORM_FILE", ""));


            // The lexer reads from the file path given here; Start is called before
            // ProcessStatementBlock reads the first symbol.
            _Lexer.BatchFilePath = path;

            _Lexer.Start();
            // ProcessStatementBlock returns at the first symbol after a statement that is not ';';
            // at top level only the file end may stand there, so a stray END, ELSE or unknown word
            // is reported by the check below.
            ProcessStatementBlock();
            if (_Lexer.Symbol != Symbols.SymFileEnd)
            {
                throw new ApplicationException(string.Format(@"IEC-Script-Error statement '{0}' not found at line {1} pos {2}", _Lexer.Token, _Lexer.Line, _Lexer.LinePosStart));
            }
        }

        /// <summary>
        /// Passes through to the lexer's End; Parse does not call it.
        /// </summary>
        public void ParserEnd()
        {
            _Lexer.End();
        }

        #endregion


        #region properties and private methodes

        /// <summary>
        /// Write-only; the next statement the parser reaches throws 'Script aborted by user', so a
        /// host command that is already running is not interrupted.
        /// </summary>
        public bool AbortParser
        {
            set
            {
                _AbortParser = value;
            }
        }

        /// <summary>
        /// Guards every side effect: operand pushes and pops, assignments and host calls happen
        /// only while it is true. After SCRIPT.EXIT it returns false and ignores writes, so no
        /// enclosing IF or WHILE can turn execution back on.
        /// </summary>
        bool ExecuteCondition
        {
            get
            {
                if (this._ScriptExit)
                {
                    return false;
                }
                return this._ExecuteCond;
            }
            set
            {
                if (this._ScriptExit)
                {
                    return;
                }
                this._ExecuteCond = value;
            }
        }


        #region Process Language Eliments



        /// <summary>
        /// Reads its own first symbol, so callers leave the lexer on the word before the block:
        /// THEN, ELSE, DO, or nothing at the start of the file. Clearing the stack after each
        /// statement throws away results that nothing consumes, such as the operand a RUN or GET
        /// statement pushes.
        /// </summary>
        void ProcessStatementBlock()
        {
            _Lexer.GetSymbol();
            ProcessStatement();
            _OperandenStack.Clear();
            while (_Lexer.Symbol == Symbols.SymSemiColon)
            {
                _Lexer.GetSymbol();
                ProcessStatement();
                _OperandenStack.Clear();
            }
        }

        /// <summary>
        /// Dispatches one statement by its first symbol; the abort check here is where AbortParser
        /// takes effect.
        /// </summary>
        void ProcessStatement()
        {
            if (this._AbortParser)
            {
                throw new ApplicationException("Script aborted by user");
            }
            switch (_Lexer.Symbol)
            {
                case Symbols.SymVar:
                    ProcessVAR();
                    break;
                case Symbols.SymVariable:
                    ProcessVariable();
                    break;
                case Symbols.SymIF:
                    ProcessIF();
                    break;
                case Symbols.SymWHILE:
                    ProcessWHILE();
                    break;
                // These start no statement, so a block may be empty or end with ';'; the symbol is
                // left for the caller to check.
                case Symbols.SymSemiColon:
                case Symbols.SymELSE:
                case Symbols.SymEND:
                case Symbols.SymTHEN:
                case Symbols.SymDO:
                    break;
                // Anything else goes to ProcessMethode; a symbol it does not know is left
                // unconsumed, which ends the block and makes the caller's END, ELSE or file-end
                // check fail.
                default:
                    //Methoden-Aufruf ohne Rückgabe Parameter
                    ProcessMethode(OperandProperties.LeftSideOperand);
                    break;

            }//End Switch
        }

        /// <summary>
        /// Handles an object used as a statement; every branch passes the caller's LeftSideOperand,
        /// so a following '=' assigns. Symbols not listed do nothing and consume nothing.
        /// </summary>
        void ProcessMethode(OperandProperties opProperty)
        {
            switch (_Lexer.Symbol)
            {
                case Symbols.SymObjWait:
                    ProcessWAIT(opProperty);
                    break;
                case Symbols.SymObjInput:
                    ProcessINPUT(opProperty);
                    break;
                case Symbols.SymObjScript:
                    ProcessSCRIPT(opProperty);
                    break;
                case Symbols.SymObjMsg:
                    ProcessMSG(opProperty);
                    break;
                case Symbols.SymObjTicks:
                    ProcessTICKS(opProperty);
                    break;
                case Symbols.SymObjSet:
                    ProcessSET(opProperty);
                    break;
                case Symbols.SymObjGet:
                    ProcessGET(opProperty);
                    break;
                case Symbols.SymObjReadout:
                    ProcessReadout(opProperty);
                    break;
                case Symbols.SymObjProgmode:
                    ProcessPROGMODE(opProperty);
                    break;
                case Symbols.SymObjBreak:
                    ProcessBREAK(opProperty);
                    break;
                case Symbols.SymTransform:
                    ProcessTransform(opProperty);
                    break;
                case Symbols.SymObjR1:
                    ProcessR1(opProperty);
                    break;
                case Symbols.SymObjW1:
                    ProcessW1(opProperty);
                    break;
                case Symbols.SymObjR2:
                    ProcessR2(opProperty);
                    break;
                case Symbols.SymObjW2:
                    ProcessW2(opProperty);
                    break;
                case Symbols.SymObjE2:
                    ProcessE2(opProperty);
                    break;
                case Symbols.SymObjR4:
                    ProcessR4(opProperty);
                    break;
                case Symbols.SymObjW4:
                    ProcessW4(opProperty);
                    break;
                case Symbols.SymObjR5:
                    ProcessR5(opProperty);
                    break;
                case Symbols.SymObjW5:
                    ProcessW5(opProperty);
                    break;
                case Symbols.SymObjR6:
                    ProcessR6(opProperty);
                    break;
            }
        }

        /// <summary>
        /// Declares names written as VAR a, b, c; the list ends on ';', which is left for
        /// ProcessStatementBlock. A name already in VariableList arrives as SymVariable: the first
        /// one is rejected here and a later one fails the SymIdentifier check after its comma.
        /// Declarations take effect even inside a branch that does not run, since nothing here
        /// checks ExecuteCondition.
        /// </summary>
        void ProcessVAR()
        {
            _Lexer.GetSymbol();

            if (_Lexer.Symbol == Symbols.SymVariable)
            {
                throw new ApplicationException(string.Format(@"Script Error a variable with name '{0}' is already defined", _Lexer.Token));
            }
            while (_Lexer.Symbol == Symbols.SymIdentifier)
            {
                if (TokenDictionary.ContainsKey(_Lexer.TokenUpperCase))
                {
                    throw new ApplicationException(string.Format(@"Script Error '{0}' is a reserved name and can not been used as variable name", _Lexer.Token));
                }

                // Stored upper-case; FindVariable compares case-insensitively, so later uses may
                // be written in any case.
                VariableList.Add(new Variable(_Lexer.TokenUpperCase));
                Trace(string.Format(@"Declare variable: {0}", _Lexer.TokenUpperCase));
                _Lexer.GetSymbol();
                if (_Lexer.Symbol == Symbols.SymComma)
                {
                    _Lexer.GetSymbol();
                    CheckForSymbol(Symbols.SymIdentifier, _Lexer.Symbol, true);
                }
                else
                {
                    CheckForSymbol(Symbols.SymSemiColon, _Lexer.Symbol, true);
                }
            }
        }

        /// <summary>
        /// Assignment name = expression; the '=' must be the symbol right after the name. The empty
        /// property name makes the trace show the variable's own name, indented.
        /// </summary>
        void ProcessVariable()
        {
            Variable varLeftSide = FindVariable(_Lexer.Token);
            Trace(@"Variable");
            CheckForSymbol(Symbols.SymEQL, _Lexer.GetSymbol(), true);
            _Lexer.GetSymbol();
            ProcessExpression();
            AssignAnyValueToVariable(varLeftSide, "");
        }

        /// <summary>
        /// preCond is the state of the enclosing code. The condition is popped only when it was
        /// pushed, that is when the enclosing code runs, and ELSE flips the flag only then, so
        /// inside a skipped region both branches stay skipped. Example with running outer code and
        /// a condition of False: the THEN block is parsed without effect, the ELSE block runs, and
        /// after END the flag is back to true.
        /// </summary>
        void ProcessIF()
        {
            bool preCond = ExecuteCondition;
            _Lexer.GetSymbol();

            ProcessBooleanCondition();
            if (preCond)
            {
                ExecuteCondition = (_OperandenStack.Pop().ToString() == bool.TrueString);
            }
            CheckForSymbol(Symbols.SymTHEN, _Lexer.Symbol, true);

            ProcessStatementBlock();
            if (_Lexer.Symbol == Symbols.SymELSE)
            {
                if (preCond)
                {
                    // The flag still holds the condition set above; inverting it makes ELSE run
                    // exactly when THEN did not.
                    ExecuteCondition = !ExecuteCondition;
                }
                ProcessStatementBlock();
            }

            CheckForSymbol(Symbols.SymEND, _Lexer.Symbol, true);
            // Steps past END so the caller sees the ';' or the end of its own block.
            _Lexer.GetSymbol();

            ExecuteCondition = preCond;

        }

        /// <summary>
        /// Loops by rewinding the lexer: the buffer position, line and column at WHILE are saved,
        /// and each pass restores them and parses the condition and body again. On the pass whose
        /// condition is false the body is parsed once more with execution off, which is what moves
        /// the lexer past it to END.
        /// </summary>
        void ProcessWHILE()
        {
            bool preCond = ExecuteCondition;
            int charPos = _Lexer.BufferPos - 1;
            int line = _Lexer.Line;
            int linePos = _Lexer.LinePos;
            int linePosStart = _Lexer.LinePosStart;
            bool loopCondition = false;
            do
            {
                _Lexer.Line = line;
                _Lexer.LinePos = linePos;
                _Lexer.LinePosStart = linePosStart;
                _Lexer.NextChar(charPos);
                _Lexer.GetSymbol();
                ProcessBooleanCondition();
                CheckForSymbol(Symbols.SymDO, _Lexer.Symbol, true);
                // In skipped code, loopCondition stays false, so the body is parsed exactly once
                // without running. After SCRIPT.EXIT the condition pushed nothing and the loop ends.
                if (preCond)
                {
                    // ExecuteCondition is tested first so the && skips the Pop when the condition
                    // pushed nothing.
                    loopCondition = ExecuteCondition && (_OperandenStack.Pop().ToString() == bool.TrueString);
                    ExecuteCondition = loopCondition;
                }
                ProcessStatementBlock();
                CheckForSymbol(Symbols.SymEND, _Lexer.Symbol, true);
            }
            while (loopCondition);

            // Steps past END of the final, non-running pass.
            _Lexer.GetSymbol();
            ExecuteCondition = preCond;
        }

        /// <summary>
        /// NOT takes the whole following condition including its AND/OR chain: NOT a = 1 AND b = 2
        /// negates (a = 1 AND b = 2). AND and OR have equal precedence and fold left to right, so a
        /// = 1 OR b = 2 AND c = 3 means (a = 1 OR b = 2) AND c = 3. Both sides are always
        /// evaluated, so a RUN on the right side still runs when the left side already decides.
        /// </summary>
        void ProcessBooleanCondition()
        {
            Symbols symOpp = Symbols.SymUnknown; //none

            if (_Lexer.Symbol == Symbols.SymNOT)
            {
                _Lexer.GetSymbol();
                ProcessBooleanCondition();

                if (ExecuteCondition)
                {
                    if (_OperandenStack.Pop().OperandValue == bool.TrueString)
                    {
                        _OperandenStack.Push(new Operand(bool.FalseString));
                    }
                    else
                    {
                        _OperandenStack.Push(new Operand(bool.TrueString));
                    }
                }
            }
            else
            {
                processCondition();
                while (_Lexer.Symbol == Symbols.SymAND || _Lexer.Symbol == Symbols.SymOR)
                {
                    symOpp = _Lexer.Symbol;
                    _Lexer.GetSymbol();
                    processCondition();
                    if (ExecuteCondition)
                    {
                        // The right side was pushed last, so it is popped first; the fold result
                        // replaces both operands.
                        Operand rightSideOperand = _OperandenStack.Pop();
                        Operand leftSideOperand = _OperandenStack.Pop();

                        switch (symOpp)
                        {
                            case Symbols.SymAND:
                                if (GetBooleanValueFromOperand(leftSideOperand) && GetBooleanValueFromOperand(rightSideOperand))
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                                break;
                            case Symbols.SymOR:
                                if (GetBooleanValueFromOperand(leftSideOperand) || GetBooleanValueFromOperand(rightSideOperand))
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                                break;
                        } //end switch
                    }
                }
            }
        }

        /// <summary>
        /// Parses either a parenthesised condition or expression, operator, expression, and pushes
        /// True or False. A '(' here is always read as a condition, so (a + 1) = 2 fails because
        /// ')' comes where an operator is expected, while a + 1 = 2 works.
        /// </summary>
        void processCondition()
        {
            if (_Lexer.Symbol == Symbols.SymLeftParent)
            { //check "("
                _Lexer.GetSymbol();
                ProcessBooleanCondition();
                CheckForSymbol(Symbols.SymRightParent, _Lexer.Symbol, true);
                _Lexer.GetSymbol();
            }
            else
            {
                ProcessExpression();
                CheckForSymbols(new Symbols[] { Symbols.SymEQL, Symbols.SymGTR, Symbols.SymLSS, Symbols.SymLEQ, Symbols.SymGEQ, Symbols.SymNEQ }, _Lexer.Symbol, true);
                Symbols symOpp = _Lexer.Symbol; //operator
                _Lexer.GetSymbol();
                ProcessExpression();
                if (ExecuteCondition)
                {
                    Operand rightSideOperand = _OperandenStack.Pop();
                    Operand leftSideOperand = _OperandenStack.Pop();
                    switch (symOpp)
                    {
                        case Symbols.SymEQL:
                            // Both operands numeric compare by value; otherwise the texts are
                            // compared with string CompareTo in the current culture. So 10 > 9 is
                            // True, but 10 > 9x is False because the text 10 sorts before 9x.
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue == rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) == 0)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;
                        case Symbols.SymGTR:
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue > rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) == 1)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;
                        case Symbols.SymLSS:
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue < rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) == -1)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;
                        case Symbols.SymLEQ:
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue <= rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) <= 0)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;
                        case Symbols.SymGEQ:
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue >= rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) >= 0)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;
                        case Symbols.SymNEQ:
                            if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                            {
                                if (leftSideOperand.NumberValue != rightSideOperand.NumberValue)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            else
                            {
                                if (leftSideOperand.ToString().CompareTo(rightSideOperand.ToString()) != 0)
                                {
                                    _OperandenStack.Push(new Operand(bool.TrueString));
                                }
                                else
                                {
                                    _OperandenStack.Push(new Operand(bool.FalseString));
                                }
                            }
                            break;

                    } //end switch
                }
            }
        }

        /// <summary>
        /// A leading sign applies to the first term only: -2 + 3 gives 1, and a minus before text
        /// throws. '+' adds when both operands are numeric and otherwise joins their texts: 2 + 3
        /// gives 5, 1.5 + 2 gives 3.5, AB + 2 gives AB2. '-' between operands needs two numbers.
        /// </summary>
        void ProcessExpression()
        {
            Symbols symOpp = Symbols.SymUnknown; //none
            if (_Lexer.Symbol == Symbols.SymPlus || _Lexer.Symbol == Symbols.SymMinus)
            {
                symOpp = _Lexer.Symbol;
                _Lexer.GetSymbol();
                ProcessTerm();
                if (symOpp == Symbols.SymMinus && ExecuteCondition)
                {
                    if (_OperandenStack.Peek().IsNumber)
                    {
                        double d = _OperandenStack.Pop().NumberValue;
                        d *= -1;
                        // Written back in invariant form, so 2.5 becomes -2.5 with a point
                        // whatever the current culture.
                        _OperandenStack.Push(new Operand(d.ToString(CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        throw new ApplicationException(@"IEC-Script-Error expected a number after sign minus");
                    }
                }
            }
            else
            {
                ProcessTerm();
            }

            while (_Lexer.Symbol == Symbols.SymPlus || _Lexer.Symbol == Symbols.SymMinus)
            {
                symOpp = _Lexer.Symbol;
                _Lexer.GetSymbol();
                ProcessTerm();
                if (ExecuteCondition)
                {
                    Operand rightSideOperand = _OperandenStack.Pop();
                    Operand leftSideOperand = _OperandenStack.Pop();
                    if (symOpp == Symbols.SymPlus)
                    {
                        if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                        {
                            // Results go back on the stack as strings with '.' as the decimal
                            // point, as the lexer reads numbers.
                            _OperandenStack.Push(new Operand((leftSideOperand.NumberValue + rightSideOperand.NumberValue).ToString(CultureInfo.InvariantCulture)));
                        }
                        else
                        {
                            // The stored texts are joined unchanged, so a value of 01 joined with
                            // x gives 01x.
                            _OperandenStack.Push(new Operand(leftSideOperand.OperandValue + rightSideOperand.OperandValue));
                        }
                    }
                    else if (symOpp == Symbols.SymMinus)
                    {
                        if (leftSideOperand.IsNumber && rightSideOperand.IsNumber)
                        {
                            _OperandenStack.Push(new Operand((leftSideOperand.NumberValue - rightSideOperand.NumberValue).ToString(CultureInfo.InvariantCulture)));
                        }
                        else
                        {
                            throw new ApplicationException(@"Bacth-Error operation 'minus' not allowed: variables has no number values");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called for each term of ProcessExpression, which makes *, / and % bind tighter than +
        /// and -. Operations fold left to right on doubles: 7 / 2 gives 3.5, 7 % 2 gives 1, 2 * 3 /
        /// 4 gives 1.5. A non-numeric operand on either side throws.
        /// </summary>
        void ProcessTerm()
        {
            Symbols symOpp = Symbols.SymUnknown;
            ProcessFactor();
            while (_Lexer.Symbol == Symbols.SymStar || _Lexer.Symbol == Symbols.SymSlash || _Lexer.Symbol == Symbols.SymPercent)
            {
                symOpp = _Lexer.Symbol;
                _Lexer.GetSymbol();
                ProcessFactor();
                if (ExecuteCondition)
                {
                    Operand rightSideOperand = _OperandenStack.Pop();
                    Operand leftSideOperand = _OperandenStack.Pop();
                    if (!leftSideOperand.IsNumber || !rightSideOperand.IsNumber)
                    {
                        throw new ApplicationException(@"Bacth-Error arithmetic operation not allowed: variables has no number values");
                    }
                    else
                    {
                        if (symOpp == Symbols.SymStar)
                        {
                            _OperandenStack.Push(new Operand((leftSideOperand.NumberValue * rightSideOperand.NumberValue).ToString(CultureInfo.InvariantCulture)));
                        }
                        else if (symOpp == Symbols.SymSlash)
                        {
                            _OperandenStack.Push(new Operand((leftSideOperand.NumberValue / rightSideOperand.NumberValue).ToString(CultureInfo.InvariantCulture)));
                        }
                        else if (symOpp == Symbols.SymPercent)
                        {
                            _OperandenStack.Push(new Operand((leftSideOperand.NumberValue % rightSideOperand.NumberValue).ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Leaves exactly one operand on the stack when executing and none otherwise. Objects
        /// reached here get RightSideOperand, so R1.COUNT = 5 inside a condition reads the property
        /// and leaves '=' to processCondition.
        /// </summary>
        void ProcessFactor()
        {
            Variable variable = null;

            switch (_Lexer.Symbol)
            {
                case Symbols.SymVariable:
                    string variableName = _Lexer.Token;
                    variable = FindVariable(variableName);
                    _Lexer.GetSymbol();
                    // A dot after a variable applies a property function to its value, e.g.
                    // s.LENGTH pushes the length of s.
                    if (_Lexer.Symbol == Symbols.SymPoint)
                    {
                        //Perperty Funktionen der Variablen
                        _Lexer.GetSymbol();
                        processPropertyFunction(variableName);
                    }
                    else
                    {
                        OperandPush(variable.VariableValue);
                    }
                    break;
                case Symbols.SymNumber:
                    // Number and string tokens are both pushed as their text; the Operand decides
                    // later through IsNumber whether arithmetic applies.
                    OperandPush(_Lexer.Token);
                    _Lexer.GetSymbol();
                    break;
                case Symbols.SymString:
                    OperandPush(_Lexer.Token);
                    _Lexer.GetSymbol();
                    break;
                case Symbols.SymLeftParent:
                    _Lexer.GetSymbol();
                    // Parentheses only group here; the closing ')' must follow the inner
                    // expression.
                    ProcessExpression();
                    CheckForSymbol(Symbols.SymRightParent, _Lexer.Symbol, true);
                    _Lexer.GetSymbol();
                    break;

                // static functions
                // static objects   
                case Symbols.SymObjInput:
                    ProcessINPUT(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjScript:
                    ProcessSCRIPT(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjWait:
                    ProcessWAIT(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjMsg:
                    ProcessMSG(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjTicks:
                    ProcessTICKS(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjSet:
                    ProcessSET(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjGet:
                    ProcessGET(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjReadout:
                    ProcessReadout(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjProgmode:
                    ProcessPROGMODE(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjBreak:
                    ProcessBREAK(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjR1:
                    ProcessR1(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjW1:
                    ProcessW1(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjR2:
                    ProcessR2(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjW2:
                    ProcessW2(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjE2:
                    ProcessE2(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjR4:
                    ProcessR4(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjW4:
                    ProcessW4(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjR5:
                    ProcessR5(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjW5:
                    ProcessW5(OperandProperties.RightSideOperand);
                    break;
                case Symbols.SymObjR6:
                    ProcessR6(OperandProperties.RightSideOperand);
                    break;
                default:
                    // Any other symbol, e.g. an operator or END where a value is expected, is a
                    // syntax error.
                    ThrowSyntaxException(string.Format(@"Unexpected symbol '{0}'", _Lexer.Token), _Lexer.Line, _Lexer.LinePosStart);
                    break;
            }
        }

        /// <summary>
        /// Applies one of the nine functions to the value of variableName, a script variable or an
        /// internal property variable. SUBSTR, FIND and CONCAT read argument expressions after the
        /// function word, two of them separated by a comma; the others take none and step past the
        /// function word themselves after computing.
        /// </summary>
        void processPropertyFunction(string variableName)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            CheckForSymbols(new Symbols[] { Symbols.SymFuncSUBSTR, Symbols.SymFuncFIND, Symbols.SymFuncHEXASC, Symbols.SymFuncASCHEX, Symbols.SymFuncHEXDEC, Symbols.SymFuncDECHEX, Symbols.SymFuncLENGTH, Symbols.SymFuncCONCAT, Symbols.SymFuncHEXREV }, _Lexer.Symbol, true);
            symbol = _Lexer.Symbol;
            Variable varLeftSide = FindVariable(variableName);
            switch (symbol)
            {
                case Symbols.SymFuncSUBSTR:
                    _Lexer.GetSymbol();
                    ProcessExpression();
                    if (_Lexer.Symbol == Symbols.SymComma)
                    {
                        _Lexer.GetSymbol();
                        ProcessExpression();
                        if (ExecuteCondition)
                        {
                            // The first argument was pushed first, so it is popped second.
                            Operand rightSideOperand = _OperandenStack.Pop();
                            Operand leftSideOperand = _OperandenStack.Pop();

                            try
                            {
                                // Example with value ABCDEF: start 2, count 3 gives CDE; start 4,
                                // count 9 gives EF, the rest; start 6 or -1 gives empty text.
                                int startPos = Convert.ToInt32(leftSideOperand.OperandValue);
                                int count = Convert.ToInt32(rightSideOperand.OperandValue);

                                // wenn startpos nicht in variable ok wird ''  ansonsten rest der variable wert substring
                                if ((startPos < 0) || (startPos > varLeftSide.VariableValue.Length - 1))
                                {
                                    OperandPush("");

                                }
                                else if (count + startPos > varLeftSide.VariableValue.Length)
                                {
                                    OperandPush(varLeftSide.VariableValue.Substring(startPos));
                                }
                                else
                                {
                                    OperandPush(varLeftSide.VariableValue.Substring(startPos, count));
                                }
                            }
                            catch
                            {
                                // Any failure here, e.g. text that Convert.ToInt32 cannot read,
                                // becomes this one message.
                                throw new ApplicationException(@"IEC-Script-Error property function 'SUBSTR' needs one or two number parameters");

                            }
                        }
                    }
                    else if (ExecuteCondition)
                    {
                        // Without a count, everything from the start is returned: ABCDEF from 3
                        // gives DEF, from 6 empty text; a start above the length or below zero
                        // makes Substring throw, reported as the parameter message.
                        Operand leftSideOperand = _OperandenStack.Pop();
                        try
                        {
                            int startPos = Convert.ToInt32(leftSideOperand.OperandValue);
                            OperandPush(varLeftSide.VariableValue.Substring(startPos));
                        }
                        catch
                        {
                            throw new ApplicationException(@"IEC-Script-Error property function 'SUBSTR' needs one or two number parameters");
                        }
                    }
                    break;
                case Symbols.SymFuncCONCAT:
                    _Lexer.GetSymbol();
                    ProcessExpression();
                    if (ExecuteCondition)
                    {
                        // Appends the argument's text to the value: AB with argument CD gives
                        // ABCD. The variable itself is not changed.
                        Operand rightSideOperand = _OperandenStack.Pop();
                        string appendValue = rightSideOperand.OperandValue;
                        OperandPush(varLeftSide.VariableValue + appendValue);
                    }
                    break;
                case Symbols.SymFuncFIND:
                    _Lexer.GetSymbol();
                    ProcessExpression();
                    if (_Lexer.Symbol == Symbols.SymComma)
                    {
                        _Lexer.GetSymbol();
                        ProcessExpression();
                        if (ExecuteCondition)
                        {
                            Operand rightSideOperand = _OperandenStack.Pop();
                            Operand leftSideOperand = _OperandenStack.Pop();

                            try
                            {
                                // First argument is the text to find, second the start index.
                                // Value A1B1, find 1 from 2 gives 3; a start past the last
                                // character gives -1 without searching, and a negative start
                                // throws inside IndexOf and is wrapped with its message.
                                string toBeSearched = leftSideOperand.OperandValue;
                                int startPos = Convert.ToInt32(rightSideOperand.OperandValue);

                                if (startPos > varLeftSide.VariableValue.Length - 1)
                                {
                                    OperandPush("-1");
                                }
                                else
                                {
                                    var foundPos = varLeftSide.VariableValue.IndexOf(toBeSearched, startPos);
                                    OperandPush(foundPos.ToString());
                                }

                            }
                            catch (Exception ex)
                            {
                                throw new ApplicationException(string.Format(@"IEC-Script-Error in methode 'FIND' ({0})", ex.Message));

                            }
                        }
                    }
                    else if (ExecuteCondition)
                    {
                        Operand leftSideOperand = _OperandenStack.Pop();
                        string toBeSearched = leftSideOperand.OperandValue;
                        // The one-argument form searches from index 0; no match gives -1.
                        // IndexOf(string, int) compares using the current culture.
                        int foundPos = varLeftSide.VariableValue.IndexOf(toBeSearched, 0);
                        OperandPush(foundPos.ToString());
                    }

                    break;
                case Symbols.SymFuncASCHEX:
                    {
                        if (ExecuteCondition)
                        {
                            StringBuilder sb = new StringBuilder();
                            var chars = varLeftSide.VariableValue;
                            for (int i = 0; i < chars.Length; i++)
                            {
                                var c = chars[i];
                                // Each character becomes its code in at least two upper-case hex
                                // digits: AB gives 4142, a line feed 0A; codes above 0xFF take
                                // more digits, so the output is not always two digits per
                                // character.
                                sb.AppendFormat("{0:X2}", Convert.ToUInt32(((int)c).ToString()));
                            }

                            OperandPush(sb.ToString());
                        }

                        _Lexer.GetSymbol();
                        break;
                    }
                case Symbols.SymFuncHEXASC:
                    {
                        if (ExecuteCondition)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < varLeftSide.VariableValue.Length; i += 2)
                            {
                                // Reads two hex digits per character: 4142 gives AB. An odd length
                                // makes the last Substring throw and a non-hex pair makes
                                // Convert.ToByte throw; neither is caught here.
                                Char c = (Char)(Convert.ToByte(varLeftSide.VariableValue.Substring(i, 2), 16));
                                sb.Append(c);
                            }

                            OperandPush(sb.ToString());
                        }

                        _Lexer.GetSymbol();
                        break;
                    }
                case Symbols.SymFuncHEXDEC:
                    {
                        if (ExecuteCondition)
                        {
                            // Reads the whole value as unsigned 64-bit hex: FF gives 255, 0100
                            // gives 256.
                            UInt64 u = Convert.ToUInt64(varLeftSide.VariableValue, 16);
                            OperandPush(u.ToString());
                        }

                        _Lexer.GetSymbol();
                        break;
                    }
                case Symbols.SymFuncDECHEX:
                    {
                        if (ExecuteCondition)
                        {
                            // Decimal text to upper-case hex without padding: 255 gives FF, 10
                            // gives A; a negative or fractional text makes Convert.ToUInt64 throw.
                            UInt64 u = Convert.ToUInt64(varLeftSide.VariableValue);
                            string hexValue = string.Format("{0:X}", u);
                            OperandPush(hexValue);
                        }
                        _Lexer.GetSymbol();
                        break;
                    }
                case Symbols.SymFuncHEXREV:
                    {
                        if (ExecuteCondition)
                        {
                            if ((varLeftSide.VariableValue.Length % 2) != 0)
                            {
                                throw new ApplicationException(
                                    string.Format("IEC-Script-Error in methode 'HEXREV' ({0})", "HEX string length not even!"));
                            }
                            StringBuilder sb = new StringBuilder();
                            // Reverses the order of two-digit pairs, not of single digits: A1B2C3
                            // gives C3B2A1. An empty value gives empty text.
                            for (int i = varLeftSide.VariableValue.Length-2; i >= 0; i -= 2)
                            {
                                sb.Append(varLeftSide.VariableValue.Substring(i, 2));
                            }
                            OperandPush(sb.ToString());
                        }

                        _Lexer.GetSymbol();
                        break;
                    }
                case Symbols.SymFuncLENGTH:
                    {
                        if (ExecuteCondition)
                        {
                            // Counts UTF-16 characters of the stored text, so 4142 gives 4.
                            int length = varLeftSide.VariableValue.Length;
                            OperandPush(length.ToString());
                        }
                        _Lexer.GetSymbol();
                        break;
                    }
            } //end switch
        }

        // Static Methods
        void ProcessSET(OperandProperties opProperty)
        {
            // Sends a setting straight to the host rather than storing it: SET.<property> =
            // expression passes the upper-case property name and the value, SET.DEFAULT passes an
            // empty value. The host's answer is pushed, so SET can also stand inside an
            // expression.
            string[] commandParameter = new string[2];
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            // DEVICEIDENT is missing here; only GET accepts it.
            CheckForSymbols(new Symbols[] { Symbols.SymPropDefault, Symbols.SymPropPort, Symbols.SymPropIniBaud, Symbols.SymPropMaxBaud, Symbols.SymPropEcho, Symbols.SymPropInterfacePower, Symbols.SymPropResponseTime, Symbols.SymPropFristByteTimeout, Symbols.SymPropInterByteTimeout, Symbols.SymPropBaudrateSwitchTime, Symbols.SymPropDatabits, Symbols.SymPropParity, Symbols.SymPropSoftParity, Symbols.SymPropProtocolMode, Symbols.SymPropSecurityLevel, Symbols.SymPropPasswordP1, Symbols.SymPropPasswordP2, Symbols.SymPropPasswordW5, Symbols.SymPropTeaKey, Symbols.SymPropPasswordP1V, Symbols.SymPropPasswordP2V, Symbols.SymPropPasswordW5V, Symbols.SymPropTeaKeyV, Symbols.SymPropTrials, Symbols.SymPropShortByteCount, Symbols.SymPropSymbolFilePath, Symbols.SymPropSymbolFile, Symbols.SymPropAutoLoadSymbolFile, Symbols.SymPropSubVersion }, _Lexer.GetSymbol(), true);
            // The property name is passed upper-cased, as the host compares it.
            commandParameter[0] = _Lexer.TokenUpperCase;
            if (_Lexer.Symbol != Symbols.SymPropDefault)
            {
                // A value property must be followed by '='; the expression after it is parsed even
                // in skipped code so its syntax is checked.
                CheckForSymbol(Symbols.SymEQL, _Lexer.GetSymbol(), true);
                _Lexer.GetSymbol();
                ProcessExpression();
                if (ExecuteCondition)
                {
                    commandParameter[1] = _OperandenStack.Pop().ToString();
                    var result = OnCommandExecute(Symbols.SymObjSet, Symbols.SymObjSet, commandParameter);
                    _OperandenStack.Push(new Operand(result));
                }


            }
            else
            {
                if (ExecuteCondition)
                {
                    commandParameter[1] = "";
                    var result = OnCommandExecute(Symbols.SymObjSet, Symbols.SymObjSet, commandParameter);
                    _OperandenStack.Push(new Operand(result));
                }
              
                // As a statement and as a factor, the symbol after DEFAULT has to be read here
                // because no value expression consumed it.
                _Lexer.GetSymbol();
            }

        }
        /// <summary>
        /// Asks the host for a setting: GET.&lt;property&gt; passes only the upper-case name, and
        /// the answer becomes the operand. The lexer is advanced in the argument list, so it moves
        /// on before the host is called and also when the call is skipped.
        /// </summary>
        void ProcessGET(OperandProperties opProperty)
        {
            string[] commandParameter = new string[1];
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropPort, Symbols.SymPropIniBaud, Symbols.SymPropMaxBaud, Symbols.SymPropEcho, Symbols.SymPropInterfacePower, Symbols.SymPropResponseTime, Symbols.SymPropFristByteTimeout, Symbols.SymPropInterByteTimeout, Symbols.SymPropBaudrateSwitchTime, Symbols.SymPropDatabits, Symbols.SymPropParity, Symbols.SymPropSoftParity, Symbols.SymPropProtocolMode, Symbols.SymPropSecurityLevel, Symbols.SymPropPasswordP1, Symbols.SymPropPasswordP2, Symbols.SymPropPasswordW5, Symbols.SymPropTeaKey, Symbols.SymPropPasswordP1V, Symbols.SymPropPasswordP2V, Symbols.SymPropPasswordW5V, Symbols.SymPropTeaKeyV, Symbols.SymPropTrials, Symbols.SymPropShortByteCount, Symbols.SymPropSymbolFilePath, Symbols.SymPropSymbolFile, Symbols.SymPropAutoLoadSymbolFile, Symbols.SymPropSubVersion, Symbols.SymPropDeviceIdent }, _Lexer.GetSymbol(), true);
            commandParameter[0] = _Lexer.TokenUpperCase;
            ExecuteIecCommand(Symbols.SymObjGet, Symbols.SymObjGet, commandParameter, _Lexer.GetSymbol());
        }

        // Static Methods
        void ProcessReadout(OperandProperties opProperty)
        {
            // READOUT.DEVADDR reads or sets the shared device address, and READOUT.RUN sends that
            // address to the host as its only parameter. properyName joins object and property
            // tokens with a dot to label trace output.
            Symbols symbol = Symbols.SymUnknown;  //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[1];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                ExecuteIecCommand(Symbols.SymObjReadout, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as READOUT; RUN adds bool.TrueString as a second parameter after the device
        /// address.
        /// </summary>
        void ProcessPROGMODE(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[2];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = bool.TrueString;
                ExecuteIecCommand(Symbols.SymObjProgmode, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Only BREAK.RUN exists; it calls the host with an empty parameter array.
        /// </summary>
        void ProcessBREAK(OperandProperties opProperty)
        {
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            Symbols symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            string[] commandParameter = new string[0]; // no parameters at runline!
            ExecuteIecCommand(Symbols.SymObjBreak, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
        }

        /// <summary>
        /// TRANSFORM.FILE stores or reads a path; TRANSFORM.BEG and TRANSFORM.END pass the host
        /// that path resolved against the script's folder, then the script path, with BEG or END as
        /// the command symbol.
        /// </summary>
        void ProcessTransform(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymFile, Symbols.SymBEG, Symbols.SymEND }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            if (symbol == Symbols.SymFile)
            {
                _Lexer.GetSymbol();
                ProcessCommandProperty(opProperty, ValueTypes.Any, "__TRANSFORM_FILE", properyName);
                return;
            }
            {
                string[] commandParameter = new string[2];
                string dir = Path.GetDirectoryName(_Lexer.BatchFilePath);
                // Path.Combine keeps an absolute stored path and puts a relative one under the
                // script folder: script scripts/run.txt with FILE t.xml gives the full path of
                // scripts/t.xml.
                commandParameter[0] = Path.GetFullPath(Path.Combine(dir, FindVariable("__TRANSFORM_FILE").ToString()));
                commandParameter[1] = _Lexer.BatchFilePath;
                ExecuteIecCommand(Symbols.SymTransform, symbol, commandParameter, _Lexer.GetSymbol());
            }
        }

        // IEC-Methods
        void ProcessR1(OperandProperties opProperty)
        {
            // Shows the pattern the device objects share: after R1 and a dot one property or RUN
            // is required. A property goes to ProcessCommandProperty with its internal variable,
            // which assigns as a statement and reads in an expression. RUN copies the variables
            // into the parameters in a fixed order, so the host gets the values last assigned,
            // which stay set for later RUNs until changed.
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropAddress, Symbols.SymPropCount, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R1_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCount:
                        // COUNT must be numeric; text such as abc throws a parameter error naming
                        // R1.COUNT.
                        ProcessCommandProperty(opProperty, ValueTypes.Number, "__R1_COUNT", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Boolean, "__R1_USEBACKUP_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                    case Symbols.SymPropData:
                        break;
                }
            }
            else
            {
                // Parameter order for the host: device address, address, count, use-backup flag.
                string[] commandParameter = new string[4];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__R1_ADDRESS").ToString();
                commandParameter[2] = FindVariable("__R1_COUNT").ToString();
                commandParameter[3] = FindVariable("__R1_USEBACKUP_ADDRESS").ToString();
                ExecuteIecCommand(Symbols.SymObjR1, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as R1 with DATA in place of COUNT; RUN sends device address, address, data
        /// and use-backup flag.
        /// </summary>
        void ProcessW1(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown;  //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropAddress, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W1_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W1_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Boolean, "__W1_USEBACKUP_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[4];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__W1_ADDRESS").ToString();
                commandParameter[2] = FindVariable("__W1_DATA").ToString();
                commandParameter[3] = FindVariable("__W1_USEBACKUP_ADDRESS").ToString();
                ExecuteIecCommand(Symbols.SymObjW1, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// CODE and DATA are stored in R2's own variables; RUN sends device address, code and data.
        /// </summary>
        void ProcessR2(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R2_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R2_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[3];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__R2_CODE").ToString();
                commandParameter[2] = FindVariable("__R2_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjR2, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as R2 with W2's own CODE and DATA variables.
        /// </summary>
        void ProcessW2(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W2_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W2_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[3];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__W2_CODE").ToString();
                commandParameter[2] = FindVariable("__W2_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjW2, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as R2 with E2's own CODE and DATA variables.
        /// </summary>
        void ProcessE2(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown;
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__E2_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__E2_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[3];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__E2_CODE").ToString();
                commandParameter[2] = FindVariable("__E2_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjE2, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }
        /// <summary>
        /// Same layout as R2 with R4's own CODE and DATA variables.
        /// </summary>
        void ProcessR4(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R4_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R4_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[3];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__R4_CODE").ToString();
                commandParameter[2] = FindVariable("__R4_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjR4, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as R2 with W4's own CODE and DATA variables.
        /// </summary>
        void ProcessW4(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W4_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W4_DATA", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[3];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__W4_CODE").ToString();
                commandParameter[2] = FindVariable("__W4_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjW4, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Adds TAGS and two password properties to the R2 layout; the passwords use the PASSWORDW5
        /// and PASSWORDW5V words but are stored in R5's own variables.
        /// </summary>
        void ProcessR5(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymPropTags, Symbols.SymPropPasswordW5, Symbols.SymPropPasswordW5V, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R5_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R5_DATA", properyName);
                        break;
                    case Symbols.SymPropTags:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R5_TAGS", properyName);
                        break;
                    case Symbols.SymPropPasswordW5:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R5_PASSWORD", properyName);
                        break;
                    case Symbols.SymPropPasswordW5V:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R5_PASSWORDV", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                    case Symbols.SymPropCount:
                        break;
                }
            }
            else
            {
                // Order: device address, code, data, tags, password, second password; unset ones
                // go as their seeded empty text.
                string[] commandParameter = new string[6];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__R5_CODE").ToString();
                commandParameter[2] = FindVariable("__R5_DATA").ToString();
                commandParameter[3] = FindVariable("__R5_TAGS").ToString();
                commandParameter[4] = FindVariable("__R5_PASSWORD").ToString();
                commandParameter[5] = FindVariable("__R5_PASSWORDV").ToString();
                ExecuteIecCommand(Symbols.SymObjR5, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Same layout as R2 plus two passwords. A password is sent only when assigned since the
        /// last W5.RUN; otherwise its slot holds null, so the host never gets an older or empty
        /// value in its place.
        /// </summary>
        void ProcessW5(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymPropPasswordW5, Symbols.SymPropPasswordW5V, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W5_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W5_DATA", properyName);
                        break;
                    case Symbols.SymPropPasswordW5:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W5_PASSWORD", properyName);
                        // Only an assignment that runs sets the flag; a read in an expression or
                        // skipped code leaves it as it was.
                        if (ExecuteCondition && opProperty == OperandProperties.LeftSideOperand)
                        {
                            isPasswordW5Defined = true;
                        }
                        break;
                    case Symbols.SymPropPasswordW5V:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__W5_PASSWORDV", properyName);
                        if (ExecuteCondition && opProperty == OperandProperties.LeftSideOperand)
                        {
                            isPasswordW5VDefined = true;
                        }
                        break;
                    case Symbols.SymPropBackupAddress:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[5];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__W5_CODE").ToString();
                commandParameter[2] = FindVariable("__W5_DATA").ToString();
                commandParameter[3] = this.isPasswordW5Defined ? FindVariable("__W5_PASSWORD").ToString() : null;
                commandParameter[4] = this.isPasswordW5VDefined ? FindVariable("__W5_PASSWORDV").ToString() : null;
                ExecuteIecCommand(Symbols.SymObjW5, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
                // Cleared after each run, so the next W5.RUN sends null unless the script assigns
                // the password again.
                this.isPasswordW5Defined = false;
                this.isPasswordW5VDefined = false;
            }
        }

        /// <summary>
        /// Same layout as R5, stored in R6's own variables and sent in the same six-parameter
        /// order.
        /// </summary>
        void ProcessR6(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown;
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropDevAddress, Symbols.SymPropCode, Symbols.SymPropData, Symbols.SymPropTags, Symbols.SymPropPasswordW5, Symbols.SymPropPasswordW5V, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropDevAddress:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__DEVICE_ADDRESS", properyName);
                        break;
                    case Symbols.SymPropCode:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R6_CODE", properyName);
                        break;
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R6_DATA", properyName);
                        break;
                    case Symbols.SymPropTags:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R6_TAGS", properyName);
                        break;
                    case Symbols.SymPropPasswordW5:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R6_PASSWORD", properyName);
                        break;
                    case Symbols.SymPropPasswordW5V:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__R6_PASSWORDV", properyName);
                        break;
                    case Symbols.SymPropBackupAddress:
                    case Symbols.SymPropCount:
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[6];
                commandParameter[0] = FindVariable("__DEVICE_ADDRESS").ToString();
                commandParameter[1] = FindVariable("__R6_CODE").ToString();
                commandParameter[2] = FindVariable("__R6_DATA").ToString();
                commandParameter[3] = FindVariable("__R6_TAGS").ToString();
                commandParameter[4] = FindVariable("__R6_PASSWORD").ToString();
                commandParameter[5] = FindVariable("__R6_PASSWORDV").ToString();
                ExecuteIecCommand(Symbols.SymObjR6, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }
        ////////////////////
        void ProcessINPUT(OperandProperties opProperty)
        {
            // INPUT.TEXT and INPUT.DATA set or read the prompt and the data; INPUT.RUN passes both
            // to the host.
            Symbols symbol = _Lexer.Symbol;

            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropText, Symbols.SymPropData, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);

            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropData:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__INPUT_DATA", properyName);
                        break;
                    case Symbols.SymPropText:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__INPUT_TEXT", properyName);
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[2];
                commandParameter[0] = FindVariable("__INPUT_TEXT").ToString();
                commandParameter[1] = FindVariable("__INPUT_DATA").ToString();
                ExecuteIecCommand(Symbols.SymObjInput, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
                // Arrays are passed by reference, so a host that writes its answer into the second
                // parameter has it copied back to __INPUT_DATA; this write goes straight to
                // VariableValue without the CanChange check.
                FindVariable("__INPUT_DATA").VariableValue = commandParameter[1];
            }
        }

        /// <summary>
        /// Controls the run: TRACE and EXCEPTIONABORT are boolean properties, ERROR is text, ABORT
        /// throws with the ERROR text and EXIT stops execution for the rest of the script.
        /// </summary>
        void ProcessSCRIPT(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropTrace, Symbols.SymPropError, Symbols.SymPropExceptionAbort, Symbols.SymMethAbort, Symbols.SymMethExit }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethAbort && symbol != Symbols.SymMethExit)
            { 
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropTrace:
                        ProcessCommandProperty(opProperty, ValueTypes.Boolean, "__TRACE", properyName);
                        // Reports __TRACE__True or __TRACE__False after each access to TRACE, read
                        // or assignment, when tracing is on.
                        Trace($"__TRACE__{CheckBooleanValue(FindVariable("__TRACE").ToString(), "__TRACE")}");
                        break;
                    case Symbols.SymPropExceptionAbort:
                        ProcessCommandProperty(opProperty, ValueTypes.Boolean, "__EXCEPTIONABORT", properyName);
                        // Only an assignment raises AbortSetter, with the stored value turned into
                        // a bool, so the host learns the new setting.
                        if (AbortSetter != null && opProperty == OperandProperties.LeftSideOperand)
                        {
                            AbortSetter(CheckBooleanValue(FindVariable("__EXCEPTIONABORT").ToString(), "__EXCEPTIONABORT"));
                        }
                        break;

                    case Symbols.SymPropError:
                        ProcessCommandProperty(opProperty, ValueTypes.Any, "__ERROR", properyName);
                        break;
                }
            }
            if (symbol == Symbols.SymMethAbort)
            {
                if (ExecuteCondition)
                {
                    // The exception leaves Parse, ending the script with the ERROR text in its
                    // message.
                    throw new ApplicationException(string.Format(@"Script abort: '{0}'", FindVariable("__ERROR").ToString()));
                }
                else
                {
                    // In skipped code ABORT is only stepped over.
                    _Lexer.GetSymbol();
                }
            }
            else if (symbol == Symbols.SymMethExit)
            {
                if (ExecuteCondition)
                {
                    // From here ExecuteCondition returns false and ignores writes, so the rest of
                    // the file is parsed for syntax but nothing runs, and Parse still ends
                    // normally at the file end.
                    this._ScriptExit = true;
                }
                _Lexer.GetSymbol();
            }
        }

        /// <summary>
        /// WAIT.TIME sets or reads __WAIT, stored as any text with 500 as default; WAIT.RUN passes
        /// it to the host.
        /// </summary>
        void ProcessWAIT(OperandProperties opProperty)
        {
            Symbols symbol = Symbols.SymUnknown; //none
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropTime, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            if (symbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                ProcessCommandProperty(opProperty, ValueTypes.Any, "__WAIT", properyName);
            }
            else
            {
                string[] commandParameter = new string[1];
                commandParameter[0] = FindVariable("__WAIT").ToString();
                ExecuteIecCommand(Symbols.SymObjWait, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// MSG.TEXT sets or reads __TEXT; MSG.RUN sends it, with the object symbol captured before
        /// the lexer moved on.
        /// </summary>
        void ProcessMSG(OperandProperties opProperty)
        {
            Symbols symbol = _Lexer.Symbol;
            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropText, Symbols.SymMethRun }, _Lexer.GetSymbol(), true);
            Symbols nextSymbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;
            if (nextSymbol != Symbols.SymMethRun)
            {
                _Lexer.GetSymbol();
                ProcessCommandProperty(opProperty, ValueTypes.Any, "__TEXT", properyName);
            }
            else
            {
                string[] commandParameter = new string[1];
                commandParameter[0] = FindVariable("__TEXT").ToString();
                ExecuteIecCommand(symbol, Symbols.SymMethRun, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// TICKS.CURR reads the tick count, refreshed by FindVariable on each lookup; TICKS.NEXT
        /// holds a value kept in Int32 range; TICKS.SLEEP passes NEXT to the host.
        /// </summary>
        void ProcessTICKS(OperandProperties opProperty)
        {
            Symbols symbol = _Lexer.Symbol;

            string properyName = _Lexer.Token;
            CheckForSymbol(Symbols.SymPoint, _Lexer.GetSymbol(), true);
            CheckForSymbols(new Symbols[] { Symbols.SymPropCurr, Symbols.SymPropNext, Symbols.SymMethSleep }, _Lexer.GetSymbol(), true);

            symbol = _Lexer.Symbol;
            properyName += "." + _Lexer.Token;

            if (symbol != Symbols.SymMethSleep)
            {
                _Lexer.GetSymbol();
                switch (symbol)
                {
                    case Symbols.SymPropNext:
                        // A value past Int32.MaxValue is folded by AssignInt32ValueToVariable:
                        // CURR at 2147483000 plus 1000 is 2147484000, which is stored as
                        // -2147483295.
                        ProcessCommandProperty(opProperty, ValueTypes.Integer32, "__TICKSNEXT", properyName);
                        break;
                    case Symbols.SymPropCurr:
                        ProcessCommandProperty(opProperty, ValueTypes.Number, "__TICKSCURR", properyName);
                        break;
                }
            }
            else
            {
                string[] commandParameter = new string[1];
                commandParameter[0] = FindVariable("__TICKSNEXT").ToString();
                ExecuteIecCommand(Symbols.SymObjTicks, Symbols.SymMethSleep, commandParameter, _Lexer.GetSymbol());
            }
        }

        /// <summary>
        /// Three forms after a property name: '= expression' assigns, but only as a statement; a
        /// dot applies a property function to the stored value; anything else pushes the stored
        /// value. In an expression '=' falls to the third form, so IF R1.COUNT = 5 THEN compares
        /// the count with 5.
        /// </summary>
        void ProcessCommandProperty(OperandProperties opProperty, ValueTypes valueType, string variableName, string propertyName)
        {
            if (_Lexer.Symbol == Symbols.SymEQL && opProperty == OperandProperties.LeftSideOperand)
            {
                _Lexer.GetSymbol();
                ProcessExpression();

                switch (valueType)
                {
                    case (ValueTypes.Any):
                        AssignAnyValueToVariable(variableName, propertyName);
                        break;
                    case (ValueTypes.Boolean):
                        AssignBooleanValueToVariable(variableName, propertyName);
                        break;
                    case (ValueTypes.Number):
                        AssignNumberValueToVariable(variableName, propertyName);
                        break;
                    case (ValueTypes.Integer32):
                        AssignInt32ValueToVariable(variableName, propertyName);
                        break;
                }
                // After an assignment, only ';', ELSE, END or the file end may follow, which ends
                // the statement.
                CheckForSymbols(new Symbols[] { Symbols.SymSemiColon, Symbols.SymELSE, Symbols.SymEND, Symbols.SymFileEnd}, _Lexer.Symbol, true);
            }
            else if (_Lexer.Symbol == Symbols.SymPoint)
            {
                //Perperty Funktionen der Variablen
                _Lexer.GetSymbol();
                processPropertyFunction(variableName);
            }
            else
            {
                // Used as a statement without '=', the value pushed here is thrown away when the
                // block clears the stack.
                OperandPush(FindVariable(variableName).VariableValue);
            }
        }
        /// <summary>
        /// Pops the expression result and stores its text. A variable whose CanChange is false
        /// keeps its value with no error, though the operand is still popped; in skipped code
        /// nothing was pushed and nothing is popped.
        /// </summary>
        void AssignAnyValueToVariable(Variable variable, string propertyName)
        {
            if (ExecuteCondition)
            {
                Operand rightSideOperand = _OperandenStack.Pop();
                    
                if (variable.CanChange)
                {
                    variable.VariableValue = rightSideOperand.OperandValue;
                    Trace(variable, propertyName);
                }
            }
        }

        /// <summary>
        /// Same as the overload above, with the variable looked up by name.
        /// </summary>
        void AssignAnyValueToVariable(string variableName, string propertyName)
        {
            if (ExecuteCondition)
            {
                Operand rightSideOperand = _OperandenStack.Pop();
                Variable varLeftSide = FindVariable(variableName);
                if (varLeftSide.CanChange)
                {
                    varLeftSide.VariableValue = rightSideOperand.OperandValue;
                    Trace(varLeftSide, propertyName);
                }
            }
        }
         
        /// <summary>
        /// Stores the text unchanged when it is numeric, so 1.50 stays 1.50; otherwise throws a
        /// parameter error with the property name.
        /// </summary>
        void AssignNumberValueToVariable(string variableName, string propertyName)
        {
            if (ExecuteCondition)
            {
                Operand rightSideOperand = _OperandenStack.Pop();
                if (rightSideOperand.IsNumber)
                {
                    Variable varLeftSide = FindVariable(variableName);
                    if (varLeftSide.CanChange)
                    {
                        varLeftSide.VariableValue = rightSideOperand.OperandValue;
                        Trace(varLeftSide, propertyName);
                    }
                }
                else
                {
                    ThrowParameterException(string.Format(@"parameter for property '{0}' must be a number", propertyName), _Lexer.Line, _Lexer.LinePosStart);
                }
            }
        }

        /// <summary>
        /// Rounds to Int64 with Convert.ToInt64, which rounds halves to even (2.5 gives 2), then
        /// folds values above Int32.MaxValue: 2147483648 % 2147483647 is 1, stored as
        /// Int32.MinValue + 1 = -2147483647.
        /// </summary>
        void AssignInt32ValueToVariable(string variableName, string propertyName)
        {
            if (ExecuteCondition)
            {
                Operand rightSideOperand = _OperandenStack.Pop();
                if (rightSideOperand.IsNumber)
                {
                    Variable varLeftSide = FindVariable(variableName);
                    if (varLeftSide.CanChange)
                    {
                        Int64 value = Convert.ToInt64(rightSideOperand.NumberValue);
                        if (value > Int32.MaxValue)
                        {
                            value = value % Int32.MaxValue;
                            varLeftSide.VariableValue = (Int32.MinValue + value).ToString();
                        }
                        else
                        {
                            varLeftSide.VariableValue = value.ToString();
                        }
                        Trace(varLeftSide, propertyName);
                    }
                }
                else
                {
                    ThrowParameterException(string.Format(@"parameter for property '{0}' must be a number", propertyName), _Lexer.Line, _Lexer.LinePosStart);
                }
            }
        }

        /// <summary>
        /// Normalizes any accepted word before storing: ja gives True, OFF gives False, so later
        /// reads and CheckBooleanValue see only those two texts.
        /// </summary>
        void AssignBooleanValueToVariable(string variableName, string propertyName)
        {
            if (ExecuteCondition)
            {
                Operand rightSideOperand = _OperandenStack.Pop();
                Variable varLeftSide = FindVariable(variableName);
                if (varLeftSide.CanChange)
                {
                    varLeftSide.VariableValue = this.CheckBooleanValue(rightSideOperand.ToString(), propertyName).ToString();
                    Trace(varLeftSide, propertyName);
                }
            }
        }

        /// <summary>
        /// Factor and function results come through here, so skipped code leaves the stack as it
        /// was.
        /// </summary>
        void OperandPush(string operandValue)
        {
            if (ExecuteCondition)
            {
                _OperandenStack.Push(new Operand(operandValue));
            }
        }

        /// <summary>
        /// Case-insensitive through ToUpper in the current culture; accepts the English and German
        /// words listed in the error text and throws for anything else, empty text included. The
        /// final return false only satisfies the compiler, as ThrowParameterException always
        /// throws.
        /// </summary>
        bool CheckBooleanValue(string stringValue, string propertyName)
        {
            if (stringValue.ToUpper() == "TRUE")
            {
                return true;
            }
            else if (stringValue.ToUpper() == "ON")
            {
                return true;
            }
            else if (stringValue.ToUpper() == "YES")
            {
                return true;
            }
            else if (stringValue.ToUpper() == "JA")
            {
                return true;
            }
            else if (stringValue.ToUpper() == "EIN")
            {
                return true;
            }
            else if (stringValue.ToUpper() == "FALSE")
            {
                return false;
            }
            else if (stringValue.ToUpper() == "OFF")
            {
                return false;
            }
            else if (stringValue.ToUpper() == "NO")
            {
                return false;
            }
            else if (stringValue.ToUpper() == "NEIN")
            {
                return false;
            }
            else if (stringValue.ToUpper() == "AUS")
            {
                return false;
            }
            else
            {
                ThrowParameterException(string.Format(@"parameter for property '{0}' must be one of [{1}]", propertyName, @"TRUE,ON,YES,JA,EIN,FALSE,OFF,NO,NEIN,AUS"), _Lexer.Line, _Lexer.LinePosStart);
                return false;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on bool.TrueString or bool.FalseString; AND and OR feed it
        /// results of processCondition, which pushes only those two texts.
        /// </summary>
        bool GetBooleanValueFromOperand(Operand op)
        {
            if (op.OperandValue == bool.TrueString)
            {
                return true;
            }
            else if (op.OperandValue == bool.FalseString)
            {
                return false;
            }
            else
            {
                ThrowParameterException(@"operand value must be boolean", _Lexer.Line, _Lexer.LinePosStart);
                return false;
            }
        }

        /// <summary>
        /// Calls the host and pushes its answer only when executing; callers have already advanced
        /// the lexer in the argument list, so skipped code still moves on.
        /// </summary>
        void ExecuteIecCommand(Symbols symObj, Symbols symCommand, string[] parameters, Symbols nextSymbol)
        {
            if (ExecuteCondition)
            {
                var result = OnCommandExecute(symObj, symCommand, parameters);
                _OperandenStack.Push(new Operand(result));
            }
        }

        /// <summary>
        /// Wraps the object symbol, command symbol, parameter array and progress sink in
        /// IECScriptExecEventArgs and calls the host on the current thread; with no handler the
        /// result is null.
        /// </summary>
        string OnCommandExecute(Symbols symObj, Symbols symCommand, string[] parameters)
        {
            if (this.CommandExecuteEvent == null) return null;

            var evt = new IECScriptExecEventArgs
            {
                Obj = symObj,
                Command = symCommand,
                Parameters = parameters,
                Progress = _Progress
            };

            return CommandExecuteEvent(this, evt);
        }
        #endregion

        #region Hilfsmethoden

        /// <summary>
        /// Returns whether the symbols match; with thorwException set a mismatch throws a syntax
        /// error naming both symbols at the lexer's current line and position.
        /// </summary>
        bool CheckForSymbol(Symbols symbol, Symbols symbolToCheck, bool thorwException)
        {
            if (symbol == symbolToCheck)
            {
                return true;
            }
            else if (thorwException)
            {
                ThrowSyntaxException(string.Format("Symbol {0} expected, symbol found {1}", symbol.ToString(), symbolToCheck.ToString()), _Lexer.Line, _Lexer.LinePosStart);
            }
            return false;
        }

        /// <summary>
        /// Linear, case-insensitive search over VariableList; the first match wins and null means
        /// not found. __TICKSCURR is refreshed on every lookup, so each read of TICKS.CURR gets a
        /// fresh value.
        /// </summary>
        Variable FindVariable(string name)
        {
            foreach (Variable variable in VariableList)
            {
                if (variable.Name.ToUpper() == name.ToUpper())
                {
                    if (variable.Name == "__TICKSCURR")
                    {
                        variable.VariableValue = Environment.TickCount.ToString(); // Returns the number of milliseconds since the system was started.  
                    }
                    return variable;
                }
            }
            return null;
        }



        /// <summary>
        /// Returns true if the symbol is one of the list; otherwise, when throwing, the message
        /// lists the choices as [SymA,SymB] with the trailing comma removed.
        /// </summary>
        bool CheckForSymbols(Symbols[] symbols, Symbols symbolToCheck, bool thorwException)
        {
            foreach (Symbols symbol in symbols)
            {
                if (symbol == symbolToCheck)
                {
                    return true;
                }
            }
            if (thorwException)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("[");
                foreach (Symbols symbol in symbols)
                {
                    sb.Append(symbol.ToString());
                    sb.Append(",");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append("]");
                ThrowSyntaxException(String.Format("One of symbols {0} expected, symbol found {1}", sb.ToString(), symbolToCheck.ToString()), _Lexer.Line, _Lexer.LinePosStart);
            }
            return false;
        }

        /// <summary>
        /// Script syntax errors end here as an ApplicationException with line and position.
        /// </summary>
        void ThrowSyntaxException(string msg, int line, int pos)
        {
            throw new ApplicationException(string.Format(@"Script-Syntax-Error at line {0} pos {1} ({2})", line, pos, msg));
        }

        /// <summary>
        /// Wrong values, e.g. text for a numeric property or an unknown boolean word, end here.
        /// </summary>
        void ThrowParameterException(string msg, int line, int pos)
        {
            throw new ApplicationException(string.Format(@"IEC-Script-Error wrong parameter at line {0} pos {1} ({2})", line, pos, msg));
        }

        #endregion

        #region Trace

        /// <summary>
        /// Assignments to object properties trace as R1.ADDR = [value]; script variables, passed
        /// with an empty property name, trace indented as NAME = [value].
        /// </summary>
        void Trace(Variable variable, string propertyName)
        {
            if (_Progress != null && ProgressLevel >= ProgressDoLevel)
            {
                if (propertyName == "")
                {
                    _Progress.Report(new PgData(ProgressDoLevel, InstanceName, String.Format("  {0} = [{1}]", variable.Name, variable.VariableValue)));
                }
                else
                {
                    _Progress.Report(new PgData(ProgressDoLevel, InstanceName, String.Format("{0} = [{1}]", propertyName, variable.VariableValue)));

                }
            }
        }

        /// <summary>
        /// Builds '  name: [p1] [p2] ' from a label and its parameters.
        /// </summary>
        void Trace(string methode, string[] parameters)
        {
            if (_Progress != null && ProgressLevel >= ProgressDoLevel)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat(@"  {0}: ", methode);
                foreach (string parameter in parameters)
                {
                    sb.AppendFormat(@"[{0}] ", parameter);
                }

                _Progress.Report(new PgData(ProgressDoLevel, InstanceName, sb.ToString()));
            }
        }

        /// <summary>
        /// Sends a plain message, e.g. a declaration or the __TRACE__ state, at ProgressDoLevel.
        /// </summary>
        void Trace(string message)
        {
            if (_Progress != null && ProgressLevel >= ProgressDoLevel)
            {
                _Progress.Report(new PgData(ProgressDoLevel, InstanceName, message));
            }
        }

        /// <summary>
        /// Fixed six-decimal number format: 1.5 formats as 1.500000.
        /// </summary>
        public const string ConstDoubleFormat = "0.000000";

        #endregion
        #endregion
    }

}
