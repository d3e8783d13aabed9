using System.IO.Ports;

namespace Ralvenor.Comms.IEC62056P21.Models
{
    /// <summary>
    /// Provides a list of available  M-Bus COM paramters
    /// to the user.(Master)
    /// </summary>
    public class ComPortType
    {
        /// <summary>
        /// One selectable port type, with the data bits and parity that go with it.
        /// </summary>
        public ComPortTypes PortType { get; set; }
        public string TypeName { get; set; }
        public int NumBits { get; set; }
        public Parity ComParity { get; set; }

        public override string ToString()
        {
            // Joins name, data bits and parity, e.g. "Optical Bits:7 Parity:Even".
            return string.Format("{0} Bits:{1} Parity:{2}", TypeName, NumBits, ComParity.ToString());
        }
    }
}
