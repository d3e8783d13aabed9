/*
 * Drives an FTDI USB serial adapter as the physical link for IEC 62056-21 exchanges. Setup copies
 * settings from an IOContextComPort onto the driver and must run before OpenCommunication, which
 * opens the device by the configured port name. Reads go through a one-byte lookahead that each
 * receive method uses first. With 8 data bits, bit 7 is stripped from received bytes and sent
 * bytes go through Convert7ETo8N. Both transmit methods wait out the reaction time since the last
 * read, and when the context has an echo it is read back after sending.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralvenor.Comms.IEC62056P21.Protocol.Msg;
    using Ralvenor.Std.Drivers.FTDI;
    using System.ComponentModel.Composition;
    using Ralvenor.Comms.IEC62056P21.Properties;
    using Ralvenor.Comms.IEC62056P21.Models;

    /// <summary>
    /// MEF exports this class as an IIECPhysicalIO under the contract name SerialUSB and creates it
    /// through the parameterless constructor marked ImportingConstructor.
    /// </summary>
    [Export("SerialUSB", typeof(Ralvenor.Comms.IEC62056P21.Interfaces.IIECPhysicalIO))]
    public class FtdiUSBPortIO : BaseIO, Ralvenor.Comms.IEC62056P21.Interfaces.IIECPhysicalIO, IDisposable
    {
        /// <summary>
        /// Driver handle, created once in the constructor and reused across close and reopen.
        /// </summary>
        private DriverFTDI _Port;
        /// <summary>
        /// Same object as the base _IOContext, typed for the serial fields; Setup fills both.
        /// </summary>
        private IOContextComPort _Context;
        /// <summary>
        /// Lookahead byte set by PeekOneByte; each receive method returns it first and then clears
        /// it.
        /// </summary>
        private byte? _PeekedByte = null;

        #region ctor
        [ImportingConstructor]
        public FtdiUSBPortIO()
        {
            _InstanceName = "UsbPortIO";
            _Port = new DriverFTDI();
            // No device is opened here; IsAvailable is taken from the driver once, at construction
            // time.
            this.IsAvailable = _Port.IsFTD2XXAvailable;
        }
        #endregion

        #region properties
        public bool IsAvailable { get; protected set; }
        public int BaudrateSwitchTime { get; protected set; }
        public bool IsOpen { get; protected set; }
        #endregion

        #region methods

        // Interface
        public void Setup(IOContextBase context, IProgress<PgData> progress)
        {
            // The progress target and contexts are replaced on every call, even when the port is
            // already open.
            _Progress = progress;
            _IOContext = context;
            _Context = context as IOContextComPort;
            // Settings are copied only while the port is closed; on an open port they are left as
            // they are and only reported.
            if (!_Port.IsOpen)
            {
                _Port.PortName = _Context.PortName;
                _Port.DataBits = _Context.DataBits;
                _Port.Parity = _Context.Parity;
                _Port.BaudRate = _Context.Baudrate;
                _Port.ReadTimeout = _Context.ReceiveTimeout;
                this.BaudrateSwitchTime = _Context.BaudrateSwitchTime;
                // Default reaction time of 200 ms, waited after the last read before each
                // transmit; SetParameter can change it.
                this._ReactionTimeMS = 200;
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format(Resources.ComPortIO_Setup_PortSet, _Context.PortName, _Context.DataBits, _Context.Parity.ToString()), PgData.Directions.None));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format(Resources.ComPortIO_Setup_PortAlreadyOpen, _Port.PortName, _Port.DataBits, _Port.Parity.ToString()), PgData.Directions.None));
            }
            return;
        }

        /// <summary>
        /// Example: 12 bytes at 9600 bd are 120 bits, and 120 / 9600 s is 12.5 ms.
        /// </summary>
        public double CalculateTransmitTime(int bitsPsecond, int numberOfBytes)
        {
            //N.B.: Depends on IO.Number Of Datalines (/8N1 /8O1 aso.)
            int numBits = numberOfBytes * 10;  // 1 start, 1 stop, 1 parity
            return ((double)numBits / bitsPsecond) * 1000;
        }

        public void SetParameter(string name, string value)
        {
            // Names are matched case-insensitively against BaseIO.Parameters, and unknown names or
            // None leave everything unchanged. Values go through Convert.ToInt32, which throws
            // FormatException on non-numeric text.
            BaseIO.Parameters param = BaseIO.Parameters.None;
            if (Enum.TryParse(name, true, out param))
            {
                switch (param)
                {
                    case Parameters.Baudrate:
                        int baudrate = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Switch baudrate to {0}bd", baudrate), PgData.Directions.None));
                        // Applied to the driver immediately, also on an open port.
                        _Port.BaudRate = baudrate;
                        break;
                    case Parameters.BaudrateSwitchTimeMS:
                        this.BaudrateSwitchTime = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Additional baudrate switch time {0}ms", BaudrateSwitchTime), PgData.Directions.None));
                        break;
                    case Parameters.ReactionTimeMS:
                        _ReactionTimeMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Set reaction time to {0}ms", _ReactionTimeMS), PgData.Directions.None));
                        break;
                    case Parameters.ReadTimeoutMS:
                        _ReadTimeoutMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Set read timeout to {0}ms", _ReadTimeoutMS), PgData.Directions.None));
                        break;
                    default:
                        break;
                }
            }

        }

        public Task OpenCommunicationAsync()
        {
            // Runs the blocking open on a thread-pool thread.
            return Task.Run(() => OpenCommunication());
        }

        public void OpenCommunication()
        {
            try
            {
                if (!_Port.IsOpen)
                {
                    // The port name is passed as the device serial number, so PortName must hold
                    // the adapter's serial.
                    _Port.Open(DriverFTDI.FTOpenFlags.SerialNumber, _Port.PortName);
                    _Port.Purge();
                }
                // IsOpen follows the driver state, also when the port was already open before this
                // call.
                this.IsOpen = _Port.IsOpen;
            }
            catch (Exception ex)
            {
                // On any failure the port is closed, and the error is rethrown as IECIOException
                // carrying only the original message.
                CloseCommunication();
                throw new IECIOException(ex.Message);
            }
        }

        public void CloseCommunication()
        {
            if (_Port != null)
            {
                // Close errors are swallowed so that closing never throws, whether it is called
                // directly, from the catch in OpenCommunication or from Dispose.
                try
                {
                    _Port.Close();
                }
                catch
                {
                }
            }
            this.IsOpen = false;

            return;
        }

        public async Task<byte[]> ReceiveAsync(byte endChar, int charsAfterEnd)
        {
            return await ReceiveAsync(new byte[] { endChar }, charsAfterEnd);
        }

        public async Task<byte[]> ReceiveAsync(byte[] endChars, int charsAfterEnd)
        {
            // Each async receive runs its synchronous counterpart on a thread-pool thread, so the
            // lookahead and timeouts behave the same way.
            return await Task.Run(() => Receive(endChars, charsAfterEnd));
        }

        public async Task<byte[]> ReceiveAsync(int numberOfBytes)
        {
            return await Task.Run(() => Receive(numberOfBytes));
        }

        public async Task<byte> ReceiveOneByteAsync()
        {
            return await Task.Run(() => { return ReceiveOneByte(); });
        }

        /// <summary>
        /// Receive 1 byte and save it. Next ReceiveOneByte() yields the peeked value.
        /// </summary>
        /// <returns></returns>
        public byte PeekOneByte()
        {
            // Repeated peeks return the same byte without reading again.
            if (_PeekedByte.HasValue)
                return _PeekedByte.Value;

            // The stored byte is the one ReceiveOneByte returned, which already has bit 7 cleared
            // when 8 data bits are used.
            _PeekedByte = ReceiveOneByte();
            return _PeekedByte.Value;
        }

        public byte ReceiveOneByte()
        {
            // The timeout is applied on every call, so a value changed by SetParameter or during
            // an echo read takes effect at the next read.
            _Port.ReadTimeout = _ReadTimeoutMS;
            try
            {
                // A peeked byte is returned without touching the port and without updating the
                // last-read time.
                if (_PeekedByte.HasValue)
                {
                    // Special case
                    var retPeek = _PeekedByte.Value;
                    _PeekedByte = null;
                    return retPeek;
                }

                byte b = _Port.ReadByte();
                // The last-read time drives the reaction delay before the next transmit.
                _TimeStampLastRead = TimeStampMS();
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, new byte[] { b }, PgData.Directions.In));
                if (_Port.DataBits == 8)
                {
                    // Example: with 8 data bits, 0x86 becomes 0x06; both the raw and the masked
                    // value are traced.
                    b = (byte)(0x7f & b);
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, new byte[] { b }, PgData.Directions.In));
                }
                return b;
            }
            catch (TimeoutException)
            {
                // Timeouts become IECIOException; other exceptions pass through unchanged.
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public byte[] Receive(int numberOfBytes)
        {
            var bytes = new byte[numberOfBytes];
            // A request for zero bytes returns an empty array without reading.
            if (numberOfBytes == 0)
                return bytes;

            int pos = 0;
            // A pending peeked byte fills the first slot; for a one-byte request nothing more is
            // read from the port.
            if (_PeekedByte.HasValue)
            {
                // Special case
                bytes[pos++] = _PeekedByte.Value;
                _PeekedByte = null;
                if (numberOfBytes == 1)
                {
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, 0, bytes.Length, PgData.Directions.In));
                    if (_Port.DataBits == 8)
                    {
                        bytes = Convert8NTo7E(bytes);
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, 0, bytes.Length, PgData.Directions.In));
                    }
                    return bytes;
                }
            }

            try
            {
                _Port.ReadTimeout = _ReadTimeoutMS;
                while (pos < bytes.Length)
                {
                    // The driver is asked for all remaining bytes in one call and pos is then set
                    // to the end, so the loop body runs once.
                    byte[] rd = _Port.Read((uint)(bytes.Length - pos));
                    Array.Copy(rd, 0, bytes, pos, rd.Length);
                    pos = bytes.Length;
                }
                _TimeStampLastRead = TimeStampMS();
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, 0, bytes.Length, PgData.Directions.In));

                if (_Port.DataBits == 8)
                {
                    bytes = Convert8NTo7E(bytes);
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, 0, bytes.Length, PgData.Directions.In));
                }
                return bytes;
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Read the IEC-Port until constant char is detected + bytes after that char.
        /// Then all received bytes get returned;
        /// </summary>
        /// <param name="endChar"></param>
        /// <param name="charsAfterEnd"></param>
        /// <returns></returns>
        public byte[] Receive(byte endChar, int charsAfterEnd)
        {
            return Receive(new byte[] { endChar }, charsAfterEnd);
        }

        /// <summary>
        /// Read the IEC-Port until the one of the constant chars is detected + bytes after that char. Then all received bytes get returned;
        /// </summary>
        /// <param name="endChars"></param>
        /// <param name="charsAfterEnd"></param>
        /// <returns></returns>
        public byte[] Receive(byte[] endChars, int charsAfterEnd)
        {
            // Index of the first byte not yet traced; input is traced line by line at each LF and
            // the remainder at the end.
            int traceStartIdx = 0;
            _Port.ReadTimeout = _ReadTimeoutMS;
            List<byte> bytes = new List<byte>();
            byte b = 0;
            byte[] ret = new byte[] { };
            try
            {
                if (_PeekedByte.HasValue)
                {
                    // Special case
                    b = _PeekedByte.Value;
                    _PeekedByte = null;
                }
                else
                {
                    b = _Port.ReadByte();
                }

                // ACK (6) and NAK (21) also end the read, so a one-byte acknowledgement reply ends
                // it even without an end marker. With 8 data bits bit 7 holds the parity, so the
                // bytes are compared without it.
                while (!IsEndChar(endChars, Convert8NTo7E(b)) && Convert8NTo7E(b) != Characters.ACK && Convert8NTo7E(b) != Characters.NAK)
                {
                    bytes.Add(b);
                    if (b == Characters.LF)
                    {
                        PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes.ToArray(), traceStartIdx, bytes.Count - traceStartIdx, PgData.Directions.In));
                        traceStartIdx = bytes.Count;
                    }
                    b = _Port.ReadByte();
                }
                // The byte that stopped the loop, whether an end marker, ACK or NAK, is always
                // kept in the result.
                bytes.Add(b);
                // Trailing bytes are read only after an end marker, and not after an ACK or NAK
                // stop unless that byte is itself listed. Example: end chars {CR} with
                // charsAfterEnd 1 on 'A', 'B', CR, LF returns all four bytes.
                if (IsEndChar(endChars, Convert8NTo7E(b)))
                {
                    for (int i = 0; i < charsAfterEnd; i++)
                    {
                        // The trailing bytes come straight from the driver, bypassing the
                        // lookahead and the stop checks.
                        bytes.Add(_Port.ReadByte());
                    }
                }
                _TimeStampLastRead = TimeStampMS();
                ret = bytes.ToArray();
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, ret, traceStartIdx, ret.Length - traceStartIdx, PgData.Directions.In));
                // The trace shows the raw bytes first and then the stripped ones.
                if (_Port.DataBits == 8)
                {
                    ret = Convert8NTo7E(ret);
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, ret, 0, ret.Length, PgData.Directions.In));
                }
                return ret;
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Transmits data to IECStream.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public async Task<int> TransmitAsync(byte[] bytes)
        {
            // Input left in the adapter is purged before sending, so a later receive starts with
            // the reply.
            _Port.Purge();

            // Example: last read at 1000 ms, reaction time 200 ms and now 1150 ms give a 50 ms
            // wait; a zero or negative result means no wait.
            long delay = _TimeStampLastRead + _ReactionTimeMS - TimeStampMS();
            // A difference above int.MaxValue falls back to the reaction time instead of
            // overflowing the cast.
            int delayMS = delay > int.MaxValue ? _ReactionTimeMS : (int)delay;

            if (delayMS > 0)
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Wait {0}ms", delayMS), PgData.Directions.None));
                await Task.Delay(delayMS);
            }

            // With HidPassword set, the trace shows a masked copy; the bytes sent are unchanged.
            if (_IOContext.HidPassword)
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, PgData.Directions.Out));
            }
            // With 8 data bits the bytes go out with even parity in bit 7, as received bytes carry it.
            _Port.Write(_Port.DataBits == 8 ? Convert7ETo8N(bytes) : bytes);

            if (_Context.HasEcho)
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, "Reading echo", PgData.Directions.None));
                // The echo should arrive within the transmit time of the frame plus a 50 ms
                // margin; the normal timeout is restored after that, also when the echo read fails.
                int timeoutBak = _ReadTimeoutMS; _ReadTimeoutMS = (int)(CalculateTransmitTime(_Port.BaudRate, bytes.Length) + 50);
                // Example: 12 bytes at 9600 bd give 12.5 + 50 ms, which the int cast truncates to
                // 62 ms.
                byte[] echoBytes;
                try
                {
                    // ReceiveAsync uses the lookahead first and, with 8 data bits, strips bit 7
                    // before the comparison below.
                    echoBytes = await ReceiveAsync(bytes.Length);
                }
                finally
                {
                    _ReadTimeoutMS = timeoutBak;
                }
                if (!bytes.SequenceEqual(echoBytes))  // Receive has to be equal to transmit. Otherwise CommunicationError.
                    throw new IECIOException(Resources.BaseIO_TransmitAsyncEchoError);
            }
            // Returns the count that was passed in, not a count confirmed by the driver.
            return bytes.Length;
        }


        public int Transmit(byte[] bytes)
        {
            // Same purge and reaction-time wait as TransmitAsync, but it blocks the calling
            // thread.
            _Port.Purge();
            long delay = _TimeStampLastRead + _ReactionTimeMS - TimeStampMS();
            int delayMS = delay > int.MaxValue ? _ReactionTimeMS : (int)delay;

            if (delayMS > 0)
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, String.Format("Wait {0}ms", delayMS), PgData.Directions.None));
                System.Threading.Thread.Sleep(delayMS);
            }

            if (_IOContext.HidPassword)
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, bytes, PgData.Directions.Out));
            }
            // With 8 data bits the bytes go out with even parity in bit 7, as received bytes carry it.
            _Port.Write(_Port.DataBits == 8 ? Convert7ETo8N(bytes) : bytes);

            if (_Context.HasEcho)
            {
                byte[] echoBytes = new byte[] { };
                PostPg(new PgData(ProgressDoLevel, this.InstanceName, "Reading echo", PgData.Directions.None));
                // Here the echo is read straight from the driver with the normal read timeout,
                // skips the lookahead, and is only traced, not compared.
                echoBytes = _Port.Read((uint)bytes.Length);

                if (_IOContext.HidPassword)
                {
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, HidePasswordBytes(echoBytes), PgData.Directions.None));
                }
                else
                {
                    PostPg(new PgData(ProgressDoLevel, this.InstanceName, echoBytes, PgData.Directions.None));
                }
            }
            return bytes.Length;
        }

        #region Dispose Pattern

        #region Private fields
        private bool disposedValue = false;        // To detect redundant calls
        #endregion
        #region Methods
        #region Protected methods
        protected virtual void Dispose(bool disposing)
        {
            // Only the first call acts; later calls return at once.
            if (!disposedValue)
            {
                // The driver's port is closed, so the device can be opened again.
                if (disposing)
                {
                    CloseCommunication();
                }
                disposedValue = true;
            }
        }
        #endregion
        #region Public methods
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);            
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
