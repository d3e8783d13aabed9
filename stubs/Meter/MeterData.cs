// Stand-in for a real IEC 62056-21 meter (a device), not rebuilt: used for tests and the example.
// This file holds the meter's registers and memory, shared by all connections of one MeterServer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MeterStandIn
{
    /// <summary>
    /// Registers (code → value, value may carry "*unit") and a byte memory.
    /// Memory: addresses 0 … MemorySize-1; an unwritten byte at address a reads as (a * 7 + 3) &amp; 0xFF.
    /// </summary>
    internal sealed class MeterData
    {
        public const long MemorySize = 0x1000000;   // 16 MiB address space: up to 6 hex digits
        public const string ExecCounterCode = "C.51.0";

        private readonly object _Lock = new object();
        private readonly OrderedDictionary<string, string> _Registers = new OrderedDictionary<string, string>();
        private readonly Dictionary<long, byte> _Written = new Dictionary<long, byte>();

        public MeterData()
        {
            _Registers.Add("F.F", "00000000");            // error register
            _Registers.Add("0.0.0", MeterSession.DeviceAddress);
            _Registers.Add("C.1.0", "00012345");
            _Registers.Add("1.8.0", "001234.5*kWh");
            _Registers.Add("1.8.1", "000234.5*kWh");
            _Registers.Add("1.8.2", "001000.0*kWh");
            _Registers.Add("2.8.0", "000012.3*kWh");
            _Registers.Add("0.9.1", "1123456");
            _Registers.Add("0.9.2", "0240501");
            _Registers.Add("C.6.1.2.1", "0001");
            _Registers.Add("C.7.0", "0005");
            _Registers.Add(ExecCounterCode, "0000");      // counts E2 commands executed
            _Registers.Add("C001", "240501112345");
            _Registers.Add("C003", "240501112345");
            _Registers.Add("D000", MeterSession.DeviceAddress);
            _Registers.Add("D001", "00000001");
            _Registers.Add("FF01", "123.45");             // firmware version (symbol file auto-load)
            _Registers.Add("0.0.96.1.0.255", "SIMMETER");
            _Registers.Add("P.01", "0000000000000000");
        }

        public bool TryGetRegister(string code, out string value)
        {
            lock (_Lock)
            {
                return _Registers.TryGetValue(code, out value);
            }
        }

        public bool HasRegister(string code)
        {
            lock (_Lock)
            {
                return _Registers.ContainsKey(code);
            }
        }

        /// <summary>Sets or creates a register.</summary>
        public void SetRegister(string code, string value)
        {
            lock (_Lock)
            {
                _Registers[code] = value;
            }
        }

        public void CountExecution()
        {
            lock (_Lock)
            {
                int n = int.Parse(_Registers[ExecCounterCode], CultureInfo.InvariantCulture) + 1;
                _Registers[ExecCounterCode] = (n % 10000).ToString("D4", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>All registers in table order.</summary>
        public List<KeyValuePair<string, string>> GetRegisters()
        {
            lock (_Lock)
            {
                return new List<KeyValuePair<string, string>>(_Registers);
            }
        }

        public static bool IsInMemory(long address, long count)
        {
            return address >= 0 && count >= 0 && address + count <= MemorySize;
        }

        /// <summary>Reads count bytes as upper-case hex, two digits a byte.</summary>
        public string ReadMemoryHex(long address, int count)
        {
            StringBuilder sb = new StringBuilder(count * 2);
            lock (_Lock)
            {
                for (long a = address; a < address + count; a++)
                {
                    byte b;
                    if (!_Written.TryGetValue(a, out b))
                        b = (byte)((a * 7 + 3) & 0xFF);
                    sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        public void WriteMemory(long address, byte[] bytes)
        {
            lock (_Lock)
            {
                for (int i = 0; i < bytes.Length; i++)
                    _Written[address + i] = bytes[i];
            }
        }
    }
}
