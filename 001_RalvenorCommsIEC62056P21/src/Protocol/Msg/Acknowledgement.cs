/*
 * Builds and parses a six-byte frame: ACK, then the characters V, Z and Y, then CR LF. Encode
 * writes these bytes from the properties, whose setters check each character and throw
 * IECProtocolException on a bad one. Decode reads the same layout from a DecodeContext and applies
 * the same checks, but it returns a ProtocolError instead of throwing and writes the backing
 * fields directly. The protocol mode decides which Z characters are valid; in Auto mode, Decode
 * replaces it with the mode derived from the received Z.
 */
namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    using System;
    using System.Collections.Generic;
    using Ralvenor.Comms.IEC62056P21.Protocol;
    using Ralvenor.Comms.IEC62056P21.Properties;

    public class Acknowledgement : MessageBase, Interfaces.IMessage
    {
        #region member
        /// <summary>
        /// Mode used to validate Z; Decode replaces Auto with a concrete mode.
        /// </summary>
        protected ProtocolModes _ProtocolMode;
        protected char _V;
        protected char _Z;
        protected char _Y;
        protected char _BaudrateChar;
        #endregion

        #region ctor
        /// <summary>
        /// Used for decoding: V, Z, Y and the mode stay at their defaults until Decode fills them.
        /// </summary>
        public Acknowledgement(IProgress<PgData> progress) : base(progress)
        {
        }

        public Acknowledgement(ProtocolModes protocolMode, char v, char z, char y, IProgress<PgData> progress)
            : base(progress)
        {
            // ProtocolMode is assigned before Z because the Z setter validates against it; in the
            // other order, Z would be checked against the default mode.
            this.ProtocolMode = protocolMode;
            this.Z = z;
            this.V = v;
            this.Y = y;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Protected, so outside code can set the mode only through the constructor.
        /// </summary>
        protected ProtocolModes ProtocolMode
        {
            get
            {
                return this._ProtocolMode;
            }
            set
            {
                this._ProtocolMode = value;
            }
        }
        public char V
        {
            get
            {
                return this._V;
            }
            set
            {
                // An invalid value throws here and leaves the stored character unchanged.
                ProtocolError err = Utilities.CheckProtocolControlCharV(value);
                if (err.Error != Errors.Success) { throw new IECProtocolException(err); }
                this._V = value;
            }
        }
        public char Z
        {
            get
            {
                return this._Z;
            }
            set
            {
                // Validity depends on ProtocolMode, so the same character can pass in one mode and
                // throw in another.
                ProtocolError err = Utilities.CheckBaudrateChar(this.ProtocolMode, value);
                if (!err.Success) { throw new IECProtocolException(err); }
                this._Z = value;
            }
        }
        public char Y
        {
            get
            {
                return this._Y;
            }
            set
            {
                ProtocolError err = Utilities.CheckModeControlCharY(value);
                if (err.Error != Errors.Success) { throw new IECProtocolException(err); }
                this._Y = value;
            }
        }
        public char BaudrateChar
        {
            get
            {
                return this._BaudrateChar;
            }
            set
            {
                this._BaudrateChar = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Reads and checks IEC-Stream for Acknowledgment.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public ProtocolError Decode(DecodeContext context)
        {
            // After clearing, _RawDataList holds exactly the bytes of this frame as they are read.
            this._RawDataList.Clear();
            int b = context.GetNextByte(_RawDataList);
            // A wrong first byte ends decoding with UnexpectedByte, and nothing further is read.
            if (b != Characters.ACK)
            {
                return new ProtocolError { Error = Errors.UnexpectedByte, Message = String.Format(Ralvenor.Comms.IEC62056P21.Properties.Resources.ProtocolError_UnexpectedByte, Characters.ACK, b) };
            }
            b = context.GetNextByte(_RawDataList);
            ProtocolError err = Utilities.CheckProtocolControlCharV((char)b);
            if (!err.Success) 
            {
                return err;
            }
            // The backing field is written directly, so a bad character reaches the caller as a
            // returned error rather than as an exception from a setter.
            this._V = (char)b;
            b = context.GetNextByte(_RawDataList);
            // In Auto mode the mode is taken from the received Z before Z is checked, so Z is
            // validated against the mode it selected; afterwards this instance is no longer in
            // Auto mode.
            if ((this.ProtocolMode == ProtocolModes.Auto) ) 
            {
                        this.ProtocolMode = Utilities.GetProtocolMode((char)b);                        
            }
            err = Utilities.CheckBaudrateChar(this._ProtocolMode, (char)b);
            if (!err.Success) 
            {
                return err;
            }
            this._Z = (char)b;
            b = context.GetNextByte(_RawDataList);
            err = Utilities.CheckModeControlCharY((char)b);
            if (!err.Success) 
            {
                return err;
            }
            this._Y = (char)b;
            b = context.GetNextByte(_RawDataList);
            // A wrong CR and a wrong LF both report CharacterMissing with the same resource text.
            if (b != Characters.CR) 
            {
                return new ProtocolError { Error = Errors.CharacterMissing, Message = Ralvenor.Comms.IEC62056P21.Properties.Resources.Request_Decode_Missing_StartChar };
            }
            b = context.GetNextByte(_RawDataList);
            if (b != Characters.LF) 
            {
                return new ProtocolError { Error = Errors.CharacterMissing, Message = Ralvenor.Comms.IEC62056P21.Properties.Resources.Request_Decode_Missing_StartChar };
            }            
            return new ProtocolError();
        }

        /// <summary>
        /// Create data for acknowledgement
        /// </summary>
        /// <returns></returns>
        public byte[] Encode()
        {
            // After encoding, _RawDataList holds only the bytes of this call.
            this._RawDataList.Clear();
            byte[] ret = new byte[6];  // Acknowledgment + V + Z + Y + CR + LF
            ret[0] = Characters.ACK;
            // Each character is cast to one byte; an instance built without V, Z and Y sends zero
            // bytes in those positions.
            ret[1] = (byte)this.V;
            ret[2] = (byte)this.Z;
            ret[3] = (byte)this.Y;
            ret[4] = Characters.CR;
            ret[5] = Characters.LF;
            _RawDataList.AddRange(ret);
            return ret;
        }

        /// <summary>
        /// Build string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // After an Auto decode, the mode shown is the derived one.
            return String.Format("Acknowledge {0} V={1} Z={2} Y={3}",this.ProtocolMode.ToString(),V,Z,Y);
        }
        #endregion
    }
    
}
