/*
 * Names four password kinds; PW1 is the zero default value.
 */
namespace Ralvenor.Comms.IEC62056P21
{
    public enum Passwords
    {
        PW1,
        PW2,
        PW5,
        TEA
    }
}
