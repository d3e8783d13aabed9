/*
 * Runs IEC script text through IECScript on the client held by MeterLink, then checks what the
 * scripts report and what they leave in the meter. Each test writes its script into a per-instance
 * temp folder. RunFile runs it to the end with two helpers: Input answers INPUT prompts from a
 * queue, and Sink sorts the engine's reports into _Results and _Messages. Run then keeps only the
 * results that start with "MSG: ", with that prefix removed, so the assertions see what MSG.RUN
 * printed, in order. xUnit builds a new instance for each test, so the link, folder and lists
 * start empty each time, and Dispose removes the link and folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Client.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol;
using Ralvenor.Comms.IEC62056P21.Script;
using Ralvenor.Comms.IEC62056P21.Script.Interfaces;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// The script engine keeps its variables and the ciphering key statically, so these tests run
    /// alone, after the others.
    /// </summary>
    [CollectionDefinition("Scripts", DisableParallelization = true)]
    public class ScriptCollection
    {
    }

    /// <summary>
    /// Script files run through IECScript on IECClient against the stand-in meter, a new meter and
    /// client for every test.
    /// </summary>
    [Collection("Scripts")]
    public class ScriptTests : IDisposable
    {
        /// <summary>
        /// Owned by this instance and disposed in Dispose; tests read the meter back through
        /// _Link.Client with fresh contexts from _Link.Context().
        /// </summary>
        private readonly MeterLink _Link = new MeterLink();
        /// <summary>
        /// The GUID in the name keeps each instance's files apart; Dispose deletes the folder
        /// recursively, including files a script writes there, such as restore.script_iec.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "ScriptTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Sink adds every TextResult text here, not only MSG ones; Run filters it, while some
        /// tests search it whole for SET or prefixed MSG entries.
        /// </summary>
        private readonly List<string> _Results = new List<string>();
        /// <summary>
        /// Holds the other reports whose Source is IECScript.InstanceName, such as the one
        /// BREAK.RUN leaves.
        /// </summary>
        private readonly List<string> _Messages = new List<string>();
        /// <summary>
        /// Every IECScript made by RunFile gets this same object, so answers queued before Run are
        /// consumed by the script's INPUT.RUN.
        /// </summary>
        private readonly Input _Input = new Input();

        public ScriptTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            _Link.Dispose();
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// The operator's answers, in order; the prompts are kept.
        /// </summary>
        private sealed class Input : IIECScriptInput
        {
            public readonly Queue<string> Answers = new Queue<string>();
            public readonly List<string> Prompts = new List<string>();

            public string GetInput(string[] parameter)
            {
                // Only the first parameter is kept as the prompt; Dequeue throws
                // InvalidOperationException if the script asks more often than answers were
                // queued.
                Prompts.Add(parameter[0]);
                return Answers.Dequeue();
            }
        }

        /// <summary>
        /// Reports as the terminal reads them: results under TextResult, the rest as messages.
        /// </summary>
        private sealed class Sink : IProgress<PgData>
        {
            private readonly ScriptTests _Test;

            public Sink(ScriptTests test)
            {
                _Test = test;
            }

            public void Report(PgData value)
            {
                // The as-cast gives null for any other value type, so a TextResult without an
                // IECScriptResult falls through to the message branch.
                IECScriptResult result = value.Value as IECScriptResult;
                if (value.Kind == PgData.Kinds.TextResult && result != null)
                    _Test._Results.Add(result.Result);
                else if (value.Source == IECScript.InstanceName)
                    _Test._Messages.Add(value.Message);
            }
        }

        /// <summary>
        /// The meter context at progress level 2, from which the engine reports its results.
        /// </summary>
        private IECClientContext Context()
        {
            IECClientContext context = _Link.Context();
            // Every context handed to Run or RunFile in these tests comes from here, so all of
            // them report at this level.
            context.PTContext.ProgressLevel = 2;
            return context;
        }

        private string Write(string name, string text)
        {
            string file = Path.Combine(_Folder, name);
            // WriteAllText overwrites, so repeated Run calls in one test reuse the same
            // test.script_iec.
            File.WriteAllText(file, text);
            return file;
        }

        private void RunFile(string file, IECClientContext context)
        {
            // GetResult blocks until the script ends and rethrows its exception unwrapped, so
            // Assert.Throws sees IECIOException or ApplicationException rather than
            // AggregateException.
            new IECScript(_Input).ExecuteAsync(_Link.Client, context, file, new Sink(this)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the text and returns the texts of its MSG.RUN reports.
        /// </summary>
        private List<string> Run(string text, IECClientContext context = null)
        {
            // A null context gets a fresh one, so state set by one script only carries into the
            // next when the caller passes the same context.
            RunFile(Write("test.script_iec", text), context ?? Context());
            // _Results keeps growing, so a second Run in the same test also returns the MSG texts
            // of the first.
            return _Results.Where(r => r.StartsWith("MSG: ")).Select(r => r.Substring(5)).ToList();
        }

        [Fact]
        public void ValuesAndControlFlowRunInOrder()
        {
            // The loop adds 0, 2, 4, 6 and 8, so total is 20 and i ends at 5; SUBSTR 1, 3 of
            // ABCDEF gives BCD, so the start is zero-based, and FIND gives 2 for CD.
            List<string> msgs = Run(@"
VAR i, total, s, v, t;
i = 0; total = 0;
WHILE i < 5 DO total = total + i * 2; i = i + 1; END;
s = ""ABCDEF"";
MSG.TEXT = ""total="" + total + "" sub="" + (s.SUBSTR 1, 3) + "" len="" + s.LENGTH + "" hex="" + s.ASCHEX + "" pos="" + (s.FIND ""CD"") + "" cat="" + (s.CONCAT ""G""); MSG.RUN;
v = ""414243""; MSG.TEXT = v.HEXASC + "" "" + v.HEXREV; MSG.RUN;
v = ""FF""; t = v.HEXDEC; MSG.TEXT = t + "" "" + t.DECHEX + "" "" + 7 % 4; MSG.RUN;
IF (total >= 20) AND (NOT i <> 5) THEN MSG.TEXT = ""then""; ELSE MSG.TEXT = ""else""; END; MSG.RUN;
WAIT.TIME = 20; v = WAIT.RUN;
t = TICKS.CURR; TICKS.NEXT = t + 50; TICKS.SLEEP;
IF TICKS.CURR - t >= 40 THEN MSG.TEXT = ""slept "" + v; MSG.RUN; END;
SCRIPT.EXIT;
MSG.TEXT = ""after exit""; MSG.RUN;
");

            // HEXREV turns 414243 into 434241; FF.HEXDEC is 255 and 7 % 4 is 3; "slept 20" appears
            // only if at least 40 ticks passed and WAIT.RUN returned 20; nothing after SCRIPT.EXIT
            // reports.
            Assert.Equal(new[] { "total=20 sub=BCD len=6 hex=414243444546 pos=2 cat=ABCDEFG", "ABC 434241", "255 FF 3", "then", "slept 20" }, msgs);
        }

        [Fact]
        public void MeterCommandsReadAndWriteTheMeter()
        {
            // Each MSG.RUN after the readout matches one expected element in order: the second
            // PROGMODE.RUN gives AlreadySet, and writing AABB at 0100 turns the four bytes read
            // back from 030A1118 into AABB1118.
            List<string> msgs = Run(@"
VAR v;
MSG.TEXT = READOUT.RUN; MSG.RUN;
v = PROGMODE.RUN; MSG.TEXT = v + "" "" + PROGMODE.RUN; MSG.RUN;
R1.ADDR = ""0100""; R1.COUNT = 4; MSG.TEXT = R1.RUN; MSG.RUN;
W1.ADDR = ""0100""; W1.DATA = ""AABB""; MSG.TEXT = W1.RUN + "" "" + R1.RUN; MSG.RUN;
R2.CODE = ""1.8.0""; R2.DATA = """"; MSG.TEXT = R2.RUN; MSG.RUN;
W2.CODE = ""C.90.1""; W2.DATA = ""42""; E2.CODE = ""C.1.0""; E2.DATA = """";
MSG.TEXT = W2.RUN + "" "" + E2.RUN; MSG.RUN;
R2.CODE = ""C.90.1""; v = R2.RUN; R2.CODE = ""C.51.0""; MSG.TEXT = v + ""/"" + R2.RUN; MSG.RUN;
R4.CODE = ""D000""; R4.DATA = """"; W4.CODE = ""C.90.2""; W4.DATA = ""11223344"";
MSG.TEXT = R4.RUN + "" "" + W4.RUN; MSG.RUN;
W5.CODE = ""C.90.3""; W5.DATA = ""77""; W5.PASSWORDW5 = ""00000000"";
R5.CODE = ""C.90.3""; R5.DATA = """"; R5.TAGS = """"; R6.CODE = ""D000""; R6.DATA = """";
MSG.TEXT = W5.RUN + "" "" + R5.RUN + "" "" + R6.RUN; MSG.RUN;
MSG.TEXT = BREAK.RUN; MSG.RUN;
");

            Assert.Contains("0.0.0(12345678);", msgs[0]);
            Assert.Equal(new[] { "True AlreadySet", "030A1118", "True AABB1118", "001234.5", "True True", "42/0001", "1234 True", "True 77 1234", "True" }, msgs.Skip(1));
            // The W4 write to C.90.2 is checked outside the script, through R2 on a fresh context.
            Assert.Equal("11223344", _Link.Client.R2(_Link.Context(), "C.90.2", "", null).GetFirstValueOrNull());
            // BREAK.RUN leaves this engine message, which Sink keeps in _Messages.
            Assert.Contains("SymObjBreak - SymMethRun", _Messages);
        }

        [Fact]
        public void InputSetAndGetReachTheOperatorAndTheContext()
        {
            // The same context is passed in and then inspected, which shows that SET changes the
            // caller's context.
            IECClientContext context = Context();
            // The single queued answer serves the one INPUT.RUN; a second call would throw from
            // Dequeue.
            _Input.Answers.Enqueue("SN-0042");
            List<string> msgs = Run(@"
VAR ok, r;
INPUT.TEXT = ""Serial?""; ok = INPUT.RUN;
MSG.TEXT = ok + "" "" + INPUT.DATA; MSG.RUN;
SET.PROTOCOLMODE = ""C""; SET.TRIALS = 3; r = SET.ECHO = ""ON"";
PROGMODE.RUN;
MSG.TEXT = GET.PROTOCOLMODE + "" "" + GET.TRIALS + "" "" + r + "" "" + GET.DEVICEIDENT; MSG.RUN;
", context);

            Assert.Equal(new[] { "Serial?" }, _Input.Prompts);
            // r is False because assigning SET.ECHO yields the SET's own return; GET.DEVICEIDENT
            // is read after PROGMODE.RUN has run.
            Assert.Equal(new[] { "True SN-0042", "C 3 False /SIM5METER01" }, msgs);
            Assert.Equal(3, context.PTContext.ComTriesMax);
            Assert.Equal(ProtocolModes.ModeC, context.PTContext.ProtocolMode);
            // each SET reports what it returns
            Assert.Equal("False", _Results[_Results.IndexOf("SET: param=[ECHO] value=[ON]") + 1]);
        }

        [Fact]
        public void TransformWritesAScriptThatRestoresTheReads()
        {
            // The reads between TRANSFORM.BEG and TRANSFORM.END are written out as
            // restore.script_iec in the test folder; the writes that follow change both values, so
            // the restore can be seen.
            Run(@"
VAR v;
TRANSFORM.FILE = ""restore.script_iec""; TRANSFORM.BEG;
R1.ADDR = ""0200""; R1.COUNT = 4; v = R1.RUN;
R2.CODE = ""C.7.0""; R2.DATA = """"; v = R2.RUN;
TRANSFORM.END;
W1.ADDR = ""0200""; W1.DATA = ""00000000""; v = W1.RUN;
W2.CODE = ""C.7.0""; W2.DATA = ""9999""; v = W2.RUN;
");
            // Two bytes of the zeroed four are enough to show the W1 took effect before the
            // restore runs.
            Assert.Equal("0000", _Link.Client.R1(_Link.Context(), "0200", 2, null)[0].GetFirstValueOrNull());

            // The generated script runs in a new engine with a fresh context and must write back
            // what was read: 030A1118 at 0200 and 0005 for C.7.0.
            RunFile(Path.Combine(_Folder, "restore.script_iec"), Context());

            Assert.Equal("030A1118", _Link.Client.R1(_Link.Context(), "0200", 4, null)[0].GetFirstValueOrNull());
            Assert.Equal("0005", _Link.Client.R2(_Link.Context(), "C.7.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void RecordedCommandsRunBack()
        {
            // The terminal holds its passwords ciphered; the recorder writes them so.
            Ciphering.BuildKey("Script tests", "IEC");
            // The PW5 password is set on the context the recorded script runs with; pc, from
            // DeepCopy with SendBreakAtEnd on, is what the recorder writes into the script.
            IECClientContext context = Context();
            context.PTContext.Password.SetPassword(Passwords.PW5, MeterLink.W5);
            IECPTContext pc = context.PTContext.DeepCopy();
            pc.SendBreakAtEnd = true;
            StringBuilder text = new StringBuilder();
            IIECScriptRecorder recorder = new IECScriptRecorder() { IsRecording = true };
            // A non-appending event clears the builder first, so text holds the recorder's latest
            // full script.
            recorder.TextRecordedEvent += (sender, e) => { if (!e.IsAppending) text.Clear(); text.Append(e.RecordedText); };

            recorder.CreateNew("1.0", "123.45");
            recorder.RecordRO("readout", pc);
            recorder.RecordR1("r1", pc, "0100", 4);
            recorder.RecordR2("r2", pc, "1.8.0", "");
            recorder.RecordR4("r4", pc, "D000", "");
            recorder.RecordR5("r5", pc, "0.9.1", "", "");
            recorder.RecordR6("r6", pc, "D000", "", "");
            recorder.RecordW1("w1", pc, "0100", "AABB");
            recorder.RecordW2("w2", pc, "C.90.1", "42");
            recorder.RecordW4("w4", pc, "C.90.2", "1122");
            recorder.RecordW5("w5", pc, "C.90.3", "77", "");
            recorder.RecordE2("e2", pc, "C.1.0", "");
            // RunFile is used instead of Run, so the recorded MSG reports are searched for in
            // _Results with their "MSG: " prefix.
            RunFile(Write("recorded.script_iec", text.ToString()), context);

            Assert.Contains("MSG: R1 returns: 030A1118", _Results);
            Assert.Contains("MSG: R2 returns: 001234.5", _Results);
            Assert.Contains("MSG: R5 returns: 1123456", _Results);
            // The W5 to C.90.3 and the E2 on C.1.0 are checked through R2 afterwards; C.51.0 reads
            // 0001, as in the meter-command test after its E2.
            Assert.Equal("77", _Link.Client.R2(_Link.Context(), "C.90.3", "", null).GetFirstValueOrNull());
            Assert.Equal("0001", _Link.Client.R2(_Link.Context(), "C.51.0", "", null).GetFirstValueOrNull());
        }

        [Fact]
        public void ErrorsEndTheScriptWithAnException()
        {
            // a command the meter can't be reached for
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS pick a free port; stopping the listener at once leaves that
            // loopback port with nothing listening, so the R2 connect fails.
            listener.Start();
            IECClientContext unreachable = Context();
            unreachable.IOContext.Port = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The IO failure leaves the script as IECIOException, so the MSG after it never runs.
            Assert.Throws<IECIOException>(() => Run("VAR v;\nR2.CODE = \"1.8.0\"; v = R2.RUN;\nMSG.TEXT = \"not reached\"; MSG.RUN;\n", unreachable));

            // An unknown statement raises an ApplicationException naming the token and where it
            // stands; FOO is on the third line of this text.
            ApplicationException syntax = Assert.Throws<ApplicationException>(() => Run("VAR v;\nv = 1;\nFOO;\n"));
            Assert.Contains("'FOO' not found at line 3", syntax.Message);

            // a write the meter refuses, checked as the recorder writes it
            ApplicationException abort = Assert.Throws<ApplicationException>(() => Run(@"
VAR Result;
W1.ADDR = ""0100""; W1.DATA = ""XYZ""; Result = W1.RUN;
IF Result <> ""True"" THEN BREAK.RUN; SCRIPT.ERROR = ""Command W1 returns: "" + Result; SCRIPT.ABORT; END;
MSG.TEXT = ""not reached""; MSG.RUN;
"));
            Assert.Equal("Script abort: 'Command W1 returns: False'", abort.Message);
            // _Results is searched whole because the abort throws before Run can filter it.
            Assert.DoesNotContain("MSG: not reached", _Results);
        }

        [Fact]
        public void NumbersUseThePointInAnyCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator; the finally restores the thread's
            // culture so later tests on this thread are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // 3 / 2 gives 1.5, so division is not integer; e becomes True only if R2's
                // 001234.5 is read as 1234.5.
                Assert.Equal(new[] { "x=2.5 y=1.5 True" }, Run(@"
VAR x, y, e;
x = 1.5 + 1; y = 3 / 2; e = ""False"";
R2.CODE = ""1.8.0""; R2.DATA = """";
IF R2.RUN < 2000 THEN e = ""True""; END;
MSG.TEXT = ""x="" + x + "" y="" + y + "" "" + e; MSG.RUN;
"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SetAndGetNamesAreReadInAnyCase()
        {
            IECClientContext context = Context();

            // SET.trials and GET.Trials differ in case from TRIALS yet reach the same setting,
            // which lands in ComTriesMax.
            Assert.Equal(new[] { "4" }, Run("SET.trials = 4;\nMSG.TEXT = GET.Trials; MSG.RUN;\n", context));
            Assert.Equal(4, context.PTContext.ComTriesMax);
        }

        [Fact]
        public void SetDefaultGoesBackToTheContextHandedIn()
        {
            // The expected 1 is the trial count of the context from Context(); SET.DEFAULT goes
            // back to it after SET.TRIALS 5 and returns True, giving 5/1, then True/1.
            Assert.Equal(new[] { "5/1", "True/1" }, Run("VAR t, r;\nSET.TRIALS = 5;\nt = GET.TRIALS;\nSET.DEFAULT;\nMSG.TEXT = t + \"/\" + GET.TRIALS; MSG.RUN;\nSET.TRIALS = 6;\nr = SET.DEFAULT;\nMSG.TEXT = r + \"/\" + GET.TRIALS; MSG.RUN;\n"));
        }

        [Fact]
        public void ExitInsideWhileEndsTheScript()
        {
            // SCRIPT.EXIT inside an IF inside a WHILE ends the whole script, not just the loop: n
            // is reported at 2 and "after" never is.
            Assert.Equal(new[] { "2" }, Run("VAR n;\nn = 0;\nWHILE n < 3 DO\n  n = n + 1;\n  IF n = 2 THEN MSG.TEXT = n; MSG.RUN; SCRIPT.EXIT; END;\nEND;\nMSG.TEXT = \"after\"; MSG.RUN;\n"));
        }

        /// <summary>
        /// After the body empties v, the loop ends without running HEXDEC again; n is 255, so the
        /// IF body, with conversions on "", "F" and the unset w, must be skipped without raising.
        /// </summary>
        [Fact]
        public void SkippedCodeConvertsNothing()
        {
            // the last pass of a WHILE and a branch not taken, on values they could not convert
            Assert.Equal(new[] { "255" }, Run("VAR v, n, u, w;\nv = \"FF\";\nWHILE v <> \"\" DO n = v.HEXDEC; v = \"\"; END;\nu = \"F\";\nIF n <> 255 THEN MSG.TEXT = v.HEXDEC + u.DECHEX + u.HEXASC + u.HEXREV + w.ASCHEX + w.LENGTH; MSG.RUN; END;\nMSG.TEXT = n; MSG.RUN;\n"));
        }
    }
}
