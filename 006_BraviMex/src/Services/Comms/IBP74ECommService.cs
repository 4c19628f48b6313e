/*
 * Raw CAN communication plus node-level parameter read and write, diagnostic-session entry and
 * exit, and locking and unlocking of nodes. Nodes are addressed by byte id.
 */
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using Common.Models;
using BraviMex.Models;
using System.Collections.Generic;

namespace BraviMex.Services.Comms
{
    public interface IBP74ECommService : IRawCANCommService
    {
        List<BP74ENode> ActiveNodes { get; }

        ParameterValue Read(string id, byte nodeId);
        bool Write(string id, byte node, byte[] data);
        void EnterDiagnosticSessionForAllNodes();
        void ExitDiagnosticSessionForAllNodes();
        bool UnlockNode(byte node);
        bool LockNode(byte node);
    }
}
