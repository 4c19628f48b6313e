/*
 * Defines a J1939 node: callers create and send messages, request or acknowledge PGNs and send DM7
 * commands, while raw CAN frames fed in are reported through the received, PGN-request, transmit
 * and protocol-message events.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public interface IJ1939 : IDisposable
    {
        // methods
        IJ1939Message CreateMessage();

        // properties
        uint SourceAddress { get; }
        bool AddressClaimed { get; }
        int MessageRate { get; set; }

        void Init(); 
        void Init(bool noAddessClaim);

        void SendAck(AckType type, uint dest, uint src, uint pgnid);
        void RequestPGN(uint pgnid, uint dest);

        void SendDM7(uint dest, int testId);
        void SendDM7(uint dest, DM7_TestId testId, int spn, int fmi);

        // event handlers
        event EventHandler<J1939MsgRxEventArgs> J1939MsgRx;
        event EventHandler<J1939PGNReqEventArgs> J1939PGNReq;
        event EventHandler<J1939MsgTxEventArgs> J1939MsgTx;

        event EventHandler<ProtocolMessageEventArgs> NewProtocolMessage;
        void SendMessage(IJ1939Message msg); 
        /// <summary>
        /// Feeds one raw CAN frame, with its identifier form and byte count, into the node.
        /// </summary>
        void AcceptMessage(uint id, bool extended, uint length, byte[] data); 
    }
}
