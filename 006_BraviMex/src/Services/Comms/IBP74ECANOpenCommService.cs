/*
 * CANopen-specific operations added on top of the shared comm service: SDO requests, PDO reads and
 * the matching event, firmware reflash, and suspending or resuming the CANopen traffic.
 */
using CommServices.Services.VCIs;
using BraviMex.Models;
using System;

namespace BraviMex.Services.Comms
{
    internal interface IBP74ECANOpenCommService : IBP74ECommService
    {
        void SendRequest(CANMessageEx message);
        /// <summary>
        /// waitTime defaults to 1000 and forceSend to false, so callers that only pass the message
        /// use those values.
        /// </summary>
        bool ExecuteSODRequest(CANOpenMessage message, int waitTime = 1000, bool forceSend = false);
        bool ReflashFW(byte nodeId, byte[] data, ushort crcCalculated);
        byte[] ReadPDO(byte node, PDORequestType requestType);
        event EventHandler<CANOpenMessage> PDOMessageReceived;
        void SuspendCANOpenCommunication();
        void ResumeCANOpenCommunication();
    }
}
