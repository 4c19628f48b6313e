/*
 * J1939 variant of the comm service. It sends raw messages and returns active DTCs, inactive DTCs
 * and freeze frames for a node id.
 */
using CommServices.Services.VCIs;
using BraviMex.Models;
using System.Collections.Generic;

namespace BraviMex.Services.Comms
{
    public interface IBP74EJ1939CommService : IBP74ECommService
    {
        void SendRequest(CANMessageEx message);
        List<BP74EJ1939DTC> ReadJ1939ActiveDTC(byte nodeId);
        List<BP74EJ1939DTC> ReadJ1939InactiveDTC(byte nodeId);
        List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame(byte nodeId);
    }
}
