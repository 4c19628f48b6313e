/*
 * Per-node counterpart to the comm services. Each instance is bound to one node through Id and
 * Node, so its methods take no node argument. OnMessageReceived feeds the node its incoming CAN
 * frames, and Read and Write take parameter properties instead of a string id.
 */
using CommServices.Services.VCIs;
using BraviMex.Models;
using System.Collections.Generic;

namespace BraviMex.Services.Comms
{
    internal interface IBP74ENodeService
    {
        byte Id { get; }
        BP74ENode Node { get; }

        void OnMessageReceived(CANMessageEx messageEx);
        Common.Models.ParameterValue Read(string id, MetadataServices.Models.ParameterProperties properties);
        List<BP74EJ1939DTC> ReadJ1939ActiveDTC();
        List<BP74EJ1939DTC> ReadJ1939InactiveDTC();
        List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame();
        bool EnterDiagnosticSession();
        bool ExitDiagnosticSession();
        bool Write(MetadataServices.Models.ParameterProperties properties, byte[] data);
        bool Unlock();
        bool Lock();
    }
}
