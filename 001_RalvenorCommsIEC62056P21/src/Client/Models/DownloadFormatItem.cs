/*
 * Pairs a DownloadFormats value with a designation string; the parameterless constructor leaves
 * the format at Standard and the designation null.
 */
using Ralvenor.Comms.IEC62056P21.Client;

namespace Ralvenor.Comms.IEC62056P21.Client.Models
{
    public class DownloadFormatItem
    {
        public DownloadFormats DownloadFormat { get; set; }
        public string Designation { get; set; }

        public DownloadFormatItem()
        {
        }

        public DownloadFormatItem(DownloadFormats downloadFormat, string designation)
        {
            this.DownloadFormat = downloadFormat;
            this.Designation = designation;
        }
    }
}
