using System.Collections.Generic;

namespace Ralvenor.Comms.IEC62056P21.SymFile
{
    /// <summary>
    /// Symbol options of a client context.
    /// </summary>
    public class IECSymContext
    {
        public bool UseSymbols { get; set; }
        public string SymbolFileFolder { get; set; }
        public string SymbolFileName { get; set; }
        /// <summary>
        /// After programming mode, read FF01 and load the symbol file named from the meter's version.
        /// </summary>
        public bool R2AutoLoadFile { get; set; }
        /// <summary>
        /// The auto-loaded file name keeps the first digit of the sub-version, e.g. 123_4.sym.
        /// </summary>
        public bool R2UseSubVersion { get; set; }
        public bool UseBackupAddress { get; set; }

        public IECSymContext DeepCopy()
        {
            return (IECSymContext)MemberwiseClone();
        }

        public List<string> GetLogData()
        {
            return new List<string>()
            {
                string.Format("{0,-24}[{1}]", "UseSymbols", UseSymbols),
                string.Format("{0,-24}[{1}]", "SymbolFileFolder", SymbolFileFolder),
                string.Format("{0,-24}[{1}]", "SymbolFileName", SymbolFileName),
                string.Format("{0,-24}[{1}]", "R2AutoLoadFile", R2AutoLoadFile),
                string.Format("{0,-24}[{1}]", "R2UseSubVersion", R2UseSubVersion),
                string.Format("{0,-24}[{1}]", "UseBackupAddress", UseBackupAddress)
            };
        }
    }
}
