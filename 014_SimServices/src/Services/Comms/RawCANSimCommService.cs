/*
 * Simulated raw CAN service that takes its working directory and configuration list from the
 * shared simulation base and exposes the raw CAN interface's event, read and write members.
 */
using System.Collections.Generic;
using CommServices.Services;
using CommServices.Services.RawCAN;

namespace SimServices.Services.Comms
{
    public class RawCANSimCommService : SimCommService, IRawCANCommService
    {
        /// <summary>
        /// Starting with an empty delegate means the event can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event System.EventHandler<MessageReceivedEventArgs> MessageReceived = delegate { };

        /// <summary>
        /// Both arguments go straight to the base constructor; this class adds no state of its own.
        /// </summary>
        public RawCANSimCommService(string workingDir, List<ICommsConfiguration> commsConfigurations) : base(workingDir, commsConfigurations)
        {

        }

        public void Read(int canIdentifier, byte messageType, byte[] payload)
        {
            throw new System.NotImplementedException();
        }

        public void Write(int canIdentifier, byte messageType, byte[] payload)
        {
            throw new System.NotImplementedException();
        }
    }
}
