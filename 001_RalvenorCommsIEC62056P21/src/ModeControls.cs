namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Each value is the ASCII code of the mode control character, so a cast to byte gives the byte
    /// sent on the wire.
    /// </summary>
    public enum ModeControls
    {
        /// <summary>
        /// Mode A,B, C : '0', Mode D : '2' : readout mode
        /// </summary>
        DataReadout = (byte)'0', // same as (char)48
        /// <summary>
        /// '1' : program mode: write/read
        /// </summary>
        ProgrammingMode = (byte)'1',
        /// <summary>
        /// '2': Not defined: Mode D: reserved for HDLC
        /// </summary>
        HDLC = (byte)'2',
        /// <summary>
        /// Codes from '6' to '9' are left for manufacturer use.
        /// </summary>
        Manufacturer6 = (byte)'6',
        Manufacturer7 = (byte)'7',
        Manufacturer8 = (byte)'8',
        Manufacturer9 = (byte)'9',  

    }
}
