/*
 * Defines the byte values of the framing and control characters used in protocol frames and the
 * mode-control digits. It also has helpers that test or list characters in the printable ASCII
 * range 0x20 to 0x7E, optionally minus an exclude set.
 */
using System;
using System.Linq;
using System.Text;

namespace Ralvenor.Comms.IEC62056P21.Protocol
{
	public class Characters
	{
		/// <summary>
		/// EndCh and EXCLA share the value 0x21.
		/// </summary>
		public const byte
			StartCh = 0x2F,
			EndCh = 0x21,
			CR = 0x0D,
			LF = 0x0A,
			TxReq = 0x3F,
			EscCh = 0x5C,
			ACK = 0x06,
			NAK = 0x15,
			SOH = 0x01,
			STX = 0x02,
			ETX = 0x03,
			EOT = 0x04,
			EXCLA = 0x21,
			PARO = 0x28,
			PARC = 0x29,
			STAR = 0x2A,
			B = 0x42 
		;
		public const char
			MODE_CTRL_DATAREADOUT = '0',
			MODE_CTRL_PROGMODE = '1',
			MODE_CTRL_HDLC = '2'
		;

		/// <summary>
		/// The exclude set is checked first, so an excluded character is rejected even when
		/// printable. For example, '/' with exclude {'/'} gives false.
		/// </summary>
		public static bool IsPrintableWithExclude(char p, char[] excludeChars)
		{
			foreach (char c in excludeChars)
			{
				if (c == p) return false;
			}
			return (p > 0x1F) && (p < 0x7F);
		}
		/// <summary>
		/// With an empty exclude set the result holds all 95 characters from space to '~'.
		/// </summary>
		public static string PrintableCharsWithExclude(char[] excludeChars)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0x20; i < 0x7F; i++)
			{
				if (!excludeChars.Contains((char)i)) sb.Append((char)i);
			}
			return sb.ToString();
		}
		public static bool IsPrintable(char p)
		{
			return (p > 0x1F) && (p < 0x7F);
		}
	}
}
