/*
 * Handles the programming-mode break message, the frame SOH, B, D, ETX and a block check
 * character. Decode reads it from the context stream, receiving from IO only when the stream is
 * already used up, and checks the BCC accumulated after SOH. Encode builds the same frame. D is
 * validated through Utilities.CheckCommandTypeCharD with B as the command character.
 */
using System.Collections.Generic;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class PBreakMessage : MessageBase, Interfaces.IMessage
    {
        protected char _D;
        public char D
        {
            get
            {
                return _D;
            }

            set
            {
                ProtocolError err = Utilities.CheckCommandTypeCharD('B', value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _D = value;
            }
        }

        public PBreakMessage(System.IProgress<PgData> progress)
            : base(progress)
        {
            D = '0';
        }

        public PBreakMessage(char d, System.IProgress<PgData> progress)
            : base(progress)
        {
            D = d;
        }

        public ProtocolError Decode(DecodeContext context)
        {
            // Bytes already buffered by an earlier read are used first; only an empty stream
            // triggers a new receive up to ETX.
            if (context.IsIOStreamEmpty)
            {
                context.SetupBuffer(context.IO.Receive(Characters.ETX, 1));
            }

            byte nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.SOH)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.SOH, nextByte) };
            }

            // Reset and switched on after SOH, so SOH and any message decoded before are left out
            // of the checksum.
            context.BCC = 0;
            context.CalcChecksum = true;
            nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.B)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.B, nextByte) };
            }

            nextByte = context.GetNextByte(_RawDataList);
            ProtocolError err = Utilities.CheckCommandTypeCharD('B', (char)nextByte);
            if (!err.Success)
            {
                return err;
            }

            _D = (char)nextByte;
            // Marks the context as being at its last data message as soon as a valid D is seen,
            // before the end of the frame is checked.
            context.IsLastDataMessage = true;
            nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.ETX)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.ETX, nextByte) };
            }

            // Counting stops before the received BCC is read, so that byte is compared against the
            // sum of B, D and ETX.
            context.CalcChecksum = false;
            if (context.GetNextByte(_RawDataList) != context.BCC)
            {
                return new ProtocolError() { Error = Errors.InvalidChecksum };
            }

            return new ProtocolError();
        }

        /// <summary>
        /// Example: D '0' gives SOH, B, '0', ETX and a BCC computed over the bytes after SOH, as
        /// the note below describes.
        /// </summary>
        public byte[] Encode()
        {
            List<byte> writeBuffer = new List<byte>();
            writeBuffer.Add(Characters.SOH);
            writeBuffer.Add(Characters.B);
            writeBuffer.Add((byte)D);
            writeBuffer.Add(Characters.ETX);
            // CalcBCC leaves the leading SOH out of the checksum, as decoding does.
            writeBuffer.Add(Utilities.CalcBCC((byte)0, writeBuffer.ToArray()));

            _RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Break D={0}", D);
        }
    }
}
