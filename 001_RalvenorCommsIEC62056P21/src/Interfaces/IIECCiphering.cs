/*
 * Contract set up through Initialize with two strings, converting plain text to a ProtCipherPW and
 * back.
 */
using Ralvenor.Comms.IEC62056P21.Models;

namespace Ralvenor.Comms.IEC62056P21.Interfaces
{
    public interface IIECCiphering
    {
        void Initialize(string company, string functionality);
        ProtCipherPW Encrypt(string plainText);
        string Decrypt(ProtCipherPW cipherPW);
    }
}
