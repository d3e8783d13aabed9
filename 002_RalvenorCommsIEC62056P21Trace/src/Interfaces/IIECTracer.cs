using System;
using Ralvenor.Comms.IEC62056P21.Trace.Models;

namespace Ralvenor.Comms.IEC62056P21.Trace.Interfaces
{
    /// <summary>
    /// Sends traces to event subscribers and/or file.
    /// </summary>
    public interface IIECTracer
    {
        /// <summary>
        /// The event is raised from the tracer's background thread, not from the thread that called
        /// Trace.
        /// </summary>
        event EventHandler<IOTraceDataEventArgs> IOTraceDataEvent;

        /// <summary>
        /// Raises the trace as event and writes it to file (if file name is not null, not empty, and level is less than or equal to trace level).
        /// </summary>
        /// <param name="traceData"></param>
        void Trace( IOTraceData traceData );

        /// <summary>
        /// Raises the trace as event and writes it to file (if file name is not null, not empty, and level is less than or equal to trace level).
        /// </summary>
        /// <param name="traceLevel"></param>
        /// <param name="traceData"></param>
        void Trace( int traceLevel, IOTraceData traceData );

        /// <summary>
        /// The maximum of the GUI and file levels. A trace whose level is above this reaches
        /// neither output.
        /// </summary>
        int TraceLevel { get; }

        /// <summary>
        /// Creates a trace data structure from bytes.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="bytes"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        IOTraceData CreateHexMessage( string source, byte[] bytes, IOTraceData.Directions dir );
        /// <summary>
        /// Only bytes[start] to bytes[start+count-1] are formatted. The range must lie within the
        /// array.
        /// </summary>
        IOTraceData CreateHexMessage( string source, byte[] bytes, int start, int count, IOTraceData.Directions dir );

        /// <summary>
        /// The level and timestamp are taken as given. Trace(int, IOTraceData) would overwrite the
        /// level.
        /// </summary>
        IOTraceData CreateHexMessage( int level, string source, byte[] bytes, long timestamp, IOTraceData.Directions dir );

        /// <summary>
        /// Creates a trace data structure from a text message.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        IOTraceData CreateMessage( string source, string msg, IOTraceData.Directions dir );

        /// <summary>
        /// Creates a trace data structure from a text message with no direction (None).
        /// </summary>
        /// <param name="source"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        IOTraceData CreateMessage( string source, string msg );

        /// <summary>
        /// The message is stored as given, with no hex formatting and no password masking.
        /// </summary>
        IOTraceData CreateMessage( int level, string source, string msg, long timestamp, IOTraceData.Directions dir );

        // When true, messages are printable text with non-printable bytes in brackets; otherwise hex nibbles.
        bool FormatToPrintableString { get; set; }

        /// <summary>
        /// Used to hide passwords in Connect trace message.
        /// </summary>
        bool HidePasswords { get; set; }

        /// <summary>
        /// Returns a new array with the text inside parentheses replaced by '*' when HidePasswords
        /// is set and the second byte is 'P'. Otherwise it returns the input array itself. bytes
        /// must not be null.
        /// </summary>
        byte[] HidePasswordBytes( byte[] bytes );

        /// <summary>
        /// Use to synchronize ticks over multiple devices sharing the same tracer instance otherwise use IOTraceData.Timestamp
        /// </summary>
        /// <returns></returns>
        long GetTicks();

        /// <summary>
        /// Base folder is used for filename unless filename itself has a full path or relative path. Can be null or empty.
        /// If filename is also empty then nothing is traced to file.
        /// </summary>
        /// <param name="traceFileFolder"></param>
        /// <param name="traceFileName"></param>
        /// <param name="traceLevelGUI"></param>
        /// <param name="traceLevelFile"></param>
        void Setup( string traceFileFolder, string traceFileName, int traceLevelGUI, int traceLevelFile );

        /// <summary>
        /// Base folder is used for filename unless filename itself has a full path or relative path. Can be null or empty.
        /// If filename is also empty then nothing is traced to file.
        /// </summary>
        /// <param name="traceFileFolder"></param>
        /// <param name="traceFileName"></param>
        /// <param name="traceLevelGUI"></param>
        /// <param name="traceLevelFile"></param>
        /// <param name="hidePasswords">Used to hide passwords in Connect trace message.</param>
        void Setup( string traceFileFolder, string traceFileName, int traceLevelGUI, int traceLevelFile, bool hidePasswords );
    }
}
