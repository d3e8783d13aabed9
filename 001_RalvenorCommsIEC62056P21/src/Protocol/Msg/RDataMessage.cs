/*
 * Decodes and encodes a readout-mode data message: an optional STX, a DataBlock, EndCh, CR, LF
 * and, when STX was present, ETX and a block check character. Decode first peeks at the IO to
 * learn whether the message carries a checksum. It switches the shared context to readout mode so
 * the data sets parse in readout style, and receives the trailer in one piece sized by that
 * choice. Encode always writes the checksummed form.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class RDataMessage : MessageBase, Interfaces.IMessage
    {
        public DataBlock DtaBlock { get; protected set; }

        /// <summary>
        /// Set by Decode from whether the first byte was STX; Encode does not read it.
        /// </summary>
        public bool WithChecksum { get; set; }

        public RDataMessage(System.IProgress<PgData> progress)
            : base(progress)
        {
            this.DtaBlock = new DataBlock(progress);
        }

        public RDataMessage(DataBlock dtaBlock, System.IProgress<PgData> progress)
            : base(progress)
        {
            this.DtaBlock = dtaBlock;
        }

        public byte[] Encode()
        {
            _RawDataList.Clear();
            List<byte> writeBuffer = new List<byte>();
            writeBuffer.Add(Characters.STX);
            writeBuffer.AddRange(DtaBlock.Encode());
            writeBuffer.Add(Characters.EndCh);
            writeBuffer.Add(Characters.CR);
            writeBuffer.Add(Characters.LF);
            writeBuffer.Add(Characters.ETX);
            // Always ends with ETX and a BCC, the form Decode accepts when STX comes first.
            writeBuffer.Add(Utilities.CalcBCC((byte)0, writeBuffer.ToArray()));
            _RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            _RawDataList.Clear();
            context.IsReadoutMode = true;
            WithChecksum = false;
            // Peeked rather than received, so a message without STX leaves its first byte on the
            // IO for the data block decode.
            byte peek = context.IO.PeekOneByte();
            if (peek == Characters.STX)
            {
                // The STX is moved into the buffer and consumed before counting is switched on, so
                // it is not part of the BCC, which starts at 0.
                context.BCC = 0;
                context.SetupBuffer(new byte[] { context.IO.ReceiveOneByte() });
                context.GetNextByte(_RawDataList);
                WithChecksum = true;
                context.CalcChecksum = true;
            }

            DtaBlock = new DataBlock(_Progress);
            ProtocolError err = DtaBlock.Decode(context);
            if (!err.Success)
            {
                return err;
            }

            byte actByte = context.GetNextByte(_RawDataList);
            if (actByte != Characters.EndCh)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.EndCh, actByte) };
            }

            actByte = context.GetNextByte(_RawDataList);
            if (actByte != Characters.CR)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.CR, actByte) };
            }

            // Only the bytes still expected are requested: one for LF without a checksum, three
            // for LF, ETX and BCC with one.
            if (!WithChecksum)
            {
                context.SetupBuffer(context.IO.Receive(1));
                actByte = context.GetNextByte(_RawDataList);
                if (actByte != Characters.LF)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.LF, actByte) };
                }
            }
            else
            {
                context.SetupBuffer(context.IO.Receive(3));
                actByte = context.GetNextByte(_RawDataList);
                if (actByte != Characters.LF)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.LF, actByte) };
                }

                actByte = context.GetNextByte(_RawDataList);
                if (actByte != Characters.ETX)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.ETX, actByte) };
                }

                // The BCC byte is read with counting off, so it is compared against the sum built
                // up since STX.
                context.CalcChecksum = false;
                byte receivedBCC = context.GetNextByte(_RawDataList);
                if (receivedBCC != context.BCC)
                {
                    return new ProtocolError() { Error = Errors.InvalidChecksum, Message = string.Format(Properties.Resources.RDataMessage_ErrorChecksum, receivedBCC, context.BCC) };
                }
            }

            return new ProtocolError();
        }

        /// <summary>
        /// Returns a string that represents the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("RData:{0}", DtaBlock.ToString());
        }
    }
}
