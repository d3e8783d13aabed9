namespace Ralvenor.Comms.IEC62056P21.Models
{
    /// <summary>
    /// One selectable baud rate, pairing the rate with the identification characters used for it in
    /// mode B and mode C.
    /// </summary>
    public class ComBaudrate
    {
        /// <summary>
        ///     baudrate value
        ///     e.g. 300, 600, ... 9600 [bd]
        /// </summary>
        /// <value>
        ///     baudrate
        /// </value>
        public int Baudrate { get; set; }

        /// <summary>
        ///     identification char for mode B
        /// </summary>
        /// <value>
        ///     The mode b identification char.
        /// </value>
        public char ModeB { get; set; }

        /// <summary>
        ///     identification char for mode C
        /// </summary>
        /// <value>
        ///     The mode c identification char.
        /// </value>
        public char ModeC { get; set; }

        public override string ToString()
        {
            // Shows only the rate, e.g. 9600 gives "9600 bd".
            return string.Format("{0} bd", Baudrate);
        }
    }
}
