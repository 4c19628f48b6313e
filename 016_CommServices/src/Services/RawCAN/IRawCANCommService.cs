/*
 * Extends ICommService with raw CAN writes and reads, each taking an identifier, message type and
 * payload bytes, plus a MessageReceived event.
 */
using CommServices.Services.Comms;
using System;

namespace CommServices.Services.RawCAN
{
    public interface IRawCANCommService : ICommService
    {
        void Write(int canIdentifier, byte messageType, byte[] payload);

        void Read(int canIdentifier, byte messageType, byte[] payload);

        event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
