namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// This class has all the Messages that a local class can return it has to be 
    /// public because it is returned to the GUI class by method
    /// </summary>
    public enum Errors
    {
        /// <summary>
        /// Only Success is zero, so any non-zero value means the decode failed.
        /// </summary>
        Success = 0,
        InvalidChecksum = 1,
        UnexpectedByte = 2,
        DeviceAddressLenght = 3,
        DeviceAddressCharInvalid = 4,
        IdentifierLenght = 5,
        IdentifierCharInvalid = 6,
        ManufacturerLength = 7,
        ManufacturerCharInvalid = 8,
        CharacterMissing = 9,
        BaudrateCharInvalid = 10,     
        EscapeCharWInvalid = 11,
        ProtocolControlCharVInvalid = 12,
        ModeControlCharYInvalid = 13,
        DataSetAddressLength = 14,
        DataSetAddressCharInvalid = 15,
        DataSetValueLength = 16,
        DataSetValueCharInvalid = 17,
        DataSetUnitLength = 18,
        DataSetUnitCharInvalid = 19,
        CommandCharCInvalid = 20,
        CommandTypeCharDInvalid = 21,
        UnexpectedDataStreamEnd = 22
    }
}
