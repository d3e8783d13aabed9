/*
 * Lists the application states, with Initializing as zero.
 */
namespace IECTerminal18
{
    public enum AppStates
    {
        Initializing = 0,
        Ready,
        Processing,
        Error
    }
}
