/*
 * Exposes two read-write integer progress levels, ProgressLevel and ProgressDoLevel.
 */
namespace Ralvenor.Comms.IEC62056P21.Interfaces
{
    public interface IProgressLevel
    {
        int ProgressLevel { get; set; }
        int ProgressDoLevel { get; set; }
        
    }
}
