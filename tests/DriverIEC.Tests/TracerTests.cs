using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
using Ralvenor.Comms.IEC62056P21.Trace;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// A meter exchange traced through IECTracer to a file, fed as the terminal's IECService does:
    /// every non-result PgData, bytes as hex messages, the rest as text messages.
    /// </summary>
    public class TracerTests : IDisposable
    {
        private readonly MeterLink _Link = new MeterLink();
        private readonly IECTracer _Tracer = new IECTracer();
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "TracerTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _Link.Dispose();
            if (Directory.Exists(_Folder))
            {
                // Closing the link is traced too: wait for the tracer's worker before the folder goes.
                TraceLines();
                Directory.Delete(_Folder, true);
            }
        }

        /// <summary>
        /// IECService.OnIECServiceProgress, synchronous so the records keep their order.
        /// </summary>
        private sealed class TraceProgress : IProgress<PgData>
        {
            private readonly IIECTracer _Tracer;

            public TraceProgress(IIECTracer tracer)
            {
                _Tracer = tracer;
            }

            public void Report(PgData progress)
            {
                if (progress.Kind == PgData.Kinds.Func)
                    return;
                byte[] bytes = progress.Value as byte[];
                if (bytes != null)
                    _Tracer.Trace(_Tracer.CreateHexMessage(progress.Level, progress.Source, bytes, progress.Timestamp, progress.Direction));
                else
                    _Tracer.Trace(_Tracer.CreateMessage(progress.Level, progress.Source, progress.Message, progress.Timestamp, progress.Direction));
            }
        }

        /// <summary>
        /// The client's context with every trace of the exchange (the IO's frames are level 3).
        /// </summary>
        private IECClientContext Context()
        {
            IECClientContext context = _Link.Context();
            context.PTContext.ProgressLevel = 3;
            return context;
        }

        /// <summary>
        /// The file's lines once the tracer's worker has written a last level-0 record.
        /// </summary>
        private string[] TraceLines()
        {
            string end = "end of trace " + Guid.NewGuid().ToString("N");
            _Tracer.Trace((int)ITraceLevels.L0_ERROR, _Tracer.CreateMessage("Test", end));
            string file = Path.Combine(_Folder, "trace.log");
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    string[] lines = File.ReadAllLines(file);
                    if (lines.Length > 0 && lines.Last().EndsWith("Test " + end))
                        return lines;
                }
                catch (IOException)
                {
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("The trace file was not written: " + file);
        }

        [Theory]
        [InlineData(false, "2F3F210D0A", "2F53494D354D4554455230310D0A", "02283030313233342E352A6B5768290363")]
        [InlineData(true, "/?![0D][0A]", "/SIM5METER01[0D][0A]", "[02](001234.5*kWh)[03]c")]
        public void ReadoutAndR2FramesAreInTheFileWithTheirDirection(bool printable, string request, string identification, string r2Answer)
        {
            Directory.CreateDirectory(_Folder);
            _Tracer.Setup(_Folder, "trace.log", 0, 3, true);
            _Tracer.FormatToPrintableString = printable;
            TraceProgress progress = new TraceProgress(_Tracer);

            _Link.Client.Readout(Context(), progress);
            Assert.Equal("001234.5", _Link.Client.R2(Context(), "1.8.0", "", progress).GetFirstValueOrNull());
            string[] lines = TraceLines();

            Assert.Contains(lines, l => l.Contains(" ->   EthernetIO " + request));
            Assert.Contains(lines, l => l.Contains(" <-   EthernetIO " + identification));
            Assert.Contains(lines, l => l.Contains(" <-   EthernetIO " + r2Answer));
            Assert.Contains(lines, l => l.Contains(" --   EthernetIO Connect to 127.0.0.1:"));
        }

        [Fact]
        public void P1PasswordIsHiddenWhenHidingIsOn()
        {
            Directory.CreateDirectory(_Folder);
            _Tracer.Setup(_Folder, "trace.log", 0, 3, true);
            _Tracer.FormatToPrintableString = true;

            Assert.Equal(ADataMessage.AnswerTypes.Acknowledge, _Link.Client.ProgrammingMode(Context(), new TraceProgress(_Tracer)).Answer);
            string[] lines = TraceLines();

            Assert.Contains(lines, l => l.Contains(" ->   EthernetIO [01]P1[02](********)[03]"));
            Assert.DoesNotContain(lines, l => l.Contains(MeterLink.P1));
        }

        [Fact]
        public void AFileThatCannotBeWrittenLeavesTheTracerRunning()
        {
            // The folder is not made.
            _Tracer.Setup(_Folder, "trace.log", 0, 3, true);
            var second = new ManualResetEventSlim();
            _Tracer.IOTraceDataEvent += (s, e) => { if (e.TraceData.Message == "second") second.Set(); };

            // The worker writes the first record to the file before it raises the second's event.
            _Tracer.Trace(_Tracer.CreateMessage("Test", "first"));
            _Tracer.Trace(_Tracer.CreateMessage("Test", "second"));

            Assert.True(second.Wait(5000));
        }

        [Fact]
        public void RecordsAboveTheFileLevelAreLeftOut()
        {
            // File level 2: the app's level-2 records are written, the IO's level-3 frames are not.
            Directory.CreateDirectory(_Folder);
            _Tracer.Setup(_Folder, "trace.log", 3, 2, true);

            _Link.Client.Readout(Context(), new TraceProgress(_Tracer));
            string[] lines = TraceLines();

            Assert.Contains(lines, l => l.Contains(" --       IECApp "));
            Assert.DoesNotContain(lines, l => l.Contains("EthernetIO"));
        }
    }
}
