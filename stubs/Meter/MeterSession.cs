// Stand-in for a real IEC 62056-21 meter (a device), not rebuilt: used for tests and the example.
// This file is the meter side of protocol mode C over one byte stream (a TCP connection or a serial device).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace MeterStandIn
{
    /// <summary>
    /// One link to the meter. Reads the client's bytes (parity bit masked off), answers each request with
    /// one message, and never closes the stream itself.
    /// </summary>
    internal sealed class MeterSession
    {
        public const string DeviceAddress = "12345678";
        public const string Identification = "/SIM5METER01";

        private const byte SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15, CR = 0x0D, LF = 0x0A;
        private const int RegisterBlockChars = 4;   // R4/R6: characters of a register value per block
        private const int MemoryBlockBytes = 16;    // R6: memory bytes per block
        private const int MaxReadBytes = 1024;      // R1/R2: 2048 hex characters, the client's value limit

        private enum States { Idle, IdentSent, Programming }

        private readonly MeterServer _Server;
        private readonly Stream _Stream;
        private readonly string _Name;
        private States _State = States.Idle;
        private bool _Authorized;
        private bool _W5Ok;
        private byte[] _LastSent;
        private readonly Queue<byte[]> _PendingBlocks = new Queue<byte[]>();
        private readonly Dictionary<string, StringBuilder> _W4Parts = new Dictionary<string, StringBuilder>();

        public MeterSession(MeterServer server, Stream stream, string name)
        {
            _Server = server;
            _Stream = stream;
            _Name = name;
        }

        private MeterData Data { get { return _Server.Data; } }

        /// <summary>Serves until the peer closes the stream (or it fails).</summary>
        public void Run()
        {
            while (true)
            {
                int b = ReadByte();
                if (b < 0) return;
                switch (b)
                {
                    case '/': HandleRequest(); break;
                    case ACK: HandleAck(); break;
                    case NAK:
                        Log("<-", new byte[] { NAK });
                        if (_LastSent != null) Send(_LastSent);
                        break;
                    case SOH: HandleCommand(); break;
                    default: break;   // not understood: stay silent
                }
            }
        }

        private int ReadByte()
        {
            while (true)
            {
                try
                {
                    int b = _Stream.ReadByte();
                    return b < 0 ? -1 : (b & 0x7F);   // 7E1 from the client: drop the parity bit
                }
                catch (TimeoutException)
                {
                    // serial links read with a timeout so that Dispose can stop them
                    if (_Server.IsDisposed) return -1;
                }
            }
        }

        /// <summary>Reads bytes up to and including one of the end bytes; null at end of stream or past max.</summary>
        private List<byte> ReadUntil(List<byte> bytes, int max, params byte[] ends)
        {
            while (bytes.Count < max)
            {
                int b = ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                if (Array.IndexOf(ends, (byte)b) >= 0) return bytes;
            }
            return null;
        }

        // ---- sign-on -------------------------------------------------------------------------------

        /// <summary>"/?address!CR LF": empty address or the meter's own one gets the identification.</summary>
        private void HandleRequest()
        {
            List<byte> bytes = ReadUntil(new List<byte> { (byte)'/' }, 64, LF);
            if (bytes == null) return;
            Log("<-", bytes.ToArray());
            string text = Encoding.ASCII.GetString(bytes.ToArray());
            ResetSession();
            if (!text.StartsWith("/?", StringComparison.Ordinal) || !text.EndsWith("!\r\n", StringComparison.Ordinal)) return;
            string address = text.Substring(2, text.Length - 5);
            if (address.Length > 0 && address.TrimStart('0') != DeviceAddress.TrimStart('0')) return;   // not for this meter
            _State = States.IdentSent;
            Send(Encoding.ASCII.GetBytes(Identification + "\r\n"));
        }

        /// <summary>"ACK V Z Y CR LF" after the identification, or a single ACK asking for the next block.</summary>
        private void HandleAck()
        {
            if (_State == States.IdentSent)
            {
                _State = States.Idle;
                List<byte> bytes = ReadUntil(new List<byte> { ACK }, 6, LF);
                if (bytes == null) return;
                Log("<-", bytes.ToArray());
                if (bytes.Count != 6 || bytes[4] != CR) return;
                char y = (char)bytes[3];
                if (y == '0' || (y >= '6' && y <= '9'))
                {
                    Send(BuildReadout());
                }
                else if (y == '1')
                {
                    _State = States.Programming;
                    _Authorized = string.IsNullOrEmpty(_Server.P1Password);
                    _W5Ok = string.IsNullOrEmpty(_Server.W5Password);
                    string seed = _Server.NextSeed();
                    Send(Frame(SOH, "P0", "(" + seed + ")", ETX));
                }
                return;   // Y = 2 (HDLC) and others: silent
            }
            Log("<-", new byte[] { ACK });
            if (_State == States.Programming && _PendingBlocks.Count > 0)
                Send(_PendingBlocks.Dequeue());
        }

        private void ResetSession()
        {
            _State = States.Idle;
            _Authorized = false;
            _W5Ok = false;
            _PendingBlocks.Clear();
            _W4Parts.Clear();
        }

        /// <summary>STX, one line per register that fits a readout data set, "!" CR LF, ETX, BCC.</summary>
        private byte[] BuildReadout()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> reg in Data.GetRegisters())
            {
                if (FitsReadout(reg.Key, reg.Value))
                    sb.Append(reg.Key).Append('(').Append(reg.Value).Append(")\r\n");
            }
            sb.Append("!\r\n");
            return Frame(STX, "", sb.ToString(), ETX);
        }

        private static bool FitsReadout(string code, string value)
        {
            int star = value.IndexOf('*');
            string v = star < 0 ? value : value.Substring(0, star);
            string unit = star < 0 ? "" : value.Substring(star + 1);
            return code.Length > 0 && code.Length <= 16 && IsPrintable(code, "/!()")
                && v.Length <= 32 && IsPrintable(v, "!()") && unit.Length <= 16 && IsPrintable(unit, "!()");
        }

        // ---- programming mode ----------------------------------------------------------------------

        /// <summary>"SOH C D STX body ETX|EOT BCC" or the break "SOH B D ETX BCC".</summary>
        private void HandleCommand()
        {
            List<byte> frame = ReadUntil(new List<byte>(), 4200, ETX, EOT);
            if (frame == null) return;
            int bccByte = ReadByte();
            if (bccByte < 0) return;
            List<byte> logged = new List<byte> { SOH };
            logged.AddRange(frame);
            logged.Add((byte)bccByte);
            Log("<-", logged.ToArray());

            if (frame.Count >= 3 && frame[0] == 'B')
            {
                ResetSession();   // break: back to idle, no answer
                return;
            }
            if (_State != States.Programming) return;
            _PendingBlocks.Clear();
            if (Bcc(frame, 0, frame.Count) != (byte)bccByte)
            {
                Send(new byte[] { NAK }, false);
                return;
            }
            if (frame.Count < 4 || frame[2] != STX)
            {
                Send(Error("ER01"));
                return;
            }
            string cmd = "" + (char)frame[0] + (char)frame[1];
            string body = Encoding.ASCII.GetString(frame.ToArray(), 3, frame.Count - 4);
            bool isLast = frame[frame.Count - 1] == ETX;
            List<byte[]> answer = Execute(cmd, body, isLast);
            Send(answer[0]);
            for (int i = 1; i < answer.Count; i++)
                _PendingBlocks.Enqueue(answer[i]);
        }

        private List<byte[]> Execute(string cmd, string body, bool isLast)
        {
            string address;
            List<string> groups;
            SplitBody(body, out address, out groups);
            string code, data;
            int extra = CodeAndData(address, groups, out code, out data);

            if (cmd == "P1" || cmd == "P2") return One(Password(groups.Count > 0 ? groups[0] : ""));
            if (!_Authorized) return One(Error("ER03"));
            switch (cmd)
            {
                case "R1": return One(ReadMemory(code, data));
                case "W1": return One(WriteMemory(code, data));
                case "R2": return One(ReadRegister(code, data));
                case "W2": return One(WriteRegister(code, data));
                case "E2": return One(ExecuteCommand(code));
                case "R4": return ReadBlocks(code, data, address, groups, false);
                case "R5": return One(ReadDirect(address, groups));
                case "R6": return ReadBlocks(code, data, address, groups, true);
                case "W4": return One(WriteFormat(code, data, isLast));
                case "W5": return One(WriteDirect(code, data, groups, extra));
                default: return One(Error("ER01"));
            }
        }

        /// <summary>P1/P2: before the login the P1 (or W5) password opens the session, a wrong one ends it
        /// with a break; inside the session the W5 password unlocks W5, a wrong one gets (ER10).</summary>
        private byte[] Password(string pw)
        {
            bool isP1 = pw == _Server.P1Password;
            bool isW5 = !string.IsNullOrEmpty(_Server.W5Password) && pw == _Server.W5Password;
            if (isW5) _W5Ok = true;
            if (!_Authorized)
            {
                if (isP1 || isW5)
                {
                    _Authorized = true;
                    return new byte[] { ACK };
                }
                ResetSession();
                return Frame(SOH, "B0", "", ETX);
            }
            if (isP1 || isW5) return new byte[] { ACK };
            _W5Ok = string.IsNullOrEmpty(_Server.W5Password);
            return Error("ER10");
        }

        /// <summary>R1 address(count): address and count in hex; answer (hex bytes).</summary>
        private byte[] ReadMemory(string code, string countHex)
        {
            long address, count;
            if (!ParseHex(code, out address) || !ParseHex(countHex, out count)) return Error("ER01");
            if (count < 1 || count > MaxReadBytes || !MeterData.IsInMemory(address, count)) return Error("ER04");
            return Frame(STX, "", "(" + Data.ReadMemoryHex(address, (int)count) + ")", ETX);
        }

        /// <summary>W1 address(hexdata): stores the bytes; ACK.</summary>
        private byte[] WriteMemory(string code, string dataHex)
        {
            long address;
            byte[] bytes = HexToBytes(dataHex);
            if (!ParseHex(code, out address) || bytes == null || bytes.Length == 0) return Error("ER01");
            if (!MeterData.IsInMemory(address, bytes.Length)) return Error("ER04");
            Data.WriteMemory(address, bytes);
            return new byte[] { ACK };
        }

        /// <summary>R2 code(data): a register answers (value); a hex code that is no register with a hex
        /// byte count reads memory like R1; anything else (ER02).</summary>
        private byte[] ReadRegister(string code, string data)
        {
            string value;
            if (Data.TryGetRegister(code, out value)) return Frame(STX, "", "(" + value + ")", ETX);
            long dummy;
            if (ParseHex(code, out dummy) && ParseHex(data, out dummy)) return ReadMemory(code, data);
            return Error("ER02");
        }

        /// <summary>W2 code(data): sets (or creates) a register; a hex code that is no register writes
        /// memory like W1.</summary>
        private byte[] WriteRegister(string code, string data)
        {
            long dummy;
            if (code.Length == 0) return Error("ER01");
            if (!Data.HasRegister(code) && ParseHex(code, out dummy)) return WriteMemory(code, data);
            Data.SetRegister(code, data);
            return new byte[] { ACK };
        }

        /// <summary>E2 code(data): known register codes are executed (counted in C.51.0); ACK.</summary>
        private byte[] ExecuteCommand(string code)
        {
            if (!Data.HasRegister(code)) return Error("ER02");
            Data.CountExecution();
            return new byte[] { ACK };
        }

        /// <summary>R5: the operands' data sets on one line, one block. Unknown operand: (ER02).
        /// In the form "code(data)(password)" the password must be the W5 password, else (ER05).</summary>
        private byte[] ReadDirect(string address, List<string> groups)
        {
            if (address.Trim().Length > 0 && !CheckGivenW5(groups, 1)) return Error("ER05");
            List<KeyValuePair<string, string>> regs = FindOperands(address, groups);
            if (regs == null) return Error("ER02");
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> reg in regs)
                sb.Append(AnswerAddress(reg.Key)).Append('(').Append(reg.Value).Append(')');
            return Frame(STX, "", sb.ToString(), ETX);
        }

        /// <summary>R4 / R6: the answer in partial blocks (EOT, the last ETX); the client ACKs each block.
        /// Registers: RegisterBlockChars characters of the value a block, "code(part)". R6 on a hex address
        /// that is no register, with a hex byte count: MemoryBlockBytes bytes a block, "(hex)".
        /// R6 in the form "code(data)(password)": the password must be the W5 password, else (ER05).</summary>
        private List<byte[]> ReadBlocks(string code, string data, string address, List<string> groups, bool isR6)
        {
            if (isR6 && address.Trim().Length > 0 && !CheckGivenW5(groups, 1)) return One(Error("ER05"));
            List<string> parts = new List<string>();
            long memAddress, count;
            if (isR6 && !Data.HasRegister(code) && ParseHex(code, out memAddress) && ParseHex(data, out count))
            {
                if (count < 1 || count > 4 * MaxReadBytes || !MeterData.IsInMemory(memAddress, count)) return One(Error("ER04"));
                for (long a = memAddress; a < memAddress + count; a += MemoryBlockBytes)
                    parts.Add("(" + Data.ReadMemoryHex(a, (int)Math.Min(MemoryBlockBytes, memAddress + count - a)) + ")");
            }
            else
            {
                List<KeyValuePair<string, string>> regs = FindOperands(address, groups);
                if (regs == null) return One(Error("ER02"));
                foreach (KeyValuePair<string, string> reg in regs)
                {
                    int star = reg.Value.IndexOf('*');
                    string v = star < 0 ? reg.Value : reg.Value.Substring(0, star);
                    string unit = star < 0 ? "" : reg.Value.Substring(star);
                    string a = AnswerAddress(reg.Key);
                    for (int i = 0; i < v.Length || i == 0; i += RegisterBlockChars)
                    {
                        bool lastPart = i + RegisterBlockChars >= v.Length;
                        parts.Add(a + "(" + v.Substring(i, Math.Min(RegisterBlockChars, v.Length - i)) + (lastPart ? unit : "") + ")");
                    }
                }
            }
            List<byte[]> blocks = new List<byte[]>();
            for (int i = 0; i < parts.Count; i++)
                blocks.Add(Frame(STX, "", parts[i], i == parts.Count - 1 ? ETX : EOT));
            return blocks;
        }

        /// <summary>W4 code(part): EOT blocks are collected, the ETX block completes the value, which is
        /// stored in the register code; ACK for each block.</summary>
        private byte[] WriteFormat(string code, string part, bool isLast)
        {
            if (code.Length == 0) return Error("ER01");
            StringBuilder sb;
            if (!_W4Parts.TryGetValue(code, out sb))
            {
                sb = new StringBuilder();
                _W4Parts[code] = sb;
            }
            sb.Append(part);
            if (isLast)
            {
                _W4Parts.Remove(code);
                Data.SetRegister(code, sb.ToString());
            }
            return new byte[] { ACK };
        }

        /// <summary>W5 code(data)[(password)]: needs the W5 password, from a P1 earlier in this session or
        /// in a group after the data; else (ER05). Sets (or creates) the register; ACK.</summary>
        private byte[] WriteDirect(string code, string data, List<string> groups, int extra)
        {
            if (code.Length == 0) return Error("ER01");
            bool given = groups.Count > extra;
            if (!CheckGivenW5(groups, extra) || (!given && !_W5Ok)) return Error("ER05");
            Data.SetRegister(code, data);
            return new byte[] { ACK };
        }

        /// <summary>False when a group from index 'from' on is given and none is the W5 password.</summary>
        private bool CheckGivenW5(List<string> groups, int from)
        {
            if (groups.Count <= from || string.IsNullOrEmpty(_Server.W5Password)) return true;
            for (int i = from; i < groups.Count; i++)
                if (groups[i] == _Server.W5Password) return true;
            return false;
        }

        /// <summary>Operands of R4/R5/R6: "code(...)" names one operand (unknown: null); a list
        /// "(a),(b),..." keeps the groups that name registers (none: null).</summary>
        private List<KeyValuePair<string, string>> FindOperands(string address, List<string> groups)
        {
            List<KeyValuePair<string, string>> regs = new List<KeyValuePair<string, string>>();
            string value;
            if (address.Trim().Length > 0)
            {
                if (!Data.TryGetRegister(address.Trim(), out value)) return null;
                regs.Add(new KeyValuePair<string, string>(address.Trim(), value));
                return regs;
            }
            foreach (string g in groups)
            {
                if (Data.TryGetRegister(g.Trim(), out value))
                    regs.Add(new KeyValuePair<string, string>(g.Trim(), value));
            }
            return regs.Count > 0 ? regs : null;
        }

        /// <summary>The code in front of an answer's data set, left out where the client could not take it.</summary>
        private static string AnswerAddress(string code)
        {
            return code.Length <= 16 && IsPrintable(code, "/!()") ? code : "";
        }

        // ---- body parsing --------------------------------------------------------------------------

        /// <summary>address = text before the first "("; groups = the bracketed groups (nesting kept
        /// inside a group); text between groups (",", ":T", tags) is skipped. A code list sent without its
        /// opening bracket ("a),(b)") is read as "(a),(b)".</summary>
        internal static void SplitBody(string body, out string address, out List<string> groups)
        {
            int open = body.IndexOf('(');
            address = open < 0 ? body : body.Substring(0, open);
            if (address.Contains(')'))
            {
                body = "(" + body;
                open = 0;
                address = "";
            }
            groups = new List<string>();
            int pos = open < 0 ? body.Length : open;
            while (pos < body.Length)
            {
                if (body[pos] != '(')
                {
                    pos++;
                    continue;
                }
                int depth = 0, end = pos;
                for (; end < body.Length; end++)
                {
                    if (body[end] == '(') depth++;
                    else if (body[end] == ')' && --depth == 0) break;
                }
                groups.Add(body.Substring(pos + 1, Math.Min(end, body.Length) - pos - 1));
                pos = end + 1;
            }
        }

        /// <summary>"code(data)..." or "(code)(data)...": returns the index of the first group after the data.</summary>
        private static int CodeAndData(string address, List<string> groups, out string code, out string data)
        {
            if (address.Trim().Length > 0 || groups.Count == 0)
            {
                code = address.Trim();
                data = groups.Count > 0 ? groups[0] : "";
                return 1;
            }
            code = groups[0].Trim();
            data = groups.Count > 1 ? groups[1] : "";
            return 2;
        }

        private static bool ParseHex(string text, out long value)
        {
            value = 0;
            if (string.IsNullOrEmpty(text) || text.Length > 8) return false;
            return long.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        private static byte[] HexToBytes(string hex)
        {
            if (hex == null || hex.Length % 2 != 0) return null;
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        private static bool IsPrintable(string text, string exclude)
        {
            foreach (char c in text)
                if (c < 0x20 || c > 0x7E || exclude.IndexOf(c) >= 0) return false;
            return true;
        }

        // ---- frames --------------------------------------------------------------------------------

        /// <summary>start (SOH or STX), head (C D after SOH), then STX body for SOH frames with a body, end, BCC.
        /// BCC = XOR of every byte after the start byte up to and including end.</summary>
        private static byte[] Frame(byte start, string head, string body, byte end)
        {
            List<byte> bytes = new List<byte> { start };
            bytes.AddRange(Encoding.ASCII.GetBytes(head));
            if (start == SOH && head[0] != 'B') bytes.Add(STX);
            bytes.AddRange(Encoding.ASCII.GetBytes(body));
            bytes.Add(end);
            bytes.Add(Bcc(bytes, 1, bytes.Count));
            return bytes.ToArray();
        }

        private static byte Bcc(List<byte> bytes, int from, int to)
        {
            byte bcc = 0;
            for (int i = from; i < to; i++) bcc ^= bytes[i];
            return bcc;
        }

        private static byte[] Error(string code)
        {
            return Frame(STX, "", "(" + code + ")", ETX);
        }

        private static List<byte[]> One(byte[] message)
        {
            return new List<byte[]> { message };
        }

        private void Send(byte[] bytes, bool remember = true)
        {
            if (remember) _LastSent = bytes;
            Log("->", bytes);
            _Stream.Write(bytes, 0, bytes.Length);
            _Stream.Flush();
        }

        private void Log(string direction, byte[] bytes)
        {
            if (!_Server.Verbose) return;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (b >= 0x20 && b < 0x7F) sb.Append((char)b);
                else sb.AppendFormat("<{0:X2}>", b);
            }
            Console.Error.WriteLine("{0} {1} {2}", _Name, direction, sb);
        }
    }
}
