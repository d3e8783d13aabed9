// Stand-in for the maker's FTDI D2XX driver wrapper (Ralvenor.Std.Drivers.FTDI.DriverFTDI), which is
// not available here. It has only the members FtdiUsbPortIO calls. There is no D2XX library: the
// adapter's serial number is mapped by the environment variable FTDI_SERIAL_<serial number> to a
// serial device (e.g. one end of a pseudo-terminal pair), and the bytes go over that device.
using System;
using System.IO.Ports;

namespace Ralvenor.Std.Drivers.FTDI
{
    public class DriverFTDI
    {
        public enum FTOpenFlags { SerialNumber = 1, Description = 2, Location = 4 }

        private readonly SerialPort _Port = new SerialPort();

        /// <summary>
        /// The stand-in needs no native library, so it is always available.
        /// </summary>
        public bool IsFTD2XXAvailable { get { return true; } }

        public bool IsOpen { get { return _Port.IsOpen; } }

        /// <summary>
        /// The adapter's serial number.
        /// </summary>
        public string PortName { get; set; }

        public int DataBits { get { return _Port.DataBits; } set { _Port.DataBits = value; } }

        public Parity Parity { get { return _Port.Parity; } set { _Port.Parity = value; } }

        public int BaudRate { get { return _Port.BaudRate; } set { _Port.BaudRate = value; } }

        public int ReadTimeout { get { return _Port.ReadTimeout; } set { _Port.ReadTimeout = value; } }

        public void Open(FTOpenFlags flags, string id)
        {
            string device = Environment.GetEnvironmentVariable("FTDI_SERIAL_" + id);
            if (flags != FTOpenFlags.SerialNumber || string.IsNullOrEmpty(device))
                throw new InvalidOperationException("FTDI device not found: " + id);
            _Port.PortName = device;
            _Port.Open();
        }

        public void Close()
        {
            _Port.Close();
        }

        public void Purge()
        {
            _Port.DiscardInBuffer();
            _Port.DiscardOutBuffer();
        }

        /// <summary>
        /// Reads one byte; throws TimeoutException when none comes within ReadTimeout.
        /// </summary>
        public byte ReadByte()
        {
            return (byte)_Port.ReadByte();
        }

        /// <summary>
        /// Reads exactly count bytes, or throws TimeoutException.
        /// </summary>
        public byte[] Read(uint count)
        {
            var bytes = new byte[count];
            int pos = 0;
            while (pos < bytes.Length)
                pos += _Port.Read(bytes, pos, bytes.Length - pos);
            return bytes;
        }

        public void Write(byte[] bytes)
        {
            _Port.Write(bytes, 0, bytes.Length);
        }
    }
}
