/*
 * One channel of a vehicle communication interface. Connect takes a channel configuration and
 * returns an ICommsResult holding a ConnectionID, and Disconnect, Read, Send, Ping and the raw
 * request calls each take a uint connectionID.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CommServices.Services.VCIs
{

    public interface IVCIChannel
    {
        uint Id { get; }

        event EventHandler<Tuple<IVCIChannel, CANMessageEx>> MessageReceived;

        Task<ICommsResult> Connect(VCIChannelConfiguration<string, object> channelConfiguration, CancellationToken cancellationToken = default);


        bool Disconnect(uint connectionID);

        bool IsConnectionActive(uint connectionID);

        bool IsConnected { get; }

        VCIChannelProperties ChannelProperties { get; }

        CANMessageEx Read(uint connectionID, bool waitTillRead);

        short Send(uint connectionID, CANMessageEx canMessage);

        byte[] ExecuteRawRequest(uint connectionID, byte[] requestBytes, int timeoutMilliseconds);

        byte[] ExecuteRawRequest(uint connectionID, byte[] requestBytes);

        bool Ping(uint connectionID);

        /// <summary>
        /// Unlike ExecuteRawRequest, which returns one byte array, this returns a byte array per
        /// uint key, so one request can yield several replies.
        /// </summary>
        Dictionary<uint, byte[]> ExecuteFunctionalRawRequest(uint connectionID, byte[] requestBytes, int timeoutMilliseconds);
    }
}
