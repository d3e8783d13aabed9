/*
 * Stateless checks for the fields of protocol messages, each returning a ProtocolError that is a
 * success unless a length or character rule fails. It also converts bytes: it decodes ASCII hex
 * pairs, renders printable text, and computes the XOR block check over a frame.
 */
using System;
using System.Linq;
using System.Text;
using Ralvenor.Comms.IEC62056P21.Properties;

namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	public class Utilities
	{
		/// <summary>
		/// Character sets that IsPrintableWithExclude rejects in data set addresses, values and
		/// tags, on top of the printable-range rule.
		/// </summary>
		public static char[] DataSetAddressExcludeChars = new char[] { (char)Characters.StartCh, (char)Characters.EndCh, (char)Characters.PARO, (char)Characters.PARC };
		public static char[] DataSetValueExcludeChars = new char[] { (char)Characters.EndCh, (char)Characters.PARO, (char)Characters.PARC };
		public static char[] DataSetTagExcludeChars = new char[] { (char)Characters.StartCh, (char)Characters.EndCh };

		/// <summary>
		/// A null or empty address passes. Otherwise it must have at most 32 characters, all taken
		/// from the listed set of digits, letters, '.', space and parentheses.
		/// </summary>
		public static ProtocolError CheckDeviceAddress(string deviceAddress)
		{
			string chars = ".0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz ()";
			if (!string.IsNullOrEmpty(deviceAddress))
			{
				if (deviceAddress.Length > 32) return new ProtocolError() { Error = Errors.DeviceAddressLenght, Message = Resources.ProtocolError_DeviceAddressLenght };
				foreach (char c in deviceAddress)
				{
					if (!chars.Contains(c)) return new ProtocolError() { Error = Errors.DeviceAddressCharInvalid, Message =  string.Format(Resources.ProtocolError_DeviceAddressCharInvalid, c) };
				}
			}
			return new ProtocolError();
		}
		/// <summary>
		/// 'A' to 'I' gives ModeB, '0' to '9' gives ModeC, and anything else falls back to ModeA,
		/// so ModeD is never returned here.
		/// </summary>
		public static ProtocolModes GetProtocolMode(char c)
		{
			string modeBBaudrateChars = "ABCDEFGHI";
			string modeCBaudrateChars = "0123456789";
			if (modeBBaudrateChars.Contains(c)) return ProtocolModes.ModeB;
			if (modeCBaudrateChars.Contains(c)) return ProtocolModes.ModeC;
			return ProtocolModes.ModeA;
		}
		/// <summary>
		/// In ModeA any printable character passes except '/', '!', the digits and 'A' to 'J'.
		/// ModeB accepts 'A' to 'I', ModeC the digits, and ModeD only '3'. Any other mode value
		/// passes unchecked.
		/// </summary>
		public static ProtocolError CheckBaudrateChar(ProtocolModes protocollMode, char c)
		{
			string modeBBaudrateChars = "ABCDEFGHI";
			string modeCBaudrateChars = "0123456789";
			string modeDBaudrateChars = "3";

			switch(protocollMode)
			{
				case ProtocolModes.ModeA:
					if (!Characters.IsPrintableWithExclude(c, new char[] { '/', '!', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
						'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J'}))
						return new ProtocolError() { Error = Errors.BaudrateCharInvalid, Message = string.Format(Resources.ProtocolError_BaudrateCharInvalid, c, protocollMode.ToString()) };
					break;
				case ProtocolModes.ModeB:
					if (!modeBBaudrateChars.Contains(c)) return new ProtocolError() { Error = Errors.BaudrateCharInvalid, Message = string.Format(Resources.ProtocolError_BaudrateCharInvalid, c, protocollMode.ToString()) };
					break;
				case ProtocolModes.ModeC:
					if (!modeCBaudrateChars.Contains(c)) return new ProtocolError() { Error = Errors.BaudrateCharInvalid, Message = string.Format(Resources.ProtocolError_BaudrateCharInvalid, c, protocollMode.ToString()) };
					break;
				case ProtocolModes.ModeD:
					if (!modeDBaudrateChars.Contains(c)) return new ProtocolError() { Error = Errors.BaudrateCharInvalid, Message = string.Format(Resources.ProtocolError_BaudrateCharInvalid, c, protocollMode.ToString()) };
					break;
			}
			return new ProtocolError();
		}
		/// <summary>
		/// The value must be exactly three letters, and the first two must be upper case. "ABc"
		/// passes while "AbC" fails on 'b'. A null argument throws when Length is read.
		/// </summary>
		public static ProtocolError CheckManufacturer(string manufacturer)
		{
			if (manufacturer.Length != 3) return new ProtocolError() { Error = Errors.ManufacturerLength, Message = Resources.ProtocolError_ManufacturerLength };
			int n = 0;
			foreach (char c in manufacturer)
			{
				if (!Char.IsLetter(c)) return new ProtocolError() { Error = Errors.ManufacturerCharInvalid, Message = string.Format(Resources.ProtocolError_ManufacturerCharInvalid, c) };
				// The post-increment tests positions 0 and 1 only, so the third letter may be
				// lower case.
				if (n++ < 2 && !Char.IsUpper(c)) return new ProtocolError() { Error = Errors.ManufacturerCharInvalid, Message = string.Format(Resources.ProtocolError_ManufacturerCharInvalid, c) };
			}
			return new ProtocolError();
		}
		/// <summary>
		/// Accepts a digit or '@'.
		/// </summary>
		public static ProtocolError CheckEscapeCharW(char w)
		{
			if (!"0123456789@".Contains(w)) return new ProtocolError() { Error = Errors.EscapeCharWInvalid, Message = string.Format(Resources.ProtocolError_EscapeCharWInvalid, w) };
			return new ProtocolError();
		}
		public static ProtocolError CheckProtocolControlCharV(char v)
		{
			if (!"0123456789".Contains(v)) return new ProtocolError() { Error = Errors.ProtocolControlCharVInvalid, Message = string.Format(Resources.ProtocolError_ProtocolControlCharVInvalid, v) };
			return new ProtocolError();
		}
		public static ProtocolError CheckModeControlCharY(char y)
		{
			if (!"0123456789".Contains(y)) return new ProtocolError() { Error = Errors.ModeControlCharYInvalid, Message = string.Format(Resources.ProtocolError_ModeControlCharYInvalid, y) };
			return new ProtocolError();
		}
		/// <summary>
		/// The limit is 14 characters when isEscape is set and 16 otherwise. An empty identifier
		/// passes, and every character must be printable and not '/' or '!'.
		/// </summary>
		public static ProtocolError CheckIdentifier(bool isEscape, string identifier)
		{
			int maxLenght = isEscape ? 14 : 16;
			if (identifier.Length > maxLenght) return new ProtocolError() { Error = Errors.IdentifierLenght, Message = string.Format(Resources.ProtocolError_IdentifierLenght, maxLenght) };
			foreach (char c in identifier)
			{
				if (!Characters.IsPrintableWithExclude(c, new char[] { (char)Characters.StartCh, (char)Characters.EndCh })) return new ProtocolError() { Error = Errors.IdentifierCharInvalid, Message = string.Format(Resources.ProtocolError_IdentifierCharInvalid, c) };
			}
			return new ProtocolError();
		}

		/// <summary>
		/// Null or empty passes. Otherwise the address may have up to 16 printable characters,
		/// excluding '/', '!' and parentheses.
		/// </summary>
		public static ProtocolError CheckDataSetAddress(string address)
		{
			if (!string.IsNullOrEmpty(address))
			{
				if (address.Length > 16) return new ProtocolError() { Error = Errors.DataSetAddressLength, Message = string.Format(Resources.ProtocolError_DataSetAddressLength) };
				foreach (char c in address)
				{
					if (!Characters.IsPrintableWithExclude(c, DataSetAddressExcludeChars)) return new ProtocolError() { Error = Errors.DataSetAddressCharInvalid, Message = string.Format(Resources.ProtocolError_DataSetAddressCharInvalid, c) };
				}
			}
			return new ProtocolError();
		}
		public static ProtocolError CheckDataSetValue(string value)
		{
			return CheckDataSetValue(value, 32);
		}
		/// <summary>
		/// Null or empty passes. '/' is allowed in values, unlike addresses, but '!' and
		/// parentheses are not.
		/// </summary>
		public static ProtocolError CheckDataSetValue(string value, int maxLength)
		{
			if (!string.IsNullOrEmpty(value))
			{
				if (value.Length > maxLength) return new ProtocolError() { Error = Errors.DataSetValueLength, Message = string.Format(Resources.ProtocolError_DataSetValueLength, maxLength) };
				foreach (char c in value)
				{
					if (!Characters.IsPrintableWithExclude(c, DataSetValueExcludeChars)) return new ProtocolError() { Error = Errors.DataSetValueCharInvalid, Message = string.Format(Resources.ProtocolError_DataSetValueCharInvalid, c) };
				}
			}
			return new ProtocolError();
		}
		/// <summary>
		/// Only the length is checked. Characters in the unit are not validated.
		/// </summary>
		public static ProtocolError CheckDataSetUnit(string unit)
		{
			if (!string.IsNullOrEmpty(unit))
			{
				if (unit.Length > 16) return new ProtocolError() { Error = Errors.DataSetUnitLength, Message = string.Format(Resources.ProtocolError_DataSetUnitLength) };
			}
			return new ProtocolError();
		}

		/// <summary>
		/// Accepts only 'P', 'W', 'R', 'E' or 'L'.
		/// </summary>
		public static ProtocolError CheckCommandCharC(char c)
		{
			if (!"PWREL".Contains(c)) return new ProtocolError() { Error = Errors.CommandCharCInvalid, Message = string.Format(Resources.ProtocolError_CommandCharCInvalid, c) };
			return new ProtocolError();
		}
		/// <summary>
		/// Allowed D characters depend on C. For example, 'P' allows 0 to 2 and 'E' allows only 2.
		/// A C value without a case, such as 'L', accepts any D.
		/// </summary>
		public static ProtocolError CheckCommandTypeCharD(char c, char d)
		{
			string commandTypeCharDP = "012";
			string commandTypeCharDW = "123456";
			string commandTypeCharDR = "123456";
			string commandTypeCharDE = "2";
			string commandTypeCharDB = "01";
			switch(c)
			{
				case 'P':
					if (!commandTypeCharDP.Contains(d)) return new ProtocolError() { Error = Errors.CommandTypeCharDInvalid, Message = string.Format(Resources.ProtocolError_CommandTypeCharDInvalid, d, 'P') };
					break;
				case 'W':
					if (!commandTypeCharDW.Contains(d)) return new ProtocolError() { Error = Errors.CommandTypeCharDInvalid, Message = string.Format(Resources.ProtocolError_CommandTypeCharDInvalid, d, 'W') };
					break;
				case 'R':
					if (!commandTypeCharDR.Contains(d)) return new ProtocolError() { Error = Errors.CommandTypeCharDInvalid, Message = string.Format(Resources.ProtocolError_CommandTypeCharDInvalid, d, 'R') };
					break;
				case 'E':
					if (!commandTypeCharDE.Contains(d)) return new ProtocolError() { Error = Errors.CommandTypeCharDInvalid, Message = string.Format(Resources.ProtocolError_CommandTypeCharDInvalid, d, 'E') };
					break;
				case 'B':
					if (!commandTypeCharDB.Contains(d)) return new ProtocolError() { Error = Errors.CommandTypeCharDInvalid, Message = string.Format(Resources.ProtocolError_CommandTypeCharDInvalid, d, 'B') };
					break;
			}
			return new ProtocolError();
		}

		/// <summary>
		/// Each input byte must be an ASCII '0' to '9' or upper-case 'A' to 'F'. Lower case and odd
		/// lengths throw. For example, "1F": '1' (0x31) gives nibble 1, shifted to 0x10; 'F' (0x46)
		/// gives (0x46 &amp; 0x0F) + 9 = 15; the result byte is 0x1F.
		/// </summary>
		public static byte[] GetByteArrayFromHexNibbleByteArray(byte[] hexNibbleByteArray)
		{
			if (hexNibbleByteArray.Length % 2 != 0) throw new ApplicationException("Hex nibble byte array length not even.");
			byte[] bytes = new byte[hexNibbleByteArray.Length / 2];
			for (int n = 0; n < hexNibbleByteArray.Length; n++)
			{
				byte b = hexNibbleByteArray[n];
				if (b > 0x2F && b < 0x3A || b > 0x40 && b < 0x47)
				{
					byte nibble = 0;
					if (b < 0x3A) nibble = (byte)(b & 0x0F);
					else nibble = (byte)((b & 0x0F) + 0x09);
					int nb = n / 2;
					// An even index starts a new byte with the high nibble, and the following odd
					// index ORs in the low nibble.
					if (n % 2 == 0) bytes[nb] = (byte)(nibble << 4);
					else bytes[nb] = (byte)(bytes[nb] | nibble);
				}
				else
					throw new ApplicationException("Given bytes array is not a hex nibble byte array.");
			}
			return bytes;
		}
		/// <summary>
		/// Throws if any byte lies outside 0x20 to 0x7E, so the ASCII decoding never meets a
		/// control character.
		/// </summary>
		public static string GetPrintableString(byte[] bytes)
		{
			foreach (byte b in bytes)
			{
				if (!Characters.IsPrintable((char)b)) throw new ApplicationException("Given bytes array contains not printable characters.");
			}
			return System.Text.ASCIIEncoding.ASCII.GetString(bytes);
		}
		public static byte CalcBCC(byte bcc, byte b)
		{
			// The block check is a running XOR, so this returns bcc XOR b.
			return bcc ^= b;
		}
		/// <summary>
		/// XORs every byte onto bccStart, skipping a leading SOH or STX. For example, a start of 0
		/// and the bytes STX 0x41 0x42 give 0x41 ^ 0x42 = 0x03. An empty array throws on bytes[0].
		/// </summary>
		public static byte CalcBCC(byte bccStart, byte[] bytes)
		{
			byte bcc = bccStart;
			int n = 0;
			if (bytes[0] == Characters.SOH || bytes[0] == Characters.STX) n = 1;
			for (int i = n; i < bytes.Length; i++)
				bcc ^= bytes[i];
			return bcc;
		}

		/// <summary>
		/// Printable bytes are copied as characters and every other byte appears as two-digit hex
		/// in brackets. For example, STX becomes "[02]".
		/// </summary>
		public static string BuildPrintableString(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte c in bytes)
			{
				if (Characters.IsPrintable((char)c)) sb.Append((char)c); else sb.AppendFormat("[{0:X2}]", c);
			}
			return sb.ToString();
		}
	}
}
