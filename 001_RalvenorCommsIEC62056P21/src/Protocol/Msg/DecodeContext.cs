/*
 * Carries the state that one decode pass shares between nested messages: an in-memory stream of
 * received bytes, the running block check character, and flags for checksum counting, readout mode
 * and the last data message. Messages refill the stream from IO through SetupBuffer and then take
 * bytes with PeekNextByte and GetNextByte. Both of those throw IECProtocolException with
 * UnexpectedDataStreamEnd once the stream is used up.
 */
using System.Collections.Generic;
using System.IO;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class DecodeContext
    {
        public Ralvenor.Comms.IEC62056P21.Interfaces.IIECPhysicalIO IO { get; private set; }

        public DecodeContext()
        {
            this.Error = new ProtocolError();
        }

        public DecodeContext(byte[] bytes)
        {
            this.Error = new ProtocolError();
            this.IOStream = new MemoryStream(bytes);
        }

        public DecodeContext(Ralvenor.Comms.IEC62056P21.Interfaces.IIECPhysicalIO io)
        {
            this.IO = io;
            this.Error = new ProtocolError();
            this.IOStream = null;
        }

        /// <summary>
        /// Disposes the old stream and starts reading the new bytes from position 0; any bytes left
        /// unread in the old buffer are dropped.
        /// </summary>
        public void SetupBuffer(byte[] bytes)
        {
            if (IOStream != null)
            {
                IOStream.Dispose();
            }

            IOStream = new MemoryStream(bytes);
        }

        public MemoryStream IOStream { get; set; }

        public bool CalcChecksum { get; set; }

        public byte BCC { get; set; }

        public ProtocolError Error { get; set; }

        public bool IsLastDataMessage { get; set; }

        public bool IsReadoutMode { get; set; }

        public byte PeekNextByte()
        {
            if (this.IOStream.Position >= this.IOStream.Length)
            {
                throw new IECProtocolException(
                    new ProtocolError()
                    {
                        Error = Errors.UnexpectedDataStreamEnd,
                        Message = Properties.Resources.ProtocolError_UnexpectedDataStreamEnd
                    });
            }

            // Reads one byte and seeks back, so the position and BCC stay unchanged and nothing is
            // recorded.
            long posBefore = this.IOStream.Position;
            byte nextByte = (byte)this.IOStream.ReadByte();
            this.IOStream.Seek(posBefore, SeekOrigin.Begin);

            return nextByte;
        }

        public byte GetNextByte(List<byte> rawDataReadList)
        {
            if (this.IOStream.Position >= this.IOStream.Length)
            {
                throw new IECProtocolException(
                    new ProtocolError()
                    {
                        Error = Errors.UnexpectedDataStreamEnd,
                        Message = Properties.Resources.ProtocolError_UnexpectedDataStreamEnd
                    });
            }

            byte b = (byte)this.IOStream.ReadByte();
            // Only bytes read while CalcChecksum is true are folded into BCC. Callers turn it off
            // before reading the received check byte, so that byte is not counted into the value
            // it is compared with.
            if (CalcChecksum)
            {
                this.BCC = Utilities.CalcBCC(this.BCC, b);
            }

            if (rawDataReadList != null)
            {
                rawDataReadList.Add(b);
            }

            return b;
        }

        public bool IsIOStreamEmpty
        {
            get
            {
                return ((this.IOStream == null) || (this.IOStream.Length == 0) || (!(this.IOStream.Position < this.IOStream.Length)));
            }
        }
    }
}
