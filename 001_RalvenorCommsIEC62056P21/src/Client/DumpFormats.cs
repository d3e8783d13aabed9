/*
 * Lists three dump layouts; the zero default is W1dpADDRdpDATA.
 */
namespace Ralvenor.Comms.IEC62056P21.Client
{
    public enum DumpFormats
    {
        W1dpADDRdpDATA,
        W1scADDRscDATA,
        ADDRdpDATA
    }
}
