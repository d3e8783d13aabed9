using System;

namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Each value is the ASCII code of the protocol control character, so a cast to byte gives the
    /// byte sent on the wire.
    /// </summary>
    public enum ProtocolControls
    {
        /// <summary>
        /// Normal procedure
        /// </summary>
        NormalProcedure = (byte)'0',
        /// <summary>
        /// Exception: Secondary procedure
        /// </summary>
        SecondaryProcedure = (byte)'1',
        /// <summary>
        /// Exception: Physical layer service procedure
        /// </summary>
        HDLCProcedure = (byte)'2'
    }
}
