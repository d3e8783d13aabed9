/*
 * Base for the physical I/O layer. It keeps millisecond timestamps of the last read and write and
 * uses them to enforce a reaction time before transmitting. It also reports progress through an
 * optional IProgress sink, gated by level. Derived classes get byte helpers to set or clear the
 * top bit of 7-bit data, and one to mask passwords in frames before they are shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ralvenor.Comms.IEC62056P21.Models;
using System.Threading;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
	public class BaseIO
	{
		public enum Parameters
		{
			None,
			Baudrate,
			BaudrateSwitchTimeMS,
			ReactionTimeMS,
			ReadTimeoutMS
		}
		public const byte
			 ACK = 0x06,
			 NAK = 0x15
		;

		protected string _InstanceName;
		protected long _TimeStampLastWrite = 0;
		protected long _TimeStampLastRead = 0;
		protected int _ReactionTimeMS = 0;
		protected int _ReadTimeoutMS = 0;
		protected IOContextBase _IOContext;
		protected IProgress<PgData> _Progress;

		public BaseIO() 
		{
			// Messages are posted at level 3 by default, so they reach the sink only when
			// ProgressLevel is at least 3.
			this.ProgressDoLevel = 3;
		}
		public IOContextBase IOContext { get { return _IOContext; } }

		public int ProgressLevel { get; set; }
		public int ProgressDoLevel { get; set; }

		protected void PostPg(PgData pg)
		{
			// Nothing is reported without a sink or when ProgressLevel is below ProgressDoLevel.
			if ((_Progress != null) && (ProgressLevel >= ProgressDoLevel))
			{
				_Progress.Report(pg);
			}
		}
		public string InstanceName { get { return _InstanceName; } }
		/// <summary>
		/// Converts the high-resolution tick count to milliseconds by dividing by ticks per
		/// millisecond.
		/// </summary>
		protected long TimeStampMS()
		{
			double f = Stopwatch.Frequency/1000d;
			return Convert.ToInt64(Stopwatch.GetTimestamp()/f);
		}
		/// <summary>
		/// Blocks until _ReactionTimeMS has passed since _TimeStampLastRead. For example, with the
		/// last read at 1000, a reaction time of 200 and now at 1150, it waits about 50 ms. If that
		/// moment has already passed, the loop never runs and the logged wait is negative.
		/// </summary>
		protected void WaitReactionTimeForTransmit()
		{
			long t = _TimeStampLastRead + _ReactionTimeMS;
			long w = t-TimeStampMS();
			PostPg(new PgData(ProgressDoLevel, InstanceName, string.Format("Wait {0}ms", w), PgData.Directions.None));
			// Sleeps in 10 ms steps while more than 10 ms remain, then in 1 ms steps to avoid
			// overshooting the deadline.
			while (TimeStampMS()<t) 
				if (t-TimeStampMS()>10) Thread.Sleep(10); else Thread.Sleep(1);
		}

		protected bool IsEndChar(byte[] endChars, byte b)
		{
			foreach (byte endCh in endChars)
				if (endCh == b) return true;
			return false;
		}

		/// <summary>
		/// Busy-waits using the same coarse-then-fine sleep pattern as the reaction-time wait.
		/// </summary>
		public void Wait(int timeMS)
		{
			long t = TimeStampMS() + timeMS;
			PostPg(new PgData(ProgressDoLevel, InstanceName, string.Format("Wait {0}ms", timeMS), PgData.Directions.None));
			while (TimeStampMS()<t) 
				if (t-TimeStampMS()>10) Thread.Sleep(10); else Thread.Sleep(1);
		}
		protected static Dictionary<byte, byte> EvenMask = new Dictionary<byte, byte>
		{
			{0,0x7F}, {1,0x80}, {2,0x80}, {3,0x7F}, {4,0x80}, {5,0x7F}, {6,0x7F}, {7,0x80},
			{8,0x80}, {9,0x7F}, {10,0x7F}, {11,0x80}, {12,0x7F}, {13,0x80}, {14,0x80}, {15,0x7F},
			{16,0x80}, {17,0x7F}, {18,0x7F}, {19,0x80}, {20,0x7F}, {21,0x80}, {22,0x80}, {23,0x7F},
			{24,0x7F}, {25,0x80}, {26,0x80}, {27,0x7F}, {28,0x80}, {29,0x7F}, {30,0x7F}, {31,0x80},
			{32,0x80}, {33,0x7F}, {34,0x7F}, {35,0x80}, {36,0x7F}, {37,0x80}, {38,0x80}, {39,0x7F},
			{40,0x7F}, {41,0x80}, {42,0x80}, {43,0x7F}, {44,0x80}, {45,0x7F}, {46,0x7F}, {47,0x80},
			{48,0x7F}, {49,0x80}, {50,0x80}, {51,0x7F}, {52,0x80}, {53,0x7F}, {54,0x7F}, {55,0x80},
			{56,0x80}, {57,0x7F}, {58,0x7F}, {59,0x80}, {60,0x7F}, {61,0x80}, {62,0x80}, {63,0x7F},
			{64,0x80}, {65,0x7F}, {66,0x7F}, {67,0x80}, {68,0x7F}, {69,0x80}, {70,0x80}, {71,0x7F},
			{72,0x7F}, {73,0x80}, {74,0x80}, {75,0x7F}, {76,0x80}, {77,0x7F}, {78,0x7F}, {79,0x80},
			{80,0x7F}, {81,0x80}, {82,0x80}, {83,0x7F}, {84,0x80}, {85,0x7F}, {86,0x7F}, {87,0x80},
			{88,0x80}, {89,0x7F}, {90,0x7F}, {91,0x80}, {92,0x7F}, {93,0x80}, {94,0x80}, {95,0x7F},
			{96,0x7F}, {97,0x80}, {98,0x80}, {99,0x7F}, {100,0x80}, {101,0x7F}, {102,0x7F}, {103,0x80},
			{104,0x80}, {105,0x7F}, {106,0x7F}, {107,0x80}, {108,0x7F}, {109,0x80}, {110,0x80}, {111,0x7F},
			{112,0x80}, {113,0x7F}, {114,0x7F}, {115,0x80}, {116,0x7F}, {117,0x80}, {118,0x80}, {119,0x7F},
			{120,0x7F}, {121,0x80}, {122,0x80}, {123,0x7F}, {124,0x80}, {125,0x7F}, {126,0x7F}, {127,0x80}
		};
		/// <summary>
		/// Looks up each byte in EvenMask. A 0x80 entry sets the top bit and any other entry is
		/// ANDed in, clearing it. The table only has keys 0 to 127, so an input byte of 128 or more
		/// throws KeyNotFoundException.
		/// </summary>
		protected byte[] Convert7ETo8N(byte[] bytes)
		{
			byte[] result = new byte[bytes.Length];
			for (int n = 0; n < result.Length; n++)
			{
				byte b = EvenMask[bytes[n]];
				if (b == 0x80) result[n] = (byte)(bytes[n] | b);
				else result[n] = (byte)(bytes[n] & b);
			}
			return result;
		}
		protected byte Convert8NTo7E(byte b)
		{
			return (byte)(b & 0x7F);
		}
		/// <summary>
		/// Clears the top bit of every byte, leaving the low seven bits unchanged.
		/// </summary>
		protected byte[] Convert8NTo7E(byte[] bytes)
		{
			byte[] result = new byte[bytes.Length];
			for (int n = 0; n < result.Length; n++)
			{
				result[n] = (byte)(bytes[n] & 0x7F);
			}
			return result;
		}

		/// <summary>
		/// Runs only when the second byte is 'P'. It replaces every byte between '(' and ')' with
		/// '*' and keeps the parentheses. For example, "(abc)" becomes "(***)". Any other frame is
		/// returned as the same array.
		/// </summary>
		protected byte[] HidePasswordBytes(byte[] bytes)
		{
			if (bytes.Length > 1 && bytes[1] == (byte)'P')
			{
				int n = 0;
				byte[] tmpbytes = new byte[bytes.Length];
				bool isHide = false;
				foreach (byte b in bytes)
				{
					// The flag is cleared before writing, so ')' itself is not masked.
					if (b == Characters.PARC) isHide = false;
					tmpbytes[n++] = isHide ? Characters.STAR : b;
					if (b == Characters.PARO) isHide = true;
				}
				return tmpbytes;
			}
			else return bytes;
		}
	}
}
