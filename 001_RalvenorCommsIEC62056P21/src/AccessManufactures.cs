/*
 * Enumerates manufacturer choices, with None as the zero default value.
 */
namespace Ralvenor.Comms.IEC62056P21
{
    public enum AccessManufactures
    {
        None = 0,
        LandisGyr = 1
    }
}
