/*
 * The data service that sits over the comm layers. It merges their node tracking, raw CAN traffic,
 * PDO events, J1939 diagnostics, SDO requests and reflash behind one node-addressed interface.
 * IBP74EMonitorService adds parameter monitoring, with change notification and a callback.
 */
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using BraviMex.Models;
using BraviMex.Services.Comms;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraviMex.Services
{
    internal interface IBP74EDataService : IDataService
    {
        event EventHandler<EventArgs> ActiveNodesChanged;

        /// <summary>
        /// A set, unlike the List on IBP74ECommService, so membership and duplicates follow
        /// BP74ENode's equality.
        /// </summary>
        HashSet<BP74ENode> ActiveNodes { get; }

        event EventHandler<CANOpenMessage> PDOMessageReceived;

        event EventHandler<MessageReceivedEventArgs> RawCANMessageReceived;

        /// <summary>
        /// Declared with new, so a call made through IBP74EDataService binds here rather than to
        /// any same-signature member inherited from IDataService.
        /// </summary>
        new IParameter Read(string id, byte nodeId, ReadWriteFlags flags);
        new bool Write(string id, byte nodeId, byte[] data, ReadWriteFlags flags);
        List<BP74EJ1939DTC> ReadJ1939ActiveDTC(byte nodeId);
        List<BP74EJ1939DTC> ReadJ1939InactiveDTC(byte nodeId);
        List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame(byte nodeId);
        void EnterDiagnosticSessionForAllNodes();
        void ExitDiagnosticSessionForAllNodes();
        /// <summary>
        /// Uses the same defaults as the CANopen comm service: 1000 for waitTime and false for
        /// forceSend.
        /// </summary>
        bool ExecuteSODRequest(CANOpenMessage message, int waitTime = 1000, bool forceSend = false);
        bool ReflashFW(byte nodeId, byte[] data, ushort crcCalculated);
        byte[] ReadPDO(byte node, PDORequestType requestType);
        void SuspendCANOpenCommunication();
        void ResumeCANOpenCommunication();
        void SendRawCANMessage(CANMessageEx message);
    }

    internal interface IBP74EMonitorService : IMonitorService, IFeatureService, INotifyPropertyChanged
    {
        /// <summary>
        /// There are two overloads: one takes a parameter id and the other an existing IParameter,
        /// both for a given node.
        /// </summary>
        bool AddParameter(string id, byte nodeId);
        bool AddParameter(IParameter parameter, byte nodeId);
        void SetMonitorCallback(Action callback);
    }
}
