using System;
using System.Diagnostics;
using Ralvenor.Comms.IEC62056P21.Trace.Models;

namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// A progress record: a trace line, the bytes sent or received, or a result in Value. It is the
    /// tracer's record, so it can be traced as it is.
    /// </summary>
    public class PgData : IOTraceData
    {
        /// <summary>
        /// Results are reported as Result; the terminal reads them under the names Func and
        /// TextResult, which are the same kind.
        /// </summary>
        public enum Kinds { None = 0, Result = 1, Func = Result, TextResult = Result }

        public Kinds Kind { get; set; }

        /// <summary>
        /// The result (e.g. a data set list) or the bytes of a transfer.
        /// </summary>
        public object Value { get; set; }

        public PgData()
        {
        }

        public PgData(int level, string source, string message)
            : this(level, source, message, Directions.None)
        {
        }

        public PgData(int level, string source, string message, Directions direction)
        {
            Level = level;
            Source = source;
            Message = message;
            Direction = direction;
            Timestamp = GetTicks();
        }

        public PgData(int level, string source, byte[] bytes, Directions direction)
            : this(level, source, bytes, 0, bytes.Length, direction)
        {
        }

        public PgData(int level, string source, byte[] bytes, int start, int count, Directions direction)
            : this(level, source, (string)null, direction)
        {
            byte[] value = new byte[count];
            Array.Copy(bytes, start, value, 0, count);
            Value = value;
        }

        /// <summary>
        /// Milliseconds, on the tracer's time base.
        /// </summary>
        public static long GetTicks()
        {
            return Convert.ToInt64(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000.0d));
        }
    }
}
