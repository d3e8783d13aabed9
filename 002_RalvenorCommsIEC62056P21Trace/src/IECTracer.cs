using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Ralvenor.Comms.IEC62056P21.Trace.Interfaces;
using Ralvenor.Comms.IEC62056P21.Trace.Models;

namespace Ralvenor.Comms.IEC62056P21.Trace
{
    /// <summary>
    /// Sends traces to event subscribers and/or file.
    /// </summary>
    [Export(typeof(IIECTracer))]
    public class IECTracer : IIECTracer
    {
        /// <summary>
        /// Used only in Setup to build _TracePathFileName.
        /// </summary>
        private string _TraceFileFolder;
        private string _TraceFileName;
        private int    _TraceLevelFile;
        private int    _TraceLevelGUI;
        private string _TracePathFileName;

        /// <summary>
        /// Written by any caller thread and drained only by the background thread started in the
        /// constructor.
        /// </summary>
        private ConcurrentQueue<IOTraceData> _TraceQueue;
        private Thread _Thread;
        /// <summary>
        /// Auto-reset, so several Set calls made before the worker wakes collapse into one wake-up.
        /// The worker then drains the whole queue.
        /// </summary>
        private AutoResetEvent _TraceEvent;
        private bool isTraceFile;


        public event EventHandler<IOTraceDataEventArgs> IOTraceDataEvent;

        // When true, messages are printable text with non-printable bytes in brackets; otherwise hex nibbles.
        public bool FormatToPrintableString { get; set; }

        /// <summary>
        /// The worker thread is a background thread, so it does not keep the process alive. Traces
        /// still queued at exit may never be dispatched.
        /// </summary>
        public IECTracer()
        {
            _TraceQueue = new ConcurrentQueue<IOTraceData>();
            _TraceEvent = new AutoResetEvent( false );
            _Thread = new Thread( DoTrace );
            _Thread.IsBackground = true;
            _Thread.Start();
        }

        /// <summary>
        /// This loop runs for the life of the process. Each signal drains every queued item,
        /// including items enqueued while draining.
        /// </summary>
        private void DoTrace()
        {
            while( true )
            {
                if( _TraceEvent.WaitOne() )
                {
                    IOTraceData data = null;
                    // Count can change between the check and TryDequeue. A failed dequeue just
                    // loops again.
                    while( _TraceQueue.Count > 0 )
                    {
                        if( _TraceQueue.TryDequeue( out data ) )
                        {
                            // Event handlers and the file write run on this worker thread, never
                            // on the caller's thread. Subscribers that update a UI must marshal
                            // back to it themselves.
                            DispatchTraceData( data );
                        }
                    }
                }
            }
        }

        private void DispatchTraceData( IOTraceData data )
        {
            if( data == null )
                return;

            // Lower level numbers pass more filters. A trace passes when its level is less than or
            // equal to the threshold. Factories without a level parameter leave Level at 0, so
            // with thresholds of 0 or more their traces reach both outputs.
            if( _TraceLevelGUI >= data.Level )
            {
                IOTraceDataEvent?.Invoke( this, new IOTraceDataEventArgs() { TraceData = data } );
            }

            // isTraceFile is true only when Setup was given a non-empty file name, so
            // _TracePathFileName is set.
            if( isTraceFile && _TraceLevelFile >= data.Level )
            {
                TraceToFile( data );
            }
        }

        /// <summary>
        /// Base folder is used for filename unless filename itself has a full path or relative path. Can be null or empty.
        /// If filename is also empty then nothing is traced to file.
        /// </summary>
        /// <param name="traceFileFolder"></param>
        /// <param name="traceFileName"></param>
        /// <param name="traceLevelGUI"></param>
        /// <param name="traceLevelFile"></param>
        public void Setup( string traceFileFolder, string traceFileName, int traceLevelGUI, int traceLevelFile )
        {
            Setup( traceFileFolder, traceFileName, traceLevelGUI, traceLevelFile, true );
        }

