using CommServices.Services.VCIs;
using BraviMex.Models;
using System;

namespace BraviMex.Services.Comms
{
    // Methods and events on the comm service that can also run on node services
    internal interface IBP74ECANOpenNodeService : IBP74ENodeService
    {
        /// <summary>
        /// The caller supplies the expected CRC with the image.
        /// </summary>
        bool ReflashFW(byte[] data, ushort crcCalculated);
        /// <summary>
        /// Unlike the comm service, waitTime has no default and there is no forceSend.
        /// </summary>
        bool ExecuteSODRequest(CANOpenMessage message, int waitTime);
        byte[] ReadPDO(PDORequestType requestType);
        event EventHandler<CANOpenMessage> PDOMessageReceived;
    }
}
