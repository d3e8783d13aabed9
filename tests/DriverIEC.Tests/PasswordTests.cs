/*
 * Composes IIECCiphering through MEF from the assembly of IECPassword and keys it with a company
 * name and "IEC". It then checks that each kind of password reads back as plain text, that a
 * password given together with its vector decrypts, and that text ciphered under one key does not
 * come back under another. Because the key is static, composing again re-keys every instance.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Security.Cryptography;
using Ralvenor.Comms.IEC62056P21;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Models;
using Xunit;

namespace DriverIEC.Tests
{
    /// <summary>
    /// Ciphering holds its key statically, so every test that sets it stays in this class.
    /// </summary>
    public class PasswordTests
    {
        private static IIECCiphering ComposeCiphering(string company)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(IECPassword).Assembly));
            IIECCiphering ciphering = container.GetExportedValue<IIECCiphering>();
            ciphering.Initialize(company, "IEC");
            return ciphering;
        }

        [Fact]
        public void PasswordsRoundTripWithNewAndGivenVectors()
        {
            // The returned instance is not needed; composing it only sets the static key that
            // IECPassword ciphers with.
            ComposeCiphering("Company A");
            var password = new IECPassword("", "", "", "", "", "", "", "");

            foreach (Passwords kind in Enum.GetValues(typeof(Passwords)))
            {
                password.SetPassword(kind, "pw-" + kind);
                Assert.Equal("pw-" + kind, password.GetPlainText(kind));
            }

            // Ciphering with P1's vector gives PW2 the same vector, which the equality below
            // checks.
            ProtCipherPW given = IECPassword.CreateCipherPW("12345678", password.PasswordP1V);
            password.InitPassword(Passwords.PW2, given.Password, given.Vector);
            Assert.Equal(password.PasswordP1V, password.PasswordP2V);
            Assert.Equal("12345678", password.GetPlainText(Passwords.PW2));
        }

        [Fact]
        public void CipheringReadsBackOnlyWithTheSameKey()
        {
            IIECCiphering ciphering = ComposeCiphering("Company A");
            ProtCipherPW cipher = ciphering.Encrypt("secret");
            Assert.Equal("secret", ciphering.Decrypt(cipher));

            // This re-keys the static state that the earlier ciphering instance also uses. A
            // decrypt under the new key may either throw on bad padding or return other text, and
            // both count as not reading back.
            ComposeCiphering("Company B");
            string other;
            try { other = ciphering.Decrypt(cipher); }
            catch (CryptographicException) { other = null; }
            Assert.NotEqual("secret", other);
        }
    }
}
