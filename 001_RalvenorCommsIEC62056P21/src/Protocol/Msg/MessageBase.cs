/*
 * Common base for the protocol messages. It holds the progress sink each message passes in and the
 * list of raw bytes the message last encoded or decoded. RawData returns a copy of that list, and
 * ToString renders it through Utilities.BuildPrintableString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvenor.Comms.IEC62056P21.Protocol.Msg
{
    public class MessageBase
    {
        protected System.IProgress<PgData> _Progress;
        protected List<byte> _RawDataList;
        public byte[] RawData
        {
            get
            {
                return _RawDataList.ToArray();
            }
        }

        public MessageBase(System.IProgress<PgData> progress)
        {
            _Progress = progress;
            _RawDataList = new List<byte>();
        }

        /// <summary>
        /// Returns a printable string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Utilities.BuildPrintableString(RawData);
        }
    }
}
