// The example's --trace option: traces the exchange to a file through IECTracer, fed as the
// terminal's IECService feeds it (OnIECServiceProgress).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ralvenor.Comms.IEC62056P21.Client;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Models;

namespace Ralvenor.Comms.IEC62056P21.Example
{
    /// <summary>
    /// Every PgData but a result becomes a trace record: bytes as a hex message, the rest as a text
    /// message, with the PgData's level, source, timestamp and direction. Reports are traced on the
    /// caller's thread, so the records keep the order of the exchange.
    /// </summary>
    internal sealed class TraceMode : IProgress<PgData>
    {
        private readonly IIECTracer _Tracer;
        private readonly string _File;

        private TraceMode(IIECTracer tracer, string file)
        {
            _Tracer = tracer;
            _File = file;
        }

        /// <summary>
        /// Null without a file. The file (appended to) takes every level up to 3, the IO's frames;
        /// no event level; passwords hidden. The context's progress level follows the tracer's, as in
        /// the terminal.
        /// </summary>
        public static TraceMode Start(IIECTracer tracer, string file, IECClientContext context)
        {
            if (file == null)
                return null;

            string path = Path.GetFullPath(file);
            tracer.Setup(Path.GetDirectoryName(path), Path.GetFileName(path), 0, 3, true);
            context.PTContext.ProgressLevel = tracer.TraceLevel;
            return new TraceMode(tracer, path);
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

        /// <summary>
        /// The tracer writes on a background thread: waits (5 s at most) until a last record is in
        /// the file, so no queued record is lost when the process ends.
        /// </summary>
        public void End()
        {
            IOTraceData last = _Tracer.CreateMessage("Example", "End of trace");
            _Tracer.Trace((int)ITraceLevels.L1_INFO, last);
            for (int i = 0; i < 100 && !IsLastLine(last.ToString()); i++)
                Thread.Sleep(50);
        }

        private bool IsLastLine(string line)
        {
            try
            {
                return File.Exists(_File) && File.ReadLines(_File).LastOrDefault() == line;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
