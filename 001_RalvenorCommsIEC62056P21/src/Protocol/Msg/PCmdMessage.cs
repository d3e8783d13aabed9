using System.Collections.Generic;
using System.Linq;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    /// <summary>
    /// Command message: SOH, C, D, then a data message ending in ETX or EOT, then the BCC.
    /// </summary>
    public class PCmdMessage : MessageBase, Interfaces.IMessage
    {
        public PDataMessage DataMessage { get; protected set; }

        protected char _C;
        protected char _D;

        public PCmdMessage(System.IProgress<PgData> progress)
            : base(progress)
        {
            _C = (char)0;
            _D = (char)0;
        }

        /// <summary>
        /// Existing data set.
        /// </summary>
        /// <param name="c">Command message charachter C</param>
        /// <param name="d">Command message charachter D</param>
        /// <param name="address">Data message Address</param>
        /// <param name="value">Data message value</param>
        /// <param name="unit"></param>
        /// <param name="tag"></param>
        /// <param name="isLastBlock">Indicates if this is the last message block.</param>
        /// <param name="dataSetSize">Indicates how many messages longs of value data are allowed. (Needed to check value length.)</param>
        public PCmdMessage(
            char c, char d,
            string address, string value, string unit, string tag, bool isLastBlock, int dataSetSize, System.IProgress<PgData> progress)
            : base(progress)
        {
            // C must be set before D because the D check depends on C.
            this.C = c;
            this.D = d;
            // Only D values '3' and '4' may mark a block as not last; any other command is always
            // sent as a last block.
            if (IsPartial)
            {
                this.DataMessage = new PDataMessage(address, value, unit, tag, isLastBlock, dataSetSize, progress);
            }
            else
            {
                this.DataMessage = new PDataMessage(address, value, unit, tag, true, dataSetSize, progress);
            }
        }

        /// <summary>
        /// New data set.
        /// </summary>
        /// <param name="c">Command message charachter C</param>
        /// <param name="d">Command message charachter D</param>
        /// <param name="address">Data message Address</param>
        /// <param name="value">Data message value</param>
        /// <param name="unit">Data message unit</param>
        /// <param name="progress"></param>
        /// <param name="isLastBlock">Indicates if this is the last message block.</param>
        /// <param name="dataSetSize">Indicates how many messages longs of value data are allowed. (Needed to check value length.)</param>
        public PCmdMessage(
            char c, char d,
            string address, string value, string unit, bool isLastBlock, int dataSetSize, System.IProgress<PgData> progress)
            : base(progress)
        {
            this.C = c;
            this.D = d;
            if (IsPartial)
            {
                this.DataMessage = new PDataMessage(address, value, unit, isLastBlock, dataSetSize, progress);
            }
            else
            {
                this.DataMessage = new PDataMessage(address, value, unit, true, dataSetSize, progress);
            }
        }

        public char C
        {
            get
            {
                return _C;
            }

            set
            {
                ProtocolError err = Utilities.CheckCommandCharC(value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _C = value;
            }
        }

        public char D
        {
            get
            {
                return _D;
            }

            set
            {
                // Checked against the current C, so changing C later does not check D again.
                ProtocolError err = Utilities.CheckCommandTypeCharD(this.C, value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _D = value;
            }
        }

        public bool IsPartial
        {
            get
            {
                return (D == '3')
                    || (D == '4');
            }
        }

        public ProtocolError Decode(DecodeContext context)
        {
            // Receives until ETX or EOT plus one more byte, which is the BCC.
            context.SetupBuffer(context.IO.Receive(new byte[] { Characters.ETX, Characters.EOT }, 1));
            byte nextByte = context.GetNextByte(_RawDataList);

            if (nextByte != Characters.SOH)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, Characters.SOH, nextByte) };
            }

            // Reset after SOH, so the checksum starts at C.
            context.BCC = 0;
            context.CalcChecksum = true;
            nextByte = context.GetNextByte(_RawDataList);

            ProtocolError err = Utilities.CheckCommandCharC((char)nextByte);
            if (!err.Success)
            {
                return err;
            }

            _C = (char)nextByte;

            nextByte = context.GetNextByte(_RawDataList);
            err = Utilities.CheckCommandTypeCharD(this.C, (char)nextByte);
            if (!err.Success)
            {
                return err;
            }

            _D = (char)nextByte;

            // A partial command may end with EOT; any other must end with ETX.
            context.IsLastDataMessage = !this.IsPartial;
            this.DataMessage = new PDataMessage(_Progress);
            err = this.DataMessage.Decode(context);
            if (!err.Success)
            {
                return err;
            }

            return new ProtocolError();
        }

        public byte[] Encode()
        {
            this._RawDataList.Clear();

            List<byte> writeBuffer = new List<byte>();
            writeBuffer.Add(Characters.SOH);
            writeBuffer.Add((byte)C);
            writeBuffer.Add((byte)D);
            writeBuffer.AddRange(this.DataMessage.Encode());
            // CalcBCC leaves the leading SOH out, so the BCC starts at C, as in decoding.
            writeBuffer.Add(Utilities.CalcBCC((byte)0, writeBuffer.ToArray()));
            this._RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        /// <summary>
        /// Returns a string that represents the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Command:{0}{1} {2}", C, D, DataMessage.ToString());
        }

        /// <summary>
        /// Returns a secure string to print - hides the data message.
        /// </summary>
        /// <returns></returns>
        public string ToStringHideData()
        {
            return string.Format("Command:{0}{1} {2}", C, D, "********");
        }
    }
}
