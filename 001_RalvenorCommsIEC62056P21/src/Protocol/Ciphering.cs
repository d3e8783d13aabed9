using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Models;

namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	[Export(typeof(IIECCiphering))]
	public class Ciphering : IIECCiphering
	{
		// Define an Initialization Vector (IV) - must be the same on both sides.
		private static byte[] kb = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		/// <summary>
		/// Both getter and setter copy the array, so callers never share the stored key; the getter
		/// throws until a key exists.
		/// </summary>
		public static byte[] Key { set { key = new byte[value.Length]; value.CopyTo(key, 0); } get { byte[] k = new byte[key.Length]; key.CopyTo(k, 0); return k; } }
		public static byte[] IV { set { iv = new byte[value.Length]; value.CopyTo(iv, 0); } get { byte[] i = new byte[iv.Length]; iv.CopyTo(i, 0); return i; } }
		public static void BuildKey(string company, string functionality) { Company = company; Functionality = functionality; BuildKey(); }

		private static byte[] key;
		private static byte[] iv;
		private static string company = "";
		private static string functionality = "";

		/// <summary>
		/// Derives a 192-bit TripleDES key from company and functionality; both default to empty
		/// strings, so set them first or every instance gets the same key.
		/// </summary>
		public static void BuildKey()
		{
			// build Key 
			byte[] bC = Encoding.Unicode.GetBytes(company);
			byte[] bF = Encoding.Unicode.GetBytes(functionality);
			PasswordDeriveBytes pdb = new PasswordDeriveBytes(bC, bF);

			try
			{
				// Key derivation runs with an all-zero IV array.
				key = pdb.CryptDeriveKey("TripleDES", "SHA1", 192, kb);
			}
			catch (PlatformNotSupportedException)
			{
				// Without the Windows crypto API the same key is derived as that API does it: the
				// SHA1 hash of the password alone, lengthened with the 0x36 and 0x5C buffers.
				key = DeriveKeySHA1(bC, 24);
			}
		}

		private static byte[] DeriveKeySHA1(byte[] password, int length)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				byte[] hash = sha1.ComputeHash(password);
				byte[] buffer1 = new byte[64];
				byte[] buffer2 = new byte[64];
				for (int i = 0; i < 64; i++)
				{
					buffer1[i] = (byte)(0x36 ^ (i < hash.Length ? hash[i] : 0));
					buffer2[i] = (byte)(0x5C ^ (i < hash.Length ? hash[i] : 0));
				}
				byte[] derived = new byte[40];
				sha1.ComputeHash(buffer1).CopyTo(derived, 0);
				sha1.ComputeHash(buffer2).CopyTo(derived, 20);
				byte[] result = new byte[length];
				Array.Copy(derived, result, length);
				return result;
			}
		}

		// IIECCiphering
		public void Initialize(string company, string functionality)
		{
			BuildKey(company, functionality);
		}

		public ProtCipherPW Encrypt(string plainText)
		{
			string cipherText = EncryptString(plainText);
			return new ProtCipherPW(cipherText, InitVector);
		}

		public string Decrypt(ProtCipherPW cipherPW)
		{
			InitVector = cipherPW.Vector;
			return DecryptString(cipherPW.Password);
		}

		public static string Company { set { company = value; } }
		public static string Functionality { set { functionality = value; } }
		/// <summary>
		/// Throws FormatException on non-Base64 input; the getter throws while iv is null.
		/// </summary>
		public static string InitVector { set { iv = Convert.FromBase64String(value); } get { return Convert.ToBase64String(iv); } }

		// Encrypt byte array
		public static string EncryptString(string clearText)
		{
			// Stores a new random IV in the shared static field, so save InitVector after each
			// encryption or earlier ciphertext can no longer be decrypted.
			return Convert.ToBase64String(EncryptString(Encoding.Unicode.GetBytes(clearText)));
		}
		private static byte[] EncryptString(byte[] clearText)
		{
			// Create a memory stream.
			MemoryStream ms = new MemoryStream();

			// Create aTripleDESCryptoServiceProvider object.
			TripleDESCryptoServiceProvider alg = new TripleDESCryptoServiceProvider();

			// Set the secret key for the TripleDESCryptoServiceProvider object.
			alg.Key = key;

			// Set the initialization vector for the 
			// TripleDESCryptoServiceProvider object.
			iv = alg.IV;

			// Create a CryptoStream using the memory stream and the 
			// TripleDESCryptoServiceProvider object.
			CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

			// Write the encrypted information to the stream.
			cs.Write(clearText, 0, clearText.Length);

			// End the encryption.
			cs.Close();

			// Read the encrypted information out of the memory stream.
			return ms.ToArray();
		}

		// Decrypt byte array
		public static string DecryptString(string cipherText)
		{
			// Uses the current static key and IV; a different IV or key fails here with a
			// CryptographicException or wrong text.
			byte[] ba = DecryptString(Convert.FromBase64String(cipherText));
			// Convert the byte array back into a string.
			return Encoding.Unicode.GetString(ba);
		}
		private static byte[] DecryptString(byte[] cipherData)
		{
			// Create a memory stream.
			MemoryStream ms = new MemoryStream();

			// Create aTripleDESCryptoServiceProvider object.
			TripleDESCryptoServiceProvider alg = new TripleDESCryptoServiceProvider();

			// Set the secret key for the TripleDESCryptoServiceProvider object.
			alg.Key = key;
			// Set the initialization vector for the 
			alg.IV = iv;

			// Create a CryptoStream using the memory stream and the TripleDESCryptoServiceProvider object.
			CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);

			// Write the decrypted information to the stream.
			cs.Write(cipherData, 0, cipherData.Length);

			// End the decryption.
			cs.Close();

			// Read the decrypted information out of the memory stream.
			return ms.ToArray();
		}

		/// <summary>
		/// A length below 1 still yields one random byte, never an empty array.
		/// </summary>
		public static byte[] CreateRandomSalt(int Length)
		{
			byte[] Buffer = null;
			if (Length >= 1)
			{
				Buffer = new byte[Length];
			}
			else
			{
				Buffer = new byte[1];
			}
			new RNGCryptoServiceProvider().GetBytes(Buffer);
			return Buffer;
		}

		public static void ClearBytes(byte[] Buffer)
		{
			if ((Buffer == null))
			{
				// Null is rejected with ArgumentException rather than ArgumentNullException.
				throw new ArgumentException("Buffer");
			}
			for (int x = 0; (x <= (Buffer.Length - 1)); x++)
			{
				Buffer[x] = 0;
			}
		}
	}
}
