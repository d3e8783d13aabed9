/*
 * Pairs a manufacturer enum value with its readable name for listing.
 */
namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ProtAccessManu
    {
        public AccessManufactures Manufacturer { get; set; }
        public string ManufacturerName { get; set; }


        public override string ToString()
        {
            // The text is the enum name, a space, then ManufacturerName.
            return string.Format("{0} {1}", Manufacturer.ToString(), ManufacturerName);
        }
    }
}
