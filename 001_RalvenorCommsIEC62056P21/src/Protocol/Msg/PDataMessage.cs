/*
 * Wraps one DataSet in a programming-mode data frame: STX, the data set, an optional tag, then ETX
 * for the last block or EOT for a partial one. Decode continues the checksum that the caller
 * started in the shared context and reads the data set. It then checks the end byte against
 * context.IsLastDataMessage and compares the byte after it with the BCC. Encode writes no check
 * byte; PCmdMessage.Encode appends one over the whole command frame.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class PDataMessage : MessageBase, Interfaces.IMessage
    {
        public DataSet DtaSet { get; protected set; }

        /// <summary>
        /// True when the frame ended, or is to end, with ETX rather than EOT.
        /// </summary>
        public bool IsLastBlock { get; protected set; }

        /// <summary>
        /// Written out by Encode only when not empty; Decode never reads a tag.
        /// </summary>
        public string Tag { get; protected set; }

        public PDataMessage(System.IProgress<PgData> progress)
            : base(progress)
        {
        }

        /// <summary>
        /// Existing data set.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        /// <param name="unit"></param>
        /// <param name="tag"></param>
        /// <param name="isLastBlock"></param>
        /// <param name="dataSetSize"></param>
        public PDataMessage(
            string address, string value, string unit, string tag, bool isLastBlock, int dataSetSize,
            System.IProgress<PgData> progress)
            : base(progress)
        {
            this.IsLastBlock = isLastBlock;
            // dataSetSize becomes the DataSet's MaxValueLength, the limit on value length.
            this.DtaSet = new DataSet(address, value, unit, dataSetSize, progress);
            this.Tag = tag;
        }

        public PDataMessage(
            string address, string value, string unit, bool isLastBlock, int dataSetSize, System.IProgress<PgData> progress)
            : base(progress)
        {
            this.IsLastBlock = isLastBlock;
            this.DtaSet = new DataSet(address, value, unit, dataSetSize, progress);
            this.Tag = null;
        }

        public byte[] Encode()
        {
            _RawDataList.Clear();
            List<byte> writeBuffer = new List<byte>();
            writeBuffer.Add(Characters.STX);
            writeBuffer.AddRange(DtaSet.Encode());
            if (!string.IsNullOrEmpty(Tag))
            {
                writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Tag));
            }

            if (IsLastBlock)
            {
                writeBuffer.Add(Characters.ETX);
            }
            else
            {
                writeBuffer.Add(Characters.EOT);
            }

            _RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            byte nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.STX)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.STX, nextByte) };
            }

            // BCC is not reset here. Inside a command frame counting is already on, so STX joins
            // the sum that began after SOH; when this frame is decoded on its own, counting starts
            // after STX.
            context.CalcChecksum = true;
            DtaSet = new DataSet(_Progress);
            ProtocolError err = DtaSet.Decode(context);
            if (!err.Success)
            {
                return err;
            }

            nextByte = context.GetNextByte(_RawDataList);
            // When the context expects the last message, only ETX is accepted. Otherwise ETX or
            // EOT is accepted, and an ETX switches the context to last, so any later message must
            // end with ETX. Example: a command with D '3' leaves IsLastDataMessage false, so EOT
            // here marks more blocks to come.
            if (context.IsLastDataMessage)
            {
                if (nextByte != Characters.ETX)
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.ETX, nextByte) };
                }
            }
            else
            {
                if ((nextByte != Characters.ETX) &&
                    (nextByte != Characters.EOT))
                {
                    return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte1, string.Format("{0:X2},{1:X2}", Characters.ETX, Characters.EOT), nextByte) };
                }
                else if (nextByte == Characters.ETX)
                {
                    context.IsLastDataMessage = true;
                }
            }

            IsLastBlock = (nextByte == Characters.ETX);
            // The check byte is read with counting off; on a mismatch the error reports both the
            // received and the computed BCC.
            context.CalcChecksum = false;
            byte receivedBCC = context.GetNextByte(_RawDataList);
            if (receivedBCC != context.BCC)
            {
                return new ProtocolError() { Error = Errors.InvalidChecksum, Message = string.Format(Properties.Resources.RDataMessage_ErrorChecksum, receivedBCC, context.BCC) };
            }
            else
            {
                return new ProtocolError();
            }
        }

        /// <summary>
        /// Returns a string that represents the object.
        /// 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Data:{0} LB:{1}", DtaSet.ToString(), IsLastBlock.ToString());
        }
    }
}
