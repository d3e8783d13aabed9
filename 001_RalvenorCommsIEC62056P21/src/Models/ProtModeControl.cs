/*
 * Links a ModeControls value with a display name and a single character Y.
 */
namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ProtModeControl
    {
        public ModeControls ModeControl { get; set; }
        public string Mode { get; set; }
        public char Y { get; set; }

        /// <summary>
        /// Only Mode appears in the text; Y is left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Mode);
        }
    }
}
