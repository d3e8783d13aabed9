/*
 * Contract for turning client operations into script text. CreateNew takes version and firmware
 * strings. Each Record method takes a description and an IECPTContext, followed by operands shaped
 * like the matching IIECClient call: RO has none, R1 has an address and an int count, and R5, R6
 * and W5 add a tag. IsRecording is read-write, and TextRecordedEvent passes RecorderEventArgs to
 * listeners.
 */
using System;
using Ralvenor.Comms.IEC62056P21.Client;

namespace Ralvenor.Comms.IEC62056P21.Script.Interfaces
{
    public interface IIECScriptRecorder
    {        
        event EventHandler<RecorderEventArgs> TextRecordedEvent;
        bool IsRecording { get; set; }
        void CreateNew(string version, string firmware);
        void RecordRO(string description, IECPTContext pc);
        void RecordR1(string description, IECPTContext pc, string address, int count);
        void RecordR2(string description, IECPTContext pc, string address, string data);
        void RecordR4(string description, IECPTContext pc, string address, string data);
        void RecordR5(string description, IECPTContext pc, string address, string data, string tag);
        void RecordR6(string description, IECPTContext pc, string address, string data, string tag);
        void RecordW1(string description, IECPTContext pc, string address, string data);
        void RecordW2(string description, IECPTContext pc, string address, string data);
        void RecordW4(string description, IECPTContext pc, string address, string data);
        void RecordW5(string description, IECPTContext pc, string address, string data, string tag);
        void RecordE2(string description, IECPTContext pc, string address, string data);

    }
}
