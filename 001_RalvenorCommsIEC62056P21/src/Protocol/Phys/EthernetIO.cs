/*
 * Provides the TCP transport for the same IIECPhysicalIO interface and registers it with MEF under
 * "Ethernet". Setup only stores the context. OpenCommunication connects a TcpClient and keeps its
 * NetworkStream, which every read and write uses, and CloseCommunication closes both. The receive
 * methods follow the serial rules: read until an end character, ACK or NAK, optionally read
 * trailing bytes, and consume the shared one-byte peek first. Read timeouts and a peer that closes
 * the connection are turned into distinct exceptions. The async members run their blocking
 * counterparts on the thread pool, and transmitting uses no reaction-time wait and no echo check.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21.Interfaces;
using Ralvenor.Comms.IEC62056P21.Models;
using Ralvenor.Comms.IEC62056P21.Properties;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Phys
{
    [Export("Ethernet", typeof(IIECPhysicalIO))]
    public class EthernetIO : BaseIO, IIECPhysicalIO, IProgressLevel, IDisposable
    {
        private IOContextEthernet _Context;
        private TcpClient _TcpClient;
        private NetworkStream _Stream;
        /// <summary>
        /// This lookahead byte is filled by PeekOneByte and taken once by the next receive call,
        /// whichever receive method that is.
        /// </summary>
        private byte? _PeekedByte = null;
        /// <summary>
        /// This flag makes a second Dispose call a no-op.
        /// </summary>
        private bool disposedValue;

        [ImportingConstructor]
        public EthernetIO()
        {
            _InstanceName = "EthernetIO";
        }

        /// <summary>
        /// This property exposes the NetworkStream, which is null until OpenCommunication has
        /// connected.
        /// </summary>
        public Stream IOStream
        {
            get
            {
                return _Stream;
            }
        }

        public bool IsAvailable { get; protected set; }

        /// <summary>
        /// Setup the IO
        /// </summary>
        public void Setup(IOContextBase context, IProgress<PgData> progress)
        {
            // Nothing is opened here. OpenCommunication and CloseCommunication both read _Context,
            // so Setup must come first. The `as` cast leaves _Context null for other context
            // types.
            _Progress = progress;
            _IOContext = context;
            _Context = context as IOContextEthernet;
        }

        public void SetParameter(string name, string value)
        {
            Parameters attrib = Parameters.None;

            // Only ReactionTimeMS and ReadTimeoutMS are handled. Other valid Parameters names,
            // such as Baudrate, parse but fall through the switch and are ignored.
            if (Enum.TryParse(name, true, out attrib))
            {
                switch (attrib)
                {
                    case Parameters.ReactionTimeMS:
                        _ReactionTimeMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Set reaction time to " + _ReactionTimeMS.ToString() + "ms", PgData.Directions.None));
                        break;

                    case Parameters.ReadTimeoutMS:
                        _ReadTimeoutMS = Convert.ToInt32(value);
                        PostPg(new PgData(ProgressDoLevel, InstanceName, "Set read timeout to " + _ReadTimeoutMS.ToString() + "ms", PgData.Directions.None));
                        break;
                }
            }
        }

        public Task OpenCommunicationAsync()
        {
            return Task.Run(() => OpenCommunication());
        }

        /// <summary>
        /// Open IO
        /// </summary>
        public void OpenCommunication()
        {
            try
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, "Connect to " + _Context.TcpAddress + ":" + _Context.TcpPort.ToString(), PgData.Directions.None));
                // A new client is created on every open. Connect blocks until it succeeds or
                // throws, and the error is rethrown as IECIOException with its message.
                _TcpClient = new TcpClient();
                _TcpClient.Connect(_Context.TcpAddress, _Context.TcpPort);
                _Stream = _TcpClient.GetStream();
            }
            catch (Exception ex)
            {
                // A client that could not connect is released at once.
                _TcpClient?.Close();
                throw new IECIOException(ex.Message);
            }
        }

        public bool IsOpen
        {
            // The value is computed live from the client. TcpClient.Connected reflects the socket
            // state as of its last I/O operation.
            get
            {
                // CloseCommunication() becomes very confusing if _TcpClient became null
                return _TcpClient != null && _TcpClient.Client != null && _TcpClient.Connected;
            }
        }

        public void CloseCommunication()
        {
            // The message uses _Context, so this also requires Setup. The stream is closed before
            // the client that owns its socket.
            PostPg(new PgData(ProgressDoLevel, InstanceName, "Disconnect from " + _Context.TcpAddress + ":" + _Context.TcpPort.ToString(), PgData.Directions.None));

            if (_Stream != null)
            {
                _Stream.Close();
            }

            if (_TcpClient != null)
            {
                _TcpClient.Close();
            }
        }

        public void CloseCommunication(bool absolute)
        {
        }

        /// <summary>
        /// Calcuates Transmit-Time in MS
        /// </summary>
        /// <param name="bitsPsecond">Transmit-Speed in Bit/Second</param>
        /// <param name="numberOfBytes">Number of Bytes</param>
        /// <returns>Time in Ms</returns>
        public double CalculateTransmitTime(int bitsPsecond, int numberOfBytes)
        {
            return 0;
        }

        public Task<byte> ReceiveOneByteAsync()
        {
            // The three async receive wrappers run the blocking reads on the thread pool and
            // surface their exceptions through the task.
            return Task.Run(() => ReceiveOneByte());
        }

        public Task<byte[]> ReceiveAsync(byte endChar, int charsAfterEnd)
        {
            return Task.Run(() => Receive(endChar, charsAfterEnd));
        }

        public Task<byte[]> ReceiveAsync(byte[] endChars, int charsAfterEnd)
        {
            return Task.Run(() => Receive(endChars, charsAfterEnd));
        }

        /// <summary>
        /// The byte is read through ReceiveOneByte, so progress and the timestamp are recorded at
        /// peek time. Later peeks return the cached byte.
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
            // The stream timeout is refreshed from _ReadTimeoutMS on every call, so SetParameter
            // changes apply to the next read.
            _Stream.ReadTimeout = _ReadTimeoutMS;

            try
            {
                if (_PeekedByte.HasValue)
                {
                    byte w = _PeekedByte.Value;
                    _PeekedByte = null;
                    return w;
                }

                // Read 7 bit ( according to HDLC-Framemodell)!
                byte result = Convert8NTo7E(ReadStreamByte());
                _TimeStampLastRead = TimeStampMS();
                PostPg(new PgData(ProgressDoLevel, InstanceName, new byte[] { result }, PgData.Directions.In));
                return result;
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                // The network stream reports its read timeout this way.
                throw new IECIOException(Resources.EthernetIO_ReceiveTimeout, ex);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public byte[] Receive(int numberOfBytes)
        {
            byte[] result = new byte[numberOfBytes];
            // A peeked byte fills slot 0, and only the remainder is read from the stream. A
            // one-byte request met by the peek returns at once.
            if (numberOfBytes == 0) return result; // some devices aren't sending anything on requests

            int count = 0;
            if (_PeekedByte.HasValue)
            {
                result[count++] = _PeekedByte.Value;
                _PeekedByte = null;

                if (numberOfBytes == 1)
                {
                    PostPg(new PgData(ProgressDoLevel, InstanceName, result, 0, result.Length, PgData.Directions.In));
                    return result;
                }
            }

            try
            {
                _Stream.ReadTimeout = _ReadTimeoutMS;

                while (count < result.Length)
                {
                    int read = _Stream.Read(result, count, result.Length - count);
                    // Zero bytes means the peer has closed the connection.
                    if (read == 0) throw new EndOfStreamException();
                    count += read;
                }
                _TimeStampLastRead = TimeStampMS();
                // Read 7 bit ( according to HDLC-Framemodell)!
                result = Convert8NTo7E(result);

                PostPg(new PgData(ProgressDoLevel, InstanceName, result, 0, result.Length, PgData.Directions.In));
            }
            catch (TimeoutException)
            {
                // A closed connection surfaces as EndOfStreamException through the final rethrow,
                // unlike timeouts, which become IECIOException.
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                // The network stream reports its read timeout this way.
                throw new IECIOException(Resources.EthernetIO_ReceiveTimeout, ex);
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
        /// This reads until an end character, ACK or NAK, keeping the terminator. Trailing bytes
        /// are read only after an end character, and LF flushes progress line by line, as in the
        /// serial transport.
        /// </summary>
        public byte[] Receive(byte[] endChars, int charsAfterEnd)
        {
            int traceStartIdx = 0;
            _Stream.ReadTimeout = _ReadTimeoutMS;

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
                    received = Convert8NTo7E(ReadStreamByte());
                }

                while (!IsEndChar(endChars, received) && received != Characters.ACK && received != Characters.NAK)
                {
                    bytes.Add(received);

                    if (received == Characters.LF)
                    {
                        PostPg(new PgData(ProgressDoLevel, InstanceName, bytes.ToArray(), traceStartIdx, bytes.Count - traceStartIdx, PgData.Directions.In));
                        traceStartIdx = bytes.Count;
                    }

                    // Read 7 bit ( according to HDLC-Framemodell)!
                    received = Convert8NTo7E(ReadStreamByte());
                }

                bytes.Add(received);
                if (IsEndChar(endChars, received))
                {
                    for (int i = 0; i < charsAfterEnd; i++)
                    {
                        // Trailing bytes are read raw and converted together with the rest of the
                        // array below.
                        bytes.Add(ReadStreamByte());
                    }
                }
                _TimeStampLastRead = TimeStampMS();
                result = Convert8NTo7E(bytes.ToArray());

                PostPg(new PgData(ProgressDoLevel, InstanceName, result, traceStartIdx, result.Length - traceStartIdx, PgData.Directions.In));
            }
            catch (TimeoutException)
            {
                throw new IECIOException(Resources.ComPortIO_ReadTimout);
            }
            catch (IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
            {
                // The network stream reports its read timeout this way.
                throw new IECIOException(Resources.EthernetIO_ReceiveTimeout, ex);
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// One byte from the stream; a connection closed by the peer ends the read with
        /// EndOfStreamException.
        /// </summary>
        private byte ReadStreamByte()
        {
            // NetworkStream.ReadByte returns -1 at end of stream. Mapping that to an exception
            // keeps -1 from becoming byte 255.
            int b = _Stream.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return (byte)b;
        }

        public Task<int> TransmitAsync(byte[] bytes)
        {
            // Convert7ETo8N is applied before the blocking Transmit, which writes its array
            // unchanged.
            return Task.Run(() => Transmit(Convert7ETo8N(bytes)));
        }

        public int Transmit(byte[] bytes)
        {
            // When HidPassword is set, only the trace is masked, and the real bytes go to the
            // stream.
            if (_IOContext.HidPassword)
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, HidePasswordBytes(bytes), PgData.Directions.Out));
            }
            else
            {
                PostPg(new PgData(ProgressDoLevel, InstanceName, bytes, PgData.Directions.Out));
            }

            _Stream.Write(bytes, 0, bytes.Length);
            // This records the time of the write. Reads update _TimeStampLastRead instead.
            _TimeStampLastWrite = TimeStampMS();

            return bytes.Length;
        }

        public event EventHandler<IOEventArgs> ByteReceivedEvent;
        protected void OnByteReceived(byte[] bytes)
        {
            ByteReceivedEvent?.Invoke(this, new IOEventArgs(bytes));
        }

        /// <summary>
        /// The probe is a zero-byte non-blocking Send. Success, or the would-block error, counts as
        /// connected, and the socket's original blocking mode is restored in every case.
        /// </summary>
        public bool IsConnected(Socket client)
        {
            bool blockingState = client.Blocking;
            try
            {
                byte[] tmp = new byte[1];
                client.Blocking = false;
                client.Send(tmp, 0, SocketFlags.None);
                return true;
            }
            catch (SocketException e)
            {
                // 10035 == WSAEWOULDBLOCK
                if (e.NativeErrorCode.Equals(10035))
                    return true;
                else
                    return false;
            }
            finally
            {
                client.Blocking = blockingState;
            }
        }

        private bool SocketConnected(Socket s)
        {
            // Poll waits up to 1000 µs. A socket that reports readable while no bytes are
            // available has been closed by the peer, so the method returns false only in that
            // case.
            bool part1 = s.Poll(1000, SelectMode.SelectRead);
            bool part2 = (s.Available == 0);
            if (part1 && part2)
                return false;
            else
                return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The client is closed only on an explicit Dispose and only once. Its Close also
            // releases the stream taken from it.
            if (!disposedValue)
            {
                // The client is closed with its stream, as CloseCommunication does.
                if (disposing && _TcpClient != null)
                {
                    _TcpClient.Close();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
