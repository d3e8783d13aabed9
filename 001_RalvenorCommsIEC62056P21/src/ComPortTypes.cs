/*
 * Names four serial port kinds; Optical is the zero default.
 */
namespace Ralvenor.Comms.IEC62056P21
{
    public enum ComPortTypes
    {
        Optical,
        RS232,
        RS485,
        MBUS
    }
}
