/*
 * One entry parsed from a symbol file: source file key, object name, dotted parameter name, size
 * text and how it was written, and RAM and backup addresses, empty when the file had "-".
 */
namespace Ralvenor.Comms.IEC62056P21.SymFile.Models
{
    public class SymbolItem
    {
        public enum SizeKinds 
        { 
            Size, 
            Data, 
            Format, 
            AnyData 
        }

        public string FileName
        { get; set; }
        public string ObjectName
        { get; set; }
        public string ParamName
        { get; set; }

        public string Size
        { get; set; }
        public SizeKinds SizeKind
        { get; set; }

        public string Address
        { get; set; }
        public string BackupAddress
        { get; set; }
    }        
}
