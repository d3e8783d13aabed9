/*
 * Carries an encrypted password and its vector as Base64 strings that only the constructor or
 * Reset can change.
 */
namespace Ralvenor.Comms.IEC62056P21.Models
{
    public class ProtCipherPW
    {
        public ProtCipherPW(string base64EncryptedPassword, string base64Vector)
        {
            Password = base64EncryptedPassword;
            Vector = base64Vector;
        }

        public string Password { get; private set; }
        public string Vector { get; private set; }

        /// <summary>
        /// Sets both strings to empty rather than null, so the object stays usable after clearing.
        /// </summary>
        public void Reset()
        {
            Password = string.Empty;
            Vector = string.Empty;
        }
    }
}
