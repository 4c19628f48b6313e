/*
 * Adds to ICommService a raw frame read by CAN identifier, calls to start and stop asynchronous
 * reading, and MessageReceived.
 */
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using System;

namespace CommServices.Services.J1939
{
    public interface IJ1939CommService : ICommService
    {
        void Read(int canIdentifier, byte messageType, byte[] payload);

        void StartAsyncReading();

        void StopAsyncReading();

        event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}
