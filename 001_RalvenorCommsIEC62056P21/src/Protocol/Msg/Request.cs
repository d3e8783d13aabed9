using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralvenor.Comms.IEC62056P21.Protocol.Interfaces;
using Ralvenor.Comms.IEC62056P21.Protocol.Msg;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    /// <summary>
    /// Sign-on request frame "/?address!\r\n". Encode and Decode both refill _RawDataList, so it
    /// holds only the bytes of the last frame built or read.
    /// </summary>
    public class Request : MessageBase, IMessage
    {
        /// <summary>
        /// the deviceAddress of the device that the message is directed to.
        /// </summary>
        protected string _DeviceAddress { get; set; }


        /// <summary>
        /// Gets or sets the deviceAddress of the device it's directed to
        /// </summary>
        public string DeviceAddress
        {
            get
            {
                return _DeviceAddress;
            }
            set
            {
                // Every assignment, the constructors included, goes through this check; an invalid
                // address throws IECProtocolException and the previous value is kept.
                ProtocolError resultAddress = Utilities.CheckDeviceAddress(value);
                if(resultAddress.Error != Errors.Success)
                {
                    throw new IECProtocolException(resultAddress);
                }
                _DeviceAddress = value;
            }
        }

        /// <summary>
        /// Create an instance of Request class.
        /// </summary>       
        public Request(IProgress<PgData> progress)
            : base(progress)
        {
            // An empty address is still passed through the check; ToString shows it as "any".
            DeviceAddress = "";
        }

        /// <summary>
        /// Create an instance of Request class.
        /// </summary>     
        /// <param name="deviceAddress">Address of the device the request is directed to</param>
        public Request(string deviceAddress, IProgress<PgData> progress)
            : base(progress)
        {
            DeviceAddress = deviceAddress;
        }

        public ProtocolError Decode(DecodeContext context)
        {
            //Clear the list before setting RawData
            _RawDataList.Clear();
            /*
             *  Request format is
             *  /?DEVICEADDRESS!<cr><lf>
             *
             *  So we start by looking for '/'
             */
            //Look for '/'
            int b = context.GetNextByte(_RawDataList);
            if (b != (byte)'/')
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)'/', b) };
            }
            // Look for '?'
            b = context.GetNextByte(_RawDataList);
            if (b != (byte)'?')
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)'?', b) };
            }
            //Now all up until '!' is the deviceAddress
            List<byte> addressBytes = new List<byte>();
            // get the device address
            b = context.GetNextByte(_RawDataList);
            // Every byte up to '!' is taken as address, so the frame only ends when '!' arrives or
            // GetNextByte returns something else.
            while (b != (byte)'!')
            {
                addressBytes.Add((byte)b);
                b = context.GetNextByte(_RawDataList);
            }
            // With no address bytes the stored address is left unchanged, not cleared.
            if (addressBytes.Count > 0)
            {
                string deviceAddress = Encoding.ASCII.GetString(addressBytes.ToArray());
                // Unlike the property setter, a bad address is returned as a ProtocolError instead
                // of thrown, and _DeviceAddress is left as it was.
                ProtocolError result = Utilities.CheckDeviceAddress(deviceAddress);
                if(result.Error != Errors.Success)
                {
                    return result;
                }
                // Writes the backing property directly because the address has just been checked.
                _DeviceAddress = deviceAddress;
            }
            // Look for '!'
            if (b != (byte)'!')
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)'!', b) };
            }
            // Look for '0x0D'
            b = context.GetNextByte(_RawDataList);
            if (b != (byte)'\r')
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)'\r', b) };
            }
            //Look for '0x0A'
            b = context.GetNextByte(_RawDataList);
            if (b != (byte)'\n')
            {
                return new ProtocolError() { Error = Errors.UnexpectedByte, Message = string.Format(Properties.Resources.ProtocolError_UnexpectedByte, (byte)'\n', b) };
            }
            // A ProtocolError with default fields means success.
            return new ProtocolError();
        }

        public byte[] Encode()
        {
            //Clear the list before setting RawData
            _RawDataList.Clear();
            /*
             *  Request format is
             *  /?DEVICEADDRESS!<cr><lf>
             *
             *  Request encoding is easy
             */
            byte[] deviceAddressBytes = new byte[0];
            if (!string.IsNullOrEmpty(DeviceAddress))
            {
                deviceAddressBytes = Encoding.ASCII.GetBytes(DeviceAddress);
            }
            // Five fixed bytes: '/', '?', '!', CR and LF. An address "12345" gives a 10-byte
            // frame.
            byte[] requestMessage = new byte[5 + deviceAddressBytes.Length];
            int n = 0;
            requestMessage[n++] = (byte)'/';
            requestMessage[n++] = (byte)'?';
            foreach(var b in deviceAddressBytes)
            {
                // Index n - 2 skips the two leading bytes, so n = 2 copies address byte 0.
                requestMessage[n] = deviceAddressBytes[n - 2];
                n++;
            }
            //add the other bytes
            requestMessage[n++] = (byte)'!';
            requestMessage[n++] = (byte)'\r';
            requestMessage[n++] = (byte)'\n';

            // Stores the frame as sent so _RawDataList matches the returned array.
            _RawDataList.AddRange(requestMessage);
            return requestMessage;
        }

        public override string ToString()
        {
            return string.Format("Request Device {0}",
                string.IsNullOrEmpty(DeviceAddress) ? "any" : DeviceAddress);
        }
    }
}