        /// <summary>
        /// Base folder is used for filename unless filename itself has a full path or relative path. Can be null or empty.
        /// If filename is also empty then nothing is traced to file.
        /// </summary>
        /// <param name="traceFileFolder"></param>
        /// <param name="traceFileName"></param>
        /// <param name="traceLevelGUI"></param>
        /// <param name="traceLevelFile"></param>
        /// <param name="hidePasswords">Used to hide passwords in Connect trace message.</param>
        public void Setup( string traceFileFolder, string traceFileName, int traceLevelGUI, int traceLevelFile, bool hidePasswords )
        {
            _TraceFileFolder = traceFileFolder;

            _TraceFileName = traceFileName;
            _TraceLevelGUI = traceLevelGUI;
            _TraceLevelFile = traceLevelFile;

            // The levels are assigned before this line. A null or empty file name turns file
            // output off but leaves the GUI level in effect.
            isTraceFile = !string.IsNullOrEmpty( _TraceFileName );

            if( isTraceFile )
            {
                // Path.Combine returns the file name unchanged when it is rooted, so a full path
                // in traceFileName overrides the folder. A relative name resolves against the
                // process's current directory. For example, folder "logs" and name "a.txt" give
                // "<cwd>\logs\a.txt".
                _TracePathFileName = Path.GetFullPath( Path.Combine( _TraceFileFolder ?? string.Empty, _TraceFileName ) );
            }

            HidePasswords = hidePasswords;
        }

        /// <summary>
        /// This is the most verbose of the two thresholds. Callers can compare against it to skip
        /// building traces that no output would accept.
        /// </summary>
        public int TraceLevel
        {
            get { return Math.Max( _TraceLevelGUI, _TraceLevelFile ); }
        }

        /// <summary>
        /// Used to hide passwords in Connect trace message e.g. (P,xxxx).
        /// </summary>
        public bool HidePasswords { get; set; }

        private static object _LockObject = new object();

        /// <summary>
        /// Queues the trace; it is raised as event and written to file if file name is not null, not empty, and level is less than or equal.
        /// </summary>
        /// <param name="traceData"></param>
        public void Trace( IOTraceData traceData )
        {
            // A null traceData is accepted here and dropped later by DispatchTraceData.
            _TraceQueue.Enqueue( traceData );
            _TraceEvent.Set();
        }

        /// <summary>
        /// Sets the level and queues the trace; it is raised as event and written to file if file name is not null, not empty, and level is less than or equal.
        /// </summary>
        /// <param name="traceLevel"></param>
        /// <param name="traceData"></param>
        public void Trace( int traceLevel, IOTraceData traceData )
        {
            // This overwrites whatever level the factory set. traceData must not be null, or this
            // throws on the caller's thread.
            traceData.Level = traceLevel;
            Trace( traceData );
        }

        private void TraceToFile( IOTraceData traceData )
        {
            // The file is opened in append mode and closed for every record. The file is created
            // if it does not exist. A record that can't be written (file locked, folder missing,
            // access denied) is left out of the file, so the worker thread goes on.
            try
            {
                using( TextWriter tw = new StreamWriter( _TracePathFileName, true ) )
                {
                    tw.WriteLine( traceData.ToString() );
                }
            }
            catch( Exception ex ) when ( ex is IOException || ex is UnauthorizedAccessException )
            {
            }
        }

        /// <summary>
        /// Use to synchronize ticks over multiple devices sharing the same tracer instance otherwise use IOTraceData.Timestamp
        /// </summary>
        /// <returns></returns>
        public long GetTicks()
        {
            // This returns milliseconds, not Stopwatch ticks.
            return GetMs();
        }

        private long GetMs()
        {
            // Raw timestamp divided by ticks per millisecond. For example, with Frequency
            // 10,000,000, a timestamp of 25,000,000 gives 25,000,000 / 10,000.0 = 2500 ms. Values
            // are relative to an arbitrary start, so they compare only with each other.
            return Convert.ToInt64( Stopwatch.GetTimestamp() / ( Stopwatch.Frequency / 1000.0d ) );
        }

