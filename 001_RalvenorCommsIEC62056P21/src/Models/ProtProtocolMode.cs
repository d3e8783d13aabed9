/*
 * Pairs a ProtocolModes value with the name shown for it.
 */
namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ProtProtocolMode
    {
        public ProtocolModes ProtocolMode { get; set; }
        public string ModeName { get; set; }

        /// <summary>
        /// Returns ModeName unchanged, even when null.
        /// </summary>
        public override string ToString()
        {
            return ModeName;
        }
    }
}
