/*
 * Chooses the protocol mode; Auto is the zero default, then ModeA to ModeD.
 */
namespace Ralvenor.Comms.IEC62056P21
{
    public enum ProtocolModes
    {
        Auto,
        ModeA,
        ModeB,
        ModeC,
        ModeD
    }
}
