namespace Ralvenor.Comms.IEC62056P21.App
{
    /// <summary>
    /// The context of one application layer call, made by IECClientContext.CreateAppContext.
    /// </summary>
    public class IECAppContext
    {
        public IECIOContext IOContext { get; set; }
        public IECPTContext PTContext { get; set; }
        public object UserData { get; set; }
    }
}
