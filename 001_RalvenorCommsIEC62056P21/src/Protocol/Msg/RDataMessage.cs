using System.Collections.Generic;
using System.Linq;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    /// <summary>
    /// Readout data message: optional STX, data block, "!", CR LF, and with STX also ETX and BCC.
    /// </summary>
    public class RDataMessage : MessageBase, Interfaces.IMessage
    {
        public DataBlock DtaBlock { get; protected set; }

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
            writeBuffer.Add((byte)0x02);
            writeBuffer.AddRange(DtaBlock.Encode());
            writeBuffer.Add((byte)0x21); // !
            writeBuffer.Add((byte)0x0D); // CR
            writeBuffer.Add((byte)0x0A); // LF
            writeBuffer.Add((byte)0x03);
            writeBuffer.Add(Utilities.CalcBCC((byte)0, writeBuffer.ToArray()));
            _RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            _RawDataList.Clear();
            context.IsReadoutMode = true;
            // STX is peeked so a readout without STX is handled as having no checksum.
            WithChecksum = false;
            byte peek = context.IO.PeekOneByte();
            if (peek == (byte)0x02)
            {
                // The BCC starts at zero, and STX is read before the checksum is switched on, so
                // STX is left out of it.
                context.BCC = 0;
                context.SetupBuffer(new byte[] { context.IO.ReceiveOneByte() });
                byte nextByte = context.GetNextByte(_RawDataList);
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
            if (actByte != (byte)0x21)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)0x21, actByte) };
            }

            actByte = context.GetNextByte(_RawDataList);
            if (actByte != (byte)0x0D)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)0x0D, actByte) };
            }

            // The expected byte count depends on the mode: one LF without a checksum, or LF, ETX
            // and BCC with one.
            if (!WithChecksum)
            {
                context.SetupBuffer(context.IO.Receive(1));
                actByte = context.GetNextByte(_RawDataList);
                if (actByte != (byte)0x0A)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)0x0A, actByte) };
                }
            }
            else
            {
                context.SetupBuffer(context.IO.Receive(3));
                actByte = context.GetNextByte(_RawDataList);
                if (actByte != (byte)0x0A)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)0x0A, actByte) };
                }

                actByte = context.GetNextByte(_RawDataList);
                if (actByte != (byte)0x03)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)0x03, actByte) };
                }

                // Turned off before reading the BCC so the received checksum is not folded into
                // itself.
                context.CalcChecksum = false;
                byte calculatedBCC = context.GetNextByte(_RawDataList);
                if (calculatedBCC != context.BCC)
                {
                    return new ProtocolError() { Error = Errors.InvalidChecksum, Message = string.Format(Properties.Resources.RDataMessage_ErrorChecksum, calculatedBCC, context.BCC) };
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
