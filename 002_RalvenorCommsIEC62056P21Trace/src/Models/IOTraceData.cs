/*
 * Holds one traced message (level, direction, source, millisecond timestamp, text) and formats it
 * as a single trace line; the event args class carries such a record to subscribers.
 */
using System;

namespace Ralvenor.Comms.IEC62056P21.Trace.Models
{
    public class IOTraceData
    {
        public enum Directions { None = 0, In, Out }

        private Directions _Direction;

        public static string GetInOut( Directions direction )
        {
            switch( direction )
            {
                case Directions.Out:  return "->";
                case Directions.In:   return "<-";
            }
            return "--";
        }

        public Directions Direction
        {
            get { return _Direction;  }
            set
            {
                _Direction = value;
                // InOut has no public setter, so it only changes with Direction; a record whose
                // Direction is never assigned keeps InOut null.
                InOut = GetInOut( value );
            }
        }

        public int Level { get; set; }

        public string InOut { get; private set; }

        public long Timestamp { get; set; }

        public string Source { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            // Timestamp is padded to ten digits and left-aligned in 12 columns, Source
            // right-aligned in 12; e.g. 42 gives "0000000042  " before the arrow.
            return string.Format( "{0,-12} {1} {2,12} {3}", Timestamp.ToString("0000000000"), InOut, Source, Message );
        }
    }

    public class IOTraceDataEventArgs : EventArgs
    {
        public IOTraceData TraceData { get; set; }
    }

}
