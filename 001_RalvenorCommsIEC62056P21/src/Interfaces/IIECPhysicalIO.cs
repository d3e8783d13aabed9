/*
 * Contract for the byte link to a meter, configured through Setup with an IOContextBase and a
 * progress sink, with open, close and state checks. Sending goes through Transmit or
 * TransmitAsync, each returning an int. Reading returns one byte, a peeked byte, or an array
 * bounded by one end byte, by any of several end bytes, or by a fixed count, and SetParameter,
 * CalculateTransmitTime and Wait cover settings and timing.
 */
using System.Threading.Tasks;
using Ralvenor.Comms.IEC62056P21.Models;

namespace Ralvenor.Comms.IEC62056P21.Interfaces
{
    public interface IIECPhysicalIO
    {
        void Setup(IOContextBase context, System.IProgress<PgData> progress);
        IOContextBase IOContext { get; }
        void OpenCommunication();
        Task OpenCommunicationAsync();
        void CloseCommunication();
        bool IsAvailable { get; }
        bool IsOpen { get; }
        Task<int> TransmitAsync(byte[] bytes);
        int Transmit(byte[] bytes);
        byte ReceiveOneByte();
        byte PeekOneByte();
        byte[] Receive(byte endChar, int charsAfterEnd);
        byte[] Receive(byte[] endChars, int charsAfterEnd);
        byte[] Receive(int numberOfBytes);
        Task<byte> ReceiveOneByteAsync();
        Task<byte[]> ReceiveAsync(byte endChar, int charsAfterEnd);
        Task<byte[]> ReceiveAsync(byte[] endChars, int charsAfterEnd);
        void SetParameter(string name, string value);
        double CalculateTransmitTime(int bitsPsecond, int numberOfBytes);
        void Wait(int timeMS);
    }
}
