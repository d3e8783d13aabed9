using Ralvenor.Comms.IEC62056P21.Trace.Models;

namespace IECTerminal18.Models
{
    /// <summary>
    /// One line of the trace window: the tracer's record (Timestamp, InOut/Direction, Source,
    /// Message; ToString gives the copied text) plus IsSelected, which the view binds two-way
    /// from each ListViewItem so that CopyExecute copies the selected lines.
    /// </summary>
    public class TraceData : IOTraceData
    {
        public bool IsSelected { get; set; }
    }
}
