/*
 * Holds one data set, an address, a value in parentheses and an optional unit after a star, and
 * turns it into bytes and back. The Address, Value and Unit setters check their input through
 * Utilities and throw IECProtocolException on failure. The decode methods run the same checks but
 * return the ProtocolError and write the backing fields directly. Decode picks readout or
 * programming-mode parsing from the shared DecodeContext. Every byte a decoder consumes, and every
 * byte Encode produces, is also kept in the inherited raw data list.
 */
using System.Collections.Generic;
using Ralvenor.Comms.IEC62056P21.Properties;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class DataSet : MessageBase, Interfaces.IMessage
    {
        /// <summary>
        /// Limit handed to Utilities.CheckDataSetValue on every value check, both in the Value
        /// setter and in decoding; it is 32 unless a constructor is given another.
        /// </summary>
        public int MaxValueLength { get; protected set; }

        /// <summary>
        /// Backing fields that the decoders write directly, so a failed check there is returned
        /// rather than thrown.
        /// </summary>
        protected string _Address;
        protected string _Value;
        protected string _Unit;

        /// <summary>
        /// Starts with empty strings, so Encode with nothing else set gives just the two
        /// parentheses: "()".
        /// </summary>
        public DataSet(System.IProgress<PgData> progress)
            : base(progress)
        {
            Address = string.Empty;
            Value = string.Empty;
            Unit = string.Empty;
            MaxValueLength = 32;
        }

        /// <summary>
        /// Sets only the length limit; the three text fields are left for a decoder or the setters
        /// to fill.
        /// </summary>
        public DataSet(int maxValueLength, System.IProgress<PgData> progress)
            : base(progress)
        {
            MaxValueLength = maxValueLength;
        }

        public DataSet(string address, string value, string unit, System.IProgress<PgData> progress)
            : base(progress)
        {
            // The limit is set before Value because the Value setter checks against
            // MaxValueLength; in the other order the check would run against the default of 0.
            MaxValueLength = 32;
            Address = address;
            Value = value;
            Unit = unit;
        }

        public DataSet(string address, string value, string unit, int maxValueLength, System.IProgress<PgData> progress)
            : base(progress)
        {
            // Set first for the same reason: the Value setter two lines down reads it.
            MaxValueLength = maxValueLength;
            Address = address;
            Value = value;
            Unit = unit;
        }

        public string Address
        {
            get
            {
                return _Address;
            }

            set
            {
                // A failing check throws and leaves the previous address in place; Value and Unit
                // behave the same way.
                ProtocolError err = Utilities.CheckDataSetAddress(value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Address = value;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }

            set
            {
                // Checked against the MaxValueLength current at assignment, so a later change of
                // the limit does not recheck a value already stored.
                ProtocolError err = Utilities.CheckDataSetValue(value, MaxValueLength);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Value = value;
            }
        }

        public string Unit
        {
            get
            {
                return _Unit;
            }

            set
            {
                ProtocolError err = Utilities.CheckDataSetUnit(value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Unit = value;
            }
        }

        /// <summary>
        /// RDataMessage.Decode sets IsReadoutMode to true before its data block is read; the
        /// programming-mode messages here do not set it.
        /// </summary>
        public ProtocolError Decode(DecodeContext context)
        {
            if (context.IsReadoutMode)
            {
                return this.DecodeReadout(context);
            }
            else
            {
                return this.DecodeProgmode(context);
            }
        }

        /// <summary>
        /// Parses address(value*unit) from the context stream, where each of the three parts may be
        /// empty. Example: 1.8.0(123.4*kWh) gives Address 1.8.0, Value 123.4 and Unit kWh. A line
        /// that reaches CR before any opening parenthesis ends the data set with only an address.
        /// </summary>
        public ProtocolError DecodeReadout(DecodeContext context)
        {
            // Raw bytes start fresh for each data set; GetNextByte appends to them and also feeds
            // the BCC while checksum counting is on.
            _RawDataList.Clear();
            byte nextByte = 0x00;
            // Peeking rather than reading leaves the terminating '(' or CR in the stream for the
            // steps below.
            byte peekedByte = context.PeekNextByte();
            if ((peekedByte != Characters.PARO) && (peekedByte != Characters.CR))
            {
                List<byte> byteListAddress = new List<byte>();
                while ((peekedByte != Characters.PARO) && (peekedByte != Characters.CR))
                {
                    nextByte = context.GetNextByte(_RawDataList);
                    byteListAddress.Add(nextByte);

                    peekedByte = context.PeekNextByte();
                }

                string strAddr = System.Text.Encoding.ASCII.GetString(byteListAddress.ToArray());
                ProtocolError err = Utilities.CheckDataSetAddress(strAddr);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Address = strAddr;
                }
            }

            // A CR right after the address ends the data set successfully without consuming the
            // CR, so the caller reads it next; Value and Unit keep whatever they held before.
            if (peekedByte == Characters.CR)
            {
                return new ProtocolError();
            }

            nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.PARO)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.PARO, nextByte) };
            }

            // The first byte after '(' decides the case: ')' means an empty value, '*' means no
            // value but a unit, and anything else starts a value that runs to the next ')' or '*'.
            nextByte = context.GetNextByte(_RawDataList);
            if ((nextByte != Characters.PARC) && (nextByte != Characters.STAR))
            {
                List<byte> byteListValue = new List<byte>();
                while ((nextByte != Characters.PARC) && (nextByte != Characters.STAR))
                {
                    byteListValue.Add(nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string strValue = System.Text.Encoding.ASCII.GetString(byteListValue.ToArray());
                // The length check runs only after the whole value is read, so an over-long value
                // is consumed up to its delimiter before the error is returned.
                ProtocolError err = Utilities.CheckDataSetValue(strValue, MaxValueLength);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Value = strValue;
                }
            }

            if (nextByte == Characters.STAR)
            {
                List<byte> byteListUnit = new List<byte>();

                // The unit has no other stop byte than ')'; without one, reading continues until
                // the stream ends and GetNextByte throws.
                nextByte = context.GetNextByte(_RawDataList);
                while (nextByte != Characters.PARC)
                {                  
                    byteListUnit.Add(nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string strUnit = System.Text.Encoding.ASCII.GetString(byteListUnit.ToArray());
                ProtocolError err = Utilities.CheckDataSetUnit(strUnit);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Unit = strUnit;
                }
            }

            if (nextByte != Characters.PARC)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.PARC, nextByte) };
            }

            return new ProtocolError();
        }

        /// <summary>
        /// Same grammar as DecodeReadout, except that the first byte is read rather than peeked,
        /// the address ends only at '(' and CR has no special meaning. Example: 96.1.0(ABC) puts
        /// 96.1.0 into Address and ABC into Value.
        /// </summary>
        public ProtocolError DecodeProgmode(DecodeContext context)
        {
            _RawDataList.Clear();

            int nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.PARO)
            {
                List<byte> byteListAddress = new List<byte>();

                while (nextByte != Characters.PARO)
                {
                    byteListAddress.Add((byte)nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string strAddr = System.Text.Encoding.ASCII.GetString(byteListAddress.ToArray());
                ProtocolError err = Utilities.CheckDataSetAddress(strAddr);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Address = strAddr;
                }
            }

            if (nextByte != Characters.PARO)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.PARO, nextByte) };
            }

            nextByte = context.GetNextByte(_RawDataList);
            if ((nextByte != Characters.PARC) && (nextByte != Characters.STAR))
            {
                List<byte> byteListValue = new List<byte>();
                while ((nextByte != Characters.PARC) && (nextByte != Characters.STAR))
                {
                    byteListValue.Add((byte)nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string strValue = System.Text.Encoding.ASCII.GetString(byteListValue.ToArray());
                ProtocolError err = Utilities.CheckDataSetValue(strValue, MaxValueLength);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Value = strValue;
                }
            }

            if (nextByte == Characters.STAR)
            {
                List<byte> byteListUnit = new List<byte>();
                nextByte = context.GetNextByte(_RawDataList);
                while (nextByte != Characters.PARC)
                {
                    byteListUnit.Add((byte)nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string strUnit = System.Text.Encoding.ASCII.GetString(byteListUnit.ToArray());
                ProtocolError err = Utilities.CheckDataSetUnit(strUnit);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    _Unit = strUnit;
                }
            }

            if (nextByte != Characters.PARC)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.PARC, nextByte) };
            }

            return new ProtocolError();
        }

        /// <summary>
        /// Writes Address, '(', Value, an optional '*' with Unit, then ')'; empty parts are left
        /// out but the parentheses never are. Example: Address 1.8.0, Value 5 and an empty Unit
        /// give 1.8.0(5). The same bytes replace the raw data list.
        /// </summary>
        public byte[] Encode()
        {
            _RawDataList.Clear();
            List<byte> writeBuffer = new List<byte>();
            if (!string.IsNullOrEmpty(Address))
            {
                writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Address));
            }

            writeBuffer.Add(Characters.PARO);
            if (!string.IsNullOrEmpty(Value))
            {
                writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Value));
            }

            if (!string.IsNullOrEmpty(Unit))
            {
                writeBuffer.Add(Characters.STAR);
                writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Unit));
            }

            writeBuffer.Add(Characters.PARC);

            _RawDataList.AddRange(writeBuffer.ToArray());

            return writeBuffer.ToArray();
        }

        /// <summary>
        /// Returns a string representing the data set.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With no unit the star is left out, matching what Encode writes.
            if (string.IsNullOrEmpty(Unit))
            {
                return string.Format("{0}({1})", this.Address, this.Value, this.Unit);
            }
            else
            {
                // "*" separates value and unit, as in the encoded form.
                return string.Format("{0}({1}*{2})", this.Address, this.Value, this.Unit);
            }
        }
    }
}
