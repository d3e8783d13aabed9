/*
 * Holds a manufacturer and access level pair with a display name for listing.
 */
namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ProtAccessLevel
    {
        public AccessManufactures Manufacturer { get; set; }
        public AccessLevels AccessLevel { get; set; }
        public string LevelName { get; set; }

        public override string ToString()
        {
            // LevelName is left out of the text, so only the two enum names show, separated by a
            // space.
            return string.Format("{0} {1}", Manufacturer.ToString(),AccessLevel.ToString());
        }
    }
}
