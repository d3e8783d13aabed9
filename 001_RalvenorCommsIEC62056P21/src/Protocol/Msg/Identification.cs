/*
 * Parses and builds the identification line: a start character, three manufacturer characters, the
 * baud rate character Z, an optional escape character with W, an identifier, then CR LF. Decode
 * pulls the whole line from IO into the context stream, checks each field through Utilities and
 * returns the first failing ProtocolError. The property setters run the same checks but throw.
 * ProtocolMode must be known before Z is checked; when it is Auto, decoding derives it from Z.
 */
using Ralvenor.Comms.IEC62056P21.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class Identification : MessageBase, Interfaces.IMessage
    {
        /// <summary>
        /// True when the third manufacturer character is lower case; Decode only ever sets it to
        /// true, never back to false.
        /// </summary>
        public bool IsReactionTime20Ms { get; set; }

        public bool IsEscape { get; set; }

        /// <summary>
        /// The decoded line with CR and LF removed; only Decode sets it, so an instance built from
        /// values keeps it null.
        /// </summary>
        public string FullIdentifier { get; private set; }

        protected string _Manufacturer;
        public string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }

            set
            {
                ProtocolError err = Utilities.CheckManufacturer(value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Manufacturer = value;
            }
        }

        protected ProtocolModes _ProtocolMode;
        public ProtocolModes ProtocolMode
        {
            get
            {
                return _ProtocolMode;
            }

            set
            {
                _ProtocolMode = value;
            }
        }

        protected string _Identifier;
        public string Identifier
        {
            get
            {
                return _Identifier;
            }

            set
            {
                // The identifier rule depends on IsEscape, so IsEscape must be set before
                // Identifier is assigned.
                ProtocolError err = Utilities.CheckIdentifier(IsEscape, value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Identifier = value;
            }
        }

        protected char _Z;
        public char Z
        {
            get
            {
                return _Z;
            }

            set
            {
                // Whether Z is valid depends on ProtocolMode, which must therefore be set first.
                ProtocolError err = Utilities.CheckBaudrateChar(this.ProtocolMode, value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _Z = value;
            }
        }

        protected char _W;
        public char W
        {
            get
            {
                return _W;
            }

            set
            {
                ProtocolError err = Utilities.CheckEscapeCharW(value);
                if (err.Error != Errors.Success)
                {
                    throw new IECProtocolException(err);
                }

                _W = value;
            }
        }

        public Identification(
            ProtocolModes protocollMode,
            string manufacturer, char z, char w,
            string identifier, System.IProgress<PgData> progress)
            : base(progress)
        {
            // Written to the field before the Z setter below runs, because that setter checks
            // against it.
            _ProtocolMode = protocollMode;
            this.Manufacturer = manufacturer;
            // Reads the manufacturer just stored, so Manufacturer must be assigned on the line
            // before.
            this.IsReactionTime20Ms = char.IsLower(this.Manufacturer[2]);
            this.Z = z;
            // A w of 0 means no escape part: W stays 0 and IsEscape false, so Encode writes no
            // escape bytes. IsEscape is set before Identifier because the identifier check depends
            // on it.
            if (w > 0x00)
            {
                this.W = w;
                IsEscape = true;
            }

            this.Identifier = identifier;
        }

        public Identification(ProtocolModes protocollMode, System.IProgress<PgData> progress)
            : base(progress)
        {
            this.ProtocolMode = protocollMode;
        }

        public ProtocolError Decode(DecodeContext context)
        {
            // Receives the whole line up to LF in one go.
            context.SetupBuffer(context.IO.Receive(Characters.LF, 0));
            // Raw data is cleared only after the line has arrived, and each byte read below is
            // appended to it; FullIdentifier is built from those bytes.
            _RawDataList.Clear();
            byte nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.StartCh)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.StartCh, nextByte) };
            }

            // Exactly three bytes are taken as the manufacturer code, with no delimiter check;
            // CheckManufacturer judges them.
            byte[] manufacturerCode = new byte[3];
            for (int i = 0; i < 3; i++)
            {
                manufacturerCode[i] = context.GetNextByte(_RawDataList);
            }

            string manu = System.Text.Encoding.ASCII.GetString(manufacturerCode);
            ProtocolError err = Utilities.CheckManufacturer(manu);
            if (err.Error != Errors.Success)
            {
                return err;
            }
            else
            {
                this._Manufacturer = manu;
                if (char.IsLower(_Manufacturer[2]))
                {
                    IsReactionTime20Ms = true;
                }
            }

            nextByte = context.GetNextByte(_RawDataList);
            // In Auto mode the mode is derived from Z first, so the check below runs against the
            // derived mode.
            if (this.ProtocolMode == ProtocolModes.Auto)
            {
                this.ProtocolMode = Utilities.GetProtocolMode((char)nextByte);
            }

            err = Utilities.CheckBaudrateChar(this.ProtocolMode, (char)nextByte);
            if (err.Error != Errors.Success)
            {
                return err;
            }
            else
            {
                this._Z = (char)nextByte;
            }

            nextByte = context.GetNextByte(_RawDataList);

            // The escape part is optional: only when the byte after Z is EscCh is the next byte
            // read as W.
            if (nextByte == Characters.EscCh)
            {
                IsEscape = true;
                nextByte = context.GetNextByte(_RawDataList);
                err = Utilities.CheckEscapeCharW((char)nextByte);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    this._W = (char)nextByte;
                }

                nextByte = context.GetNextByte(_RawDataList);
            }

            // The first identifier byte is already in hand, so it is added before the loop reads
            // on to CR. If CR follows directly, Identifier keeps its previous value.
            if (nextByte != Characters.CR)
            {
                List<byte> identBuffer = new List<byte>();
                identBuffer.Add(nextByte);

                nextByte = context.GetNextByte(_RawDataList);
                while (nextByte != Characters.CR)
                {
                    identBuffer.Add(nextByte);
                    nextByte = context.GetNextByte(_RawDataList);
                }

                string identifier = System.Text.Encoding.ASCII.GetString(identBuffer.ToArray());
                err = Utilities.CheckIdentifier(IsEscape, identifier);
                if (err.Error != Errors.Success)
                {
                    return err;
                }
                else
                {
                    this._Identifier = identifier;
                }
            }

            if (nextByte != Characters.CR)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.CR, nextByte) };
            }

            nextByte = context.GetNextByte(_RawDataList);
            if (nextByte != Characters.LF)
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Resources.ProtocolError_UnexpectedByte, Characters.LF, nextByte) };
            }

            // Example: the raw bytes StartCh, manufacturer, Z, identifier, CR, LF become a string
            // of the same characters without CR and LF, with the start character still included.
            FullIdentifier = System.Text.Encoding.ASCII.GetString(_RawDataList.ToArray()).Replace("\n", "").Replace("\r", "");
            return new ProtocolError();
        }

        /// <summary>
        /// Writes the fields in the order Decode reads them, and includes the escape pair only when
        /// IsEscape is set.
        /// </summary>
        public byte[] Encode()
        {
            _RawDataList.Clear();

            List<byte> writeBuffer = new List<byte>();
            writeBuffer.Add(Characters.StartCh);
            writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Manufacturer));
            writeBuffer.Add((byte)this.Z); 
            if (IsEscape)
            {
                writeBuffer.Add(Characters.EscCh);
                writeBuffer.Add((byte)W);
            }

            writeBuffer.AddRange(System.Text.Encoding.ASCII.GetBytes(Identifier));

            writeBuffer.Add(Characters.CR);
            writeBuffer.Add(Characters.LF);
            _RawDataList.AddRange(writeBuffer.ToArray());
            return writeBuffer.ToArray();
        }

        /// <summary>
        /// Returns a string that represents the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A W of 0 prints as a space, so the output still shows a W= field.
            string localW = W == 0 ? ' ' + "" : W + "";

            return string.Format(
                "{0} {1} {2} Z={3} W={4}", this.Manufacturer, this.Identifier, this.ProtocolMode.ToString(), 
                Z, localW);
        }
    }
}