        /// <summary>
        /// Factory method to create a trace data structure with nibbles hex representation.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="bytes"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public IOTraceData CreateHexMessage( string source, byte[] bytes, IOTraceData.Directions dir )
        {
            // The format is chosen by FormatToPrintableString at creation time. Changing it later
            // does not alter traces already created.
            return new IOTraceData()
            {
                Direction  = dir,
                Source     = source,
                Message    = FormatToPrintableString ?  ToPrintableString( bytes, 0, bytes.Length ) : ToHexNibbles( bytes ),
                Timestamp  = GetMs()
            };
        }
        /// <summary>
        /// The caller supplies the timestamp, for example from GetTicks, so traces from several
        /// devices share one time base.
        /// </summary>
        public IOTraceData CreateHexMessage( int level, string source, byte[] bytes, long timestamp, IOTraceData.Directions dir )
        {
            return new IOTraceData()
            {
                Level      = level,
                Direction  = dir,
                Source     = source,
                Message    = FormatToPrintableString ?  ToPrintableString( bytes, 0, bytes.Length ) : ToHexNibbles( bytes ),
                Timestamp  = timestamp
            };
        }
        /// <summary>
        /// start and count must lie within bytes, or the formatter throws IndexOutOfRangeException.
        /// </summary>
        public IOTraceData CreateHexMessage( string source, byte[] bytes, int start, int count, IOTraceData.Directions dir )
        {
            return new IOTraceData()
            {
                Direction  = dir,
                Source     = source,
                Message    = FormatToPrintableString ? ToPrintableString( bytes, start, count ) : ToHexNibbles(bytes, start, count),
                Timestamp  = GetMs()
            };
        }

        public IOTraceData CreateMessage( string source, string msg, IOTraceData.Directions dir )
        {
            return new IOTraceData()
            {
                Direction  = dir,
                Source     = source,
                Message    = msg,
                Timestamp  = GetMs()
            };
        }
        public IOTraceData CreateMessage( string source, string msg )
        {
            return CreateMessage( source, msg, IOTraceData.Directions.None );
        }
        public IOTraceData CreateMessage( int level, string source, string msg, long timestamp, IOTraceData.Directions dir )
        {
            return new IOTraceData()
            {
                Level     = level,
                Direction = dir,
                Source    = source,
                Message   = msg,
                Timestamp = timestamp
            };
        }

        /// <summary>
        /// Not optimized for performance
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexNibbles( byte[] bytes )
        {
            StringBuilder buf = new StringBuilder();
            foreach( byte b in bytes )
            {
                buf.AppendFormat( "{0:X2}", b );
            }
            return buf.ToString();
        }

        /// <summary>
        /// Nibbles from source[start] to source[start+count-1], not optimized for performance
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexNibbles( byte[] bytes, int start, int count )
        {
            StringBuilder buf = new StringBuilder();
            // An empty range, with count 0, returns an empty string.
            for( int i = start; i < start + count; i++ )
            {
                buf.AppendFormat( "{0:X2}", bytes[ i ] );
            }
            return buf.ToString();
        }

        /// <summary>
        /// Same as ToHexNibbles except for characters between 32 and 126.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToPrintableString( byte[] bytes, int start, int count )
        {
            StringBuilder buf = new StringBuilder();
            for( int i = start; i < start + count; i++ )
            {
                byte b = bytes[ i ];
                // Bytes 32 to 126 are appended as single characters. Any other byte becomes two
                // hex digits in brackets. For example, bytes 0x41 0x0D give "A[0D]".
                if( b > 31 && b < 127 ) { buf.Append( ( char ) b); }
                else                    { buf.AppendFormat( "[{0:X2}]", bytes[ i ] ); }
            }
            return buf.ToString();
        }

        /// <summary>
        /// This uses the same printable range, 32 to 126, as ToPrintableString.
        /// </summary>
        public static bool IsPrintable( char p )
        {
            return p > 31 && p < 127;
        }

        public byte[] HidePasswordBytes( byte[] bytes )
        {
            // The password is masked only when the second byte is ASCII 'P'. Other frames, and
            // arrays of length 0 or 1, are returned unchanged as the same instance.
            if( HidePasswords && bytes.Length > 1 && bytes[ 1 ] == 0x50 )
            {
                int index = 0;
                byte[] hiddenBytes = new byte[ bytes.Length ];
                bool inPassword = false;
                foreach( byte b in bytes )
                {
                    // The closing ')' clears the flag before it is written, so the parenthesis
                    // itself stays visible. For example, "(1234)" becomes "(****)".
                    if( b == 0x29 ) inPassword = false;
                    hiddenBytes[ index++ ] = inPassword ? (byte) '*' : b;

                    // The opening '(' is written before the flag is set, so it stays visible. If
                    // no ')' follows, every byte after '(' is masked.
                    if( b == 0x28 ) inPassword = true;
                }
                return hiddenBytes;
            }
            return bytes;
        }
    }
}
