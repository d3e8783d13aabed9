using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ralvenor.Comms.IEC62056P21.Models;
using Ralvenor.Comms.IEC62056P21.Protocol;

namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Holds the P1, P2, W5 and TEA passwords, each as Base64 cipher text and its Base64 vector,
    /// ciphered through Ciphering. An empty vector means the password is held as plain text.
    /// </summary>
    public class IECPassword
    {
        private readonly ProtCipherPW[] _Passwords = new ProtCipherPW[4];

        public IECPassword(string p1, string p1V, string p2, string p2V, string w5, string w5V, string tea, string teaV)
        {
            InitPassword(Passwords.PW1, p1, p1V);
            InitPassword(Passwords.PW2, p2, p2V);
            InitPassword(Passwords.PW5, w5, w5V);
            InitPassword(Passwords.TEA, tea, teaV);
        }

        public string PasswordP1 { get { return _Passwords[(int)Passwords.PW1].Password; } }
        public string PasswordP1V { get { return _Passwords[(int)Passwords.PW1].Vector; } }
        public string PasswordP2 { get { return _Passwords[(int)Passwords.PW2].Password; } }
        public string PasswordP2V { get { return _Passwords[(int)Passwords.PW2].Vector; } }
        public string PasswordW5 { get { return _Passwords[(int)Passwords.PW5].Password; } }
        public string PasswordW5V { get { return _Passwords[(int)Passwords.PW5].Vector; } }
        public string PasswordTEA { get { return _Passwords[(int)Passwords.TEA].Password; } }
        public string PasswordTEAV { get { return _Passwords[(int)Passwords.TEA].Vector; } }

        /// <summary>
        /// Stores a password as given: Base64 cipher text and vector, or plain text with an empty
        /// vector.
        /// </summary>
        public void InitPassword(Passwords kind, string password, string vector)
        {
            _Passwords[(int)kind] = new ProtCipherPW(password ?? string.Empty, vector ?? string.Empty);
        }

        /// <summary>
        /// Ciphers the plain text with a new vector and stores both.
        /// </summary>
        public void SetPassword(Passwords kind, string plainText)
        {
            string cipherText = Ciphering.EncryptString(plainText);
            InitPassword(kind, cipherText, Ciphering.InitVector);
        }

        /// <summary>
        /// Throws when the password can't be deciphered with the current key.
        /// </summary>
        public string GetPlainText(Passwords kind)
        {
            ProtCipherPW pw = _Passwords[(int)kind];
            if (string.IsNullOrEmpty(pw.Vector))
                return pw.Password;
            Ciphering.InitVector = pw.Vector;
            return Ciphering.DecryptString(pw.Password);
        }

        /// <summary>
        /// Ciphers the plain text with the given vector and Ciphering's key; an empty vector leaves
        /// it plain.
        /// </summary>
        public static ProtCipherPW CreateCipherPW(string plainText, string base64Vector)
        {
            if (string.IsNullOrEmpty(base64Vector))
                return new ProtCipherPW(plainText ?? string.Empty, string.Empty);

            using (TripleDES alg = TripleDES.Create())
            using (MemoryStream ms = new MemoryStream())
            {
                alg.Key = Ciphering.Key;
                alg.IV = Convert.FromBase64String(base64Vector);
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] clearText = Encoding.Unicode.GetBytes(plainText ?? string.Empty);
                    cs.Write(clearText, 0, clearText.Length);
                }
                return new ProtCipherPW(Convert.ToBase64String(ms.ToArray()), base64Vector);
            }
        }

        public IECPassword DeepCopy()
        {
            return new IECPassword(PasswordP1, PasswordP1V, PasswordP2, PasswordP2V, PasswordW5, PasswordW5V, PasswordTEA, PasswordTEAV);
        }
    }
}
