/*
 * Decodes one line of a meter answer into DataSet objects and encodes such a line back. Each
 * Decode first fills the context buffer with one receive from the physical IO, which runs up to a
 * line or block end plus one byte. DataSets then consume that buffer until the next byte is an end
 * marker. Readout mode and programming mode differ in the end markers they accept and in whether
 * an STX is taken and checksum accumulation switched on. The caller, DataBlock, handles the CR LF
 * or end byte that is left unconsumed.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Ralvenor.Comms.IEC62056P21.Protocol;

    public class DataLine : MessageBase, Interfaces.IMessage
    {
        /// <summary>
        /// Limit passed as the first DataSet constructor argument in programming mode; readout mode
        /// passes 32 instead.
        /// </summary>
        public const int ProgrammingModeValueMax = 2048;

        #region ctor

        public DataLine(IProgress<PgData> progress) : base(progress)
        {
            this.DatasetList = new List<DataSet>();
        }

        public DataLine(DataSet[] dataSets, IProgress<PgData> progress) : base(progress)
        {
            this.DatasetList = new List<DataSet>();
            // The elements are copied into a new list, so later changes to the array do not reach
            // the line.
            this.DatasetList.AddRange(dataSets);
        }
        #endregion

        #region public properties
        public List<DataSet> DatasetList { get; protected set; }
        #endregion

        #region public methods
        public byte[] Encode()
        {
            // Datasets are joined with no separator, and DataBlock.Encode appends CR LF after each
            // line. The bytes are also appended to _RawDataList, which is not cleared here, so
            // repeated calls accumulate there.
            List<byte> ret = new List<byte>();
            foreach (var ds in this.DatasetList)
            {
                ret.AddRange(ds.Encode());
            }
            this._RawDataList.AddRange(ret.ToArray());
            return ret.ToArray();
        }

        public ProtocolError Decode(DecodeContext context)
        {
            if (context.IsReadoutMode) { return this.DecodeReadout(context); }
            else return this.DecodeProgmode(context);
        }
        public ProtocolError DecodeReadout(DecodeContext context)
        {
            this._RawDataList.Clear();
            
            // Receives up to CR or the end character plus one byte after it, for example a data
            // line through its LF, and hands those bytes to the context as its buffer.
            context.SetupBuffer(context.IO.Receive(new byte[] { Characters.CR, Characters.EndCh }, 1));  // Always two bytes

            ProtocolError retErr = null;
            // only end of data
            byte b = context.PeekNextByte();
            // A line that is only the end character yields success with no datasets; DataBlock
            // then sees the end character and does not keep the line.
            if (b == Characters.EndCh)
            {
                return new ProtocolError();
            }
            // read datasets
            do
            {
                // When reached through Decode this always passes 32, because Decode comes here
                // only in readout mode.
                DataSet ds = new DataSet(context.IsReadoutMode ? 32 : DataLine.ProgrammingModeValueMax,_Progress);
                retErr = ds.Decode(context);
                if (!retErr.Success) 
                { 
                    return retErr;
                }
                this.DatasetList.Add(ds);
                // The loop stops before CR or the end character without taking it, so each DataSet
                // starts right after the previous one and the terminator is left for DataBlock.
                b = context.PeekNextByte();
            } while ((b != Characters.CR) && (b != Characters.EndCh));
            return new ProtocolError();
        }
        /// <summary>
        /// Reads and checks IEC-Stream for line.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ProtocolError DecodeProgmode(DecodeContext context)
        {
            this._RawDataList.Clear();
            // Receives until CR, EOT or ETX plus one byte, which is the LF after CR or the BCC
            // after EOT or ETX.
            context.SetupBuffer(context.IO.Receive(new byte[] { Characters.CR, Characters.EOT, Characters.ETX }, 1));  // Always two bytes

            ProtocolError retErr = null;
            byte b = context.PeekNextByte();
            // A line that starts with ACK, SOH, NAK or ETX carries no data, so success is returned
            // with an empty list and the caller inspects that byte.
            if ((b == Characters.ACK) 
                || (b == Characters.SOH)
                || (b == Characters.NAK)
                || (b == Characters.SOH)
                || (b == Characters.ETX)) { return new ProtocolError(); }
            if (b == Characters.STX)
            {
                // STX is consumed before checksum accumulation is switched on, so it stays outside
                // the sum.
                context.GetNextByte(this._RawDataList);
                context.CalcChecksum = true;
            }
            // read datasets
            do
            {
                // When reached through Decode this always passes ProgrammingModeValueMax.
                DataSet ds = new DataSet(context.IsReadoutMode ? 32 : DataLine.ProgrammingModeValueMax,_Progress);
                retErr = ds.Decode(context);
                if (!retErr.Success)
                {
                    return retErr;
                }
                this.DatasetList.Add(ds);
                // Stops on CR, EOT or ETX and leaves that byte for DataBlock or ADataMessage.
                b = context.PeekNextByte();
            } while ((b != Characters.CR) && ((b != Characters.EOT) && (b != Characters.ETX)));   // checksum
            return new ProtocolError();
        }
        /// <summary>
        /// String Representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each dataset's text is followed by one space, so the result has a trailing space and
            // is empty for an empty line.
            StringBuilder sb = new StringBuilder();
            foreach (var ds in this.DatasetList)
            {
                sb.AppendFormat("{0} ", ds.ToString());
            }
            return sb.ToString();
        }
        #endregion

    }

}
