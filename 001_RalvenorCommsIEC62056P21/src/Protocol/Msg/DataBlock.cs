namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Ralvenor.Comms.IEC62056P21.Protocol;
    using Ralvenor.Comms.IEC62056P21.Properties;

    /// <summary>
    /// This message is sent from the recipient device to the instigator device to convey the answer to a set or get value request. The message must be terminated with a break message if the answer contained in this message is not acceptable, or a break message did not follow this message.
    /// </summary>
    public class DataBlock : MessageBase, Interfaces.IMessage
    {
        #region public properties
        public List<DataLine> DatalineList { get; protected set; }
        #endregion
        #region public methods

        #region ctor
        public DataBlock(IProgress<PgData> progress) : base(progress)
        {
            this.DatalineList = new List<DataLine>();
        }

        /// <summary>
        /// The isReadoutMode argument is not used; the mode comes from the DecodeContext when
        /// decoding.
        /// </summary>
        public DataBlock(DataLine[] dataLines, Boolean isReadoutMode, IProgress<PgData> progress) : base(progress)
        {
            this.DatalineList = new List<DataLine>();
            this.DatalineList.AddRange(dataLines);
        }
        #endregion

        public byte[] Encode()
        {
            List<byte> ret = new List<byte>();
            foreach (var dl in this.DatalineList)
            {
                // Each line gets CR LF, including the last one.
                ret.AddRange(dl.Encode());
                ret.Add(Characters.CR);
                ret.Add(Characters.LF);
            }
            return ret.ToArray();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            if (context.IsReadoutMode) { return this.DecodeReadout(context); }
            else return this.DecodeProgmode(context);
        }

        protected ProtocolError DecodeReadout(DecodeContext context)
        {
            byte b = 0x00;
            do
            {
                DataLine dl = new DataLine(_Progress);
                ProtocolError err = dl.Decode(context);
                if (!err.Success)
                {
                    return err;
                }
                b = context.PeekNextByte();
                // Dataset may be empty at end of data. Should not be added.
                if (b != Characters.EndCh)
                {
                    this.DatalineList.Add(dl);

                    _Progress?.Report(new PgData() { Kind= PgData.Kinds.Result, Message= "Readout dataset list", Value= dl.DatasetList});
                }
                // Only CR LF goes on to the next line; any other byte, such as '!', ends the loop.
                if (b == Characters.CR)
                {
                    // Remove Newline.
                    b = context.GetNextByte(this._RawDataList);
                    b = context.GetNextByte(this._RawDataList);
                    if (b != Characters.LF)
                    {
                        return new ProtocolError { Error = Errors.UnexpectedByte, Message = String.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.ProtocolError_UnexpectedByte, Characters.LF, b) };
                    }
                }
            } while (b == Characters.LF);  // Read more Datasets: b holds the LF of the CR LF just read
            
            return new ProtocolError();
        }
        protected ProtocolError DecodeProgmode(DecodeContext context)
        {
            byte b = 0x00;
            do
            {
                DataLine dl = new DataLine(_Progress);
                ProtocolError err = dl.Decode(context);
                if (!err.Success)
                {
                    return err;
                }
                b = context.PeekNextByte();
                // ACK, break or NAK right after a line means the meter has stopped sending; the
                // line read just now is dropped.
                if ((b == Characters.ACK)
                    || (b == Characters.SOH)
                    || (b == Characters.NAK))
                {
                    // EXIT when iec does not answer any further
                    return new ProtocolError();
                }
                this.DatalineList.Add(dl);

                _Progress?.Report(new PgData() { Kind = PgData.Kinds.Result, Message = "Progmode dataset list", Value = dl.DatasetList });

                // A byte other than CR, such as ETX or EOT, ends the block and is left for
                // ADataMessage to read with the checksum.
                if (b == Characters.CR)
                {
                    // Remove Newline.
                    b = context.GetNextByte(this._RawDataList);
                    b = context.GetNextByte(this._RawDataList);
                    if (b != Characters.LF)
                    {
                        return new ProtocolError { Error = Errors.UnexpectedByte, Message = String.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.ProtocolError_UnexpectedByte, Characters.LF, b) };
                    }                    
                }
            } while (b == Characters.LF);  // Read more Datasets: b holds the LF of the CR LF just read
            return new ProtocolError();
        }
        /// <summary>
        /// String Representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var dl in this.DatalineList)
            {
                sb.AppendFormat("{0} ", dl.ToString());
            }
            return sb.ToString();
        }
        #endregion
    }

}
