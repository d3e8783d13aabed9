using System;

namespace Ralvenor.Comms.IEC62056P21.App
{
    /// <summary>
    /// Passed once a programming mode attempt has finished: the context of the call and its progress
    /// sink, which may be null.
    /// </summary>
    public class IECAppProgModeEventArgs : EventArgs
    {
        public IECAppContext AppContext { get; set; }
        public IProgress<PgData> Progress { get; set; }
    }
}
