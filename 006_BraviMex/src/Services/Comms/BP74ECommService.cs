/*
 * Issues J1939 parameter-group read requests, matches received replies to them, and picks the comm
 * service for a controller. J1939Transport keeps pending requests in a concurrent map keyed
 * "PGN_nodeAddress". Each AddRead method stores a request holding an unset ManualResetEvent, sends
 * it on a background task, and returns the request for the caller to wait on. ProcessRxMessage
 * builds the same key from a received frame, attaches the data, removes the entry and sets the
 * event.
 */
using BaseServices.Services;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using Applications.Core;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraviMex.Services.Comms
{
    /// <summary>
    /// Event payload pairing a CANopen node id with its new device state; both values are fixed at
    /// construction by the private setters.
    /// </summary>
    internal class CANOpenDeviceStateChangedEventArgs : EventArgs
    {
        internal CANOpenDeviceState DeviceState { get; private set; }
        internal int NodeId { get; private set; }

        public CANOpenDeviceStateChangedEventArgs(int nodeId, CANOpenDeviceState deviceState)
        {
            NodeId = nodeId;
            DeviceState = deviceState;
        }
    }

    internal class J1939Transport
    {
        private readonly IBP74EJ1939CommService _j1939CommService;

        private readonly ConcurrentDictionary<string, BraviMex.Models.J1939ReadRequest> _responseMessages;

        public J1939Transport(IBP74EJ1939CommService commService)
        {
            _j1939CommService = commService;
            _responseMessages = new ConcurrentDictionary<string, Models.J1939ReadRequest>();
        }

        public BraviMex.Models.J1939ReadRequest AddReadRequest(byte nodeId, BraviMex.Models.J1939ParameterProperties properties)
        {
            try
            {
                var message = new J1939Message(6, 234, nodeId, 250, false, 0);

                var ParamGroup = new byte[3];
                // Only the low three bytes of the PGN go into the payload, in the byte order
                // BitConverter uses; on a little-endian machine PGN 65262 (0xFEEE) yields EE FE
                // 00.
                var bytearray = BitConverter.GetBytes(properties.PGN);
                for (int i = 0; i < 3; i++)
                {
                    ParamGroup[i] = bytearray[i];
                }
                var newmessage = new J1939Message(new CANMessageEx(message.Id, ParamGroup));
                return AddReadRequest(newmessage, properties);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERROR);
            }
            return null;
        }

        public BraviMex.Models.J1939ReadRequest AddReadRequest(J1939Message message,  BraviMex.Models.J1939ParameterProperties properties)
        {
            try
            {
                // This key must equal the one ProcessRxMessage builds from the reply, whose source
                // address is the node the request went to.
                var key = string.Format("{0}_{1}", properties.PGN, message.DestinationAddress);

                var request = new BraviMex.Models.J1939ReadRequest
                {
                    Message = message,
                    ResetEvent = new System.Threading.ManualResetEvent(false)
                };

                // A second request for the same PGN and node replaces the earlier entry, so only
                // the newest request object is completed by a reply.
                _responseMessages.AddOrUpdate(key, request, (k, v) => request);

                // The request is stored before the send starts, so a reply that arrives quickly
                // still finds it; the send runs on its own task and this method does not wait for
                // it.
                Task.Factory.StartNew(() =>
                {
                    _j1939CommService.SendRequest(request.Message);
                    return true;
                });

                return request;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERROR);
            }
            return null;
        }

        public BraviMex.Models.J1939ReadRequest AddReadPGNRequest(byte nodeId, uint pgn)
        {
            try
            {
                var message = new J1939Message(6, 234, nodeId, 250, false, 0);

                var ParamGroup = new byte[3];
                var bytearray = BitConverter.GetBytes(pgn);
                for (int i = 0; i < 3; i++)
                {
                    ParamGroup[i] = bytearray[i];
                }
                var key = string.Format("{0}_{1}", pgn, nodeId);
               
                var newmessage = new J1939Message(new CANMessageEx(message.Id, ParamGroup));


                var request = new BraviMex.Models.J1939ReadRequest
                {
                    Message = newmessage,
                    ResetEvent = new System.Threading.ManualResetEvent(false)
                };

                _responseMessages.AddOrUpdate(key, request, (k, v) => request);

                Task.Factory.StartNew(() =>
                {
                    _j1939CommService.SendRequest(request.Message);
                    return true;
                });

                return request;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERROR);
            }
            return null;
        }


        public bool ProcessRxMessage(J1939Message rxMessage)
        {
            // A PDU1 reply (PF < 240) carries its destination in the PGN's low byte; requests are keyed without it.
            var key = string.Format("{0}_{1}", rxMessage.PDUFormat < 240 ? rxMessage.PGN & 0xFF00 : rxMessage.PGN, rxMessage.SourceAddress);

            // Example: a reply with PGN 0xEF12 from node 5 gives key "61184_5", matching a request
            // for PGN 61184 to node 5; a reply with PGN 65262 keeps its full PGN in the key.
            if (_responseMessages.TryGetValue(key, out BraviMex.Models.J1939ReadRequest request))
            {
                // The response is filled in before the event is set, so a woken caller already
                // sees the data; removing the entry makes a repeated reply return false.
                request.Rsponse = new Models.J1939ReadRsponse() { Success = true, Data = rxMessage.Data };
                BraviMex.Models.J1939ReadRequest value;
                _responseMessages.TryRemove(key, out value);
                request.ResetEvent.Set();
                return true;
            }
            return false;
        }
    }

    public static class BP74ECommService
    {
        public static ICommService GetCommService(Controller controller, string workingDir,
                                                  List<ICommsConfiguration> commsConfigurations)
        {
            // J1939 is chosen only when AdditionalArgs exists and holds the protocol key with the
            // J1939 value; a null map, a missing key or any other value falls through to CANopen.
            if (controller.AdditionalArgs != null && controller.AdditionalArgs.TryGetValue(BP74EClientConfig.SUPPORTED_PROTOCOL_TYPE, out string supportedProtocol) 
                                                     && supportedProtocol == BP74EClientConfig.SUPPORTED_PROTOCOL_TYPE_J1939)
            {
                return new BP74EJ1939CommService(workingDir, commsConfigurations);
            }
            else
            {
                return new BP74ECANOpenCommService(workingDir, commsConfigurations);
            }
        }
    }
}
