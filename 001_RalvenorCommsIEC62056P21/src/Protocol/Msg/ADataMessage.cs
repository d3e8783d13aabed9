/*
 * Decodes a meter's answer to a read or write request: a data block followed by one control byte
 * that tells how the exchange ended. Decode first lets the DataBlock consume the data lines from
 * the shared DecodeContext. It then peeks at the next byte and does one of three things: picks an
 * AnswerTypes value, hands the buffered stream to a PBreakMessage, or checks the block check
 * character after EOT or ETX. The getters then pull the first dataset out of the decoded block.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    using System;
    using System.Linq;
    using Ralvenor.Comms.IEC62056P21.Protocol;
    using Ralvenor.Comms.IEC62056P21.Properties;

    public class ADataMessage : MessageBase, Interfaces.IMessage
    {
        #region Statics / Methods
        public enum AnswerTypes
        {
            Acknowledge,
            Repeat,
            Error,
            Terminated,
            Aborted
        }
        #endregion
        #region members
        /// <summary>
        /// Decode sets Acknowledge on ACK, Repeat on NAK and Terminated on SOH, and leaves the
        /// value unchanged after EOT or ETX. As an enum field it starts as Acknowledge, the first
        /// member, so a new instance whose block ends with EOT or ETX still reports Acknowledge and
        /// ToString prints its data.
        /// </summary>
        public AnswerTypes Answer;
        #endregion
        #region public properties
        public DataBlock DtaBlock { get; protected set; }
        /// <summary>
        /// True when the block ended with ETX rather than EOT; only that branch of Decode sets it.
        /// </summary>
        public Boolean IsLastMessage { get; protected set; }
        #endregion

        #region public methods
        /// <summary>
        /// Selects first dataline's first dataset.
        /// </summary>
        /// <returns></returns>
        public DataSet GetFirstDatasetOrNull()
        {
            // Each level is checked for null and for emptiness in turn, so an empty block or a
            // first line without datasets yields null instead of an exception.
            if (this.DtaBlock.DatalineList != null)
            {
                if (this.DtaBlock.DatalineList.Count > 0)
                {
                    if (this.DtaBlock.DatalineList[0].DatasetList != null)
                    {
                        if (this.DtaBlock.DatalineList[0].DatasetList.Count > 0)
                        {
                            return this.DtaBlock.DatalineList[0].DatasetList[0];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns first value of first dataset of first dataline.
        /// </summary>
        /// <returns></returns>
        public String GetFirstValueOrNull()
        {
            // A missing dataset and a dataset whose Value is null both give null, so callers
            // cannot tell the two apart.
            var ds = this.GetFirstDatasetOrNull();
            if (ds == null)
                return null;
            return ds.Value;
        }

        #region ctor
        public ADataMessage(DataBlock dtaBlock, IProgress<PgData> progress) : base(progress)
        {
            this.DtaBlock = dtaBlock;
        }
        /// <summary>
        /// Starts with an empty DataBlock that Decode fills.
        /// </summary>
        public ADataMessage(IProgress<PgData> progress) : base(progress)
        {
            this.DtaBlock = new DataBlock(progress);
        }
        #endregion

        /// <summary>
        /// Answers are only received, so encoding is refused with NotSupportedException.
        /// </summary>
        public byte[] Encode()
        {
            throw new NotSupportedException();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            // Clearing first keeps bytes from an earlier Decode on the same instance out of this
            // one.
            this._RawDataList.Clear();
            byte b = 0;
            // A failing data block stops decoding at once, and Answer and IsLastMessage keep their
            // previous values.
            ProtocolError err = this.DtaBlock.Decode(context);
            if (!err.Success)
            {
                return err;
            }
            // Peeking leaves the control byte unconsumed; each branch below decides whether to
            // take it.
            b = context.PeekNextByte();
            if (b == Characters.ACK)
            {
                context.GetNextByte(this._RawDataList);
                this.Answer = AnswerTypes.Acknowledge;
                return new ProtocolError();
            }
            if (b == Characters.NAK)
            {
                context.GetNextByte(this._RawDataList);
                this.Answer = AnswerTypes.Repeat;
                return new ProtocolError();
            }
            if (b == Characters.SOH)
            {
                this.Answer = AnswerTypes.Terminated;
                // The break is decoded from a new context built over the buffered stream, and its
                // result becomes the result of this method.
                PBreakMessage msg = new PBreakMessage(this._Progress);
                return msg.Decode(new DecodeContext(context.IOStream.ToArray()));
            }
            if ((b == Characters.EOT) || (b == Characters.ETX))
            {
                // The end byte is taken while CalcChecksum is still in its earlier state;
                // accumulation is switched off only before the received BCC byte is read.
                b = context.GetNextByte(this._RawDataList);
                IsLastMessage = (b == Characters.ETX);
                context.CalcChecksum = false;  // bcc can be calculated when msgtype is already known.
                byte receivedBCC = context.GetNextByte(_RawDataList);
                // Example: if the context accumulated 0x41 and the received byte is 0x40,
                // InvalidChecksum is returned with both values in the message.
                if (receivedBCC != context.BCC)
                {
                    return new ProtocolError { Error = Errors.InvalidChecksum, Message = String.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.RDataMessage_ErrorChecksum, receivedBCC, context.BCC) };
                }
            }
            else
            {
                // Any other byte gives UnexpectedByte, and the message names STX as the expected
                // character.
                return new ProtocolError { Error = Errors.UnexpectedByte, Message = String.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.ProtocolError_UnexpectedByte, Characters.STX, b) };
            }
            return new ProtocolError();
        }


        /// <summary>
        /// String Representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Only an acknowledged answer shows the decoded lines; otherwise only the answer type
            // is printed, for example AData:Repeat.
            if (this.Answer == AnswerTypes.Acknowledge) return String.Format("AData:{0}", this.DtaBlock.ToString());
            return String.Format("AData:{0}", this.Answer.ToString());
        }
        #endregion

    }
}
