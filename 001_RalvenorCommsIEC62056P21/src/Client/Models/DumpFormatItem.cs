/*
 * Pairs a DumpFormats value with a designation string; the empty constructor leaves the format at
 * W1dpADDRdpDATA and the designation null.
 */
using Ralvenor.Comms.IEC62056P21.Client;

namespace Ralvenor.Comms.IEC62056P21.Client.Models
{
    public class DumpFormatItem
    {
        public DumpFormats DumpFormat { get; set; }
        public string Designation { get; set; }

        public DumpFormatItem() 
        {
        }

        public DumpFormatItem(DumpFormats dumpFormat, string designation)
        {
            this.DumpFormat = dumpFormat;
            this.Designation = designation;
        }
    }
}
