/*
 * Describes a serial port by name, description and serial number.
 */
namespace IECTerminal18.Models
{
    public class SerialItem
    {
        public string PortName { get; set; }
        public string Description { get; set; }
        public string SerialNumber { get; set; }

        public override string ToString()
        {
            // Produces, for example, "COM3 - USB Serial [A1B2]".
            return string.Format("{0} - {1} [{2}]", this.PortName, this.Description, this.SerialNumber);
        }
    }
}
