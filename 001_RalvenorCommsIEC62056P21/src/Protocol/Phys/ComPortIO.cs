/*
 * Provides the serial-port transport for the IEC 62056-21 stack and registers it with MEF under
 * the key "SerialCOM". Setup copies the port settings from an IOContextComPort, and it must run
 * before OpenCommunication and the transmit methods because they read that context.
 * OpenCommunication opens the port and drains stale input. After that, callers alternate Transmit
 * and Receive. Before it writes, Transmit waits out the reaction time since the last read, and
 * afterwards it can read back an echo. The receive variants read until an end character, ACK or
 * NAK arrives and post progress line by line. All of them share the one-byte lookahead filled by
 * PeekOneByte.
 */
using System;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Models;
using Ralvenor.Comms.IEC62056P21.Properties;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
    /// <summary>
    /// "SerialCOM" is the contract name that MEF composition uses to select this transport.
    /// EthernetIO is exported under "Ethernet".
    /// </summary>
    [Export("SerialCOM", typeof(IIECPhysicalIO))]
    public class ComPortIO : BaseIO, IIECPhysicalIO, IDisposable, IProgressLevel
    {
        /// <summary>
        /// The constructor creates this port once, and the instance uses it for its whole lifetime.
        /// Only Dispose releases it.
        /// </summary>
        private SerialPort _Port;
        /// <summary>
        /// Setup fills this with an `as` cast, so it is null when the context is of another type.
        /// In that case Setup throws on the first setting it copies if the port is closed.
        /// </summary>
        private IOContextComPort _Context;
        /// <summary>
        /// PeekOneByte fills this lookahead byte. Every receive method takes it first and clears
        /// it, so a peeked byte reaches the caller exactly once.
        /// </summary>
        private byte? _PeekedByte = null;
        public bool IsAvailable { get; protected set; }
        /// <summary>
        /// This cached flag is set at the end of a successful OpenCommunication and cleared by
        /// CloseCommunication.
        /// </summary>
        public bool IsOpen { get; protected set; }

        /// <summary>
        /// Nach dem Umschalten der Baudrate beim Meter 
        /// sollte lange gewartet werden bis (bereits mit dem neuen Baud-Rate)
        /// die erste Anforderung durchgeführt wird.
        /// </summary>
        public int BaudrateSwitchTime { get; protected set; }

        /// <summary>
        /// This tells MEF to build the export through this parameterless constructor.
        /// </summary>
        [ImportingConstructor]
        public ComPortIO()
        {
            _InstanceName = "SerialIO";
            _Port = new SerialPort();
        }

        /// <summary>
        /// Setup the IO
        /// </summary>
        public void Setup(IOContextBase context, IProgress<PgData> progress)
        {
            // The context and the progress sink are stored before anything else because every
            // later PostPg call and transmit depends on them.
            _IOContext = context;
            _Context = context as IOContextComPort;
            _Progress = progress;

            // Settings are applied only to a closed port, because SerialPort refuses a PortName
            // change while the port is open. An already open port keeps its settings, and a
            // message reports those settings instead.
            if (!_Port.IsOpen)
            {
                _Port.PortName = _Context.PortName;
                _Port.DataBits = _Context.DataBits;
                _Port.Parity = _Context.Parity;
                _Port.BaudRate = _Context.Baudrate;
                _Port.ReadTimeout = _Context.ReceiveTimeout;

                BaudrateSwitchTime = _Context.BaudrateSwitchTime;

                // The reaction time starts at 200 ms on every Setup of a closed port. Transmit
                // waits until this many milliseconds have passed since the last read, and
                // SetParameter can override the value afterwards.
                _ReactionTimeMS = 200;
                PostPg(new PgData(ProgressDoLevel, InstanceName, string.Format(Resources.ComPortIO_Setup_PortSet, _Context.PortName, _Context.DataBits, _Context.Parity.ToString()), PgData.Directions.None));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, string.Format(Resources.ComPortIO_Setup_PortAlreadyOpen, _Port.PortName, _Port.DataBits, _Port.Parity.ToString()), PgData.Directions.None));
            }
        }

        public double CalculateTransmitTime(int bitsPsecond, int numberOfBytes)
        {
            // Each byte counts as ten bits on the line. For example, 12 bytes at 9600 bd give 120
            // / 9600 * 1000 = 12.5 ms. TransmitAsync uses this to size the echo timeout.
            return (((double)numberOfBytes * 10.0) / bitsPsecond) * 1000.0;
        }

        public void SetParameter(string name, string value)
        {
            // The name is matched to Parameters case-insensitively, and unknown names are ignored.
            // Values go through Convert.ToInt32, which throws on text that is not numeric.
            Parameters attrib = Parameters.None;

            if (Enum.TryParse(name, true, out attrib))
            {
                switch (attrib)
                {
                    case Parameters.Baudrate:
                        int baudrate = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Switch baudrate to " + baudrate.ToString() + "bd", PgData.Directions.None));
                        // The baud rate is changed on the live port and takes effect for the next
                        // byte sent or received, even while the port is open.
                        _Port.BaudRate = baudrate;
                        break;

                    case Parameters.BaudrateSwitchTimeMS:
                        BaudrateSwitchTime = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Additional baudrate switch time " + BaudrateSwitchTime.ToString() + "ms", PgData.Directions.None));
                        break;

                    case Parameters.ReactionTimeMS:
                        _ReactionTimeMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Set reaction time to " + _ReactionTimeMS.ToString() + "ms", PgData.Directions.None));
                        break;

                    case Parameters.ReadTimeoutMS:
                        // The new timeout takes effect on the next receive, because each receive
                        // copies _ReadTimeoutMS into the port before it reads.
                        _ReadTimeoutMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Set read timeout to " + _ReadTimeoutMS.ToString() + "ms", PgData.Directions.None));
                        break;
                }
            }
        }

        public Task OpenCommunicationAsync()
        {
            // The blocking open runs on the thread pool, and its IECIOException surfaces through
            // the returned task.
            return Task.Run(() => OpenCommunication());
        }

        /// <summary>
        /// Open IO
        /// </summary>
        public void OpenCommunication()
        {
            // Any failure while opening, setting RTS or draining closes the port and is rethrown
            // as IECIOException carrying only the original message.
            try
            {
                if (!_Port.IsOpen)
                {
                    _Port.Open();
                }

                // RTS follows the context on every open; a device without modem lines (e.g. a
                // pseudo-terminal) refuses it and is used as it is. Pending input is then drained
                // in 10 ms steps until a poll returns nothing, so stale bytes are not taken as the
                // first reply.
                try
                {
                    _Port.RtsEnable = _Context.SetRTS;
                }
                catch (System.IO.IOException)
                {
                }
                System.Threading.Thread.Sleep(10);
                var c = _Port.ReadExisting();
                while (!string.IsNullOrEmpty(c))
                {
                    System.Threading.Thread.Sleep(10);
                    c = _Port.ReadExisting();
                }
                IsOpen = _Port.IsOpen;
            }
            catch (Exception ex)
            {
                // Closing first leaves IsOpen false and releases a half-opened port before the
                // error propagates.
                CloseCommunication();
                throw new IECIOException(ex.Message);
            }
        }

        public void CloseCommunication()
        {
            if (_Port != null)
            {
                try
                {
                    // Errors from Close are swallowed so that this method always ends with IsOpen
                    // false.
                    _Port.Close();
                }
                catch
                {
                }
            }

            IsOpen = false;
        }

        public async Task<byte> ReceiveOneByteAsync()
        {
            _Port.ReadTimeout = _ReadTimeoutMS;
            // A peeked byte is returned without another progress post or timestamp update, because
            // ReceiveOneByte already did both when PeekOneByte read it.
            if (_PeekedByte.HasValue)
            {
                byte w = _PeekedByte.Value;
                _PeekedByte = null;
                return w;
            }

            byte[] buffer = new byte[1];
            await ReadBaseStreamAsync(buffer, 1);
            _TimeStampLastRead = TimeStampMS();
            // Progress shows the raw byte as read, while the caller gets the value after
            // Convert8NTo7E.
            PostPg(new PgData(ProgressDoLevel, InstanceName, buffer, PgData.Directions.In));
            return Convert8NTo7E(buffer[0]);
        }

        public async Task<byte[]> ReceiveAsync(byte endChar, int charsAfterEnd)
        {
            return await ReceiveAsync(new byte[] { endChar }, charsAfterEnd);
        }

        /// <summary>
        /// Bytes are collected until an end character, ACK or NAK arrives, and the terminator is
        /// kept in the result. For example, with endChars {ETX} and charsAfterEnd 1, the input
        /// "…ETX x" returns everything through ETX plus x. If the first byte is ACK, the result is
        /// that single byte.
        /// </summary>
        public async Task<byte[]> ReceiveAsync(byte[] endChars, int charsAfterEnd)
        {
            int traceStartIdx = 0;
            _Port.ReadTimeout = _ReadTimeoutMS;

            byte[] result = Array.Empty<byte>();
            var bytes = new System.Collections.Generic.List<byte>();
            byte[] buffer = new byte[1];

            try
            {
                byte received = 0;
                if (_PeekedByte.HasValue)
                {
                    received = _PeekedByte.Value;
                    _PeekedByte = null;
                }
                else
                {
                    await ReadBaseStreamAsync(buffer, 1);
                    received = Convert8NTo7E(buffer[0]);
                }

                // ACK and NAK end the loop even when they are not listed in endChars, so a short
                // device answer comes back as a one-byte result.
                while (!IsEndChar(endChars, received) && received != Characters.ACK && received != Characters.NAK)
                {
                    bytes.Add(received);

                    // Each LF posts the line read so far. traceStartIdx then moves past it, so the
                    // final post shows only what followed the last LF.
                    if (received == Characters.LF)
                    {
                        PostPg(new PgData(ProgressDoLevel, InstanceName, bytes.ToArray(), traceStartIdx, bytes.Count - traceStartIdx, PgData.Directions.In));
                        traceStartIdx = bytes.Count;
                    }

                    await ReadBaseStreamAsync(buffer, 1);
                    received = Convert8NTo7E(buffer[0]);
                }

                bytes.Add(received);
                // Trailing bytes, such as a block check character, are read only after an end
                // character, never after ACK or NAK.
                if (IsEndChar(endChars, received) && charsAfterEnd > 0)
                {
                    buffer = new byte[charsAfterEnd];
                    await ReadBaseStreamAsync(buffer, charsAfterEnd);
                    bytes.AddRange(buffer);
                }
                _TimeStampLastRead = TimeStampMS();
                // The whole list goes through Convert8NTo7E, including the trailing bytes, which
                // were not converted one by one.
                result = Convert8NTo7E(bytes.ToArray());

                PostPg(new PgData(ProgressDoLevel, InstanceName, result, traceStartIdx, bytes.Count - traceStartIdx, PgData.Directions.In));
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        public async Task<byte[]> ReceiveAsync(int numberOfBytes)
        {
            // The blocking Receive(int) runs on the thread pool, so it also takes the peeked byte
            // first.
            return await Task.Run(() => Receive(numberOfBytes));
        }

        /// <summary>
        /// Fills the first count bytes of buffer from the port's stream, which may hand them out in
        /// parts; a read that returns no data has run into the read timeout.
        /// </summary>
        private async Task ReadBaseStreamAsync(byte[] buffer, int count)
        {
            for (int n = 0; n < count; )
            {
                // The stream may return fewer bytes than asked for, so n advances by the amount
                // read until count bytes are filled.
                int read = await _Port.BaseStream.ReadAsync(buffer, n, count - n);
                if (read == 0)
                {
                    throw new IECIOException(Resources.ComPortIO_ReadTimout);
                }
                n += read;
            }
        }

        /// <summary>
        /// The byte is read through ReceiveOneByte, so a peek can block up to the read timeout and
        /// is posted and timestamped at peek time. Repeated peeks return the same byte without
        /// reading again.
        /// </summary>
        public byte PeekOneByte()
        {
            if (_PeekedByte.HasValue)
            {
                return _PeekedByte.Value;
            }

            _PeekedByte = ReceiveOneByte();
            return _PeekedByte.Value;
        }

        public byte ReceiveOneByte()
        {
            _Port.ReadTimeout = _ReadTimeoutMS;

            try
            {
                if (_PeekedByte.HasValue)
                {
                    byte w = _PeekedByte.Value;
                    _PeekedByte = null;
                    return w;
                }

                // Read 7 bit ( according to HDLC-Framemodell)!
                byte result = Convert8NTo7E((byte)_Port.ReadByte());
                _TimeStampLastRead = TimeStampMS();
                PostPg(new PgData(ProgressDoLevel, InstanceName, new byte[] { result }, PgData.Directions.In));
                return result;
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

        public byte[] Receive(int numberOfBytes)
        {
            byte[] result = new byte[numberOfBytes];
            // When a peeked byte exists, it fills slot 0 and the loop reads only the rest. For
            // example, with numberOfBytes 3, one byte comes from the peek and two from the port.
            if (numberOfBytes == 0) return result; // some devices aren't sending anything on requests

            int count = 0;
            if (_PeekedByte.HasValue)
            {
                result[count++] = _PeekedByte.Value;
                _PeekedByte = null;

                // A one-byte request met by the peek returns without touching the port or the
                // last-read timestamp.
                if (numberOfBytes == 1)
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, result, 0, result.Length, PgData.Directions.In));
                    return result;
                }
            }

            try
            {
                _Port.ReadTimeout = _ReadTimeoutMS;
                // Read blocks until at least one byte is available or throws TimeoutException, so
                // count only grows.
                while (count < result.Length)
                {
                    count += _Port.Read(result, count, result.Length - count);
                }
                _TimeStampLastRead = TimeStampMS();
                // Read 7 bit ( according to HDLC-Framemodell)!
                result = Convert8NTo7E(result);

                PostPg(new PgData(ProgressDoLevel, InstanceName, result, 0, result.Length, PgData.Directions.In));
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        public byte[] Receive(byte endChar, int charsAfterEnd)
        {
            return Receive(new byte[] { endChar }, charsAfterEnd);
        }

        /// <summary>
        /// This is the blocking counterpart of ReceiveAsync(byte[], int), with the same rules for
        /// ACK, NAK, end characters and line-wise progress. It reads through SerialPort.ReadByte.
        /// </summary>
        public byte[] Receive(byte[] endChars, int charsAfterEnd)
        {
            int traceStartIdx = 0;
            _Port.ReadTimeout = _ReadTimeoutMS;

            var bytes = new System.Collections.Generic.List<byte>();
            byte[] result = Array.Empty<byte>();
            byte received = 0;

            try
            {
                if (_PeekedByte.HasValue)
                {
                    received = _PeekedByte.Value;
                    _PeekedByte = null;
                }
                else
                {
                    // Read 7 bit ( according to HDLC-Framemodell)!
                    received = Convert8NTo7E((byte)_Port.ReadByte());
                }

                while (!IsEndChar(endChars, received) && received != Characters.ACK && received != Characters.NAK)
                {
                    bytes.Add(received);

                    if (received == Characters.LF)
                    {
                        this.PostPg(new PgData(this.ProgressDoLevel, this.InstanceName, bytes.ToArray(), traceStartIdx, bytes.Count - traceStartIdx, PgData.Directions.In));
                        traceStartIdx = bytes.Count;
                    }

                    // Read 7 bit ( according to HDLC-Framemodell)!
                    received = Convert8NTo7E((byte)_Port.ReadByte());
                }

                bytes.Add(received);
                if (IsEndChar(endChars, received))
                {
                    // The trailing bytes are taken raw and converted with the rest of the array
                    // just below.
                    for (int i = 0; i < charsAfterEnd; i++)
                    {
                        bytes.Add((byte)_Port.ReadByte());
                    }
                }
                _TimeStampLastRead = TimeStampMS();
                result = Convert8NTo7E(bytes.ToArray());

                this.PostPg(new PgData(this.ProgressDoLevel, this.InstanceName, result, traceStartIdx, result.Length - traceStartIdx, PgData.Directions.In));
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Both buffers are discarded so that bytes left over from an earlier exchange are not read
        /// as the reply. The method then waits out the reaction time. For example, with the last
        /// read at 1000 ms, a reaction time of 200 ms and the clock at 1150 ms, it waits 50 ms. At
        /// 1300 ms the delay is -100, and it does not wait.
        /// </summary>
        public async Task<int> TransmitAsync(byte[] bytes)
        {
            _Port.DiscardOutBuffer();
            _Port.DiscardInBuffer();
            long delay = _TimeStampLastRead + _ReactionTimeMS - TimeStampMS();
            // A delay above int.MaxValue falls back to the full reaction time. Zero or negative
            // delays skip the wait.
            int delayMS = (delay > int.MaxValue) ? this._ReactionTimeMS : (int)delay;
            if (delayMS > 0)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, "Wait " + delayMS.ToString() + "ms", PgData.Directions.None));
                await Task.Delay(delayMS);
            }

            // When HidPassword is set, progress receives a masked copy. The bytes written to the
            // port are never masked.
            if (_IOContext.HidPassword)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, bytes, PgData.Directions.Out));
            }

            // With 8 data bits the bytes go out with even parity, as in Transmit; the echo is
            // compared in its 7-bit form.
            _Port.Write(_Port.DataBits == 8 ? Convert7ETo8N(bytes) : bytes, 0, bytes.Length);

            if (_Context.HasEcho)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, "Reading echo", PgData.Directions.None));

                int readTimeout = _ReadTimeoutMS;
                // The echo timeout is the line time plus 50 ms. For example, 20 bytes at 9600 bd
                // give 20.83 + 50, which truncates to 70 ms. The finally block restores the
                // caller's timeout even when the read fails.
                _ReadTimeoutMS = (int)(CalculateTransmitTime(_Port.BaudRate, bytes.Length) + 50.0);
                byte[] echo;
                try
                {
                    echo = await ReceiveAsync(bytes.Length);
                }
                finally
                {
                    _ReadTimeoutMS = readTimeout;
                }

                // The echo, which Receive has passed through Convert8NTo7E, is compared with the
                // bytes as the caller gave them. Any difference throws IECIOException.
                if (!bytes.SequenceEqual(echo))
                {
                    throw new IECIOException(Resources.BaseIO_TransmitAsyncEchoError);
                }
            }

            return bytes.Length;
        }

        /// <summary>
        /// This method waits, masks and writes the same way as TransmitAsync. With 8 data bits it
        /// also posts the converted array, so the trace shows both forms.
        /// </summary>
        public int Transmit(byte[] bytes)
        {
            _Port.DiscardOutBuffer();
            _Port.DiscardInBuffer();
            long delay = _TimeStampLastRead + _ReactionTimeMS - TimeStampMS();
            int delayMS = (delay > int.MaxValue) ? this._ReactionTimeMS : (int)delay;
            if (delayMS > 0)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, "Wait " + delayMS.ToString() + "ms", PgData.Directions.None));
                System.Threading.Thread.Sleep(delayMS);
            }

            if (_IOContext.HidPassword)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, bytes, PgData.Directions.Out));
            }

            if (_Port.DataBits == 8)
            {
                // Convert to 8 bit with even parity for transmit
                bytes = Convert7ETo8N(bytes);

                if (_IOContext.HidPassword)
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
                }
                else
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, bytes, PgData.Directions.Out));
                }
            }

            _Port.Write(bytes, 0, bytes.Length);

            if (_Context.HasEcho)
            {
                byte[] echo = new byte[bytes.Length];

                PostPg(new PgData(ProgressDoLevel, InstanceName, "Reading echo", PgData.Directions.None));

                // Here the echo is read, which may come in several parts, and reported, and the
                // write length is returned.
                for (int n = 0; n < echo.Length; )
                {
                    n += _Port.Read(echo, n, echo.Length - n);
                }

                if (_IOContext.HidPassword)
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, HidePasswordBytes(echo), PgData.Directions.None));
                }
                else
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, echo, PgData.Directions.None));
                }
            }

            // The length returned is the length of the array actually written, which is the
            // converted array when 8 data bits are used.
            return bytes.Length;
        }

        public void Dispose()
        {
            // This releases the port. IsOpen is left unchanged.
            _Port.Dispose();
        }
    }
}
