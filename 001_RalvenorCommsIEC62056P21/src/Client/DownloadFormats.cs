namespace Ralvenor.Comms.IEC62056P21.Client
{
    /// <summary>
    /// Layout of a software file given to the download methods.
    /// </summary>
    public enum DownloadFormats
    {
        /// <summary>
        /// Table: Standard (Each bytes appears as a pair of hexadecimal digits, 00 to FF)
        /// </summary>
        Standard,
        /// <summary>
        /// Table: Vader downloaded format (hex byte values stored with "4" high nibble - see Downloading Software instructions) 
        /// </summary>
        Vader
    }
}
