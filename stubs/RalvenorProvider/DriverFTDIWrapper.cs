// Stand-in for the maker's FTDI D2XX device wrapper (Ralvenor.Std.Drivers.FTDI.DriverFTDIWrapper), which is not
// available here. It has the members the terminal's SysCapability calls to list FTDI adapters and their COM port
// numbers. There is no D2XX library: as with the DriverFTDI stand-in (stubs/Ralvenor.Std.Drivers.FTDI), an adapter
// is an environment variable FTDI_SERIAL_<serial number> whose value is the serial device that reaches it, and a
// device named COMn has COM port number n.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Ralvenor.Std.Drivers.FTDI
{
    public static class DriverFTDIWrapper
    {
        private const string VariablePrefix = "FTDI_SERIAL_";
        private const uint OpenBySerialNumber = 1;

        private static readonly object _Lock = new object();
        private static readonly Dictionary<long, string> _OpenDevices = new Dictionary<long, string>();
        private static FTDeviceInfoListItem[] _DeviceInfoList = new FTDeviceInfoListItem[0];
        private static long _LastHandle;

        /// <summary>
        /// One adapter of the device list; ID is left to the caller.
        /// </summary>
        public class FTDeviceInfoListItem
        {
            public uint ID { get; set; }
            public string SerialNumber { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// The stand-in needs no native library, so it always loads.
        /// </summary>
        public static bool TryLoadLibrary()
        {
            return true;
        }

        /// <summary>
        /// The adapters found by the last ReloadDeviceInfoList.
        /// </summary>
        public static IEnumerable<FTDeviceInfoListItem> DeviceInfoList
        {
            get { lock (_Lock) { return _DeviceInfoList; } }
        }

        /// <summary>
        /// Lists one adapter per FTDI_SERIAL_&lt;serial number&gt; variable; its description is the
        /// device it is reached by.
        /// </summary>
        public static void ReloadDeviceInfoList()
        {
            List<FTDeviceInfoListItem> list = new List<FTDeviceInfoListItem>();
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                string name = (string)variable.Key;
                if (name.StartsWith(VariablePrefix, StringComparison.OrdinalIgnoreCase) && name.Length > VariablePrefix.Length)
                {
                    list.Add(new FTDeviceInfoListItem { SerialNumber = name.Substring(VariablePrefix.Length), Description = (string)variable.Value });
                }
            }
            lock (_Lock)
            {
                _DeviceInfoList = list.ToArray();
            }
        }

        /// <summary>
        /// Opens an adapter by its serial number (flags 1, as in D2XX) and returns its handle.
        /// Throws when there is no such adapter.
        /// </summary>
        public static IntPtr OpenEx(uint flags, string serialNumber)
        {
            string device = Environment.GetEnvironmentVariable(VariablePrefix + serialNumber);
            if (flags != OpenBySerialNumber || string.IsNullOrEmpty(device))
            {
                throw new InvalidOperationException("FTDI device not found: " + serialNumber);
            }
            lock (_Lock)
            {
                _LastHandle++;
                _OpenDevices.Add(_LastHandle, device);
                return new IntPtr(_LastHandle);
            }
        }

        /// <summary>
        /// The COM port number of an open adapter: n for a device named COMn, 0 for any other.
        /// </summary>
        public static int GetComPortNumber(IntPtr handle)
        {
            string device;
            lock (_Lock)
            {
                if (!_OpenDevices.TryGetValue(handle.ToInt64(), out device))
                {
                    throw new InvalidOperationException("FTDI device is not open.");
                }
            }
            Match match = Regex.Match(device, @"^COM(\d+)$", RegexOptions.IgnoreCase);
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        public static void Close(IntPtr handle)
        {
            lock (_Lock)
            {
                _OpenDevices.Remove(handle.ToInt64());
            }
        }
    }
}
