namespace Ralvenor.Comms.IEC62056P21.Trace.Interfaces
{
    /// <summary>
    /// Trace levels for IIECTracer.Trace( int, IOTraceData ). A lower level is more important: a
    /// trace reaches an output when the output's level is greater than or equal to it.
    /// </summary>
    public enum ITraceLevels
    {
        L0_ERROR = 0,
        L1_INFO  = 1
    }
}
